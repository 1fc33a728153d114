/*
 * Sets up a left-right master view with two navigation tabs, one for sharing devices outward and
 * one for cross-domain device subscription, each tied to the control type for its right-hand side.
 */
using JALLATIX.CU.Common;
using JALLATIX.CU.Common.UI;
using DevExpress.Xpf.Grid;
namespace JALLATIX.CU.DeviceShare.UI
{
    /// <summary> 设备共享主界面 </summary>
    public partial class CtrlDeviceShareMain : LeftRightMasterControl
    {
        /// <summary> 设备共享主界面 </summary>
        public CtrlDeviceShareMain()
        {
            // Loads this control's XAML markup.
            InitializeComponent();
        }

        /// <summary> 获取菜单 </summary>
        protected override void SetControls()
        {
            //向外共享
            var shareTo = new LeftRightNavigationInfo
            {
                TabName = "ShareToOutDomain",
                RightControlType = typeof(CtrlDeviceShareManagement)
            };
            // The tab carries a control type, not a control instance.
            AddNavigation(shareTo);

            //跨域设备订阅
            var subscribe = new LeftRightNavigationInfo
            {
                TabName = "SubscribeExDomainDevice",
                RightControlType = typeof(CtrlDirSubscribe)
            };
            AddNavigation(subscribe);
        }
    }
}
