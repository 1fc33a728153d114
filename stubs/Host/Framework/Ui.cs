// Stand-in for the host client's UI framework (JALLATIX.CU.Common.UI, JALLATIX.EIVS.Framework.Gui): windows, tab host, view contents.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.EIVS.CoreService.Extensions;
using JALLATIX.EIVS.CoreService.Services;
using JALLATIX.EIVS.Framework.Gui.Interface;

namespace JALLATIX.CU.Common.UI
{
    // Registers itself on a DialogViewModelBase DataContext and closes when the DataContext's DialogResult is set.
    public class BaseWindow : Window
    {
        public BaseWindow()
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is INotifyPropertyChanged)
            {
                ((INotifyPropertyChanged)e.OldValue).PropertyChanged -= OnViewModelPropertyChanged;
            }
            if (e.NewValue is DialogViewModelBase)
            {
                ((DialogViewModelBase)e.NewValue).View = this;
            }
            if (e.NewValue is INotifyPropertyChanged)
            {
                ((INotifyPropertyChanged)e.NewValue).PropertyChanged += OnViewModelPropertyChanged;
            }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyInfo property = sender.GetType().GetProperty("DialogResult");
            bool? result = e.PropertyName == "DialogResult" && property != null ? property.GetValue(sender) as bool? : null;
            if (result.HasValue)
            {
                Dispatcher.CheckAndInvoke(() => CloseWith(result.Value));
            }
        }

        private void CloseWith(bool result)
        {
            try
            {
                DialogResult = result;
            }
            catch (InvalidOperationException)
            {
                // Not shown with ShowDialog: a plain close.
                Close();
            }
        }
    }

    public class LeftRightNavigationInfo
    {
        public string TabName { get; set; }

        public Type RightControlType { get; set; }
    }

    // Tabs on the left; the selected tab's page, created from its RightControlType on first selection and kept, on the right.
    public abstract class LeftRightMasterControl : UserControl
    {
        private readonly TabControl _tabs = new TabControl { TabStripPlacement = Dock.Left };

        public LeftRightMasterControl()
        {
            Content = _tabs;
            _tabs.SelectionChanged += (s, e) =>
            {
                if (e.OriginalSource == _tabs)
                {
                    ShowPage(_tabs.SelectedItem as TabItem);
                }
            };
            SetControls();
            _tabs.SelectedIndex = _tabs.Items.Count > 0 ? 0 : -1;
            ShowPage(_tabs.SelectedItem as TabItem);
        }

        // Adds the tabs (AddNavigation); called from the constructor.
        protected abstract void SetControls();

        protected void AddNavigation(LeftRightNavigationInfo info)
        {
            _tabs.Items.Add(new TabItem { Header = ResourcesService.FindLanguageResource(info.TabName), Tag = info });
        }

        private static void ShowPage(TabItem tab)
        {
            if (tab != null && tab.Content == null)
            {
                tab.Content = Activator.CreateInstance(((LeftRightNavigationInfo)tab.Tag).RightControlType);
            }
        }
    }

    public static class LoadingUtils
    {
        // Covers the grid with a "Loading" layer while action runs on a worker thread; the layer goes when it ends.
        public static Task ShowLoadingAdornerAuto(Grid grid, Action action)
        {
            Border layer = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(96, 128, 128, 128)),
                Child = new TextBlock { Text = ResourcesService.FindLanguageResource("Loading"), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center }
            };
            Grid.SetRowSpan(layer, Math.Max(1, grid.RowDefinitions.Count));
            Grid.SetColumnSpan(layer, Math.Max(1, grid.ColumnDefinitions.Count));
            grid.Children.Add(layer);
            return Task.Run(action).ContinueWith(t => grid.Dispatcher.CheckAndInvoke(() => grid.Children.Remove(layer)));
        }
    }
}

namespace JALLATIX.CU.Common.Utils
{
    public static class ControlExtensions
    {
        // The first descendant of type T in the logical tree (breadth first), or null.
        public static T GetChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            Queue<DependencyObject> queue = new Queue<DependencyObject>(LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>());
            while (queue.Count > 0)
            {
                DependencyObject current = queue.Dequeue();
                if (current is T)
                {
                    return (T)current;
                }
                foreach (DependencyObject child in LogicalTreeHelper.GetChildren(current).OfType<DependencyObject>())
                {
                    queue.Enqueue(child);
                }
            }
            return null;
        }
    }
}

namespace JALLATIX.EIVS.Framework.Gui.Interface
{
    public abstract class ViewContentBase : IDisposable
    {
        public abstract object Control { get; }

        public string ViewName { get; set; }

        // Language key of the window title.
        public string TitleText { get; set; }

        public abstract void Dispose();
    }
}

namespace JALLATIX.EIVS.Framework.Gui
{
    public class DesktopHelper
    {
        public static DesktopHelper Desktop { get; } = new DesktopHelper();

        // A window titled by the view showing its control; the view is disposed when the window closes.
        public void ShowView(ViewContentBase view)
        {
            Window window = new Window
            {
                Title = ResourcesService.FindLanguageResource(view.TitleText),
                Content = view.Control,
                Width = 1200,
                Height = 800,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            window.Closed += (s, e) => view.Dispose();
            window.Show();
        }
    }
}
