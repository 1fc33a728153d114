/*
 * Handles the share editor's device IDs and which device types the source tree shows.
 * Network-source changes rewrite one character of each device ID. The new ID is checked against
 * the shared helper's ID registry, which is updated on every change so that later uniqueness
 * checks stay correct. Auto-generate and clear act on the selected source rows and then on the
 * direct children of selected groups and domains. Showing or hiding alarm channels adds or removes
 * their tree items and data providers. Hidden providers are cached in hiddenProviders, so showing
 * the type again reuses them instead of reloading.
 */
namespace JALLATIX.CU.DeviceShare.ViewModel
{
    using JALLATIX.CU.Common.Utils;
    using JALLATIX.CU.Common.ViewModel;
    using JALLATIX.CU.Common.ViewModel.DeviceTree;
    using JALLATIX.CU.CommonBusiness.TreeView;
    using JALLATIX.CU.DeviceShareBusiness;
    using JALLATIX.CU.Entity.DTO;
    using JALLATIX.CU.Entity.Enums;
    using JALLATIX.EIVS.CoreService;
    using JALLATIX.EIVS.CoreService.Exceptions;
    using JALLATIX.EIVS.CoreService.Extensions;
    using JALLATIX.EIVS.CoreService.Utils;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows;

    public partial class DeviceShareEditorViewModel : TreeViewModelBase
    {
        /// <summary>
        /// Orders share-tree siblings: a non-device sorts before a device, and two items of the
        /// same kind compare by DisplayText in the current culture. If either item is not a
        /// ShareDevTreeItemViewModel, the result is 0 and the pair keeps no defined order.
        /// </summary>
        private int ShareItemCompare(TreeItemBase a, TreeItemBase b)
        {
            var aItem = a as ShareDevTreeItemViewModel;
            var bItem = b as ShareDevTreeItemViewModel;
            if (aItem == null || bItem == null)
            {
                return 0;
            }
            else 
            {
                // 非设备节点排序在前，设备排序在后。
                if ((aItem.Entity.IsDevice && bItem.Entity.IsDevice) || (!aItem.Entity.IsDevice && !bItem.Entity.IsDevice))
                {
                    return string.Compare(aItem.DisplayText, bItem.DisplayText, StringComparison.CurrentCulture);
                }
                else
                {
                    if(!aItem.Entity.IsDevice)
                    {
                        return -1;
                    }
                    else return 1;
                }
            }
        }

        private bool CanAddGroupInShare(object obj)
        {
            // Adding a group needs a focused share row to act as the target.
            return this.ShareFocusedRow != null;
        }

        private void SetNetworkSourceInShare(int sourceType)
        {
            if (!MessageBoxDialog.AskConfirmOrCancelQuestionCanIgnore("ModifyNetworkSourceInfoInShare", "ModifyNetworkSourceInfo".FindResource()))
            {
                return;
            }
            // The selection is captured here because the work below runs through
            // TaskDispatcher.Start.
            IEnumerable<ShareDevTreeItemViewModel> sourceRows = this.SelectedShareItems;
            IVSException exception = null;
            TaskDispatcher.Start(() =>
            {
                // Non-device items return their share children for the walk to descend into, and
                // devices return null as leaves. setItemCount is what RecursionAction returns, and
                // 0 is treated as nothing selected.
                int setItemCount = SystemUtils.RecursionAction(sourceRows, item =>
                {
                    if (!item.Entity.IsDevice)
                    {
                        return item.Children.OfType<ShareDevTreeItemViewModel>();
                    }
                    return null;
                },
                null,
                p =>
                {
                    // A later success keeps an earlier failure, so the last error reaches the
                    // message box.
                    exception = SetItemNetworkSourceInShare(p, sourceType) ?? exception;
                });
                if(exception != null)
                {
                    MessageBoxDialog.ShowIVSException(exception);
                }
                if (setItemCount == 0)
                {
                    MessageBoxDialog.ShowMessage("PleaseSelectInfo".FindResource(), "Hint");
                }
                else
                {
                    // Device IDs may have changed, so the visible share rows are asked to re-raise
                    // their DeviceID.
                    RaiseShareVisibleItems((p) => { p.RaiseDeviceID(); });
                }
            });
        }

