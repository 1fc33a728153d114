// Stand-in for the host client's JALLATIX.CU.Entity library: the local domains, groups and devices of the device tree.
using JALLATIX.CU.Entity.Enums;

namespace JALLATIX.CU.Entity.DTO
{
    public class DomainEntity
    {
        public string DomainCode { get; set; }

        public string DomainName { get; set; }

        /// <summary>"" for a top domain.</summary>
        public string ParentDomainCode { get; set; }

        public bool IsExDomain { get; set; }
    }

    public class DeviceGroupEntity
    {
        public string GroupID { get; set; }

        /// <summary>"{GroupID}#{DomainCode}".</summary>
        public string GroupCode { get; set; }

        public string GroupName { get; set; }

        public string DomainCode { get; set; }

        /// <summary>"" when the group sits directly under its domain.</summary>
        public string ParentGroupCode { get; set; }

        public bool IsExDomain { get; set; }
    }

    public class DeviceEntity
    {
        public string DeviceCode { get; set; }

        public string DevName { get; set; }

        public string DomainCode { get; set; }

        /// <summary>Code of the parent group; "" when the device sits directly under its domain.</summary>
        public string GroupCode { get; set; }

        public bool IsOnline { get; set; }

        public IVSDeviceType DeviceType { get; set; }
    }

    public class CameraEntity : DeviceEntity
    {
        public string CameraCode
        {
            get { return DeviceCode; }
            set { DeviceCode = value; }
        }

        public string CameraName
        {
            get { return DevName; }
            set { DevName = value; }
        }

        public string CameraLocation { get; set; }

        public int CameraType { get; set; }
    }

    public class AlarmDevEntity : DeviceEntity
    {
        public string DevCode
        {
            get { return DeviceCode; }
            set { DeviceCode = value; }
        }

        public ChannelTypeEnum ChannelType { get; set; }
    }
}
