/*
 * Code-behind for a window where the user picks external domains. The constructor makes a
 * ShareToOtherViewModel from the given domain item and sets it as DataContext. It then hands that
 * view model a callback that reads the list box's current selection, so the view model pulls the
 * chosen items from the view when it needs them. ExDomainItems reads and writes straight through
 * to the view model.
 */
using System.Collections.Generic;
using System.Linq;
using JALLATIX.CU.Common.UI;
using JALLATIX.CU.Common.ViewModel.DeviceTree;
using JALLATIX.CU.DeviceShare.ViewModel;

namespace JALLATIX.CU.DeviceShare.UI
{
    /// <summary>
    /// WinShareToOther.xaml 的交互逻辑
    /// </summary>
    public partial class WinShareToOther : BaseWindow
    {
        public List<ExDomainTreeItemViewModel> ExDomainItems
        {
            get
            {
                return this.ViewModel.ExDomainItems;
            }
            set
            {
                this.ViewModel.ExDomainItems = value;
            }
        }

        private ShareToOtherViewModel ViewModel
        {
            get
            {
                // Returns null when DataContext is anything other than a ShareToOtherViewModel.
                return DataContext as ShareToOtherViewModel;
            }
        }

        public List<ExDomainTreeItemViewModel> SelectedExDomains
        {
            get
            {
                return ExDomainListBox.SelectedItems.OfType<ExDomainTreeItemViewModel>().ToList();
            }
        }

        public WinShareToOther(ExDomainTreeItemViewModel selectedExDomainItem)
        {
            InitializeComponent();
            DataContext = new ShareToOtherViewModel(selectedExDomainItem);
            // This must come after DataContext is assigned, because ViewModel reads it; the lambda
            // queries the list box again on every call instead of keeping a snapshot.
            this.ViewModel.GetSelectedItems = () =>
            {
                return SelectedExDomains;
            };
        }
    }
}