        private void RaiseShareVisibleItems(Action<ShareDevTreeItemViewModel> action)
        {
            // The callback is supplied from outside this class; with none set, the refresh is
            // silently skipped.
            if (this.RaiseShareVisibleItemsAction != null)
            {
                this.RaiseShareVisibleItemsAction(action);
            }
        }

        /// <summary>
        /// Returns null when nothing changed or the change succeeded; otherwise it returns the
        /// IVSException from ModifySharedItemID. The caller keeps one error from the batch.
        /// </summary>
        private IVSException SetItemNetworkSourceInShare(ShareDevTreeItemViewModel shareItem, int sourceType)
        {
            var deviceID = shareItem.DeviceID;
            if (IsSameNetworkSource(deviceID, sourceType))
            {
                return null;
            }
            string value = GenerateDeviceIDOfSourceType(deviceID, sourceType);
            return ModifySharedItemID(shareItem, value, deviceID);
        }

        private void SetItemNetworkSource(TreeItemBase item, int sourceType)
        {
            // Only source items that implement IShareDevice carry an ID; other tree items are left
            // unchanged.
            var shareDev = item as IShareDevice;
            if (shareDev != null)
            {
                if (string.IsNullOrEmpty(shareDev.DeviceID))
                {
                    return;
                }
                // 已存在共享编码
                if (IsContainDeviceCode(item))
                {
                    return;
                }
                // The helper registry is updated after the new ID is chosen, removing the old ID
                // and adding the new one. Later uniqueness checks in GenerateDeviceIDOfSourceType
                // then see the item under its new ID.
                var oldDeviceID = shareDev.DeviceID;
                if (IsSameNetworkSource(oldDeviceID, sourceType))
                {
                    return;
                }
                var newDeviceID = GenerateDeviceIDOfSourceType(oldDeviceID, sourceType);
                shareDev.DeviceID = newDeviceID;
                this.helper.RemoveDeviceID(oldDeviceID);
                this.helper.AddDeviceID(newDeviceID);
            }
        }

        private bool IsSameNetworkSource(string deviceID, int sourceType)
        {
            // Compares the character at IndexOfNetworkSource with the digit for sourceType, so a
            // sourceType of 3 matches the character '3'. A null or empty ID never matches.
            return (!string.IsNullOrEmpty(deviceID) && deviceID[IndexOfNetworkSource] == ('0' + sourceType));
        }

        private string GenerateDeviceIDOfSourceType(string deviceID, int sourceType)
        {
            // 网络源编码: 前13位 + 网络源编码 + 后6位
            StringBuilder sb = new StringBuilder();
            // Insert code for prefix of device.
            for (int i = 0; i < IndexOfNetworkSource; i++)
            {
                // deviceID must hold at least WholeCodeLength characters, or the indexer throws.
                // For example, if IndexOfNetworkSource were 13 and WholeCodeLength 20, characters
                // 0–12 are copied here and characters 14–19 after the new digit.
                sb.Append(deviceID[i]);
            }
            // sourceType is appended as its decimal text, replacing the single source character.
            sb.Append(sourceType);
            for (int i = IndexOfNetworkSource + 1; i < WholeCodeLength; i++)
            {
                sb.Append(deviceID[i]);
            }
            var setDeviceID = sb.ToString();
            // 如果已经存在该编码，则重新生成DeviceID后六位随机数
            while (helper.CheckDeviceIDExisted(setDeviceID))
            {
                // On a collision, LastRandomCount characters right after the source digit are
                // replaced by a fresh random number. The loop ends only when the helper reports
                // the ID unused.
                sb.Remove(IndexOfNetworkSource + 1, LastRandomCount);
                var random = Utils.GetRandomNum(LastRandomCount);
                sb.Append(random);
                setDeviceID = sb.ToString();
            }
            return setDeviceID;
        }

