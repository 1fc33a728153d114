/*
 * Builds share entries from the device-tree nodes a user selected (cameras, alarm devices, domains
 * and groups), saves them under a target share node through deviceShareBusiness.SaveShareCataLog,
 * and records the saved nodes in DeviceCodeShareItemsDict. ShareSelectedItems is the entry point.
 * It resets ShareItemList and SharingItemDict, and ConvertToShareItems fills both as it converts
 * nodes, so a code already taken up in the current run is not converted again. The first selected
 * domain or group is saved together with the rest of the selection, and each further top-level
 * group is saved separately with its own group parameters. After saving, nodes whose codes are
 * absent from the returned error list are recorded recursively, and any errors are localized and
 * shown in a warning dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.CU.Common.ViewModel.DeviceTree;
using JALLATIX.CU.CommonBusiness.Device;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.CU.Entity.Enums;
using JALLATIX.EIVS.CoreService;
using JALLATIX.EIVS.CoreService.Exceptions;
using JALLATIX.EIVS.CoreService.Extensions;
using JALLATIX.EIVS.CoreService.Services;
using JALLATIX.EIVS.Framework;
using DevExpress.Xpf.Grid;

namespace JALLATIX.CU.DeviceShare.ViewModel
{
    /// <summary>
    /// 设备共享
    /// </summary>
    public partial class DeviceShareEditorViewModel : TreeViewModelBase
    {
        /// <summary>
        /// 共享节点
        /// </summary>
        /// <param name="sourceRows">源节点集合</param>
        /// <param name="parent">共享节点</param>
        /// <param name="collection">当前树</param>
        /// <param name="devShareParam">共享参数</param>
        private void ShareSelectedItems(List<TreeItemBase> sourceRows, TreeItemBase parent, ObservableCollectionAdv<TreeItemBase> collection, DevShareParamEntity devShareParam)
        {

            try
            {
                // Both collections are recreated on every call because ConvertToShareItems appends
                // to ShareItemList and uses SharingItemDict to skip codes converted earlier in
                // this run, including by the later per-group calls.
                ShareItemList = new List<ShareDevTreeItemViewModel>();
                SharingItemDict = new Dictionary<string, ShareDevTreeItemViewModel>();

                // Only domain and group nodes count as top-level containers here; cameras and
                // alarm devices in the selection are left out of this list.
                var topGroupItems = sourceRows.Where(p => p is DomainTreeItem || p is DeviceGroupItem).ToList();

                //单层分组
                List<TreeItemBase> sortDevicesAfterGroup = new List<TreeItemBase>(); //单层分组之后的设备列表，需要共享
                // Only the first container stays in sourceRows; e.g. with selected groups G1, G2
                // and G3, G2 and G3 are moved to sortDevicesAfterGroup and removed from sourceRows
                // so each is saved later with its own parameters.
                if (topGroupItems.Count > 1)
                {
                    for (int i = 1; i < topGroupItems.Count; i++)
                    {
                        sortDevicesAfterGroup.Add(topGroupItems[i]);
                        sourceRows.Remove(topGroupItems[i]);
                    }
                }
                // The returned list is only tested for emptiness, since the same items are also
                // collected in ShareItemList, which the save below reads.
                var list = ConvertToShareItems(sourceRows, parent);

                if (list.Count == 0)
                {
                    // CheckAndInvoke is used so the busy flag changes on the UI thread.
                    Application.Current.Dispatcher.CheckAndInvoke(() => { IsLoading = false; });
                }

                // The save reads ShareItemList rather than list, so the reversed order is what the
                // business call receives.
                ShareItemList.Reverse(); //反转一下，保证顺序一致
                // The returned list holds one result per failed device, with DeviceCode and
                // DevErrorCode, and becomes the running total of errors for the whole run.
                var errorList = deviceShareBusiness.SaveShareCataLog(SelectedExDomainItem.Entity.ExDomainCode,
                                                                         ShareItemList.Select(p => p.Entity).ToList(),
                                                                         new List<ShareDevEntity>(), devShareParam);
                //第一个选择的分组，特殊处理
                if (topGroupItems.Any())
                {
                    // Records the first container and, recursively, its children in
                    // DeviceCodeShareItemsDict unless its code appears among the errors.
                    AddGroupToDeviceCodeShareItemsDict(topGroupItems[0], errorList);
                }

                //单层分组
                foreach (var sortItem in sortDevicesAfterGroup)
                {
                    // Only groups are handled in this loop, so a domain moved here is neither
                    // saved nor recorded.
                    if (sortItem is DeviceGroupItem)
                    {
                        var groupItem = sortItem as DeviceGroupItem;

                        //特殊处理分组共享参数
                        devShareParam.IsExDomain = groupItem.Entity.IsExDomain;
                        // The same devShareParam instance is overwritten for each group, so after
                        // the loop it holds the values of the last group.
                        devShareParam.DomainCode = groupItem.Entity.DomainCode;
                        devShareParam.GroupID = groupItem.Entity.GroupID;

                        // Because SharingItemDict persists across calls, nodes already converted
                        // in the first pass are not converted again here.
                        var shareGroups = ConvertToShareItems(new List<TreeItemBase> { sortItem }, parent);
                        var errorLists = deviceShareBusiness.SaveShareCataLog(SelectedExDomainItem.Entity.ExDomainCode,
                                                                              shareGroups.Select(p => p.Entity).ToList(),
                                                                             new List<ShareDevEntity>(), devShareParam);
                        errorList.AddRange(errorLists); //添加到共享总结果中
                        // The cumulative error list is passed, so a group is recorded only when no
                        // error from the whole run so far matches its code.
                        AddGroupToDeviceCodeShareItemsDict(groupItem, errorList);
                    }
                }

                //处理本域信息
                var domain = sourceRows.FirstOrDefault(p => p is DomainTreeItem);
                    
                // Only the first container remains in sourceRows, so a domain is found here only
                // when that first container was a domain.
                if (domain != null)
                {
                    var domainTreeItem = domain as DomainTreeItem;
                    if (domainTreeItem != null && domainTreeItem.Children != null)
                    {
                        // Only direct children are walked; sub-domains and cross-domain groups go
                        // to ProcessShareDomain with the shared error list, while other children
                        // are not handled here.
                        foreach (var child in domainTreeItem.Children)
                        {
                            if (child is DomainTreeItem)
                            {
                                ProcessShareDomain(child as DomainTreeItem, errorList); //共享下级域信息
                            }
                            else if (child is DeviceGroupItem)
                            {
                                var groupItem = child as DeviceGroupItem;
                                if (groupItem != null && groupItem.Entity.IsExDomain)
                                {
                                    ProcessShareDomain(groupItem, errorList); //共享下级跨域设备组信息
                                }
                            }
                        }
                    }
                }


                // The domain is recorded after its sub-domains were processed, so errors they
                // added to errorList also count against it.
                if (domain != null) AddGroupToDeviceCodeShareItemsDict(domain, errorList);

                // Keyed by DeviceCode, so two results with the same code make ToDictionary throw;
                // that exception is handled by the general catch below.
                var errorDict = errorList.ToDictionary(p => p.DeviceCode);
                // IsDev becomes false only when both checks hold for an item, and it is assigned
                // before the list is cleared below.
                ShareItemList.ForEach(p => p.IsDev = !(IsContainDeviceCode(p) && IsSameLevelGroup(p, parent)));
                // ShareItemList is emptied through StartDataUpdate at Normal dispatcher priority
                // once the flags above are set.
                StartDataUpdate(() =>
                {
                    ShareItemList.Clear();

                }, true, DispatcherPriority.Normal);

                if (errorList.Count > 0)
                {
                    // Each error code is used as the resource key, and the text found is a format
                    // string whose {0} receives the code itself.
                    errorList.ForEach(p => p.DevErrorCodeDes = string.Format(ResourcesService.FindLanguageResource(p.DevErrorCode), p.DevErrorCode));

                    // The error grid and dialog must be created on the UI thread; the dialog lists
                    // every entry of errorList beneath the localized "Error4" message.
                    Application.Current.Dispatcher.CheckAndInvoke(() =>
                    {
                        IsLoading = false;

                        //显示详情
                        DeviceShareErrorView sharedView = new DeviceShareErrorView();
                        sharedView.errorInfoGrid.ItemsSource = errorList;

                        MessageBoxHelper.ShowIVSWarning(this.GetLanguageViewModelStr("Error4"), null, sharedView);
                    });
                }
            }
            catch (IVSException ex)
            {
                // An IVSException ends the busy state and shows an error by its Key on the UI
                // thread.
                Application.Current.Dispatcher.CheckAndInvoke(() =>
                {
                    IsLoading = false;
                    MessageBoxHelper.ShowError(ex.Key);
                });
            }
            catch (Exception ex)
            {
                // Any other exception is only logged, with no dialog shown.
                LogService.Error(ex);
                IsLoading = false;
            }
        }

        /// <summary>
        /// 将分组编码添加到字典中
        /// </summary>
        private void AddGroupToDeviceCodeShareItemsDict(TreeItemBase groupItem, List<DevShareResultEntity> errorList)
        {
            if (groupItem != null)
            {
                // Converts the single node under its own tree parent, so ParentID comes from
                // GetParentID(groupItem.Parent); if the node's code is already in SharingItemDict
                // or recorded, the list is empty and neither the node nor its children are
                // recorded.
                var listNew = ConvertToShareItems(new List<TreeItemBase> { groupItem }, groupItem.Parent);
                // For a domain the code compared is "0#" plus its DomainCode, the form
                // ConvertToShareItems gives it.
                if (listNew != null && listNew.Count > 0 && errorList != null && !errorList.Any(p => p.DeviceCode == listNew[0].Entity.OriginDevCode))
                {
                    // Entries are keyed by origin code; ContainsKeyDuplicate elsewhere tests the
                    // entries under one key by their ParentID.
                    DeviceCodeShareItemsDict.AddDuplicateKey(listNew[0].Entity.OriginDevCode, listNew[0]);
                    if (groupItem.Children != null)
                    {
                        // Children are visited only after their parent was recorded, so a failed
                        // or skipped group leaves its whole subtree out.
                        foreach (var child in groupItem.Children)
                        {
                            AddGroupToDeviceCodeShareItemsDict(child, errorList);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 共享节点列表
        /// </summary>
        private List<ShareDevTreeItemViewModel> ShareItemList { get; set; }
        /// <summary>
        /// 正在共享字典据
        /// </summary>
        private Dictionary<string, ShareDevTreeItemViewModel> SharingItemDict { get; set; }
        /// <summary>
        /// 查看共享节点列表
        /// </summary>
        private List<ShareDevTreeItemViewModel> SharedItemList
        {
            get { return _sharedItemList; }
            set { _sharedItemList = value; }
        }

        /// <summary>
        /// 将树节点转换为需要共享的节点
        /// </summary>
        /// <param name="selectedRows">数据源</param>
        /// <param name="parent">共享节点</param>
        /// <returns></returns>
        private List<ShareDevTreeItemViewModel> ConvertToShareItems(List<TreeItemBase> selectedRows, TreeItemBase parent)
        {
            // Empty unless the target is a ShareDevTreeItemViewModel, in which case it is that
            // node's DeviceID.
            string parentID = GetParentID(parent);
            LogService.InfoFormatted("Share to parent:{0}", parentID);

            //记录正在共享的设备
            Func<ShareDevTreeItemViewModel, ShareDevTreeItemViewModel> addToSharingItemDict = item =>
            {
                // The indexer overwrites, so a later item with the same origin code replaces the
                // earlier entry.
                SharingItemDict[item.Entity.OriginDevCode] = item;
                return item;
            };

            //将需要共享的选择集合转换为一个内部集合属性
            var list = (from p in selectedRows.OfType<CameraTreeItemViewModel>()
                        where !IsContainDeviceCode(p) && !SharingItemDict.ContainsKey(p.Entity.CameraCode)
                        select addToSharingItemDict(new ShareDevTreeItemViewModel(new ShareDevEntity
                                                                 {
                                                                     // Cameras are skipped when IsContainDeviceCode is
                                                                     // true or their code is already in SharingItemDict;
                                                                     // DeviceID starts empty for every kind of item.
                                                                     DeviceType = DevEnum.Video,
                                                                     Address = p.Entity.CameraLocation,
                                                                     CamType = p.CameraType,
                                                                     Name = p.CameraName,
                                                                     OriginDevCode = p.Entity.CameraCode,
                                                                     ParentID = parentID,
                                                                     DeviceID = String.Empty
                                                                 }) { Parent = parent, Entity = { ParentGroupID = GetParentGroupID(p) } })).Union(
                (from p in selectedRows.OfType<AlarmDevItemViewModel>()
                 where !(DeviceCodeShareItemsDict.ContainsKeyDuplicate(p.Entity.DeviceCode, item => item.Entity.ParentID == parentID)) && !SharingItemDict.ContainsKey(p.Entity.DeviceCode)
                 select addToSharingItemDict(new ShareDevTreeItemViewModel(new ShareDevEntity
                                                          {
                                                              // Alarm devices are skipped only when recorded under
                                                              // this same parentID, and their type is mapped from
                                                              // ChannelType by helper.
                                                              DeviceType = helper.GetDeviceType(p.Entity.ChannelType),
                                                              OriginDevCode = p.Entity.DeviceCode,
                                                              Name = p.Entity.DevName,
                                                              ParentID = parentID,
                                                              DeviceID = String.Empty
                                                          }) { Parent = parent, Entity = { ParentGroupID = GetParentGroupID(p) } })).Union(
                 (from p in selectedRows.OfType<DomainTreeItem>()
                  where !DeviceShareHelper.IsContainDeviceCode(p, DeviceCodeShareItemsDict)
                  select new ShareDevTreeItemViewModel(new ShareDevEntity
                                                           {
                                                               // Domains and groups are never added to
                                                               // SharingItemDict; they are only checked against
                                                               // DeviceCodeShareItemsDict. The "0#" prefix matches
                                                               // GetParentGroupID, e.g. domain code "A" becomes
                                                               // "0#A".
                                                               DeviceType = DevEnum.Domain, //设备类型为"本域"
                                                               OriginDevCode = "0#" + p.Entity.DomainCode, //带上本域标识
                                                               ParentID = parentID,
                                                               Name = p.Entity.DomainName,
                                                               DeviceID = String.Empty
                                                           }) { Parent = parent, Entity = { ParentGroupID = GetParentGroupID(p) } }).Union(
                 (from p in selectedRows.OfType<DeviceGroupItem>()
                  where !DeviceShareHelper.IsContainDeviceCode(p, DeviceCodeShareItemsDict)
                  select new ShareDevTreeItemViewModel(new ShareDevEntity()
                                                           {
                                                               // Groups also use DevEnum.Domain, but their origin
                                                               // code is the plain GroupCode with no prefix.
                                                               DeviceType = DevEnum.Domain, //设备类型为"组"
                                                               OriginDevCode = p.Entity.GroupCode,
                                                               Name = p.Entity.GroupName,
                                                               ParentID = parentID,
                                                               DeviceID = String.Empty
                                                           }) { Parent = parent, Entity = { ParentGroupID = GetParentGroupID(p) } }))));
            //添加到共享列表
            var itemlist = list.ToList();
            itemlist.ForEach(p =>
            {
                if (!ShareItemList.Contains(p))
                {
                    ShareItemList.AddRange(itemlist);
                }
            });
            // Returns only this call's items, while ShareItemList keeps collecting across calls
            // until it is cleared.
            return itemlist;
        }

        /// <summary>
        /// 获取分组共享的唯一ID
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        private static string GetParentGroupID(TreeItemBase p)
        {
            // Stays empty when the parent is neither a group nor a domain.
            string parentGroupID = string.Empty;
            if (p.Parent != null)
            {
                if (p.Parent is DeviceGroupItem)
                {
                    // A group parent yields its GroupCode, and a domain parent yields "0#" plus
                    // its DomainCode.
                    parentGroupID = (p.Parent as DeviceGroupItem).Entity.GroupCode;
                }
                else if (p.Parent is DomainTreeItem)
                {
                    var domainItem = p.Parent as DomainTreeItem;
                    if (domainItem != null)
                        parentGroupID = "0#" + domainItem.Entity.DomainCode;
                }
            }
            else
            {
                // Nodes with no parent get RootParentGroupID.
                parentGroupID = RootParentGroupID; //根节点ID，特殊指定
            }
            return parentGroupID;
        }

        /// <summary>
        /// 排序
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        private int OrderComparer(TreeItemBase a, TreeItemBase b)
        {
            var comparerA = a as ShareDevTreeItemViewModel;
            var comparerB = b as ShareDevTreeItemViewModel;
            // Items of the same kind are ordered by ordinal display text, and devices follow
            // non-devices; e.g. group "B" sorts before device "A".
            if (comparerA.Entity.IsDevice == comparerB.Entity.IsDevice)
            {
                return String.CompareOrdinal(comparerA.DisplayText, comparerB.DisplayText);
            }

            if (comparerA.Entity.IsDevice) return 1;

            return -1;
        }

        /// <summary>
        /// 源的排序
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        private int SourceOrderComparer(TreeItemBase a, TreeItemBase b)
        {
            var comparerA = a as DeviceGroupItem;
            var comparerB = b as DeviceGroupItem;
            // Groups come before all other items, and items of the same kind are ordered by
            // ordinal display text.
            if ((comparerA == null) == (comparerB == null))
            {
                // Example: a group "Z" compared with camera "A" returns -1, because the kind test
                // comes before any text comparison.
                return String.CompareOrdinal(a.DisplayText, b.DisplayText);
            }
            if (comparerA != null) return -1;

            return 1;
        }


        /// <summary>
        /// 是否已共享在目标节点的同一级下
        /// </summary>
        private bool IsSameLevelGroup(ShareDevTreeItemViewModel item, TreeItemBase parent)
        {
            string parentID = GetParentID(parent);
            // True when any entry recorded under the item's origin code has a ParentID equal to
            // the target's DeviceID.
            return DeviceCodeShareItemsDict.ContainsKeyDuplicate(item.Entity.OriginDevCode, p => p.Entity.ParentID == parentID);
        }

        private string GetParentID(TreeItemBase parent)
        {
            // Null and non-share targets both yield an empty string, so all such targets count as
            // the same parent ID in comparisons.
            if (parent == null) return String.Empty;
            var shareDevTreeItemViewModel = parent as ShareDevTreeItemViewModel;
            if (shareDevTreeItemViewModel != null)
                return shareDevTreeItemViewModel.DeviceID;
            return String.Empty;
        }

    }
}
