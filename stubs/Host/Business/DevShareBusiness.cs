// Stand-in for the host client's JALLATIX.CU.CommonBusiness library: the share-catalogue business, each call a request to the platform server.
using System.Collections.Generic;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.CU.Entity.Enums;
using JALLATIX.EIVS.CoreService.Utils;
using JALLATIX.EIVS.Service.Proxy;

namespace JALLATIX.CU.CommonBusiness.Device
{
    /// <summary>
    /// Server failures surface as IVSException with the server's result code. A load whose hook is cancelled (before or
    /// during the request) returns an empty list.
    /// </summary>
    public class DevShareBusiness
    {
        public List<ExDomainEntity> GetExDomainList()
        {
            return PlatformServer.GetExDomains();
        }

        /// <summary>The catalogue shared to the peer (direct: ExDomain or OtherToLocal).</summary>
        public List<ShareDevEntity> GetShareCataLogList(string exDomainCode, DevShareDirectType direct, List<DevEnum> devTypes, CancelableHook hook)
        {
            return Load(hook, () => PlatformServer.GetShareOut(exDomainCode, devTypes));
        }

        /// <summary>Returns the entries that failed; see PlatformServer.SaveShareCatalog.</summary>
        public List<DevShareResultEntity> SaveShareCataLog(string exDomainCode, List<ShareDevEntity> addList, List<ShareDevEntity> deleteList, DevShareParamEntity param)
        {
            return PlatformServer.SaveShareCatalog(exDomainCode, addList, deleteList, param);
        }

        /// <summary>Channels of the device entry with connCode, or else the children of the catalogue node "{groupID}#{domainCode}".</summary>
        public List<ShareDevEntity> LoadSharedDevInfo(string exDomainCode, List<DevEnum> devTypes, CancelableHook hook, string groupID = "", string domainCode = "", string connCode = "")
        {
            return Load(hook, () => PlatformServer.GetShareOutChildren(exDomainCode, devTypes, groupID, domainCode, connCode));
        }

        public void ModifyDeviceID(string exDomainCode, string originDevCode, DevEnum devType, string deviceID)
        {
            PlatformServer.ModifyDeviceID(exDomainCode, originDevCode, devType, deviceID);
        }

        /// <summary>What the peer shares here: the root entries for "{exDomainCode}#0", else the children of node parentCode.</summary>
        public List<ShareDevEntity> GetSubscribeCatalog(string exDomainCode, string parentCode, List<DevEnum> devTypes, CancelableHook hook)
        {
            return Load(hook, () => PlatformServer.GetShareIn(exDomainCode, parentCode, devTypes));
        }

        private static List<ShareDevEntity> Load(CancelableHook hook, System.Func<List<ShareDevEntity>> request)
        {
            if (hook != null && hook.IsCanceled)
            {
                return new List<ShareDevEntity>();
            }
            var result = request();
            return hook != null && hook.IsCanceled ? new List<ShareDevEntity>() : result;
        }
    }
}