        private void SetNetworkSource(int sourceType)
        {
            // The selection is read before the confirmation dialog, and the whole subtree under
            // each selected row is visited. Items that already have a share code are skipped
            // inside SetItemNetworkSource.
            var sourceRows = this.GetSourceSelectedRows();
            if (!MessageBoxDialog.AskConfirmOrCancelQuestionCanIgnore("ModifyNetworkSourceInfo", "IfExistedModifyOtherCode".FindResource(), "NotModifyHaveShared".FindResource()))
            {
                return;
            }
            // 遍历
            SystemUtils.RecursionAction(sourceRows,
                item => item.Children,
                null,
                p =>
            {
                SetItemNetworkSource(p, sourceType);
            });
            // 刷新
            NotifyPropertyChanged(() => this.DeviceCodeShareItemsDict);
        }

        private void FollowDeviceID()
        {
        }

        private void AutoGenerateChildren()
        {
            // Selected rows are coded first. Then only the direct children of selected groups and
            // domains are coded, not deeper descendants.
            AutoGenerate();
            var rows = this.GetSourceSelectedRows();
            rows.OfType<DeviceGroupItem>().ForEach(p =>
            {
                helper.AutoGenerateItemsCode(p.Children.ToList());
            });
            rows.OfType<DomainTreeItem>().ForEach(p =>
            {
                helper.AutoGenerateItemsCode(p.Children.ToList());
            });
            if (this.RaiseSourceVisibleItemsAction != null)
            {
                // The visible source rows re-raise DeviceID so the new codes show.
                this.RaiseSourceVisibleItemsAction((p) => { p.RaiseDeviceID(); });
            }
        }

        /// <summary>
        /// These callbacks are set from outside this class to refresh the visible rows of each
        /// tree; every caller here checks them for null.
        /// </summary>
        public Action<Action<IShareDevice>> RaiseSourceVisibleItemsAction { get; set; }

        public Action<Action<ShareDevTreeItemViewModel>> RaiseShareVisibleItemsAction { get; set; }

        public Action RaiseShareItemsCheckedAction { get; set; }

        private void AutoGenerate()
        {
            var sourceRows = this.GetSourceSelectedRows();
            // The helper assigns codes to the selected source rows, and then the dictionary
            // binding is refreshed.
            helper.AutoGenerateItemsCode(sourceRows);
            NotifyPropertyChanged(() => this.DeviceCodeShareItemsDict);
        }

        private void ClearChildrenDeviceID()
        {
            // Selected rows are cleared first, then the direct children of selected groups and
            // domains. In both cases only items without an existing share code are cleared.
            ClearDeviceID();
            var sourceRows = this.GetSourceSelectedRows();
            // 清空所有子节点共享ID
            sourceRows.OfType<DeviceGroupItem>().ForEach(p =>
            {
                p.Children.OfType<IShareDevice>().Where(d => !IsContainDeviceCode(d as TreeItemBase)).ForEach(d =>
                {
                    // The ID is removed from the registry before it is blanked, because
                    // RemoveDeviceID needs the old value.
                    helper.RemoveDeviceID(d.DeviceID);
                    d.DeviceID = string.Empty;
                });
            });
            sourceRows.OfType<DomainTreeItem>().ForEach(p =>
            {
                p.Children.OfType<IShareDevice>().Where(d => !IsContainDeviceCode(d as TreeItemBase)).ForEach(d =>
                {
                    helper.RemoveDeviceID(d.DeviceID);
                    d.DeviceID = string.Empty;
                });
            });

            if (this.RaiseSourceVisibleItemsAction != null)
            {
                this.RaiseSourceVisibleItemsAction((p) => { p.RaiseDeviceID(); });
            }
        }

