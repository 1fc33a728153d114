/*
 * Drives a dialog that imports device-share rows from a CSV file. The user can first save a
 * template holding a localized header line plus the fixed column header, then pick a filled-in
 * file, which is read and validated behind a loading adorner. LoadDataFromCSV parses rows into
 * deviceImportList, and CheckFile marks duplicate device IDs, duplicate camera codes, empty types
 * and non-alphanumeric device IDs, then publishes all rows and the failing ones. CanOK allows
 * confirming only when rows exist and none failed, and ReloadError recomputes the failing set
 * after Result values on the loaded rows change.
 */
using JALLATIX.CU.Common.UI;
using JALLATIX.CU.Common.Utils;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.EIVS.CoreService;
using JALLATIX.EIVS.CoreService.Extensions;
using JALLATIX.EIVS.CoreService.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace JALLATIX.CU.DeviceShare.ViewModel.DeviceShare
{
    internal class ImportDeviceViewModel : DialogViewModelBase
    {
        public ICommand OpenCsvCommand
        {
            get
            {
                // Each get builds a new command; the Grid parameter is the element the loading
                // adorner covers while validation runs.
                return new DelegateCommand<Grid>(OpenCsv);
            }
        }

        public ICommand ImportDeviceTemplateCommand
        {
            get { return new DelegateCommand(ImportDeviceTemplate); }
        }

        private void ImportDeviceTemplate()
        {
            var sfd = new Microsoft.Win32.SaveFileDialog
            {
                DefaultExt = ".csv",
                FileName = "DeviceShareImport",
                Filter = "CSV|*.csv"
            };
            // ShowDialog returns bool?, so only an explicit false stops here; a null result still
            // goes on to write the file.
            if (sfd.ShowDialog() == false)
            {
                return;
            }
            //导出到文件
            File.WriteAllLines(sfd.FileName,
                new string [] { "DeviceShareImportExportHeader".FindResource(), IMPORT_HEADER });
        }

        public Func<bool> ExecuteImportFunc { get; set; }

        /// <summary>
        /// With no callback assigned this reports true; otherwise the callback's answer is
        /// returned.
        /// </summary>
        protected override bool IsGetDialogResultFunc()
        {
            if (ExecuteImportFunc == null) return true;
            return ExecuteImportFunc.Invoke();
        }

        public string CsvFilePath
        {
            get
            {
                return Get(() => CsvFilePath);
            }
            set
            {
                Set(() => CsvFilePath, value);
            }
        }

        public bool ShowException
        {
            get
            {
                return Get(() => ShowException);
            }
            set
            {
                Set(() => ShowException, value);
            }
        }

        private void OpenCsv(Grid grid)
        {
            var openFileDlg = new Microsoft.Win32.OpenFileDialog()
            {
                Filter = "CSV" + "File".FindResource() + "|*.CSV"
            };
            // Here anything other than true, including null, counts as cancel, unlike the template
            // save path.
            if (openFileDlg.ShowDialog() != true)
            {
                return;
            }

            // The path is stored before the existence check, so the bound field shows the chosen
            // path even when the file turns out to be missing.
            CsvFilePath = openFileDlg.FileName;
            if (!File.Exists(CsvFilePath))
            {
                MessageBoxDialog.ShowMessage("CsvFilePathNoExsit".FindResource(), "Hint");
                return;
            }
            LoadingUtils.ShowLoadingAdornerAuto(grid, () =>
            {
                CheckFile(CsvFilePath);
            });
        }

        protected override bool CanOK(object obj)
        {
            // Example: 10 rows with 0 errors enables OK, while 10 rows with 1 error, or no file
            // loaded yet (null collection), keeps it disabled; ShowException mirrors the error
            // count set by CheckFile or ReloadError.
            return !ShowException && CheckResultCollection != null && CheckResultCollection.Count > 0 && (ErrorCheckResultCollection == null || ErrorCheckResultCollection.Count == 0);
        }

        private int MaxFileLine = 100000;
        /// <summary>
        /// Exact column header line; it is written into the template, and any data line equal to it
        /// after trimming is skipped while loading.
        /// </summary>
        private static string IMPORT_HEADER = "Group ID,Device Type,Camera Code,Device ID,Remarks";

        /// <summary>
        /// Holds the rows of the last load; it is cleared at the start of each LoadDataFromCSV, so
        /// rows from earlier files never accumulate.
        /// </summary>
        private List<DeviceImportCheckResult> deviceImportList = new List<DeviceImportCheckResult>();

        private readonly DeviceShareHelper shareHelper;

        internal ImportDeviceViewModel(DeviceShareHelper helper)
        {
            this.shareHelper = helper;
        }

        public ObservableCollection<DeviceImportCheckResult> CheckResultCollection
        {
            get
            {
                return Get(() => CheckResultCollection);
            }
            set
            {
                Set(() => CheckResultCollection, value);
            }
        }

        public ObservableCollection<DeviceImportCheckResult> ErrorCheckResultCollection
        {
            get
            {
                return Get(() => ErrorCheckResultCollection);
            }
            set
            {
                Set(() => ErrorCheckResultCollection, value);
            }
        }


        /// <summary>
        /// Trims first, then strips single quotes, tabs and double quotes anywhere in the cell,
        /// e.g. a cell of  "AB12"  with surrounding spaces becomes AB12; quoted commas are not
        /// protected, because the line was already split on commas.
        /// </summary>
        private string ReplaceSpeciaChar(string source)
        {
            return source.Trim().Replace("'", "").Replace("\t", "").Replace("\"", "");
        }

        private bool LoadDataFromCSV(string csvFilePath)
        {
            bool success = true;
            try
            {
                var fs = new FileStream(csvFilePath, FileMode.Open, FileAccess.Read);
                var tr = new StreamReader(fs, Encoding.Default);

                deviceImportList.Clear();
                // Discards the first line unread, which is where the template puts its localized
                // header.
                tr.ReadLine();
                string strLine;
                // number is the 1-based data row counter stored as RowNumber; skipped header lines
                // do not advance it.
                int number = 1;
                // Reading stops at end of file or at the first empty line, so any rows after a
                // blank line are ignored.
                while ((strLine = tr.ReadLine()) != null && !String.IsNullOrEmpty(strLine))
                {
                    // The limit is checked before the row is processed: 5000 data rows load, but
                    // with 5001 the last one raises the hint and the whole load fails.
                    if (number > 5000)
                    {
                        MessageBoxDialog.ShowMessage("MoreThanMaxCount".FindResource(), "Hint");
                        success = false;
                        break;
                    }

                    if (IMPORT_HEADER == strLine.Trim())
                    {
                        continue;
                    }

                    string[] strArray = strLine.Split(',');
                    // Any line without exactly five comma-separated cells aborts the whole load;
                    // for example, a remark containing a comma produces six cells.
                    if (strArray.Length != 5)
                    {
                        MessageBoxDialog.ShowMessage("ChooseTemplateAlikeData".FindResource(), "Hint");
                        success = false;
                        break;
                    }
                    try
                    {
                        DeviceImportCheckResult deviceImportCheckResult = new DeviceImportCheckResult();
                        deviceImportCheckResult.RowNumber = number;
                        // ParentID always starts empty here; nothing in this class fills it.
                        deviceImportCheckResult.ParentID = "";
                        deviceImportCheckResult.GroupID = ReplaceSpeciaChar(strArray[0]);
                        deviceImportCheckResult.DeviceType = ReplaceSpeciaChar(strArray[1]);
                        deviceImportCheckResult.CameraCode = ReplaceSpeciaChar(strArray[2]);
                        deviceImportCheckResult.DeviceID = ReplaceSpeciaChar(strArray[3]);
                        deviceImportCheckResult.CameraName = ReplaceSpeciaChar(strArray[4]);
                        deviceImportList.Add(deviceImportCheckResult);
                    }
                    catch (Exception ex)
                    {
                        LogService.Error(ex);
                    }

                    number++;
                }
                tr.Close();
                fs.Close();

                tr.Dispose();
                fs.Dispose();
            }
            catch (Exception)
            {
                // Any failure while opening or reading the file, such as the file being held by
                // another process, ends up as this one generic hint and fails the load.
                MessageBoxDialog.ShowMessage("OpenedCloseRestProcedure".FindResource(), "Hint");
                success = false;
            }
            return success;
        }

        //验证文件
        private void CheckFile(string csvFilePath)
        {
            //从CSV文件加载摄像机数据
            if (!LoadDataFromCSV(csvFilePath))
            {
                // On a failed load the previously published collections keep their old contents.
                return;
            }

            //数据校验
            Regex regex = new Regex(@"^[A-Za-z0-9]+$");

            // dctDeviceIDs maps each first-seen device ID to its row, and devCamIDs does the same
            // for camera codes, so a later duplicate can flag both itself and the first
            // occurrence.
            Dictionary<string, DeviceImportCheckResult> dctDeviceIDs = new Dictionary<string, DeviceImportCheckResult>();
            Dictionary<string, DeviceImportCheckResult> devCamIDs = new Dictionary<string, DeviceImportCheckResult>();
            foreach (DeviceImportCheckResult deviceImportCheckResult in deviceImportList)
            {
                // Checks run in priority order and each row keeps only one message: duplicate
                // device ID, then duplicate camera code, then empty type, then device ID format; a
                // row with a duplicated device ID is never added to the camera-code map.
                if (dctDeviceIDs.ContainsKey(deviceImportCheckResult.DeviceID))
                {
                    deviceImportCheckResult.Result = "DeviceIDIsDuplicated".FindResource();
                    dctDeviceIDs[deviceImportCheckResult.DeviceID].Result = "DeviceIDIsDuplicated".FindResource();
                }
                else
                {
                    dctDeviceIDs.Add(deviceImportCheckResult.DeviceID, deviceImportCheckResult);

                    // Example: rows A (ID 1, code X), B (ID 1, code Y), C (ID 2, code X). B marks
                    // A and B as duplicate IDs, then C marks itself and A as duplicate devices,
                    // overwriting A's earlier message.
                    if (devCamIDs.ContainsKey(deviceImportCheckResult.CameraCode))
                    {
                        deviceImportCheckResult.Result = "DeviceIsDuplicated".FindResource();
                        devCamIDs[deviceImportCheckResult.CameraCode].Result = "DeviceIsDuplicated".FindResource();
                    }
                    else
                    {
                        devCamIDs.Add(deviceImportCheckResult.CameraCode, deviceImportCheckResult);

                        // The field checks run only for rows unique so far; a row flagged here can
                        // still have its message overwritten later by a duplicate.
                        if (string.IsNullOrEmpty(deviceImportCheckResult.DeviceType))
                        {
                            deviceImportCheckResult.Result = "["
                               + "DeviceType".FindResource() + "]" + "IsBatchAddParaError".FindResource();
                        }
                        else if (deviceImportCheckResult.DeviceID == null ||
                        !regex.IsMatch(deviceImportCheckResult.DeviceID))
                        {
                            // A device ID must be non-empty and made only of ASCII letters and
                            // digits, e.g. AB12 passes, while AB-12 or an empty cell fails.
                            deviceImportCheckResult.Result = "["
                             + "DeviceCode".FindResource() + "]" + "IsBatchAddParaError".FindResource();
                        }
                    }
                }
            }

            // Every row goes to CheckResultCollection; rows with a non-empty Result form the error
            // set, which drives ShowException, FailedCount and therefore CanOK.
            CheckResultCollection = new ObservableCollection<DeviceImportCheckResult>(deviceImportList);
            ErrorCheckResultCollection = new ObservableCollection<DeviceImportCheckResult>(deviceImportList.Where((p) => !string.IsNullOrEmpty(p.Result)));
            ShowException = ErrorCheckResultCollection.Count > 0;
            FailedCount = ErrorCheckResultCollection.Count;
        }

        /// <summary>
        /// Rebuilds only the error view from the rows already shown; it reads CheckResultCollection
        /// directly, so it must not be called before a load has published that collection.
        /// </summary>
        internal void ReloadError()
        {
            ErrorCheckResultCollection = new ObservableCollection<DeviceImportCheckResult>(CheckResultCollection.Where((p) => !string.IsNullOrEmpty(p.Result)));
            ShowException = ErrorCheckResultCollection.Count > 0;
            FailedCount = ErrorCheckResultCollection.Count;
        }


        public int FailedCount
        {
            get
            {
                return Get<int>(() => FailedCount);
            }
            set
            {
                Set(() => FailedCount, value);
            }

        }
    }

    /// <summary>
    /// One parsed CSV row: its cells in column order, its 1-based data row number, and the
    /// validation message, which is empty or null when the row passed.
    /// </summary>
    public class DeviceImportCheckResult : IVSViewModelBase
    {
        public string ParentID { get; set; }

        public string GroupID { get; set; }

        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; }

        /// <summary>
        /// 摄像机编码
        /// </summary>
        public string CameraCode { get; set; }

        /// <summary>
        /// 设备ID
        /// </summary> 
        public string DeviceID { get; set; }

        /// <summary>
        /// 摄像机名称
        /// </summary> 
        public string CameraName { get; set; }

        /// <summary>
        /// 校验结果
        /// </summary>
        public string Result { get; set; }

        /// <summary>
        /// 行号
        /// </summary>
        public int RowNumber { get; set; }
    }
}
