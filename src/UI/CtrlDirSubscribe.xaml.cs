/*
 * Shows the catalogues that external domains share here through a DirSubscribeViewModel, whose
 * shared-in tree loads once on the first Loaded event. The view model gets the rows to act on from
 * GetSelectedRows and learns the tree's selection from the SelectedItemChanged handler. A node's
 * children are loaded the first time it is expanded.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.CU.Common.ViewModel.DeviceTree;
using JALLATIX.CU.DeviceShare.ViewModel;
using JALLATIX.EIVS.CoreService.Utils;

namespace JALLATIX.CU.DeviceShare.UI
{
    /// <summary>
    /// The catalogues that external domains share here, with their subscription status and validity period.
    /// </summary>
    public partial class CtrlDirSubscribe : UserControl
    {
        private readonly DirSubscribeViewModel viewModel;
        /// <summary>
        /// Items whose Expanded event has been handled; each one triggers a load at most once while
        /// this control lives.
        /// </summary>
        private readonly HashSet<TreeItemBase> expandedItems = new HashSet<TreeItemBase>();

        public CtrlDirSubscribe()
        {
            InitializeComponent();
            viewModel = new DirSubscribeViewModel();
            viewModel.GetSourceSelectedRows = GetSelectedRows;
            DataContext = viewModel;
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoaded;
            viewModel.ShareInTree.LoadInfo();
        }

        /// <summary>The checked rows and the selected one (a tree selects one row only).</summary>
        private List<TreeItemBase> GetSelectedRows()
        {
            List<TreeItemBase> rows = new List<TreeItemBase>();
            if (viewModel.RootDataSource != null)
            {
                SystemUtils.RecursionAction(viewModel.RootDataSource, p => p.Children, null, p =>
                {
                    // Only exactly true counts, so partly checked (null) rows are left out.
                    if (p.IsChecked == true)
                    {
                        rows.Add(p);
                    }
                });
            }
            TreeItemBase selected = viewModel.ShareInTree.TreeViewSelectItem;
            // The selected row comes last unless it is already checked: with A and B checked and C
            // selected the result is A, B, C; with A selected it is A, B.
            if (selected != null && !rows.Contains(selected))
            {
                rows.Add(selected);
            }
            return rows;
        }

        private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            viewModel.ShareInTree.TreeViewSelectItem = e.NewValue as TreeItemBase;
        }

        private void OnExpanded(object sender, RoutedEventArgs e)
        {
            TreeItemBase item = ((FrameworkElement)e.OriginalSource).DataContext as TreeItemBase;
            if (item == null || !expandedItems.Add(item))
            {
                return;
            }
            if (item is ExDomainTreeItemViewModel)
            {
                viewModel.NodeExpand((ExDomainTreeItemViewModel)item);
            }
            else if (item is ShareDevTreeItemViewModel && !((ShareDevTreeItemViewModel)item).isLoadedTreeNode)
            {
                // A share node that the view model has already marked as loaded is not requested
                // again.
                viewModel.NodeExpand((ShareDevTreeItemViewModel)item);
            }
        }

        private void OnEditSubscribe(object sender, RoutedEventArgs e)
        {
            viewModel.EditSubscribe();
        }
    }
}
