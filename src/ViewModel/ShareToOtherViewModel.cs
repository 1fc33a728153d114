/*
 * Backs a dialog for sharing with other external domains. The tip text names the selected domain.
 * OK's availability comes from a selection callback that is assigned from outside. Each command
 * only sets DialogResult, to true or false.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.CU.Common.Utils;
using System;
using JALLATIX.CU.Common.ViewModel.DeviceTree;
using JALLATIX.EIVS.CoreService.Extensions;

namespace JALLATIX.CU.DeviceShare.ViewModel
{

    public class ShareToOtherViewModel : IVSViewModelBase
    {
        public string ShareToOtherExDomainsTip { get; set; }
        public List<ExDomainTreeItemViewModel> ExDomainItems { get; set; }
        public List<ExDomainTreeItemViewModel> SelectedExDomains { get; set; }
        /// <summary>
        /// CanOK calls this on every query and keeps its result in SelectedExDomains.
        /// </summary>
        public Func<List<ExDomainTreeItemViewModel>> GetSelectedItems { get; set; } 

        public ICommand OKCommand { get; set; }

        public ICommand CancelCommand { get; set; }

        public bool? DialogResult
        {
            get { return Get(() => DialogResult); }
            set { Set(() => DialogResult, value); }
        }

        public ShareToOtherViewModel(ExDomainTreeItemViewModel selectedExDomainItem)
        {
            OKCommand = new DelegateCommand(OK, CanOK);
            CancelCommand = new DelegateCommand(Cancel, null);
            // The resource string is used as a format string, with the selected domain's
            // DisplayText as its first argument.
            ShareToOtherExDomainsTip = string.Format("ShareToOtherExDomains".FindResource(), selectedExDomainItem.DisplayText);
        }

        private void Cancel()
        {
            DialogResult = false;
        }

        private bool CanOK(object obj)
        {
            // With no callback assigned, OK stays enabled and SelectedExDomains keeps its previous
            // value.
            if (GetSelectedItems == null)
            {
                return true;
            }
            SelectedExDomains = GetSelectedItems();
            // A null or empty selection, for example an empty list, disables OK.
            return SelectedExDomains != null && SelectedExDomains.Count > 0; 
        }

        private void OK()
        {
            DialogResult = true;
        }
    }
}
