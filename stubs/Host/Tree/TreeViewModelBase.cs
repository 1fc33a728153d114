// Stand-in for the host client's JALLATIX.CU.Common library: the tree view-model bases (root items, batched updates, check states).
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using JALLATIX.EIVS.CoreService.Extensions;
using JALLATIX.EIVS.CoreService.Utils;

namespace JALLATIX.CU.Common.ViewModel
{
    public abstract class TreeViewModelBase : IVSViewModelBase
    {
        protected TreeViewModelBase()
        {
            RootDataSource = new ObservableCollectionAdv<TreeItemBase>();
        }

        public event EventHandler BeginDataUpdate;

        public event EventHandler EndDataUpdate;

        /// <summary>The items shown at the top of the tree.</summary>
        public ObservableCollectionAdv<TreeItemBase> RootDataSource
        {
            get { return Get(() => RootDataSource); }
            protected set { Set(() => RootDataSource, value); }
        }

        public abstract void LoadInfo();

        /// <summary>Runs a change of the tree between BeginDataUpdate and EndDataUpdate (on the UI thread when one runs).</summary>
        public void StartDataUpdate(Action action)
        {
            StartDataUpdate(action, false);
        }

        /// <summary>isAsync: with a UI running, the change is queued on the UI thread instead of waited for.</summary>
        public void StartDataUpdate(Action action, bool isAsync)
        {
            Action run = Wrap(action);
            if (WpfHost.IsRunning())
            {
                RunOnUi(run, isAsync);
            }
            else
            {
                run();
            }
        }

        public void StartDataUpdate(Action action, bool isAsync, DispatcherPriority priority)
        {
            if (!WpfHost.IsRunning())
            {
                StartDataUpdate(action, isAsync);
                return;
            }
            Dispatcher dispatcher = Application.Current.Dispatcher;
            Action run = Wrap(action);
            if (dispatcher.CheckAccess())
            {
                run();
            }
            else if (isAsync)
            {
                dispatcher.InvokeAsync(run, priority);
            }
            else
            {
                dispatcher.Invoke(run, priority);
            }
        }

        /// <summary>Sets the expand state of an item; expanding also expands its ancestors.</summary>
        public void ExpandNode(TreeItemBase item, bool isExpanded)
        {
            item.IsExpanded = isExpanded;
            for (TreeItemBase parent = item.Parent; isExpanded && parent != null; parent = parent.Parent)
            {
                parent.IsExpanded = true;
            }
        }

        private Action Wrap(Action action)
        {
            return () =>
            {
                EventHandler begin = BeginDataUpdate;
                if (begin != null)
                {
                    begin(this, EventArgs.Empty);
                }
                try
                {
                    action();
                }
                finally
                {
                    EventHandler end = EndDataUpdate;
                    if (end != null)
                    {
                        end(this, EventArgs.Empty);
                    }
                }
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RunOnUi(Action run, bool isAsync)
        {
            if (isAsync)
            {
                Application.Current.Dispatcher.CheckAndBeginInvoke(run);
            }
            else
            {
                Application.Current.Dispatcher.CheckAndInvoke(run);
            }
        }
    }
}

namespace JALLATIX.CU.Common.ViewModel.DeviceTree
{
    public abstract class DeviceTreeViewModelBase : TreeViewModelBase
    {
        /// <summary>True while a device tree reloads.</summary>
        public static bool IsRefreshing { get; protected set; }

        /// <summary>Gives every descendant of the item the check state.</summary>
        public static void SetChildrenCheck(TreeItemBase item, bool isChecked)
        {
            foreach (TreeItemBase child in item.Children)
            {
                child.IsChecked = isChecked;
                SetChildrenCheck(child, isChecked);
            }
        }

        /// <summary>Gives the item the check state, then each ancestor: true when all its children are, false when none is, null otherwise.</summary>
        public static void SetParentCheck(TreeItemBase item, bool? isChecked)
        {
            item.IsChecked = isChecked;
            for (TreeItemBase parent = item.Parent; parent != null; parent = parent.Parent)
            {
                bool all = parent.Children.All(p => p.IsChecked == true);
                bool none = parent.Children.All(p => p.IsChecked == false);
                parent.IsChecked = all ? true : none ? false : (bool?)null;
            }
        }
    }
}
