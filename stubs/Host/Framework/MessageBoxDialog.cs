// Stand-in for the host client's message box helpers (JALLATIX.CU.Common and JALLATIX.EIVS.Framework).
using System;
using JALLATIX.CU.Common.Utils;
using JALLATIX.EIVS.CoreService.Exceptions;
using JALLATIX.EIVS.CoreService.Services;
using JALLATIX.EIVS.CoreService.Utils;

namespace JALLATIX.CU.Common.Utils
{
    // WPF message boxes while a WPF application runs; otherwise the text is only kept in LastMessage and a
    // question answers no.
    public static class MessageBoxDialog
    {
        public static string LastMessage { get; set; }

        public static void ShowMessage(string message, string title)
        {
            ShowMessage(message, title, false);
        }

        public static void ShowMessage(string message, string title, bool isWarning)
        {
            Show(message, title, isWarning ? "Warning" : "Information");
        }

        public static void ShowError(string message)
        {
            Show(message, ResourcesService.FindLanguageResource("Error"), "Error");
        }

        public static void ShowIVSException(IVSException ex, string title = null, object owner = null)
        {
            Show(ex.Message, title ?? ResourcesService.FindLanguageResource("Error"), "Error");
        }

        public static bool AskYesOrNoQuestion(string message, string title, object owner)
        {
            return Ask(message, title, false);
        }

        // questionKey: the language key of the question's caption; detail is shown under the message.
        public static bool AskConfirmOrCancelQuestionCanIgnore(string questionKey, string message, string detail = null)
        {
            string text = string.IsNullOrEmpty(detail) ? message : message + Environment.NewLine + detail;
            return Ask(text, ResourcesService.FindLanguageResource(questionKey), true);
        }

        private static void Show(string message, string title, string image)
        {
            LastMessage = message;
            if (WpfHost.IsRunning())
            {
                ShowBox(message, title, image);
            }
        }

        private static bool Ask(string message, string title, bool okCancel)
        {
            LastMessage = message;
            return WpfHost.IsRunning() && AskBox(message, title, okCancel);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ShowBox(string message, string title, string image)
        {
            System.Windows.MessageBox.Show(message, title, System.Windows.MessageBoxButton.OK,
                (System.Windows.MessageBoxImage)Enum.Parse(typeof(System.Windows.MessageBoxImage), image));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool AskBox(string message, string title, bool okCancel)
        {
            System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show(message, title,
                okCancel ? System.Windows.MessageBoxButton.OKCancel : System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
            return result == System.Windows.MessageBoxResult.OK || result == System.Windows.MessageBoxResult.Yes;
        }
    }
}

namespace JALLATIX.EIVS.Framework
{
    public static class MessageBoxHelper
    {
        // A warning window with the message above a detail view (e.g. an error list); needs a running WPF application.
        public static System.Windows.MessageBoxResult ShowIVSWarning(string message, string title, object detail)
        {
            MessageBoxDialog.LastMessage = message;
            System.Windows.Controls.Button ok = new System.Windows.Controls.Button { Content = "OK", IsDefault = true, IsCancel = true, Width = 80, Margin = new System.Windows.Thickness(8), HorizontalAlignment = System.Windows.HorizontalAlignment.Right };
            System.Windows.Controls.DockPanel panel = new System.Windows.Controls.DockPanel { Margin = new System.Windows.Thickness(8) };
            System.Windows.Controls.DockPanel.SetDock(ok, System.Windows.Controls.Dock.Bottom);
            panel.Children.Add(ok);
            System.Windows.Controls.TextBlock text = new System.Windows.Controls.TextBlock { Text = message, TextWrapping = System.Windows.TextWrapping.Wrap, Margin = new System.Windows.Thickness(0, 0, 0, 8) };
            System.Windows.Controls.DockPanel.SetDock(text, System.Windows.Controls.Dock.Top);
            panel.Children.Add(text);
            if (detail is System.Windows.UIElement)
            {
                panel.Children.Add((System.Windows.UIElement)detail);
            }
            System.Windows.Window window = new System.Windows.Window
            {
                Title = title ?? ResourcesService.FindLanguageResource("Warning"),
                Content = panel,
                Width = 600,
                Height = 400,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen
            };
            ok.Click += (s, e) => window.Close();
            window.ShowDialog();
            return System.Windows.MessageBoxResult.OK;
        }

        // key: the language key of the error text.
        public static void ShowError(string key)
        {
            MessageBoxDialog.ShowError(ResourcesService.FindLanguageResource(key));
        }
    }
}
