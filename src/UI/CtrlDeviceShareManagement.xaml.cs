using System.Windows.Controls;

namespace JALLATIX.CU.DeviceShare.UI
{
    /// <summary>
    /// Page of the ShareToOutDomain tab: holds the share editor.
    /// </summary>
    public partial class CtrlDeviceShareManagement : UserControl
    {
        public CtrlDeviceShareManagement()
        {
            InitializeComponent();
        }
    }
}
