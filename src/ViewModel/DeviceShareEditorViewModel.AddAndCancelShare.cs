/*
 * Moves devices and groups between the local source tree and the share tree of the selected
 * external domain. AddToShare checks the source selection, builds a DevShareParamEntity from the
 * first selected domain or group node, and runs ShareSelectedItems on a background task.
 * CancelShare turns the selected share rows into a cancel list for SaveShareCataLog, refreshes the
 * source tree and shows any per-item errors in a result dialog. Both paths set IsLoading before
 * their work starts; on CancelShare's success path it is cleared later, in
 * SourceTree_DeviceTreeLoaded. The source tree's begin and end update events are passed on to
 * optional callbacks.
 */
using DevExpress.Xpf.Grid;
using JALLATIX.CU.CommonBusiness.Device;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.CU.Common.ViewModel.DeviceTree;
using JALLATIX.CU.CommonBusiness.Config;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.CU.Common.UI;
using JALLATIX.CU.Common;
using JALLATIX.CU.Entity.Enums;
using Microsoft.Win32;
using JALLATIX.CU.Common.Utils;
using System.Threading.Tasks;
using JALLATIX.CU.CommonBusiness;
using JALLATIX.EIVS.CoreService.Services;
using JALLATIX.EIVS.CoreService.Extensions;
using JALLATIX.EIVS.CoreService;
using JALLATIX.CU.DeviceShare.UI.DeviceShare;
using JALLATIX.EIVS.CoreService.Exceptions;
using JALLATIX.CU.Entity;

namespace JALLATIX.CU.DeviceShare.ViewModel
{
    public partial class DeviceShareEditorViewModel : TreeViewModelBase
    {
        /*----------------Methods----------------*/
        #region method

