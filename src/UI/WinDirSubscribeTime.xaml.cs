using JALLATIX.CU.Common.UI;
using JALLATIX.CU.DeviceShare.ViewModel.DirSubscribe;

namespace JALLATIX.CU.DeviceShare.UI
{
    /// <summary>
    /// Validity period of a subscription; closes when the view model sets DialogResult.
    /// </summary>
    public partial class WinDirSubscribeTime : BaseWindow
    {
        public WinDirSubscribeTime(DirSubscribeTimeViewModel model)
        {
            InitializeComponent();
            DataContext = model;
        }
    }
}
