// Stand-in for DevExpress WPF's tree list (DevExpress.Xpf.Grid), a plain WPF TreeView whose rows are exposed as nodes, and the host's DXTreeListHelper.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Grid;

namespace DevExpress.Xpf.Grid
{
    public class TreeListView : TreeView
    {
        // One node per root item.
        public IEnumerable<TreeListNode> Nodes
        {
            // The view models read the nodes on worker threads as well.
            get { return Dispatcher.CheckAccess() ? TreeListNode.Create(this) : Dispatcher.Invoke(() => TreeListNode.Create(this)); }
        }
    }

    // A row: its data item and, once WPF has generated it, its TreeViewItem.
    public class TreeListNode
    {
        private readonly TreeViewItem _container;

        private TreeListNode(object content, TreeViewItem container)
        {
            Content = content;
            _container = container;
        }

        public object Content { get; private set; }

        internal System.Windows.Threading.Dispatcher Dispatcher
        {
            get { return _container == null ? null : _container.Dispatcher; }
        }

        public IEnumerable<TreeListNode> Nodes
        {
            get { return _container == null ? Enumerable.Empty<TreeListNode>() : Create(_container); }
        }

        public bool IsExpanded
        {
            get { return _container != null && _container.IsExpanded; }
            set
            {
                if (_container != null)
                {
                    _container.IsExpanded = value;
                }
            }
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
            return owner.Items.Cast<object>().Select(p => new TreeListNode(p, owner.ItemContainerGenerator.ContainerFromItem(p) as TreeViewItem)).ToList();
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
