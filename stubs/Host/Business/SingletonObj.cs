// Stand-in for the host client's JALLATIX.CU.Common library: the session values of the logged-in client.
using JALLATIX.EIVS.Service.Proxy;

namespace JALLATIX.CU.Common.Utils
{
    public static class SingletonObj
    {
        /// <summary>Code of the domain the client is logged in to, from the server.</summary>
        public static string LoginDomainCode
        {
            get { return PlatformServer.GetLoginDomainCode(); }
        }
    }
}
