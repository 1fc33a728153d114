using JALLATIX.CU.Common.UI;
using JALLATIX.CU.DeviceShare.ViewModel.DeviceShare;

namespace JALLATIX.CU.DeviceShare.UI.DeviceShare
{
    /// <summary>
    /// Shows the diagnosis status and starts a stream-quality diagnosis (QualityDiagnoseViewModel).
    /// </summary>
    public partial class WinQualityDiagnose : BaseWindow
    {
        public WinQualityDiagnose(QualityDiagnoseViewModel model)
        {
            InitializeComponent();
            DataContext = model;
        }
    }
}
