using JALLATIX.CU.Common.UI;
using JALLATIX.CU.DeviceShare.ViewModel;

namespace JALLATIX.CU.DeviceShare.UI.DeviceShare
{
    /// <summary>
    /// Adds a device entry to the share catalogue (AddGroupViewModel).
    /// </summary>
    public partial class WinAddGroup : BaseWindow
    {
        public WinAddGroup(AddGroupViewModel model)
        {
            InitializeComponent();
            DataContext = model;
        }
    }
}
