/*
 * Shows or hides camera and alarm device items in the editor's source tree, together with the
 * matching shared items. ShowShares re-inserts shared items of one type under their parents.
 * ShowCamera either re-adds or removes cameras and their shares. It reuses a provider parked in
 * hiddenProviders, or loads one on a background task when the source tree has none. HideCameraData
 * parks the source tree's camera provider and detaches it, and ShowCameraData re-attaches a parked
 * provider after re-inserting items. HideExpandNodeData strips device children of one type from an
 * expanded node.
 */
namespace JALLATIX.CU.DeviceShare.ViewModel
{
    using JALLATIX.CU.Common.Utils;
    using JALLATIX.CU.Common.ViewModel;
    using JALLATIX.CU.Common.ViewModel.DeviceTree;
    using JALLATIX.CU.Entity.DTO;
    using JALLATIX.CU.Entity.Enums;
    using JALLATIX.EIVS.CoreService;
    using JALLATIX.EIVS.CoreService.Exceptions;
    using JALLATIX.EIVS.CoreService.Extensions;
    using JALLATIX.EIVS.CoreService.Utils;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;

    public partial class DeviceShareEditorViewModel : TreeViewModelBase
    {
        /// <summary>
        /// Re-adds the shared items whose entity type matches deviceType, grouped by parent; a
        /// group whose parent is null goes under SelectedExDomainItem instead.
        /// </summary>
        private void ShowShares(IVSDeviceType deviceType)
        {
            if (SharedItemList == null)
            {
                return;
            }
            var devType = this.GetDevEnum(deviceType);
            var alarmDevices = SharedItemList.Where(p => p.Entity.DeviceType == devType).GroupBy(p => p.Parent, p => p).ToList();
            // All groups are inserted in order by OrderComparer inside one StartDataUpdate call
            // rather than one call per group.
            this.StartDataUpdate(() => alarmDevices.ForEach(p =>
            {
                if (p.Key != null)
                {
                    p.Key.Children.AddRangeByOrder(p, OrderComparer);
                }
                else
                {
                    this.SelectedExDomainItem.Children.AddRangeByOrder(p, OrderComparer);
                }
            }),
            true);
        }

        /// <summary>
        /// Maps the three handled device types; any other value yields INVALID, which
        /// HideExpandNodeData treats as nothing to do.
        /// </summary>
        private DevEnum GetDevEnum(IVSDeviceType deviceType)
        {
            switch (deviceType)
            {
                case IVSDeviceType.AlarmInput:
                    return DevEnum.AlarmInput;
                case IVSDeviceType.AlarmOut:
                    return DevEnum.AlarmOut;
                case IVSDeviceType.CAMERA:
                    return DevEnum.IPCCAMERA;
            }

            return DevEnum.INVALID;
        }

        private void ShowCamera(bool showCamera)
        {
            if (this.SharedItemList == null)
            {
                return;
            }

            var deviceType = IVSDeviceType.CAMERA;
            // The camera shares are collected before branching, so the show and hide paths act on
            // the same set of shares.
            var cameraShares = this.SharedItemList.Where(p => p.Entity.DeviceType == DevEnum.IPCCAMERA).GroupBy(p => p.Parent, p => p).ToList();
            List<IGrouping<TreeItemBase, CameraTreeItemViewModel>> videos;
            if (showCamera)
            {
                DeviceTreeDataProvider provider;
                // A provider that HideCameraData detached earlier is kept here, so showing again
                // reuses its items instead of loading the data a second time.
                if (this.hiddenProviders.ContainsKey(deviceType))
                {
                    provider = this.hiddenProviders[deviceType];
                }
                else
                {
                    provider = this.SourceTree.GetProvider(deviceType);
                    // With no provider anywhere, the camera data is loaded on a background task.
                    // IsLoading is reset after the catch block, so it returns to false whether or
                    // not AddData throws an IVSException. The return stops the synchronous path
                    // below from running without a provider.
                    if (provider == null)
                    {
                        this.IsLoading = true;
                        Task.Factory.StartNew(() =>
                            {
                                try
                                {
                                    var newProvider = this.SourceTree.AddData(deviceType);
                                    // Storing the new provider here makes ShowCameraData find it
                                    // and attach it to SourceTree through AddProvider.
                                    this.hiddenProviders[deviceType] = newProvider;
                                    this.SourceTree.ShowEmptyGroups = true;
                                    videos = newProvider.Items.OfType<CameraTreeItemViewModel>().GroupBy(p => p.Parent, p => p).ToList();
                                    this.ShowCameraData(videos, cameraShares, deviceType);
                                }
                                catch (IVSException ex)
                                {
                                    LogService.Error(ex);
                                    // The error dialog is raised through the application
                                    // dispatcher because this code runs on a background task.
                                    Application.Current.Dispatcher.CheckAndInvoke(() => MessageBoxDialog.ShowIVSException(ex));
                                }

                                this.IsLoading = false;
                            });
                        return;
                    }
                }

                videos = provider.Items.OfType<CameraTreeItemViewModel>().GroupBy(p => p.Parent, p => p).ToList();
                this.ShowCameraData(videos, cameraShares, deviceType);
            }
            else
            {
                // The hide path looks up the provider in the same order as the show path: the
                // parked one first, then the source tree's.
                DeviceTreeDataProvider provider;
                if (this.hiddenProviders.ContainsKey(deviceType))
                {
                    provider = this.hiddenProviders[deviceType];
                }
                else
                {
                    provider = this.SourceTree.GetProvider(deviceType);
                }
                videos = provider.Items.OfType<CameraTreeItemViewModel>().GroupBy(p => p.Parent, p => p).ToList();
                this.HideCameraData(videos, cameraShares, deviceType);
            }
        }

