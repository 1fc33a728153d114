/*
 * Loads the add-in described by CUDeviceShare.addin beside the executable: the assembly named by
 * its first Import element and, from that assembly, the class named by its first MenuItem element,
 * created as an ICommand. A WPF application then runs the command at startup and exits when its
 * last window closes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;

namespace Host
{
    /// <summary>
    /// The host client's part: reads the add-in's registration, creates the command class it names and runs it.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var addIn = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "CUDeviceShare.addin"));
            string assemblyFile = addIn.Descendants("Import").First().Attribute("assembly").Value;
            string commandClass = addIn.Descendants("MenuItem").First().Attribute("class").Value;
            Assembly assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, assemblyFile));
            // Passing true makes a missing class throw here rather than reach CreateInstance as
            // null.
            var command = (ICSharpCode.Core.ICommand)Activator.CreateInstance(assembly.GetType(commandClass, true));

            var app = new Application { ShutdownMode = ShutdownMode.OnLastWindowClose };
            app.Startup += (sender, e) => command.Run();
            app.Run();
        }
    }
}
