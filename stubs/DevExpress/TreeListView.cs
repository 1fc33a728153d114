// Stand-in for DevExpress WPF's tree list (DevExpress.Xpf.Grid), a plain WPF TreeView whose rows are exposed as nodes, and the host's DXTreeListHelper.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Grid;

namespace DevExpress.Xpf.Grid
{
    public class TreeListView : TreeView
    {
        private static readonly Brush SelectedRowBrush = new SolidColorBrush(Color.FromRgb(0xCC, 0xE8, 0xFF));

        private readonly List<TreeViewItem> selectedRows = new List<TreeViewItem>();
        private bool isTogglingRow;

        public TreeListView()
        {
            // A click selects its row alone; Ctrl+click adds the row to or takes it out of the selection.
            AddHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(OnRowMouseDown));
            AddHandler(TreeViewItem.SelectedEvent, new RoutedEventHandler((s, e) => SetSelection((TreeViewItem)e.OriginalSource)));
            AddHandler(TreeViewItem.UnselectedEvent, new RoutedEventHandler((s, e) => SetSelection(null)));
        }

        // The data items of the selected rows that are still in the tree, in the order they were selected.
        public List<object> SelectedRows
        {
            get { return Dispatcher.CheckAccess() ? GetSelectedItems() : Dispatcher.Invoke(() => GetSelectedItems()); }
        }

        private List<object> GetSelectedItems()
        {
            List<object> items = new List<object>();
            foreach (TreeViewItem row in selectedRows)
            {
                ItemsControl owner = ItemsControlFromItemContainer(row);
                object item = owner == null ? DependencyProperty.UnsetValue : owner.ItemContainerGenerator.ItemFromContainer(row);
                if (item != DependencyProperty.UnsetValue)
                {
                    items.Add(item);
                }
            }
            return items;
        }

        private void OnRowMouseDown(object sender, MouseButtonEventArgs e)
        {
            DependencyObject source = e.OriginalSource as DependencyObject;
            while (source != null && !(source is TreeViewItem))
            {
                if (source is ToggleButton || source is TextBox)
                {
                    return;
                }
                source = VisualTreeHelper.GetParent(source);
            }
            TreeViewItem row = source as TreeViewItem;
            if (row == null)
            {
                return;
            }
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
            {
                SetSelection(row);
                return;
            }
            e.Handled = true;
            if (!selectedRows.Remove(row))
            {
                selectedRows.Add(row);
                row.Background = SelectedRowBrush;
            }
            else
            {
                row.ClearValue(BackgroundProperty);
                isTogglingRow = true;
                row.IsSelected = false;
                isTogglingRow = false;
            }
        }

        private void SetSelection(TreeViewItem row)
        {
            if (isTogglingRow)
            {
                return;
            }
            selectedRows.ForEach(p => p.ClearValue(BackgroundProperty));
            selectedRows.Clear();
            if (row != null)
            {
                selectedRows.Add(row);
                row.Background = SelectedRowBrush;
            }
        }

        // One node per root item.
        public IEnumerable<TreeListNode> Nodes
        {
            // The view models read the nodes on worker threads as well.
            get { return Dispatcher.CheckAccess() ? TreeListNode.Create(this) : Dispatcher.Invoke(() => TreeListNode.Create(this)); }
        }
    }

    // A row: once WPF has generated it, its TreeViewItem.
    public class TreeListNode
    {
        private readonly TreeViewItem _container;

        private TreeListNode(TreeViewItem container)
        {
            _container = container;
        }

        internal System.Windows.Threading.Dispatcher Dispatcher
        {
            get { return _container == null ? null : _container.Dispatcher; }
        }

        public IEnumerable<TreeListNode> Nodes
        {
            // A node whose row WPF has not generated wraps null and reports no child nodes in this
            // stub, unlike DevExpress, where a node exists for each loaded item whether or not its
            // row is shown.
            get { return _container == null ? Enumerable.Empty<TreeListNode>() : Create(_container); }
        }

        // The row's expander button (part "Expander" of the TreeViewItem template).
        public bool IsExpandButtonVisible
        {
            get
            {
                ToggleButton expander = Expander;
                return expander != null ? expander.Visibility == Visibility.Visible : _container != null && _container.HasItems;
            }
            set
            {
                ToggleButton expander = Expander;
                if (expander != null)
                {
                    expander.Visibility = value ? Visibility.Visible : Visibility.Hidden;
                }
            }
        }

        private ToggleButton Expander
        {
            get { return _container == null || _container.Template == null ? null : _container.Template.FindName("Expander", _container) as ToggleButton; }
        }

        internal static IEnumerable<TreeListNode> Create(ItemsControl owner)
        {
            return owner.Items.Cast<object>().Select(p => new TreeListNode(owner.ItemContainerGenerator.ContainerFromItem(p) as TreeViewItem)).ToList();
        }
    }
}

namespace JALLATIX.CU.Common.Utils
{
    public static class DXTreeListHelper
    {
        // Shows the expand button only on nodes that have children, for the node and its generated descendants.
        public static void ProcessNodeExpandButtonVisible(TreeListNode node)
        {
            if (node.Dispatcher != null && !node.Dispatcher.CheckAccess())
            {
                node.Dispatcher.Invoke(() => ProcessNodeExpandButtonVisible(node));
                return;
            }
            List<TreeListNode> children = node.Nodes.ToList();
            node.IsExpandButtonVisible = children.Count > 0;
            foreach (TreeListNode child in children)
            {
                ProcessNodeExpandButtonVisible(child);
            }
        }
    }
}