        private void CancelShare()
        {
            // Busy state is set before the selection is read, so the early return below has to
            // clear it again.
            this.IsLoading = true;

            List<TreeItemBase> shareSelectedItems = this.GetShareSelectedRows();
            // Only a null result stops here; an empty list carries on and sends an empty cancel
            // list.
            if (shareSelectedItems == null)
            {
                this.IsLoading = false;
                return;
            }
            // Only ShareDevTreeItemViewModel rows go into the cancel list; the external-domain
            // root row is handled on its own below.
            List<ShareDevTreeItemViewModel> deleteItems = new List<ShareDevTreeItemViewModel>();
            foreach (var selectedItem in shareSelectedItems)
            {
                ShareDevTreeItemViewModel sharetreeItem = selectedItem as ShareDevTreeItemViewModel;
                if (sharetreeItem != null)
                    deleteItems.Add(sharetreeItem);
            }

            // Rows whose entity is not a device are groups; their count decides whether a GroupID
            // is sent.
            var selectedGroupItems = deleteItems.Where(p => p.Entity.IsDevice == false).ToHashSet();

            DevShareParamEntity devShareParam = new DevShareParamEntity();
            devShareParam.DomainCode = this.SelectedExDomainItem.Entity.ExDomainCode;
            devShareParam.IsExDomain = true;
            devShareParam.DevType = this.GetShareDevType();
            devShareParam.ShareOffLineDev = this.IsShareOffLineDev;
            List<ShareDevEntity> cancelList = new List<ShareDevEntity>();
            // If the external-domain root is among the selection, the whole domain is cancelled as
            // one Regional entry keyed by the domain code, and all other selected rows are
            // ignored.
            var selectedDomainTree = shareSelectedItems.FirstOrDefault(p => p is ExDomainTreeItemViewModel);
            if (selectedDomainTree != null)
            {
                devShareParam.GroupID = "0";
                cancelList.Add(new ShareDevEntity { DeviceID = devShareParam.DomainCode, DeviceType = DevEnum.Regional });
            }
            else
            {
                // GroupID is set only when exactly one group row is selected; with none, or with
                // two or more, the parameter's default is kept.
                if (selectedGroupItems.Count() == 1)
                {
                    devShareParam.GroupID = selectedGroupItems.ElementAt(0).Entity.OriginDevCode;
                }
                // Keyed by DeviceID, so selecting the same device twice sends only one cancel
                // entry.
                cancelList = deleteItems.Select(p => new ShareDevEntity
                {
                    OriginDevCode = p.Entity.OriginDevCode,
                    DeviceID = p.Entity.DeviceID,
                    ParentID = p.Entity.ParentID,
                    DeviceType = p.Entity.DeviceType
                }).Distinct(p => p.DeviceID).ToList();
            }
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // The empty first list means nothing is added; every entry in cancelList is a
                    // removal.
                    var errorList = this.deviceShareBusiness.SaveShareCataLog(this.SelectedExDomainItem.Entity.ExDomainCode, new List<ShareDevEntity>(), cancelList, devShareParam);
                    if (errorList.Count > 0)
                    {
                        // Each error is matched to a selected row by code. The row's display text
                        // is copied into the error, and the row is then removed so that a repeated
                        // code matches the next row.
                        errorList.ForEach(p =>
                        {
                            // 找到对于项
                            int selectedIndex = deleteItems.FindIndex(x => x.Code == p.DeviceCode);
                            if (selectedIndex >= 0 && selectedIndex < deleteItems.Count)
                            {
                                p.DeviceName = deleteItems[selectedIndex].DisplayText;
                                deleteItems.RemoveAt(selectedIndex);
                            }
                        });
                    }
                    // The refresh is requested only after the names have been copied from the row
                    // view models.
                    this.SourceTreeRefresh();
                    if (errorList.Count > 0)
                    {
                        errorList.ForEach(p =>
                        {
                            // The localized text for the error code is used as a format string,
                            // with the code itself as argument {0}.
                            p.DevErrorCodeDes = string.Format(ResourcesService.FindLanguageResource(p.DevErrorCode), p.DevErrorCode);
                        });
                        // The dialog is shown on the UI thread because this code runs on a worker
                        // task.
                        Application.Current.Dispatcher.CheckAndInvoke(() =>
                        {
                            WinDeviceShareResult winResult = new WinDeviceShareResult(this.SelectedExDomainItem.Entity, errorList, SharingSourceItems);
                            winResult.ShowDialog();
                        });

                    }
                    // Hiding runs after the refresh was requested, so the devices still shared are
                    // filtered out of the view.
                    if (IsShowOnlyShared)
                    {
                        HideSharedDevices();
                    }
                }
                catch (IVSException ex)
                {
                    // Only IVSException is caught; here IsLoading is reset directly before the
                    // message is shown.
                    LogService.Error(ex);
                    this.IsLoading = false;
                    MessageBoxDialog.ShowIVSException(ex);
                }
            });
        }

        /// <summary>
        /// Runs when the source tree finishes loading. It clears the busy state, raises a change
        /// for DeviceCodeShareItemsDict, and removes the selected domain from the source tree.
        /// </summary>
        private void SourceTree_DeviceTreeLoaded(object sender, EventArgs e)
        {
            this.IsLoading = false;
            NotifyPropertyChanged(() => this.DeviceCodeShareItemsDict);
            this.RemoveSelectedDomainInSource();
            // Device IDs are reset and the helper's unshared IDs cleared only after a refresh; the
            // flag is then cleared in every case.
            if (IsRefreshing)
            {
                SetSourceTreeDeviceID(true);
                helper.ClearUnsharedIDs();
            }
            IsRefreshing = false;
        }

        private void SourceTree_EndDataUpdate(object sender, EventArgs e)
        {
            // With no callback set, the begin and end update events do nothing.
            if (SourceEndAction != null)
            {
                this.SourceEndAction.Invoke();
            }
        }

        private void SourceTree_BeginDataUpdate(object sender, EventArgs e)
        {
            if (SourceBeginAction != null)
            {
                this.SourceBeginAction.Invoke();
            }
        }

        private bool CanAddToShare(object obj)
        {
            // The add command is enabled as soon as one source row is selected.
            return GetSourceSelectedRows().Count >= 1;
        }

        private void AddToShare()
        {
            List<TreeItemBase> sourceSelectedTreeItems = GetSourceSelectedRows();
            // Work starts only if at least one selected item is not already contained, as judged
            // by IsContainDeviceCode.
            if (sourceSelectedTreeItems != null && sourceSelectedTreeItems.Any(p => !IsContainDeviceCode(p)))
            {
                // 判断是否选择在两个节点上
                if (CheckIfSelectInTwoParent(sourceSelectedTreeItems))
                {
                    // Shows a hint and returns when the selection spans more than one parent.
                    MessageBoxDialog.ShowMessage("HaveToSelectItemInOneGroup".FindResource(), "Hint");
                    return;
                }
                DevShareParamEntity devShareParam = new DevShareParamEntity();
                devShareParam.DevType = this.GetShareDevType();
                devShareParam.ShareOffLineDev = this.IsShareOffLineDev;
                // The first domain or group node found in the selection supplies DomainCode and
                // GroupID. A domain gives GroupID "0", a group gives its own GroupID, and a
                // selection of only devices leaves both as empty strings.
                var selectedItem = sourceSelectedTreeItems.FirstOrDefault(p => p is DomainTreeItem || p is DeviceGroupItem);
                if (selectedItem != null)
                {
                    if (selectedItem is DomainTreeItem)//选中是逻辑域节点
                    {
                        DomainTreeItem domainItem = selectedItem as DomainTreeItem;
                        devShareParam.IsExDomain = domainItem.Entity.IsExDomain;
                        devShareParam.DomainCode = domainItem.Entity.DomainCode;
                        devShareParam.GroupID = "0";
                    }
                    else if (selectedItem is DeviceGroupItem)//选中是设备组节点
                    {
                        DeviceGroupItem groupItem = selectedItem as DeviceGroupItem;
                        devShareParam.IsExDomain = groupItem.Entity.IsExDomain;
                        devShareParam.DomainCode = groupItem.Entity.DomainCode;
                        devShareParam.GroupID = groupItem.Entity.GroupID;
                    }
                }
                else
                {
                    devShareParam.DomainCode = string.Empty;
                    devShareParam.GroupID = string.Empty;
                }

                // Without a focused share row nothing is shared. A focused device targets its
                // parent and its siblings' collection; a focused group, or any other row type, is
                // itself the target.
                if (ShareFocusedRow != null)
                {
                    TreeItemBase parent = null;
                    ObservableCollectionAdv<TreeItemBase> collection = null;
                    ShareDevTreeItemViewModel treeItem = ShareFocusedRow as ShareDevTreeItemViewModel;
                    if (treeItem != null)
                    {
                        if (treeItem.Entity.IsDevice)
                        {
                            parent = this.ShareFocusedRow.Parent;
                            collection = this.ShareFocusedRow.Parent.Children;
                        }
                        else
                        {
                            parent = this.ShareFocusedRow;
                            collection = this.ShareFocusedRow.Children;
                        }
                    }
                    else
                    {
                        parent = this.ShareFocusedRow;
                        collection = this.ShareFocusedRow.Children;
                    }
                    // 父节点
                    ShareDevTreeItemViewModel parentDevTree = parent as ShareDevTreeItemViewModel;
                    // The subgroup check runs only when the target is a ShareDevTreeItemViewModel,
                    // and it compares against that row's Code.
                    if (parentDevTree != null)
                    {
                        foreach (var sourceItem in sourceSelectedTreeItems)
                        {
                            if (CheckIfShareToSubGroup(sourceItem, parentDevTree.Code))
                            {
                                MessageBoxDialog.ShowMessage("NotSupportShareToSubGroup".FindResource(), "Hint");
                                return;
                            }
                        }
                    }
                    IsLoading = true;
                    // The share, the optional hiding and the reload of share info run in order on
                    // one background task. IsLoading is cleared only if all three complete.
                    Task.Factory.StartNew(() =>
                    {
                        ShareSelectedItems(sourceSelectedTreeItems, parent, collection, devShareParam);
                        if (IsShowOnlyShared)
                        {
                            HideSharedDevices();
                        }
                        this.LoadShareInfo(SelectedExDomainItem);
                        IsLoading = false;
                    });
                }
            }
        }

        private bool CheckIfShareToSubGroup(TreeItemBase groupItem, string shareGroupId)
        {
            if (groupItem == null)
                return false;
            // The key copies the share tree's code format: "0#" plus the domain code for a domain,
            // and the GroupCode for a group.
            string key = string.Empty;
            if (groupItem is DomainTreeItem)
            {
                DomainTreeItem domainGroupItem = groupItem as DomainTreeItem;
                key = "0#" + domainGroupItem.Entity.DomainCode;
            }
            else if (groupItem is DeviceGroupItem)
            {
                key = (groupItem as DeviceGroupItem).Entity.GroupCode;
            }
            if (key == shareGroupId)
                return true;
            if (groupItem.Children != null)
            {
                // Searches depth first and returns true at the first match. For example, target
                // code G2 with selected group G1 whose child is G2 gives true.
                foreach (var item in groupItem.Children)
                {
                    if (CheckIfShareToSubGroup(item, shareGroupId))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 递归处理域节点
        /// </summary>
        private void ProcessShareDomain(GroupTreeItemBase groupItem, List<DevShareResultEntity> errorList)
        {
            if (groupItem == null)
                return;
            // A list created here stays local, so a caller that passes null never sees the
            // collected errors.
            if (errorList == null)
                errorList = new List<DevShareResultEntity>();
            DevShareParamEntity devShareParam = new DevShareParamEntity();
            devShareParam.DevType = this.GetShareDevType();
            ShareDevEntity shareObj = null;
            if (groupItem is DomainTreeItem)//选中是逻辑域节点
            {
                DomainTreeItem domainItem = groupItem as DomainTreeItem;
                devShareParam.IsExDomain = domainItem.Entity.IsExDomain;
                devShareParam.DomainCode = domainItem.Entity.DomainCode;
                devShareParam.GroupID = "0";
                // Each domain is saved as a Regional entry whose OriginDevCode follows the same
                // "0#" format used in CheckIfShareToSubGroup.
                shareObj = new ShareDevEntity()
                {
                     DeviceType = DevEnum.Regional,
                      OriginDevCode = string.Format("{0}#{1}", "0", domainItem.Entity.DomainCode),
                       ParentID = string.Empty,
                        Name = domainItem.Entity.DomainName,
                        DeviceID = string.Empty,
                        ParentGroupID = GetParentGroupID(groupItem)
                };
            }
            else if (groupItem is DeviceGroupItem)//选中是设备组节点
            {
                DeviceGroupItem deviceGroupItem = groupItem as DeviceGroupItem;
                devShareParam.IsExDomain = deviceGroupItem.Entity.IsExDomain;
                devShareParam.DomainCode = deviceGroupItem.Entity.DomainCode;
                devShareParam.GroupID = deviceGroupItem.Entity.GroupID;
                shareObj = new ShareDevEntity()
                {
                    DeviceType = DevEnum.Regional,
                     OriginDevCode = deviceGroupItem.Entity.GroupCode,
                      ParentID = string.Empty,
                       Name = deviceGroupItem.Entity.GroupName,
                       DeviceID = string.Empty,
                        ParentGroupID = GetParentGroupID(groupItem)
                };
            }
            // Each node is saved in its own call with a single add entry. The returned errors are
            // appended, so they build up across the recursion.
            List<DevShareResultEntity> list = this.deviceShareBusiness.SaveShareCataLog(this.SelectedExDomainItem.Entity.ExDomainCode, new List<ShareDevEntity>() { shareObj}, new List<ShareDevEntity>(), devShareParam);
            if (list != null)
            {
                errorList.AddRange(list);
            }
            if (groupItem.Children != null)
            {
                foreach (var item in groupItem.Children)
                {
                    // Domain children are always visited. A group child is visited only when it is
                    // an external-domain group sitting directly under a domain node, so deeper
                    // groups are not saved here.
                    if (item is DomainTreeItem)
                    {
                        ProcessShareDomain(item as DomainTreeItem, errorList);
                    }
                    else if (item is DeviceGroupItem)
                    {
                        DeviceGroupItem childGroup = item as DeviceGroupItem;
                        if (childGroup != null && childGroup.Entity.IsExDomain && childGroup.Parent is DomainTreeItem)
                        {
                            ProcessShareDomain(childGroup, errorList);
                        }
                    }
                }
            }
        }

        private string GetShareDevType()
        {
            // The attribute names of the shown device types are joined with commas and no spaces.
            // Two types give "name1,name2", and no types give an empty string.
            return string.Join(",", (from p in this.ShowDevTypes select p.GetAttributeName()).ToArray());
        }

        /// <summary>
        /// 判断是否选择在两个节点上
        /// </summary>
        private static bool CheckIfSelectInTwoParent(List<TreeItemBase> sourceSelectedTreeItems)
        {
            // Starts from a null parent, so items whose Parent is null do not add to the count.
            TreeItemBase selectedParent = null;
            int parentCount = 0;
            foreach (var item in sourceSelectedTreeItems)
            {
                // Counts changes of parent while walking the list. For parents P, P, Q the count
                // becomes 1 at the first P and 2 at Q, giving true. If all items have the same
                // parent, the count stays at 1 and the result is false.
                if (item.Parent != selectedParent)
                {
                    parentCount++;
                    if (parentCount > 1)
                        break;
                    selectedParent = item.Parent;
                }
            }
            return parentCount > 1;
        }
        #endregion method
    }
}
