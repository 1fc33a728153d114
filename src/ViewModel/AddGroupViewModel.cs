/*
 * Dialog view model for adding one IPC device to a share catalog under a foreign domain. The
 * caller sets Business, ShareIDs, ParentID and ExDomainCode. CanOK gates the OK button on filled,
 * valid fields. IsGetDialogResultFunc rejects duplicate or malformed IDs, saves through the
 * business layer, and leaves the new entity in ShareEntity and the returned results in
 * AddErrorList.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using JALLATIX.CU.CommonBusiness.Device;
using JALLATIX.CU.Common.Utils;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.CU.Entity.Enums;
using JALLATIX.EIVS.CoreService;
using JALLATIX.EIVS.CoreService.Exceptions;
using JALLATIX.EIVS.CoreService.Extensions;
using JALLATIX.EIVS.CoreService.Services;
using JALLATIX.EIVS.CoreService.Utils;
using System;


namespace JALLATIX.CU.DeviceShare.ViewModel
{
    /// <summary>
    /// 设备分享添加设备
    /// </summary>
    public class AddGroupViewModel : DialogViewModelBase
    {
        /// <summary>
        /// 设备名称
        /// </summary>
        [RegexpValidation("^([^'|\"|)|;|<|>|$|%|@|\\-|:|/|?|*|\\\\|\\|]?(-(?!-))?){{PARAM=0},{PARAM=1}}$", "VALIDATE_COMMON_NAME_SPEC_CHARACTER", "1,40", false, 0)]
        public string DeviceName
        {
            get { return Get<string>(() => DeviceName); }
            set { Set(() => DeviceName, value); }
        }

        /// <summary>
        /// 设备协议类型
        /// </summary>
        public ProtocoleEnum ProtocolType
        {
            get { return Get<ProtocoleEnum>(() => ProtocolType); }
            set { Set(() => ProtocolType, value); }
        }

        /// <summary>
        /// Only IDs made of exactly 2, 4, 6, 8, 18 or 20 digits pass this check.
        /// </summary>
        [RegexpValidation("^(\\d{2}|\\d{4}|\\d{6}|\\d{8}|\\d{18}|\\d{20})$", "CONN_DOMAIN_CODE", "", false, 0)]
        public string DeviceID
        {
            get { return Get<string>(() => DeviceID); }
            set { Set(() => DeviceID, value); }
        }

        protected override bool IsGetDialogResultFunc()
        {
            // An ID already present in ShareIDs is rejected before anything is built or saved, and
            // the dialog stays open.
            if (this.ShareIDs.Contains(this.DeviceID))
            {
                MessageBoxDialog.ShowMessage("DEV_VALIDATE_ID_EXISTED".FindResource(), "Hint");
                return false;
            }
            // OriginDevCode takes the first 20 of the 32 hex digits of a new GUID, then '#' and
            // the login domain code, so each added device gets a fresh code.
            this.ShareEntity = new ShareDevEntity
            {
                DeviceType = DevEnum.IPC,
                Name = this.DeviceName,
                DeviceID = this.DeviceID,
                ParentID = this.ParentID,
                OriginDevCode = string.Format("{0}#{1}", Guid.NewGuid().ToString("N").Substring(0, 20), SingletonObj.LoginDomainCode)
            };
            
            try
            {
                if (ProtocolType == ProtocoleEnum.GB28181)
                {
                    char[] chars = DeviceID.ToCharArray();
                    // GB28181 IDs must be 18 characters with '9' at index 16 and '0' or '9' at
                    // index 17; for example 3402000000000000 followed by 90 passes, while the same
                    // start followed by 91 is rejected.
                    if (chars.Length != 18 || chars[16] != '9' || (chars[17] != '0' && chars[17] != '9'))
                    {
                        MessageBoxDialog.ShowMessage("AddGroupValidateDB33".FindResource(), "Hint");
                        return false;
                    }
                }
                var i_oDevParam = new DevShareParamEntity
                {
                    DomainCode = ExDomainCode,
                    IsExDomain = true,
                    DevType = DevEnum.IPC.GetAttributeName()
                };
                // The new entity is the only item in the first list and the second list is empty;
                // the returned list becomes AddErrorList.
                this.AddErrorList = this.Business.SaveShareCataLog(this.ExDomainCode,
                                              new List<ShareDevEntity> { this.ShareEntity },
                                              new List<ShareDevEntity>(),
                                              i_oDevParam);
                
                // Each error code is used as a language resource key, and the code is also
                // substituted for any {0} in the text found.
                this.AddErrorList.ForEach(p => p.DevErrorCodeDes = string.Format(ResourcesService.FindLanguageResource(p.DevErrorCode), p.DevErrorCode));
                return true;
            }
            catch (IVSException i_oException)
            {
                // An IVSException from the save is logged and shown, and false keeps the dialog
                // open.
                LogService.Error(i_oException);
                MessageBoxDialog.ShowIVSException(i_oException);
                return false;
            }
        }

        public DevShareBusiness Business { get; set; }

        public HashSet<string> ShareIDs { get; set; }

        public ShareDevEntity ShareEntity { get; set; }

        public string ParentID { get; set; }
        public string ExDomainCode { get; set; }
        
        protected override bool CanOK(object obj)
        {
            // OK is enabled only when name and ID are both non-empty and
            // GetValidationErrors(false) returns false.
            if (!String.IsNullOrEmpty(this.DeviceName)
                && !String.IsNullOrEmpty(this.DeviceID)
                && !base.IValidateView.GetValidationErrors(false))
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        public List<DevShareResultEntity> AddErrorList { get; set; }
    }
}
