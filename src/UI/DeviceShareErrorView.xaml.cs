using System.Windows.Controls;

namespace JALLATIX.CU.DeviceShare
{
    /// <summary>
    /// Lists the entries a share request rejected (errorInfoGrid is filled by the caller).
    /// </summary>
    public partial class DeviceShareErrorView : UserControl
    {
        public DeviceShareErrorView()
        {
            InitializeComponent();
        }
    }
}
