// Stand-in for the host client's JALLATIX.CU.DeviceShareBusiness library: subscriptions and stream-quality diagnosis, each call a request to the platform server.
using System.Collections.Generic;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.EIVS.Service.Proxy;

namespace JALLATIX.CU.DeviceShareBusiness
{
    public class DevShareOutBusiness
    {
        public List<CatalogSubscribeEntity> GetCatalogSubscribeList(string exDomainCode)
        {
            return PlatformServer.GetSubscriptions(exDomainCode);
        }

        /// <summary>Adds, updates or (IsCancel) removes each subscription; see PlatformServer.SaveSubscriptions.</summary>
        public void SaveSubscribeCatalog(List<CatalogSubscribeEntity> list)
        {
            PlatformServer.SaveSubscriptions(list);
        }

        /// <summary>Starts a diagnosis; returns 0 (failures throw IVSException).</summary>
        public int DoDiagnose(int numPer, int streamOffTime)
        {
            return PlatformServer.StartDiagnosis(numPer, streamOffTime);
        }

        /// <summary>"NONE", "START" or "END".</summary>
        public string GetDiagnoseStatus()
        {
            return PlatformServer.GetDiagnosisStatus();
        }
    }
}