        private void ClearDeviceID()
        {
            // Items whose ID is already in use by a share are excluded, so clearing never breaks
            // an existing share.
            IEnumerable<IShareDevice> sourceRows = this.GetSourceSelectedRows().OfType<IShareDevice>()
                .Where(p => !IsContainDeviceCode(p as TreeItemBase));
            sourceRows.ForEach(p =>
            {
                helper.RemoveDeviceID(p.DeviceID);
                p.DeviceID = string.Empty;
            });
            NotifyPropertyChanged(() => this.DeviceCodeShareItemsDict);
        }

        private bool CanShowDeviceType(DevEnum devType)
        {
            // Returns false only when devType is the one type still shown. For example, with
            // camera on and both alarm types off, Camera returns false, so at least one type stays
            // visible. A type that is currently hidden always returns true.
            switch (devType)
            {
                case DevEnum.Camera:
                    return (this.IsShowCamera && (this.IsShowAlarmIn || this.IsShowAlarmOut) || !this.IsShowCamera);
                case DevEnum.Alarmin:
                    return (this.IsShowAlarmIn && (this.IsShowCamera || this.IsShowAlarmOut) || !this.IsShowAlarmIn);
                case DevEnum.Alarmout:
                    return (this.IsShowAlarmOut && (this.IsShowCamera || this.IsShowAlarmIn) || !this.IsShowAlarmOut);
                default:
                    return true;
            }
        }

        private void ShowDeviceType(DevEnum devType)
        {
            // A lazily loaded tree is rebuilt from the full type list instead of being changed per
            // type.
            if (this.SourceTree.IsLazyLoad)
            {
                this.SourceTree.IVSDeviceTypeList = GetIVSDeviceTypeList();
                SourceTreeRefresh();
                return;
            }
            switch (devType)
            {
                case DevEnum.Camera:
                    ShowCamera(IsShowCamera);
                    break;
                case DevEnum.Alarmin:
                    ShowAlarmDevice(this.IsShowAlarmIn, ChannelTypeEnum.AlarmIn, IVSDeviceType.AlarmCollector);
                    break;
                case DevEnum.Alarmout:
                    ShowAlarmDevice(this.IsShowAlarmOut, ChannelTypeEnum.AlarmOut, IVSDeviceType.AlarmOut);
                    break;
                default:
                    break;
            }
        }

        private List<IVSDeviceType> GetIVSDeviceTypeList()
        {
            // The list follows the display flags in the order camera, alarm collector, alarm out,
            // and is empty when all three are off.
            var result = new List<IVSDeviceType>();
            if (IsShowCamera) 
            {
                result.Add(IVSDeviceType.CameraBean);
            }
            if(IsShowAlarmIn)
            {
                result.Add(IVSDeviceType.AlarmCollector);
            }
            if (IsShowAlarmOut)
            {
                result.Add(IVSDeviceType.AlarmOut);
            }
            return result;
        }

