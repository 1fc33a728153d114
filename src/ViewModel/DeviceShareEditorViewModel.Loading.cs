/*
 * Loads the external domains for a device share editor on a background task, drops SCP-protocol
 * domains, selects the first remaining domain and builds its tree of shared catalog items. The
 * shared items are indexed by origin device code and by device ID, and SetSourceTreeDeviceID uses
 * the code index to give devices and groups in the source tree their share IDs. While a domain is
 * shown, its matching external-domain groups are taken out of the source tree; they are put back
 * before the next domain loads. NodeExpand and ModifyDeviceID load child items one level at a
 * time, by connection code or by splitting Code on '#'.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using JALLATIX.CU.CommonBusiness.Device;
using JALLATIX.CU.CommonBusiness.TreeView;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.CU.Entity.Enums;
using JALLATIX.EIVS.CoreService;
using JALLATIX.EIVS.CoreService.Exceptions;
using JALLATIX.EIVS.CoreService.Extensions;
using JALLATIX.EIVS.CoreService.Utils;
using JALLATIX.CU.Common.Utils;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.CU.Common.ViewModel.DeviceTree;
using Task = System.Threading.Tasks.Task;

namespace JALLATIX.CU.DeviceShare.ViewModel
{
	public partial class DeviceShareEditorViewModel : TreeViewModelBase
	{
		#region Method

		/// <summary>
		/// 获取数据
		/// </summary>
		public override void LoadInfo()
		{
			// The editor is disabled and marked loading before the background work starts; each
			// early return below resets these flags.
			IsEnabled = false;
			IsLoading = true;
			Task.Factory.StartNew(() =>
				{
					try
					{
						List<ExDomainEntity> lstExDomain = deviceShareBusiness.GetExDomainList();
						//remove hidden domain
						List<ExDomainEntity> lstExDomainTemp = new List<ExDomainEntity>();
						if (lstExDomain.Count > 0)
						{
							foreach (var domain in lstExDomain)
							{
								// Domains using SCP are logged and left out, so a list [A(HDP),
								// B(SCP)] becomes [A].
								if (domain.ProtocolType != ProtocoleEnum.SCP)
								{
									lstExDomainTemp.Add(domain);
								}
								else
								{
									LogService.InfoFormatted("DEVICE_SHARE, external domain {0}, domain code {1}, protocol {2} is hidden.", domain.ExDomainName, domain.ExDomainCode, domain.ProtocolType);
								}
							}
							// The list is emptied and refilled in place so the code below keeps
							// working with the same lstExDomain reference.
							lstExDomain.Clear();
							lstExDomain.AddRange(lstExDomainTemp);
						}
						// ExDomainItems is read at index 0 further down, so the items must be
						// present by then.
						Application.Current.Dispatcher.CheckAndInvoke(() => { ExDomainItems.AddRange(lstExDomain.Select(CreateExDomainItem), false); });         
						// With no visible domain, the editor stays disabled and no share data is
						// loaded.
						if (lstExDomain.Count == 0)
						{
							IsLoading = false;
							IsInit = false;
							IsEnabled = false;
							return;
						}
					}
					catch (IVSException ex)
					{
						// A failed domain query is logged and shown, and loading stops with the
						// editor disabled.
						LogService.Error(ex);
						MessageBoxDialog.ShowIVSException(ex);
						IsLoading = false;
						IsEnabled = false;
						return;
					}
					IsEnabled = true;

					SelectedExDomainItem = ExDomainItems[0];
					// HDP domains hide and disable alarm input and output; other domains only
					// re-enable them and leave their visibility as it is.
					if (SelectedExDomainItem.Entity.ProtocolType == ProtocoleEnum.HDP)
					{
						IsShowAlarmIn = false;
						IsShowAlarmOut = false;
						IsEnabledAlarmIn = false;
						IsEnabledAlarmOut = false;
					}
					else
					{
						IsEnabledAlarmIn = true;
						IsEnabledAlarmOut = true;
					}

					IsInit = false;
					// The source tree loads lazily unless the full device cache is already
					// available.
					SourceTree.IsLazyLoad = !DeviceTreeBusiness.IsDeviceFullCached;
					SourceTree.LoadInfo();
					// IsLoading stays true through LoadShareInfo, whose IVSException handler also
					// clears it on the UI thread.
					IsLoading = true;
					LoadShareInfo(SelectedExDomainItem);
					IsLoading = false;
					Application.Current.Dispatcher.CheckAndInvoke(() => ShareFocusedRow = SelectedExDomainItem);
				});
		}

		/// <summary>
		/// 设备编码缓存
		/// </summary>
		public Dictionary<string, ShareDevTreeItemViewModel> DeviceCodeShareItemsDict
		{
			get
			{
				// The dictionary lives on helper and is created on first read, so callers never
				// get null.
				if (helper.DeviceCodeShareItemsDict == null)
				{
					helper.DeviceCodeShareItemsDict = new Dictionary<string, ShareDevTreeItemViewModel>();
				}
				return helper.DeviceCodeShareItemsDict;
			}
			set
			{
				helper.DeviceCodeShareItemsDict = value;
			}
		}                          

		/// <summary>
		/// 设备ID缓存
		/// </summary>
		private Dictionary<string, ShareDevTreeItemViewModel> ShareItemDict { get; set; }

		/// <summary>
		/// 可显示共享的品类型
		/// </summary>
		public List<DevEnum> ShowDevTypes { get; set; }

		#region Helper method

		/// <summary>
		/// 加载共享品目录数据
		/// </summary>
		/// <param name="exDomain"></param>
		private void LoadShareInfo(ExDomainTreeItemViewModel exDomain)
		{
			try
			{
				// Groups hidden for the previously selected domain go back first, so
				// RemoveSelectedDomainInSource at the end works on the complete source tree.
				AddLastSelectedDomainInSource();

				StartDataUpdate(() =>
					{
						// The domain node is emptied and becomes the only root before its new
						// children are built.
						exDomain.Children.Clear();
						RootDataSource.Clear();
						RootDataSource.Add(exDomain);
					});
				// Only shares from the external domain to the local side are requested, filtered
				// by ShowDevTypes.
				var shareDevList = deviceShareBusiness.GetShareCataLogList(exDomain.Entity.ExDomainCode, DevShareDirectType.OtherToLocal, ShowDevTypes, CancelHook);
				// The helper's share ID set is rebuilt from scratch here, whereas NodeExpand only
				// adds to it.
				helper.ClearShareIDs();
				shareDevList.Select(p => p.DeviceID).ForEach(helper.AddShareID);
				var shareDevItemList = shareDevList.Select(CreateShareItem).ToList();
				SharedItemList = shareDevItemList;
				DeviceCodeShareItemsDict = shareDevItemList.ToDictionaryDuplicate(p => p.Entity.OriginDevCode);
				ShareItemDict = new Dictionary<string, ShareDevTreeItemViewModel>();
				// The indexer overwrites, so a later item with the same DeviceID replaces an
				// earlier one.
				shareDevItemList.ForEach(p => ShareItemDict[p.DeviceID] = p);
				//构建共享品目录树结构
				var parentGroup = from item in shareDevItemList
								  group item by item.Entity.ParentID;
				var rootItems = new List<ShareDevTreeItemViewModel>();
				// A group whose ParentID names a loaded non-device item becomes that item's
				// children; any other group goes to the root. For example, folder F (parent not
				// loaded) and device D (parent F) give root [F] with F.Children [D]. Children sort
				// non-devices first, because false orders before true, and then by DisplayText.
				foreach (var grp in parentGroup)
				{
					var parentID = grp.Key;
					if (ShareItemDict.ContainsKey(parentID) && !ShareItemDict[grp.Key].Entity.IsDevice)
					{
						ShareItemDict[grp.Key].Children.AddRange(grp.Where(p => ShowDevTypes.Contains(p.DeviceType)).OrderBy(p => p.Entity.IsDevice).ThenBy(p => p.DisplayText), false);
						// Parent is set on every group member, including those dropped by the
						// ShowDevTypes filter.
						grp.ForEach(p => p.Parent = ShareItemDict[parentID]);
					}
					else
					{
						rootItems.AddRange(grp.Where(p => ShowDevTypes.Contains(p.DeviceType)).OrderBy(p => p.Entity.IsDevice).ThenBy(p => p.DisplayText));
						// Root items are parented to SelectedExDomainItem, which is the same node
						// as exDomain when called from LoadInfo.
						grp.ForEach(p => p.Parent = SelectedExDomainItem);
					}
				}

				StartDataUpdate(() =>
					{
						// Root items are added to the domain node inside StartDataUpdate, as the
						// clearing step above was.
						exDomain.Children.AddRange(rootItems.Where(p => ShowDevTypes.Contains(p.DeviceType)), false);
					});

				//expand external domain
				ExpandNode(SelectedExDomainItem, true);

				NotifyPropertyChanged(() => DeviceCodeShareItemsDict);

				// Groups in the source tree that belong to the newly selected domain are hidden.
				RemoveSelectedDomainInSource();

				//检查设备ID，不会查找数据，而是对源树设备赋ID值
				if (!SourceTree.IsLoading)
				{
					// Passing false skips the lookup of previously assigned unshared IDs. The step
					// is skipped while the source tree is still loading.
					SetSourceTreeDeviceID(false);
				}
			}
			catch (IVSException ex)
			{
				// The dialog and flag reset run on the UI thread. The general catch below only
				// logs and clears IsLoading directly.
				Application.Current.Dispatcher.CheckAndInvoke(() =>
						{
							MessageBoxDialog.ShowIVSException(ex);
							IsLoading = false;
						});
				LogService.Error("Get device list failed! ResultCode: " + ex.ResultCode);
			}
			catch (Exception ex)
			{
				IsLoading = false;
				LogService.Error(ex);
			}
		}

		/// <summary>
		/// 设备树节点展开触发数据加载，逐层加载。
		/// </summary>
		/// <param name="shareDev"></param>
		public void NodeExpand(ShareDevTreeItemViewModel shareDev)
		{
			//Load shared device info
            List<ShareDevEntity> shareDevList = null;
            // Without a connection code, the first two '#'-separated parts of Code are sent
            // ("A#B#C" sends "A" and "B"). A code with fewer than two parts loads nothing.
            if (string.IsNullOrEmpty(shareDev.Entity.ConnctionCode))
            {
                string[] temp = shareDev.Code.Split('#');
                if (temp.Length >= 2)
                {
                    shareDevList = deviceShareBusiness.LoadSharedDevInfo(SelectedExDomainItem.Entity.ExDomainCode, ShowDevTypes, CancelHook, temp[0], temp[1]);
                }
            }
            else
            {
                // With a connection code, empty strings take the place of the code parts.
                shareDevList = deviceShareBusiness.LoadSharedDevInfo(SelectedExDomainItem.Entity.ExDomainCode, ShowDevTypes, CancelHook, string.Empty, string.Empty, shareDev.Entity.ConnctionCode);
            }
			if(shareDevList!=null)
			{
				// New IDs are added to the helper's share set without clearing it.
				shareDevList.Select(p => p.DeviceID).ForEach(helper.AddShareID);
				var shareDevItemList = shareDevList.Select(CreateShareItem).ToList();
				if (shareDevItemList != null)
				{
					foreach (var viewModel in shareDevItemList)
					{
						// Each loaded child is parented to the expanded node and then appended.
						viewModel.Parent = shareDev;
					}
					shareDev.Children.AddRange(shareDevItemList, false);
				}
			}                                  
		}

        /// <summary>
        /// 设备ID赋值
        /// </summary>
        /// <param name="isRefreshing"></param>
        private void SetSourceTreeDeviceID(bool isRefreshing)
        {
            // A device whose code is shared takes the share item's ID. Otherwise, when refreshing,
            // an unshared ID the helper already holds is reused. Failing that, an ID from
            // CheckValidCode is accepted only if it is not yet taken, and it is registered at once
            // so no later device gets the same ID. A device matching none of these keeps its
            // current DeviceID.
            foreach (var devVm in SourceTree.DevcieItemList)
            {
                //结果集里包含
                if (DeviceCodeShareItemsDict.ContainsKey(devVm.Code))
                {
                    devVm.DeviceID = DeviceCodeShareItemsDict[devVm.Code].DeviceID;
                }
                else
                {
                    string deviceID;
                    if (isRefreshing)
                    {
                        deviceID = helper.GetUnSharedDeviceID(devVm);
                        if (!string.IsNullOrEmpty(deviceID))
                        {
                            devVm.DeviceID = deviceID;
                            continue;
                        }
                    }

                    if (helper.CheckValidCode(devVm.Code, devVm.DeviceType, out deviceID) && !helper.CheckDeviceIDExisted(deviceID))
                    {
                        helper.AddDeviceID(deviceID);
                        devVm.DeviceID = deviceID;
                    }
                }
            }
            // Groups follow the same rules, keyed by GroupCode and validated as DevEnum.GROUP.
            foreach (var groupVm in SourceTree.GroupItemList)
            {
                if (DeviceCodeShareItemsDict.ContainsKey(groupVm.Entity.GroupCode))
                {
                    groupVm.DeviceID = DeviceCodeShareItemsDict[groupVm.Entity.GroupCode].DeviceID;
                }
                else
                {
                    string groupDevID;
                    if (isRefreshing)
                    {
                        groupDevID = helper.GetUnSharedDeviceID(groupVm);
                        if (!string.IsNullOrEmpty(groupDevID))
                        {
                            groupVm.DeviceID = groupDevID;
                            continue;
                        }
                    }

                    if (helper.CheckValidCode(groupVm.Entity.GroupCode, DevEnum.GROUP, out groupDevID) && !helper.CheckDeviceIDExisted(groupDevID))
                    {
                        helper.AddDeviceID(groupDevID);
                        groupVm.DeviceID = groupDevID;
                    }
                }
            }

            // The refresh is queued on the UI thread with BeginInvoke, so this method returns
            // without waiting for it.
            Application.Current.Dispatcher.CheckAndBeginInvoke(() =>
                {
                    RaiseSourceVisibleItemsAction(p => p.RaiseDeviceID());
                    NotifyPropertyChanged(() => DeviceCodeShareItemsDict);
                });
        }

		/// <summary>
		/// 外域切换时，将上次从源树移除的外域分组重新加回源树。
		/// </summary>
		private void AddLastSelectedDomainInSource()
		{
			// Each stored group is reinserted into its recorded parent in SourceOrderComparer
			// order. The list itself is cleared later, at the start of
			// RemoveSelectedDomainInSource.
			if (exDomainGroupList != null && exDomainGroupList.Count > 0)
			{
				SourceTree.StartDataUpdate(() =>
				{
					foreach (var oldGroup in exDomainGroupList)
					{
						oldGroup.Parent.Children.InsertByOrder(SourceOrderComparer, oldGroup, true);
					}
				});
			}
		}

		/// <summary>
		/// 外域切换时，从源树中移除与所选外域对应的外域分组。
		/// </summary>
		private void RemoveSelectedDomainInSource()
		{
			// The list is reset before the search, so with no selected domain nothing stays
			// hidden.
			exDomainGroupList.Clear();

			if (SelectedExDomainItem == null)
			{
				return;
			}
			//查找域及其子节点
			SourceTree.DataSource.OfType<DomainTreeItem>().ForEach(p =>
			{
				// A group matches when it is an external-domain group whose GroupID is
				// "exDomainCode#domainCode", e.g. "E1#D2". Only direct children of top-level
				// domain nodes are checked.
				string exDomainGroupCode = $"{SelectedExDomainItem.Entity.ExDomainCode}#{p.Entity.DomainCode}";

				exDomainGroupList.AddRange(p.Children.OfType<DeviceGroupItem>().Where(group => group.Entity.IsExDomain && group.Entity.GroupID == exDomainGroupCode));
			});

			if (exDomainGroupList != null && exDomainGroupList.Count > 0)
			{
				SourceTree.StartDataUpdate(() =>
				{
					try
					{
						foreach (var exDomainGroup in exDomainGroupList)
						{
							// A failed removal is logged and not rethrown.
							exDomainGroup.Parent.Children.Remove(exDomainGroup);
						}
					}
					catch (Exception ex)
					{
						LogService.Error(ex);
					}
				});
			}
		}
		#endregion

		/// <summary>
		/// This factory and the next one serve as Select projections over entity lists.
		/// </summary>
		private ShareDevTreeItemViewModel CreateShareItem(ShareDevEntity p)
		{
			return new ShareDevTreeItemViewModel(p);
		}

		private ExDomainTreeItemViewModel CreateExDomainItem(ExDomainEntity p)
		{
			return new ExDomainTreeItemViewModel(p);
		}

		/// <summary>
		/// 依存属性：是否正在加载
		/// </summary>
		public bool IsLoading
		{
			// IsLoading is stored through the base Get and Set helpers, keyed by the property
			// expression.
			get { return Get(() => IsLoading); }
			set { Set(() => IsLoading, value); }
		}

		/// <summary>
		/// 修改图标树中设备ID
		/// </summary>
		/// <param name="item">Item：源树视图模型</param>
		/// <param name="newValue">输入的设备ID</param>
		/// <param name="oldValue">旧值</param>
		public void ModifyDeviceID(object item, object newValue, object oldValue)
		{
			// Only share tree items are handled; other items are ignored.
			var shareItem = item as ShareDevTreeItemViewModel;
			if (shareItem == null)
			{
				return;
			}

			// Null values count as empty strings, so the method returns early when the input
			// equals the old value and no server call is made.
			var deviceID = newValue != null ? newValue.ToString() : string.Empty;//输入的值
			var deviceOldValue = oldValue != null ? oldValue.ToString() : string.Empty;//原来的值
			//输入的设备没发生改变
			if (deviceID == deviceOldValue)
			{
				return;
			}
			//如果设备ID为空，恢复设备编号
			if (deviceID.Length == 0)
			{
				// An emptied input restores the old ID instead of being saved.
				shareItem.DeviceID = deviceOldValue;
				shareItem.RaiseDeviceID();
				return;
			}

			// IsLoading is cleared in the finally block whether the update succeeds or fails.
			IsLoading = true;
			var devShareItem = shareItem.Entity;
			//Using task to run
			Task.Factory.StartNew(() =>
				{
					try
					{
						// The server is updated first; if it throws, nothing local changes except
						// the rollback in the catch.
						deviceShareBusiness.ModifyDeviceID(SelectedExDomainItem.Entity.ExDomainCode, devShareItem.OriginDevCode, devShareItem.DeviceType, deviceID);
						//sourceTree没有加载过子节点，则直接更新设备ID
						if (!shareItem.isLoadedTreeNode)
						{
							// For a node whose children were never loaded, only the entity's ID is
							// updated.
							devShareItem.DeviceID = deviceID;
						}
						//如果源树的节点已经被加载出来了，需要Reload更新子节点
						else
						{
							// A node whose children were already loaded has them cleared and
							// reloaded, using the same code-or-connection lookup as NodeExpand.
							shareItem.Children.Clear();
							//Load shared device info
							List<ShareDevEntity> shareDevList = null;
							if (string.IsNullOrEmpty(devShareItem.ConnctionCode))
							{

								String[] temp = shareItem.Code.Split('#');
								if (temp.Length >= 2)
								{
									shareDevList = deviceShareBusiness.LoadSharedDevInfo(SelectedExDomainItem.Entity.ExDomainCode, ShowDevTypes, CancelHook, temp[0], temp[1]);
								}
							}
							else
							{
								shareDevList = deviceShareBusiness.LoadSharedDevInfo(SelectedExDomainItem.Entity.ExDomainCode, ShowDevTypes, CancelHook, connCode: shareItem.Entity.ConnctionCode);
							}
							if (shareDevList != null)
							{
								shareDevList.Select(p => p.DeviceID).ForEach(helper.AddShareID);
								var shareDevItemList = shareDevList.Select(CreateShareItem).ToList();
								if (shareDevItemList != null)
								{
									foreach (var viewModel in shareDevItemList)
									{
										viewModel.Parent = shareItem;
									}
									shareItem.Children.AddRange(shareDevItemList);
								}
							}
						}                                     
					}
					catch (IVSException ex)
					{
						// On failure, the error is shown and the item's DeviceID goes back to the
						// old value on the UI thread.
						Application.Current.Dispatcher.CheckAndInvoke(() =>
						{
							MessageBoxDialog.ShowIVSException(ex);
							shareItem.DeviceID = deviceOldValue;
						});
						LogService.Error("Save device ID change failed! ResultCode: " + ex.ResultCode);
					}
					finally
					{
						IsLoading = false;
					}
				});
		}
		#endregion
	}
}