        /// <summary>
        /// Removes the camera or alarm items found among the expanded item's children, each group
        /// from its own parent's child list; alarm items are split by channel direction, Input for
        /// AlarmInput and Output for AlarmOut.
        /// </summary>
        public void HideExpandNodeData(IVSDeviceType deviceType, TreeItemBase item)
        {
            var deviceTypeEnum = this.GetDevEnum(deviceType);
            // Device types outside the three mapped ones leave the tree unchanged.
            if (deviceTypeEnum == DevEnum.INVALID)
            {
                return;
            }

            if (deviceType == IVSDeviceType.CAMERA)
            {
                var hideDevices = item.Children.OfType<CameraTreeItemViewModel>().GroupBy(p => p.Parent, p => p).ToList();
                this.SourceTree.StartDataUpdate(
                    () => hideDevices.ForEach(
                        p => p.Key.Children.RemoveList(p)),

                    true);
                return;
            }

            if (deviceType == IVSDeviceType.AlarmInput)
            {
                var hideDevices = item.Children.OfType<AlarmDevItemViewModel>().Where(p => p.Entity.ChannelType == ChannelTypeEnum.Input).GroupBy(p => p.Parent, p => p).ToList();
                this.SourceTree.StartDataUpdate(
                    () => hideDevices.ForEach(
                        p => p.Key.Children.RemoveList(p)),

                    true);
                return;
            }

            if (deviceType == IVSDeviceType.AlarmOut)
            {
                var hideDevices = item.Children.OfType<AlarmDevItemViewModel>().Where(p => p.Entity.ChannelType == ChannelTypeEnum.Output).GroupBy(p => p.Parent, p => p).ToList();
                this.SourceTree.StartDataUpdate(
                    () => hideDevices.ForEach(
                        p => p.Key.Children.RemoveList(p)),

                    true);
            }
        }

        private void HideCameraData(List<IGrouping<TreeItemBase, CameraTreeItemViewModel>> videos, List<IGrouping<TreeItemBase, ShareDevTreeItemViewModel>> cameraShares, IVSDeviceType deviceType)
        {
            // Parks the source tree's provider for this type. If there is none, the key is
            // removed, so a later ShowCamera does not read a null entry and falls back to
            // GetProvider.
            this.hiddenProviders[deviceType] = this.SourceTree.DataProviders.Values.FirstOrDefault(p => p.DeviceType == deviceType);
            if (this.hiddenProviders[deviceType] == null)
            {
                this.hiddenProviders.Remove(deviceType);
            }
            else
            {
                // Detaching the provider from SourceTree is what keeps it out of the tree until
                // ShowCameraData adds it back.
                this.SourceTree.RemoveDataprovider(this.hiddenProviders[deviceType]);
            }

            this.SourceTree.StartDataUpdate(
                () => videos.ForEach(
                    p => p.Key.Children.RemoveList(p)), 
                    true);

            // Each share group is removed from its parent, or from SelectedExDomainItem when it
            // has no parent, and every removed share is unchecked.
            this.StartDataUpdate(
                () => cameraShares.ForEach(
                    p =>
                        {
                            (p.Key != null ? p.Key.Children : this.SelectedExDomainItem.Children).RemoveList(p);
                            p.ForEach(share => share.IsChecked = false);
                        }),

                true);
        }

        private void ShowCameraData(List<IGrouping<TreeItemBase, CameraTreeItemViewModel>> videos, List<IGrouping<TreeItemBase, ShareDevTreeItemViewModel>> cameraShares, IVSDeviceType deviceType)
        {
            // Source tree items are re-inserted with SourceOrderComparer, while shares use
            // OrderComparer, so each tree keeps its own sort order.
            this.SourceTree.StartDataUpdate(
                () => videos.ForEach(
                    p => p.Key.Children.AddRangeByOrder(p, this.SourceOrderComparer)),

                true);
            this.StartDataUpdate(
                () => cameraShares.ForEach(
                    p => (p.Key != null ? p.Key.Children : this.SelectedExDomainItem.Children).AddRangeByOrder(p, OrderComparer)),

                true);
            // Re-attaches a provider parked by HideCameraData or loaded on the background task; a
            // provider found only through GetProvider is not added again.
            if (this.hiddenProviders.ContainsKey(deviceType))
            {
                this.SourceTree.AddProvider(this.hiddenProviders[deviceType]);
            }
        }

        /// <summary>
        /// Sharing to another domain is allowed only when there are at least two external domain
        /// items; with a null list or a count of 1 it returns false.
        /// </summary>
        private bool CanShareToOther(object obj)
        {
            return this.ExDomainItems != null && this.ExDomainItems.Count > 1;
        }

        /// <summary>
        /// Read-only access to the _cancelHook field.
        /// </summary>
        public CancelableHook CancelHook
        { get { return _cancelHook; } }
    }
}
