using JALLATIX.CU.Common.UI;
using JALLATIX.CU.DeviceShare.ViewModel;
using JALLATIX.CU.DeviceShare.ViewModel.DeviceShare;

namespace JALLATIX.CU.DeviceShare.UI.DeviceShare
{
    /// <summary>
    /// Imports device IDs from a CSV file; the editor sets ViewModel.ExecuteImportFunc before showing it.
    /// </summary>
    public partial class WinImportDevice : BaseWindow
    {
        internal ImportDeviceViewModel ViewModel { get; private set; }

        public WinImportDevice(DeviceShareHelper helper)
        {
            InitializeComponent();
            ViewModel = new ImportDeviceViewModel(helper);
            DataContext = ViewModel;
        }
    }
}
