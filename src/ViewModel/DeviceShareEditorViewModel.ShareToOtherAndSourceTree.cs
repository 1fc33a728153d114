/*
 * Copies the current share list to other external domains, indexes the source device tree, hides
 * or shows devices that are already shared, and searches and refreshes the source tree for the
 * selected external domain. ShareToOther does its saving on a background task and reports
 * per-domain errors through a result window, which reads the SharingSourceItems dictionary that
 * RefreshSourceItemsDict fills. DeviceCodeShareItemsDict drives the filtering in ShareToOther,
 * HideSharedDevices and ShowSharedDevices. SourceTreeRefresh clears that dictionary and reloads
 * the share info before the tree reloads. IsLoading is set while the share runs and while the
 * source tree refreshes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using JALLATIX.CU.Common;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.CU.CommonBusiness;
using JALLATIX.CU.Entity.Enums;
using JALLATIX.CU.Common.Utils;
using JALLATIX.EIVS.CoreService;
using JALLATIX.EIVS.CoreService.Utils;
using JALLATIX.EIVS.CoreService.Services;
using DevExpress.Xpf.Grid;
using JALLATIX.CU.DeviceShare.UI;
using JALLATIX.EIVS.CoreService.Exceptions;
using JALLATIX.CU.CommonBusiness.Device;
using System.Threading.Tasks;
using System.Windows.Threading;
using JALLATIX.CU.Common.ViewModel.DeviceTree;
using JALLATIX.EIVS.CoreService.Extensions;
using JALLATIX.CU.DeviceShare.UI.DeviceShare;
using System.Windows.Input;
namespace JALLATIX.CU.DeviceShare.ViewModel
{
    public partial class DeviceShareEditorViewModel : TreeViewModelBase
    {
        /// <summary>
        /// Copies SharedItemList to each external domain picked in the dialog, one domain at a
        /// time, and shows a result window for each domain that reports errors.
        /// </summary>
        private void ShareToOther()
        {
            // The dialog is offered every external domain except the selected one, so the current
            // domain cannot be chosen as its own target.
            WinShareToOther wnd = new WinShareToOther(SelectedExDomainItem) { ExDomainItems = ExDomainItems.Where(p => p != SelectedExDomainItem).ToList() };
            if (wnd.ShowDialog() == true)
            {
                List<ExDomainTreeItemViewModel> selectedDomains = wnd.SelectedExDomains;
                IsLoading = true;
                // The saves run off the UI thread, so any UI work inside the task goes through the
                // dispatcher.
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    List<DevEnum> shareTypes = helper.GetShareDevTypes();//获取了分享类型后
                    List<ShareDevEntity> needSharedEntities = SharedItemList.Select(p => p.Entity).ToList();
                    // The dictionary is rebuilt before the loop so that the result windows can
                    // resolve device codes from the current tree.
                    RefreshSourceItemsDict();
                    foreach (var domain in selectedDomains)
                    {
                        string ivs8aDomain = domain.Entity.ExDomainCode;
                        try
                        {
                            // Reads the target domain's existing catalog for the share types; the
                            // next line keeps only entries whose origin code is not in
                            // DeviceCodeShareItemsDict.
                            List<ShareDevEntity> exShareEntities = deviceShareBusiness.GetShareCataLogList(ivs8aDomain, DevShareDirectType.ExDomain, shareTypes, CancelHook);
                            //过滤掉共享过的设备
                            exShareEntities = exShareEntities.Where(p => !DeviceCodeShareItemsDict.ContainsKey(p.OriginDevCode)).ToList();

                            // Passes those remaining existing entries in the second list position,
                            // with no new entries, before any of the new entries are saved.
                            deviceShareBusiness.SaveShareCataLog(ivs8aDomain, new List<ShareDevEntity>(), exShareEntities, null);

                            List<DevShareResultEntity> addErrorList = new List<DevShareResultEntity>();

                            //分子域保存
                            //单个保存数据列表
                            var deviceShareEntityList = needSharedEntities.Where(p => p.DeviceType == DevEnum.Group).ToList();
                            if (deviceShareEntityList != null)
                            {
                                foreach (var deviceShareEntity in deviceShareEntityList)
                                {
                                    DevShareParamEntity paramEntity = new DevShareParamEntity();
                                    paramEntity.DevType = GetShareDevType();
                                    // The origin code is split on '#'. For "A#B#C" this gives
                                    // DomainCode "C", IsExDomain true and GroupID "A#C". For "A#B"
                                    // it gives DomainCode "B", IsExDomain false and GroupID "A#B".
                                    string[] codes = deviceShareEntity.OriginDevCode.Split('#');
                                    paramEntity.DomainCode = codes.Last();
                                    paramEntity.IsExDomain = codes.Length > 2;
                                    if (paramEntity.IsExDomain)
                                    {
                                        paramEntity.GroupID = codes[0] + "#" + codes[2];
                                    }
                                    else
                                    {
                                        paramEntity.GroupID = deviceShareEntity.OriginDevCode;
                                    }
                                    // The copy sent to the target carries an empty DeviceID, and
                                    // the other fields come from the source entry.
                                    var newEntity = new ShareDevEntity { DeviceType = DevEnum.Group, OriginDevCode = deviceShareEntity.OriginDevCode, Name = deviceShareEntity.Name, ParentID = deviceShareEntity.ParentID, DeviceID = string.Empty, ParentGroupID = deviceShareEntity.ParentGroupID };
                                    // Each group is saved on its own with its own parameter
                                    // entity. A null return adds nothing to the error list.
                                    var errorList = deviceShareBusiness.SaveShareCataLog(ivs8aDomain, new List<ShareDevEntity> { newEntity }, new List<ShareDevEntity>(), paramEntity);
                                    if (errorList != null)
                                    {
                                        addErrorList.AddRange(errorList);
                                    }
                                }
                            }
                            //分子域保存

                            //分直属域保存
                            var list = deviceShareBusiness.SaveShareCataLog(ivs8aDomain, needSharedEntities.Where(p => p.DeviceType != DevEnum.Group).ToList(), new List<ShareDevEntity>(), null);
                            // All non-group entries go in one batch call with a null parameter,
                            // after the groups are saved.
                            if (list != null)
                            {
                                addErrorList.AddRange(list);
                            }
                            //分直属域保存

                            if (addErrorList.Count > 0)
                            {
                                // Each error code is looked up as a language resource key, and the
                                // code itself fills placeholder {0} of the text it finds.
                                addErrorList.ForEach(p => p.DevErrorCodeDes = string.Format(ResourcesService.FindLanguageResource(p.DevErrorCode), p.DevErrorCode));
                                //保存失败
                                ExDomainEntity domainEntity = domain.Entity;
                                // The window must be built on the UI thread. The domain entity is
                                // copied to a local first so the lambda captures this iteration's
                                // value.
                                Application.Current.Dispatcher.CheckAndInvoke(() =>
                                {
                                    WinDeviceShareResult win = new WinDeviceShareResult(domainEntity, addErrorList, SharingSourceItems);
                                    win.ShowDialog();
                                });

                            }

                        }
                        catch (IVSException ex)
                        {
                            LogService.Error(ex);

                            // The exception is caught per domain, so the loop goes on to the next
                            // selected domain.
                            MessageBoxDialog.ShowIVSException(ex, null, null);
                        }
                    }

                    // The flag is reset only after every selected domain has been processed.
                    IsLoading = false;
                });
            }
        }

        /// <summary>
        /// 刷新源目录的字典
        /// </summary>
        private void RefreshSourceItemsDict()
        {
            // Walks the whole source tree depth-first with an explicit stack instead of recursion.
            Stack<TreeItemBase> stack = new Stack<TreeItemBase>();
            SourceTree.RootDataSource.ForEach(stack.Push);
            while (stack.Count > 0)
            {
                TreeItemBase item = stack.Pop();
                // Children are pushed before the item is classified, so nodes of other types are
                // still traversed even though they are not recorded.
                item.Children.ForEach(stack.Push);
                if (item is CameraTreeItemViewModel camera)
                {
                    // Entries are keyed by code and overwritten, so a duplicate code keeps the
                    // last node visited. Entries already in the dictionary are never removed here.
                    SharingSourceItems[camera.CameraCode] = camera;
                }
                else if (item is AlarmDevItemViewModel alarm)
                {
                    SharingSourceItems[alarm.Entity.DevCode] = alarm;
                }
                else if (item is DeviceGroupItem group)
                {
                    SharingSourceItems[group.Entity.GroupCode] = group;
                }
                else if (item is DomainTreeItem domain)
                {
                    SharingSourceItems[domain.Entity.DomainCode] = domain;
                }

            }
        }
        /// <summary>
        /// Shows the shared devices again by inserting them back under their parents.
        /// </summary>
        private void ShowSharedDevices()
        {
            //隐藏已共享的
            HideSharedDevices();

            //显示已共享的
            var sharedDevices = SourceTree.DevcieItemList.Where(p => DeviceCodeShareItemsDict.ContainsKey(p.DeviceEntity.DeviceCode)).GroupBy(p => p.Parent, p => p).ToList();
            // Hiding runs first so that re-adding does not create duplicates. The devices are
            // grouped by parent and inserted in order according to SourceOrderComparer.
            StartDataUpdate(() =>
            {
                sharedDevices.ForEach(p =>
                {
                    p.Key.Children.AddRangeByOrder(p, SourceOrderComparer);
                });
            });
        }
        /// <summary>
        /// 设备列表(设备删除)事件
        /// 隐藏已经共享的设备
        /// </summary>
        public void HideSharedDevices()
        {
            // The query is turned into a list before StartDataUpdate, so each parent's removal set
            // is fixed before any children change.
            var sharedDevices = SourceTree.DevcieItemList.Where(p => DeviceCodeShareItemsDict.ContainsKey(p.DeviceEntity.DeviceCode)).GroupBy(a => a.Parent, p => p).ToList();
            StartDataUpdate(() =>
            {
                sharedDevices.ForEach(p =>
                {
                    // Each group of shared devices is removed from its own parent's Children
                    // collection.
                    p.Key.Children.RemoveList(p);
                });
            });
        }

        /// <summary>
        /// 搜索源目录
        /// </summary>
        private void SearchSourceTree(string value)
        {
            // The collection is created on first use and cleared on later searches.
            if (SourceSearchedItems == null)
            {
                SourceSearchedItems = new ObservableCollectionAdv<DeviceTreeItemBaseViewModel>();
            }
            SourceSearchedItems.Clear();
            // Keywords are split on spaces and lowercased, and a device matches if any keyword
            // appears in its display text. "cam gate" matches "Gate 3". Blank input gives no
            // keywords and therefore an empty result.
            string[] keyWords = value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < keyWords.Length; i++)
            {
                keyWords[i] = keyWords[i].ToLower();
            }
            SourceSearchedItems.AddRange(SourceTree.DevcieItemList.Where(p => keyWords.Any(w => p.DisplayText.ToLower().Contains(w))).OrderBy(p => p.DisplayText), false);
            // The property is raised because the collection instance may have just been created.
            NotifyPropertyChanged(() => SourceSearchedItems);
        }

        /// <summary>
        /// 搜索源目录（服务端查询）
        /// </summary>
        public void SearchSourceTree()
        {
            // Nothing is queried for blank or missing input.
            if (string.IsNullOrWhiteSpace(SourceSearchText))
            {
                return;
            }
            // Only the first page is requested, items 1 to 1024, with a fuzzy match on DevName
            // using the trimmed text.
            PageInfo pageInfo = new PageInfo() { PageSize = 1024, FromIndex = 1, ToIndex = 1024 };
            pageInfo.QueryCondition = new QueryCondition();
            pageInfo.QueryCondition.QueryFieldList.Add(new QueryField { Field = "DevName", QueryType = QueryType.FuzzyQuery, Value = SourceSearchText.Trim() });
            var param = new DevSearchParamEntity() { DomainCode = string.Empty, GetDomainType = 0, GroupID = string.Empty, PageInfo = pageInfo };

            // The device types follow the check boxes. If none is ticked, an empty list is passed.
            List<IVSDeviceType> types = new List<IVSDeviceType>();
            if (IsShowCamera)
            {
                types.Add(IVSDeviceType.Camera);
            }
            if (IsShowAlarmIn)
            {
                types.Add(IVSDeviceType.AlarmInput);
            }
            if (IsShowAlarmOut)
            {
                types.Add(IVSDeviceType.AlarmOutput);
            }
            SourceTree.QuerySubDevInGreatNet(param, types);
        }

        /// <summary>
        /// Checks the IsRefreshing of DeviceTreeViewModelBase, not the private property declared
        /// below.
        /// </summary>
        private bool CanSourceTreeRefresh(object obj)
        {
            return !IsLoading && !DeviceTreeViewModelBase.IsRefreshing;
        }
        private bool IsRefreshing { get; set; }
        private void SourceTreeRefresh()
        {
            // GAT1078 domains turn off and disable the alarm input and output boxes. Other
            // protocols only re-enable the boxes and leave their checked state as it was.
            if (SelectedExDomainItem.Entity.ProtocolType == ProtocoleEnum.GAT1078)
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
            // Share state and the hidden-provider list are cleared before reloading, because the
            // tree handlers repopulate them.
            DeviceCodeShareItemsDict.Clear();
            IsRefreshing = true;
            IsLoading = true;

            hiddenProviders.Clear();
            helper.GetUnSharedDeviceIDs(SourceTree.DataSource);
            DeviceTreeViewModel.LoadDataSource(true);
            // A lazy-loaded tree loads the device types that the boxes show.
            if (SourceTree.IsLazyLoad)
            {
                SourceTree.IVSDeviceTypeList = GetIVSDeviceTypeList();
            }

            // Share info for the selected domain is loaded before the tree reload, whose
            // handlers use it.
            LoadShareInfo(SelectedExDomainItem);
            // Offline devices are set to be shared on every refresh, before the tree reload
            // starts.
            IsShareOffLineDev = true;
            SourceTree.Reload();
        }

        /// <summary>
        /// Cancelling a share is always allowed.
        /// </summary>
        private bool CanCancelShare(object obj)
        {
            return true;
        }
    }
}
