/*
 * Dialog model for starting a quality diagnosis through DevShareOutBusiness. It defaults
 * DiagnoseNumPer to 10 and StreamOffTime to 8, queries the current status when it is built, and
 * shows that status as localized text. OK rejects pages with validation errors and refuses to
 * start while the status reads START. Only a zero result from DoDiagnose sets DialogResult to
 * true.
 */
using JALLATIX.CU.Common.Utils;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.CU.DeviceShareBusiness;
using JALLATIX.EIVS.CoreService.Exceptions;
using JALLATIX.EIVS.CoreService.Extensions;
using JALLATIX.EIVS.CoreService.Utils;
using System.Windows.Input;

namespace JALLATIX.CU.DeviceShare.ViewModel.DeviceShare
{
    public class QualityDiagnoseViewModel : DialogViewModelBase
    {
        private readonly DevShareOutBusiness deviceShareBusiness = new DevShareOutBusiness();

        public QualityDiagnoseViewModel()
        {
            DiagnoseNumPer = 10;
            StreamOffTime = 8;
            // The returned flag is discarded here; the call only fills DiagnoseStatus, and a
            // service error appears as a message box while the dialog is being built.
            GetDiagnoseStatus();
        }

        /// <summary>
        /// The pattern accepts 1–99, 100–199, 200–249 and 250–256, so 256 passes while 0 and 257
        /// fail; StreamOffTime uses the same rule.
        /// </summary>
        [RegexpValidation(@"^[1-9][0-9]?$|^1\d{2}$|^2[0-4]\d$|^25[0-6]$", "VALIDATE_RANGE_1_256")]
        public int DiagnoseNumPer
        {
            get
            {
                return Get(() => DiagnoseNumPer);
            }
            set
            {
                Set(() => DiagnoseNumPer, value);
            }
        }

        [RegexpValidation(@"^[1-9][0-9]?$|^1\d{2}$|^2[0-4]\d$|^25[0-6]$", "VALIDATE_RANGE_1_256")]
        public int StreamOffTime
        {
            get
            {
                return Get(() => StreamOffTime);
            }
            set
            {
                Set(() => StreamOffTime, value);
            }
        }

        public string DiagnoseStatus
        {
            get
            {
                return Get(() => DiagnoseStatus);
            }
            set
            {
                Set(() => DiagnoseStatus, value);
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return new DelegateCommand(ButtonCancel);
            }
        }

        private void ButtonCancel()
        {
            DialogResult = false;
        }

        public ICommand OkCommand
        {
            get
            {
                return new DelegateCommand(ButtonOk);
            }
        }

        private void ButtonOk()
        {
            if (IsErrorInPage())
            {
                return;//如果此页有验证错误则返回
            }
            // The status is read again at confirm time; an IVS error also returns false, so the
            // user then sees the exception box followed by this warning.
            if (!GetDiagnoseStatus())
            {
                MessageBoxDialog.ShowMessage("DiagnoseStatusWarning".FindResource(), "Hint");
                return;
            }
            DoDiagnose();
        }

        /// <summary>
        /// Returns false when the status is START in any letter case, or when the query throws an
        /// IVSException; END, NONE and any other value return true with a matching label.
        /// </summary>
        public bool GetDiagnoseStatus()
        {
            try
            {
                string Status = deviceShareBusiness.GetDiagnoseStatus();
                if ("START" == Status.ToUpper())
                {
                    DiagnoseStatus = "DiagnoseStatus.Start".FindResource();
                    return false;
                }
                else if ("END" == Status.ToUpper())
                {
                    DiagnoseStatus = "DiagnoseStatus.End".FindResource();
                }
                else if ("NONE" == Status.ToUpper())
                {
                    DiagnoseStatus = "DiagnoseStatus.None".FindResource();
                }
                else
                {
                    DiagnoseStatus = "DiagnoseStatus.Unknown".FindResource();
                }

                return true;
            }
            catch (IVSException ex)
            {
                MessageBoxDialog.ShowIVSException(ex);
                return false;
            }
        }

        //启动诊断
        public void DoDiagnose()
        {
            try
            {
                //启动诊断
                int result = deviceShareBusiness.DoDiagnose(this.DiagnoseNumPer, this.StreamOffTime);
                // A nonzero result shows nothing: the dialog stays open and the status text is
                // left unchanged.
                if (result == 0)
                {
                    DiagnoseStatus = "DiagnoseStatus.Start".FindResource();
                    DialogResult = true;
                    MessageBoxDialog.ShowMessage("0".FindResource(), "Hint");
                }
            }
            catch (IVSException ex)
            {
                MessageBoxDialog.ShowIVSException(ex);
            }
        }
    }
}
