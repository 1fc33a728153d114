/*
 * Hosts the local device tree and the share tree for a DeviceShareEditorViewModel, which reaches
 * both trees only through the delegates set in the constructor: selected rows, selecting an item,
 * visiting every item and creating dialogs. The view model loads its data on the first Loaded
 * event. After that the handlers pass it the share tree's focused row, load a share node's
 * children on its first expansion, zoom to the matching item in the other tree on double-click and
 * commit device ID edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using JALLATIX.CU.Common.Utils;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.CU.Common.ViewModel.DeviceTree;
using JALLATIX.CU.DeviceShare.UI.DeviceShare;
using JALLATIX.CU.DeviceShare.ViewModel;
using JALLATIX.CU.DeviceShare.ViewModel.DeviceShare;
using JALLATIX.EIVS.CoreService.Extensions;
using JALLATIX.EIVS.CoreService.Utils;

namespace JALLATIX.CU.DeviceShare.UI
{
    /// <summary>
    /// The local device tree (left) and the catalogue shared to the selected external domain (right).
    /// </summary>
    public partial class CtrlDeviceShareEditor : UserControl
    {
        private readonly DeviceShareEditorViewModel viewModel;
        /// <summary>
        /// While this is null, GetShareSelectedRow hands the view model an empty list.
        /// </summary>
        private TreeItemBase shareSelected;

        public CtrlDeviceShareEditor()
        {
            InitializeComponent();
            viewModel = new DeviceShareEditorViewModel
            {
                CtrlDeviceShareEditor = this,
                GetSourceSelectedRows = () => sourceView.SelectedRows.OfType<TreeItemBase>().ToList(),
                GetShareSelectedRows = () => shareView.SelectedRows.OfType<TreeItemBase>().ToList(),
                GetShareSelectedRow = () => ToList(shareSelected),
                ZoomToItemInSourceTree = item => OnUi(() => SelectItem(sourceView, item)),
                ZoomToItemInShareTree = item => OnUi(() => SelectItem(shareView, item)),
                RaiseSourceVisibleItemsAction = action => OnUi(() => AllItems(viewModel.SourceTree.RootDataSource).OfType<IShareDevice>().ToList().ForEach(action)),
                RaiseShareVisibleItemsAction = action => OnUi(() => AllItems(viewModel.RootDataSource).OfType<ShareDevTreeItemViewModel>().ToList().ForEach(action)),
                GetDialogAction = CreateDialog
            };
            // Only the first item is selected, since a tree selects one row; a null or empty list
            // clears the current selection instead.
            viewModel.SelectSourceItems = items => OnUi(() => SelectItem(sourceView, items == null ? null : items.FirstOrDefault()));
            DataContext = viewModel;
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires again whenever the control re-enters the visual tree, so the handler
            // removes itself and the data loads only once.
            Loaded -= OnLoaded;
            viewModel.LoadInfo();
        }

        private static List<TreeItemBase> ToList(TreeItemBase item)
        {
            return item == null ? new List<TreeItemBase>() : new List<TreeItemBase> { item };
        }

        private static List<TreeItemBase> AllItems(IEnumerable<TreeItemBase> roots)
        {
            List<TreeItemBase> items = new List<TreeItemBase>();
            // The walk follows the view models' Children rather than generated rows, so the visit
            // delegates reach items whether or not their rows are expanded.
            SystemUtils.RecursionAction(roots, p => p.Children, null, items.Add);
            return items;
        }

        private void OnUi(Action action)
        {
            // On the UI thread the action runs at once; from any other thread BeginInvoke only
            // queues it, so a delegate called off the UI thread returns before its work is done.
            if (Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Dispatcher.BeginInvoke(action);
            }
        }

        /// <summary>Expands the item's ancestors and selects it; null clears the selection.</summary>
        private static void SelectItem(TreeView tree, TreeItemBase item)
        {
            // With a null item the current selection's container is looked up, so that it can be
            // deselected; an item with no reachable container changes nothing.
            TreeViewItem container = FindContainer(tree, item ?? tree.SelectedItem as TreeItemBase);
            if (container != null)
            {
                container.IsSelected = item != null;
                container.BringIntoView();
            }
        }

        /// <summary>
        /// Builds the path from the root through Parent, then walks down it, expanding each row it
        /// finds so the next level gets generated: for A &gt; B &gt; C it finds A, expands A and
        /// finds B, expands B and finds C, and returns C's row without expanding it.
        /// </summary>
        private static TreeViewItem FindContainer(TreeView tree, TreeItemBase item)
        {
            List<TreeItemBase> path = new List<TreeItemBase>();
            for (TreeItemBase p = item; p != null; p = p.Parent)
            {
                path.Insert(0, p);
            }
            ItemsControl parent = tree;
            TreeViewItem container = null;
            foreach (TreeItemBase p in path)
            {
                if (container != null)
                {
                    container.SetCurrentValue(TreeViewItem.IsExpandedProperty, true);
                }
                // Rows under a just-expanded item are generated only during layout, so without
                // UpdateLayout ContainerFromItem would return null for them.
                parent.UpdateLayout();
                TreeViewItem next = parent.ItemContainerGenerator.ContainerFromItem(p) as TreeViewItem;
                // Once part of the path is found, a missing row below it gives null; a missing
                // top-level row is skipped and the search stays at the top level.
                if (next == null && container != null)
                {
                    return null;
                }
                if (next != null)
                {
                    container = next;
                    parent = next;
                }
            }
            return container;
        }

        private void OnShareSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            shareSelected = e.NewValue as TreeItemBase;
            // Without a selected row the external domain's root row is the target, as after loading.
            viewModel.ShareFocusedRow = shareSelected ?? viewModel.SelectedExDomainItem;
        }

        private void OnShareExpanded(object sender, RoutedEventArgs e)
        {
            ShareDevTreeItemViewModel item = ((FrameworkElement)e.OriginalSource).DataContext as ShareDevTreeItemViewModel;
            if (item != null && !item.isLoadedTreeNode)
            {
                // The flag is set before NodeExpand, so collapsing and expanding the row again
                // does not request its children a second time.
                item.isLoadedTreeNode = true;
                viewModel.NodeExpand(item);
            }
        }

        private void OnSourceRowMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                viewModel.ZoomToShareItem(((FrameworkElement)sender).DataContext as TreeItemBase);
                e.Handled = true;
            }
        }

        private void OnShareRowMouseDown(object sender, MouseButtonEventArgs e)
        {
            ShareDevTreeItemViewModel item = ((FrameworkElement)sender).DataContext as ShareDevTreeItemViewModel;
            if (e.ClickCount == 2 && item != null)
            {
                viewModel.ZoomToSourceItem(item);
                e.Handled = true;
            }
        }

        private void OnDeviceIDLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            CommitDeviceID((TextBox)sender);
        }

        private void OnDeviceIDKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                CommitDeviceID((TextBox)sender);
            }
        }

        /// <summary>
        /// A catalogue entry's ID is saved to the server; a source item's ID is refused when another item holds it.
        /// </summary>
        private void CommitDeviceID(TextBox box)
        {
            IShareDevice item = box.DataContext as IShareDevice;
            BindingExpression binding = box.GetBindingExpression(TextBox.TextProperty);
            // The old ID is taken before either binding update below and is passed to the view
            // model together with the new one.
            string oldValue = item == null ? null : item.DeviceID;
            string newValue = box.Text;
            // A null old ID counts as empty, so leaving the box empty on an item that has no ID
            // commits nothing.
            if (item == null || binding == null || newValue == (oldValue ?? string.Empty))
            {
                return;
            }
            // A box tagged "Share" belongs to the catalogue tree; its ID is saved without the
            // duplicate check that source IDs get.
            if ((string)box.Tag == "Share")
            {
                binding.UpdateSource();
                viewModel.ModifyDeviceID(item, newValue, oldValue);
            }
            else if (viewModel.CheckDeviceIDExisted(newValue))
            {
                // UpdateTarget copies the bound value back over the refused text before the
                // message is shown.
                binding.UpdateTarget();
                MessageBoxDialog.ShowMessage("DEV_VALIDATE_ID_EXISTED".FindResource(), "Hint".FindResource());
            }
            else
            {
                binding.UpdateSource();
                viewModel.ModifySourceDeviceID(item, newValue, oldValue);
            }
        }

        private void OnSearch(object sender, RoutedEventArgs e)
        {
            if (viewModel.SourceSearchText != null)
            {
                viewModel.SearchSourceTree();
            }
        }

        private void OnQualityDiagnose(object sender, RoutedEventArgs e)
        {
            if (CreateDialog(typeof(QualityDiagnoseViewModel).FullName).ShowDialog() == true)
            {
                viewModel.StartCheckDiagnoseResult();
            }
        }

        /// <summary>The view model of a dialog of the given type, with its window created.</summary>
        private DialogViewModelBase CreateDialog(string typeName)
        {
            Window owner = Window.GetWindow(this);
            if (typeName == typeof(AddGroupViewModel).FullName)
            {
                AddGroupViewModel model = new AddGroupViewModel();
                if (viewModel.SelectedExDomainItem != null)
                {
                    // The new entry takes the selected external domain's protocol type; with no
                    // domain selected, the model keeps its own default.
                    model.ProtocolType = viewModel.SelectedExDomainItem.Entity.ProtocolType;
                }
                new WinAddGroup(model) { Owner = owner };
                return model;
            }
            if (typeName == typeof(QualityDiagnoseViewModel).FullName)
            {
                QualityDiagnoseViewModel model = new QualityDiagnoseViewModel();
                new WinQualityDiagnose(model) { Owner = owner };
                return model;
            }
            return null;
        }
    }
}
