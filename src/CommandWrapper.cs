/*
 * Menu command that, when run, opens a new device-share view on the desktop, so each run builds a
 * fresh view content and with it a new main control.
 */
using System.Windows.Input;
using ICSharpCode.Core;
using JALLATIX.EIVS.Framework;
using JALLATIX.EIVS.Framework.Gui.Interface;
using ICommand = ICSharpCode.Core.ICommand;
using System.Windows;

using JALLATIX.EIVS.Framework.Gui;
using JALLATIX.EIVS.CoreService.Services;
using JALLATIX.EIVS.CoreService.Exceptions;
using JALLATIX.EIVS.CoreService;

namespace JALLATIX.CU.DeviceShare
{
    public class CommandWrapper : AbstractCommand
    {
        public override void Run()
        {
            DesktopHelper.Desktop.ShowView(new DeviceShareViewContent());
        }
    }
}
