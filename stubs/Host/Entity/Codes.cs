// Stand-in for the host client's JALLATIX.CU.Entity library: the server's result codes and diagnosis states.
namespace JALLATIX.CU.Entity.ExceptionCode
{
    /// <summary>Result codes of the platform server; each is also the language key of its text.</summary>
    public static class ShareResultCode
    {
        public const int DeviceIDInUse = 20001;
        public const int EntryNotFound = 20002;
        public const int ExDomainNotFound = 20003;
        public const int DeviceNotFound = 20004;
        public const int DiagnosisRunning = 20005;
        public const int InvalidParameter = 20006;
    }
}

namespace JALLATIX.CU.Entity.Constants
{
    public static class DiagnoseStatusCode
    {
        public const string None = "NONE";
        public const string Start = "START";
        public const string End = "END";
    }
}
