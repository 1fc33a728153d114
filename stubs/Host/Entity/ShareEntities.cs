// Stand-in for the host client's JALLATIX.CU.Entity library: external domains, share catalogue entries, subscriptions and queries.
using System.Collections.Generic;
using JALLATIX.CU.Entity.Enums;

namespace JALLATIX.CU.Entity.DTO
{
    public class ExDomainEntity
    {
        public string ExDomainCode { get; set; }

        public string ExDomainName { get; set; }

        public ProtocoleEnum ProtocolType { get; set; }

        /// <summary>The local domain the peer is linked to.</summary>
        public string DomainCode { get; set; }
    }

    /// <summary>
    /// One catalogue entry. OriginDevCode is the shared item's own code; DeviceID the ID the peer sees; ParentID the
    /// DeviceID of the catalogue group holding it ("" at the root).
    /// </summary>
    public class ShareDevEntity
    {
        public string DeviceID { get; set; }

        public string OriginDevCode { get; set; }

        /// <summary>The code the subscribe tree shows; equal to OriginDevCode.</summary>
        public string DeviceCode { get; set; }

        public DevEnum DeviceType { get; set; }

        public string Name { get; set; }

        public string ParentID { get; set; }

        public string ParentGroupID { get; set; }

        public string GroupID { get; set; }

        public string Address { get; set; }

        public int CamType { get; set; }

        /// <summary>Set on a device entry whose channels load by this code.</summary>
        public string ConnctionCode { get; set; }

        public string ExDomainCode { get; set; }

        public string DomainCode { get; set; }

        public string StartTime { get; set; }

        public string EndTime { get; set; }

        public bool IsDevice
        {
            get { return DeviceType != DevEnum.Domain; }
        }
    }

    public class DevShareResultEntity
    {
        /// <summary>OriginDevCode of the entry that failed.</summary>
        public string DeviceCode { get; set; }

        public string DeviceName { get; set; }

        /// <summary>Numeric result code, also the language key of its text.</summary>
        public string DevErrorCode { get; set; }

        public string DevErrorCodeDes { get; set; }
    }

    public class DevShareParamEntity
    {
        /// <summary>Comma list of the device kinds (attribute names of DevEnum) a shared group brings along.</summary>
        public string DevType { get; set; }

        public string DomainCode { get; set; }

        public string GroupID { get; set; }

        public bool IsExDomain { get; set; }

        public bool ShareOffLineDev { get; set; }
    }

    public class CatalogSubscribeEntity
    {
        /// <summary>Code of a subscribed catalogue item, or "{ExDomainCode}#{LoginDomainCode}" for a whole peer.</summary>
        public string LocalDevCode { get; set; }

        public DirectEnum Direct { get; set; }

        public string StartTime { get; set; }

        public string EndTime { get; set; }

        public bool IsCancel { get; set; }
    }

    public class QueryField
    {
        public string Field { get; set; }

        public QueryType QueryType { get; set; }

        public string Value { get; set; }
    }

    public class QueryCondition
    {
        public QueryCondition()
        {
            QueryFieldList = new List<QueryField>();
        }

        public List<QueryField> QueryFieldList { get; set; }
    }

    /// <summary>One page of a query; FromIndex and ToIndex count from 1.</summary>
    public class PageInfo
    {
        public int PageSize { get; set; }

        public int FromIndex { get; set; }

        public int ToIndex { get; set; }

        public QueryCondition QueryCondition { get; set; }
    }

    public class DevSearchParamEntity
    {
        /// <summary>"" searches every domain.</summary>
        public string DomainCode { get; set; }

        public int GetDomainType { get; set; }

        /// <summary>"" searches every group.</summary>
        public string GroupID { get; set; }

        public PageInfo PageInfo { get; set; }
    }
}
