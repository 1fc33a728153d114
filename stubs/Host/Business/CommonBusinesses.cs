// Stand-in for the host client's JALLATIX.CU.CommonBusiness library: config and operation log, each call a request to the platform server.
using JALLATIX.CU.CommonBusiness.Config;
using JALLATIX.EIVS.Service.Proxy;

namespace JALLATIX.CU.CommonBusiness.Common
{
    public class CommonBusinesses
    {
        /// <summary>The config entries of that name in that module (an empty ConfigList when there is none).</summary>
        public ConfigInfoEntity GetConfigInfo(string configName, string moduleName)
        {
            return PlatformServer.GetConfig(configName, moduleName);
        }

        public static void AddOperationLog(string operationCode, string detail)
        {
            PlatformServer.AddOperationLog(operationCode, detail);
        }
    }
}
