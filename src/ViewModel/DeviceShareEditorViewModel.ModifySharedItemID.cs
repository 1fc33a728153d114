/*
 * Changes a shared item's device ID on a background task and then, through the application
 * Dispatcher, refreshes the item and the share dictionary binding, clears the loading flag and
 * shows any exception the change returned.
 */
using System.Windows;
using JALLATIX.CU.Common.Utils;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.EIVS.CoreService.Exceptions;
using JALLATIX.EIVS.CoreService.Extensions;
using JALLATIX.EIVS.Framework.Threading;

namespace JALLATIX.CU.DeviceShare.ViewModel
{
    public partial class DeviceShareEditorViewModel : TreeViewModelBase
    {
        private void ModifySharedItemID(ShareDevTreeItemViewModel shareItem, string deviceID, object oldValue)
        {
            // Set before the task starts, so the busy state shows while the change runs; it is
            // cleared only in the Dispatcher callback.
            IsLoading = true;
            ZTask.Run(() =>
            {
                IVSException ex = ModifySharedItemID(shareItem, deviceID, oldValue.ToString());
                Application.Current.Dispatcher.CheckAndInvoke(() =>
                {
                    shareItem.RaiseDeviceID();
                    NotifyPropertyChanged(() => DeviceCodeShareItemsDict);
                    IsLoading = false;
                    if (ex != null)
                    {
                        MessageBoxDialog.ShowIVSException(ex, null, null);
                    }
                });
            });
        }
    }
}