        private void ShowAlarmDevice(bool isShowAlarm, ChannelTypeEnum channelType, IVSDeviceType deviceType)
        {
            if (isShowAlarm)
            {
                IsLoading = true;// 显示加载窗口
                // Data is loaded only when no provider exists for this type, cached or live. The
                // load runs on a background task and shows errors through the UI dispatcher.
                if(!hiddenProviders.ContainsKey(deviceType) && !SourceTree.DataProviders.ContainsKey(deviceType))
                {
                    DeviceTreeBusiness.LoadAlarmDevDataSource(false);// 创建最后一层设备
                    Task.Factory.StartNew(() => {
                        try
                        {
                            DeviceTreeDataProvider provider = SourceTree.AddData(deviceType);// 遍历加载报警设备树数据
                            // The provider is cached so that a later show can reinsert its items
                            // without loading again.
                            hiddenProviders[deviceType] = provider;
                            SourceTree.ShowEmptyGroups = true;
                            ShowShares(deviceType);// 关联我要共享中相应的设备树节点
                        }
                        catch (IVSException ex)
                        {
                            LogService.Error(ex);
                            Application.Current.Dispatcher.CheckAndInvoke(() =>
                            {
                                MessageBoxDialog.ShowIVSException(ex);
                            });
                        }
                        // IsLoading is reset after the try/catch, so it clears whether or not the
                        // load failed.
                        IsLoading = false;
                    });
                }
                else
                {
                    // Alarm items of this channel type are grouped by parent so each parent gets
                    // one ordered insert using SourceOrderComparer.
                    var alarmDevices = hiddenProviders[deviceType]
                        .Items.OfType<AlarmDevItemViewModel>()
                        .Where(p => p.Entity.ChannelType == channelType)
                        .GroupBy(p => p.Parent, p => p).ToList();// 即将显示的报警设备集合
                    SourceTree.StartDataUpdate(() => {
                        alarmDevices.ForEach(p =>
                        {
                            p.Key.Children.AddRangeByOrder(p, SourceOrderComparer);// 将被隐藏的报警设备加载到树中
                        });
                    });
                    // The cached provider is re-attached to the tree after its items are put back.
                    SourceTree.AddProvider(hiddenProviders[deviceType]);// 重新添加报警设备数据源
                    ShowShares(deviceType);// 关联我要共享中相应的设备树节点
                    IsLoading = false;
                }
            }
            else
            {
                DeviceTreeDataProvider provider;
                // The cached provider is preferred; otherwise the live provider is taken from the
                // tree.
                if (hiddenProviders.ContainsKey(deviceType))
                {
                    provider = hiddenProviders[deviceType];
                }
                else
                {
                    provider = SourceTree.GetProvider(deviceType);
                }
                var alarmDevices = provider.Items.OfType<AlarmDevItemViewModel>()
                    .Where(p => p.Entity.ChannelType == channelType).GroupBy(p => p.Parent, p => p)
                    .ToList();
                SourceTree.StartDataUpdate(() => {
                    alarmDevices.ForEach(p =>
                    {
                        p.Key.Children.RemoveList(p);// 将报警设备从树中隐藏
                    });
                });
                // The provider is detached after its items are removed, but it stays in
                // hiddenProviders if it was cached.
                SourceTree.RemoveDataprovider(provider);
            }
            // This runs after both branches. On a first load it does not wait for the background
            // task.
            HideAlarmShares(deviceType);// 不管何时都要做与我要共享相关联的隐藏动作
        }

        /// <summary>
        /// 在我要共享窗口调整设备树种的报警设备的显示项目，或我要共享主设备树调整对报警设备的筛选条件时，右侧相应的被添加的节点也需要隐藏起来
        /// </summary>
        private void HideAlarmShares(IVSDeviceType deviceType)
        {
            // Any type other than AlarmCollector maps to Alarmout.
            DevEnum devType = (deviceType == IVSDeviceType.AlarmCollector) ? DevEnum.Alarmin : DevEnum.Alarmout;
            // Shared items of that type are grouped by parent. Items with no parent sit under
            // SelectedExDomainItem and are removed from there.
            var alarmDevices = SharedItemList.Where(p => p.Entity.DeviceType == devType)
                .GroupBy(p => p.Parent, p => p)
                .ToList();
            StartDataUpdate(() => { 
                    alarmDevices.ForEach(p =>
                    {
                        (p.Key != null ? p.Key.Children : this.SelectedExDomainItem.Children).RemoveList(p);// 将报警设备从树中隐藏
                        // 去掉被遮挡住的选中状态
                        p.ForEach(share => {
                            // Removed items are unchecked so that hidden rows cannot stay in the
                            // checked selection.
                            share.IsChecked = false;
                        });
                    });
            });
        }
    }
}
