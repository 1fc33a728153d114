/*
 * View model for a dialog that picks a start and end time. OK accepts only when StartTime is not
 * after EndTime, setting the bindable DialogResult to true, and Cancel sets it to false.
 */
using System;
using System.Windows.Input;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.CU.Common.Utils;
using JALLATIX.EIVS.CoreService.Extensions;

namespace JALLATIX.CU.DeviceShare.ViewModel.DirSubscribe
{
    public class DirSubscribeTimeViewModel : IVSViewModelBase
    {
        public bool? DialogResult
        {
            get
            {
                return Get(() => DialogResult);
            }
            set
            {
                Set(() => DialogResult, value);
            }
        }

        /// <summary>
        /// Each get creates a new DelegateCommand instance; the same holds for CancelCommand.
        /// </summary>
        public ICommand OKCommand
        {
            get
            {
                return new DelegateCommand(ButtonOK);
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return new DelegateCommand(ButtonCancel);
            }
        }

        public DateTime StartTime
        {
            get
            {
                return Get(() => StartTime);
            }
            set
            {
                Set(() => StartTime, value);
            }
        }

        public DateTime EndTime
        {
            get
            {
                return Get(() => EndTime);
            }
            set
            {
                Set(() => EndTime, value);
            }
        }

        private void ButtonOK()
        {
            // Equal times pass: a start and end both at 10:00 is accepted, while a start of 10:01
            // with an end of 10:00 shows the hint and leaves DialogResult as it was.
            if (StartTime > EndTime)
            {
                //开始时间不可以大于结束时间
                MessageBoxDialog.ShowMessage("StartTimeLessEndTime".FindResource(), "Hint".FindResource());
                return;
            }
            DialogResult = true;
        }

        private void ButtonCancel()
        {
            DialogResult = false;
        }
    }
}
