/*
 * Desktop view wrapping the device-share main control: construction loads language resources and
 * builds the control, and Dispose asks the embedded editor's view model to clean up.
 */
using JALLATIX.EIVS.Framework.Gui.Interface;
using ICSharpCode.Core;
using JALLATIX.CU.DeviceShare.UI;
using JALLATIX.EIVS.CoreService.Services;
using System.Windows;
using JALLATIX.CU.Common.Utils;
using JALLATIX.CU.DeviceShare.ViewModel;

namespace JALLATIX.CU.DeviceShare
{
    public class DeviceShareViewContent : ViewContentBase
    {
        readonly object ctrl;

        public DeviceShareViewContent()
        {
            // The three language sets are merged before the control is constructed, so its text
            // resources are already loaded when it is created.
            ResourcesService.MergeLanguageByAddInNames("CUDeviceShare", false);
            ResourcesService.MergeLanguageByAddInNames("CUDeviceManagement", false);
            ResourcesService.MergeLanguageByAddInNames("CUCommon", false);
            ctrl = new CtrlDeviceShareMain();
            ViewName = "DeviceShareViewContent";
            TitleText = "DeviceShare";
        }

        public override object Control
        {
            get
            {
                return ctrl;
            }
        }

        public override void Dispose()
        {
            DeviceShareEditorViewModel i_oVM = ((CtrlDeviceShareMain)ctrl).GetChild<CtrlDeviceShareEditor>().DataContext as DeviceShareEditorViewModel;
            // The editor's DataContext may be another type or unset; the as cast then gives null
            // and cleanup is skipped.
            if (i_oVM != null)
            {
                i_oVM.CleanUp();
            }
        }

    }
}
