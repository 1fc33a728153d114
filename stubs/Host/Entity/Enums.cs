// Stand-in for the host client's JALLATIX.CU.Entity library: the enums of devices, channels, protocols and share directions.
namespace JALLATIX.CU.Entity.Enums
{
    /// <summary>
    /// Device kinds of share entries. Aliases share a value where the code treats them as one kind;
    /// AlarmOut and AlarmIn are their own three-digit type codes.
    /// </summary>
    public enum DevEnum
    {
        INVALID = -1,
        AnalogCamera = 1,
        Camera = 2,
        Video = Camera,
        IPC = Camera,
        IPCCAMERA = Camera,
        CAMREA = Camera,
        ExCamera = 3,
        Device = 118,
        SERVER = 200,
        AlarmOut = 134,
        AlarmOutput = AlarmOut,
        Alarmout = AlarmOut,
        AlarmIn = 135,
        AlarmInput = AlarmIn,
        Alarmin = AlarmIn,
        Domain = 500,
        Local = Domain,
        Group = Domain,
        GROUP = Domain,
        Regional = Domain
    }

    public enum IVSDeviceType
    {
        Camera = 1,
        CAMERA = Camera,
        CameraBean = Camera,
        AlarmInput = 2,
        AlarmCollector = AlarmInput,
        AlarmOut = 3,
        AlarmOutput = AlarmOut,
        Encoder = 4
    }

    public enum ChannelTypeEnum
    {
        AlarmIn = 0,
        Input = AlarmIn,
        AlarmOut = 1,
        Output = AlarmOut
    }

    public enum ProtocoleEnum
    {
        GB28181,
        HW_EHOME,
        HW_ISECURE_CENTER,
        GAT1078,
        HDP,
        SCP
    }

    public enum DirectEnum
    {
        RESOURCE
    }

    /// <summary>
    /// ExDomain and OtherToLocal both read the catalogue this platform shares to a peer; Subscribe reads what a peer shares here.
    /// </summary>
    public enum DevShareDirectType
    {
        ExDomain,
        OtherToLocal,
        Subscribe
    }

    public enum QueryType
    {
        FuzzyQuery
    }
}
