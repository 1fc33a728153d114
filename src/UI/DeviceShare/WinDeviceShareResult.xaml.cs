using System.Collections.Generic;
using System.Linq;
using System.Windows;
using JALLATIX.CU.Common.UI;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.CU.Entity.DTO;

namespace JALLATIX.CU.DeviceShare.UI.DeviceShare
{
    /// <summary>
    /// Lists the entries an external domain rejected; a row is named after its source item when the code is known.
    /// </summary>
    public partial class WinDeviceShareResult : BaseWindow
    {
        public WinDeviceShareResult(ExDomainEntity exDomain, List<DevShareResultEntity> errorList, Dictionary<string, TreeItemBase> sourceItems)
        {
            InitializeComponent();
            txtExDomain.Text = "External domain: " + exDomain.ExDomainName;
            resultGrid.ItemsSource = errorList.Select(p => new
            {
                Name = p.DeviceCode != null && sourceItems.ContainsKey(p.DeviceCode) ? sourceItems[p.DeviceCode].DisplayText : p.DeviceName,
                Code = p.DeviceCode,
                Description = p.DevErrorCodeDes
            }).ToList();
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
