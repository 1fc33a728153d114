// Stand-in for the platform server behind the host client's business calls: in memory, loaded from Server/ServerData.xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using JALLATIX.CU.CommonBusiness.Config;
using JALLATIX.CU.Entity.Constants;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.CU.Entity.Enums;
using JALLATIX.CU.Entity.ExceptionCode;
using JALLATIX.EIVS.CoreService;
using JALLATIX.EIVS.CoreService.Exceptions;
using JALLATIX.EIVS.CoreService.Extensions;
using JALLATIX.EIVS.CoreService.Utils;

namespace JALLATIX.EIVS.Service.Proxy
{
    /// <summary>
    /// The platform server. The data file is read at the first request and again by Reset(); every request runs under
    /// one lock and answers with copies, so callers never change the stored state. Failures throw IVSException.
    /// </summary>
    public static class PlatformServer
    {
        private class CatalogEntry
        {
            public ShareDevEntity Entity;

            /// <summary>Connection code of the device entry whose channel this is; null for the catalogue proper.</summary>
            public string Owner;
        }

        private class Peer
        {
            public ExDomainEntity Entity;
            public List<CatalogEntry> ShareOut = new List<CatalogEntry>();
            public List<ShareDevEntity> ShareIn = new List<ShareDevEntity>();
            public List<CatalogSubscribeEntity> Subscriptions = new List<CatalogSubscribeEntity>();
        }

        private static readonly object Sync = new object();
        private static readonly MethodInfo CloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        private static string loginDomainCode;
        private static List<XElement> configs;
        private static string diagnoseStatus;
        private static TimeSpan diagnoseDuration;
        private static DateTime? diagnoseStarted;
        private static List<DomainEntity> domains;
        private static List<DeviceGroupEntity> groups;
        private static List<DeviceEntity> devices;
        private static List<Peer> peers;

        private static string DataFile
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(PlatformServer).Assembly.Location), "Server", "ServerData.xml"); }
        }

        /// <summary>Drops every change and reads the data file again.</summary>
        public static void Reset()
        {
            lock (Sync)
            {
                Load();
            }
        }

        internal static string GetLoginDomainCode()
        {
            return Request(() => loginDomainCode);
        }

        internal static ConfigInfoEntity GetConfig(string name, string module)
        {
            return Request(() => new ConfigInfoEntity
            {
                ConfigList = configs.Where(p => (string)p.Attribute("Name") == name && (string)p.Attribute("Module") == module)
                    .Select(p => new ConfigItemEntity { ConfigValue = (string)p.Attribute("Value") }).ToList()
            });
        }

        internal static void AddOperationLog(string code, string detail)
        {
            LogService.InfoFormatted("Operation log {0}: {1}", code, detail);
        }

        internal static List<DomainEntity> GetDomains()
        {
            return Request(() => domains.Select(Copy).ToList());
        }

        internal static List<DeviceGroupEntity> GetGroups()
        {
            return Request(() => groups.Select(Copy).ToList());
        }

        /// <summary>Cameras for Camera and Encoder, alarm inputs for AlarmInput, alarm outputs for AlarmOut.</summary>
        internal static List<DeviceEntity> GetDevices(IVSDeviceType deviceType)
        {
            return Request(() => devices.Where(p => p.DeviceType == Kind(deviceType)).Select(Copy).ToList());
        }

        /// <summary>Devices of the given kinds whose name contains every query field's value (DevName only), one page of the result.</summary>
        internal static List<DeviceEntity> QueryDevices(DevSearchParamEntity param, List<IVSDeviceType> deviceTypes)
        {
            return Request(() =>
            {
                var kinds = deviceTypes.Select(Kind).ToList();
                var fields = param.PageInfo == null || param.PageInfo.QueryCondition == null ? new List<QueryField>() : param.PageInfo.QueryCondition.QueryFieldList;
                if (fields.Any(p => !string.Equals(p.Field, "DevName", StringComparison.OrdinalIgnoreCase)))
                {
                    throw new IVSException(ShareResultCode.InvalidParameter, ShareResultCode.InvalidParameter.ToString());
                }
                var found = devices.Where(d => kinds.Contains(d.DeviceType)
                    && (string.IsNullOrEmpty(param.DomainCode) || d.DomainCode == param.DomainCode)
                    && (string.IsNullOrEmpty(param.GroupID) || d.GroupCode == param.GroupID + "#" + d.DomainCode)
                    && fields.All(f => d.DevName.IndexOf(f.Value ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0));
                if (param.PageInfo != null)
                {
                    int from = Math.Max(param.PageInfo.FromIndex, 1);
                    int to = param.PageInfo.ToIndex > 0 ? param.PageInfo.ToIndex : from + param.PageInfo.PageSize - 1;
                    found = found.Skip(from - 1).Take(Math.Max(to - from + 1, 0));
                }
                return found.Select(Copy).ToList();
            });
        }

        internal static List<ExDomainEntity> GetExDomains()
        {
            return Request(() => peers.Select(p => Copy(p.Entity)).ToList());
        }

        /// <summary>The catalogue shared to the peer, without the channels that load by connection code.</summary>
        internal static List<ShareDevEntity> GetShareOut(string exDomainCode, List<DevEnum> devTypes)
        {
            return Request(() => FindPeer(exDomainCode).ShareOut.Where(p => p.Owner == null)
                .Select(p => p.Entity).Where(p => Passes(p, devTypes)).Select(Copy).ToList());
        }

        /// <summary>
        /// The channels of the device entry with connCode, or else the children of the container entries whose code
        /// starts with groupID and ends with domainCode ("g#d", or "ex#d#d" for an external-domain group).
        /// </summary>
        internal static List<ShareDevEntity> GetShareOutChildren(string exDomainCode, List<DevEnum> devTypes, string groupID, string domainCode, string connCode)
        {
            return Request(() =>
            {
                var peer = FindPeer(exDomainCode);
                IEnumerable<CatalogEntry> children;
                if (!string.IsNullOrEmpty(connCode))
                {
                    children = peer.ShareOut.Where(p => p.Owner == connCode);
                }
                else
                {
                    var parentIDs = peer.ShareOut.Where(p => p.Owner == null && !p.Entity.IsDevice && IsNodeCode(p.Entity.OriginDevCode, groupID, domainCode))
                        .Select(p => p.Entity.DeviceID).ToList();
                    children = peer.ShareOut.Where(p => p.Owner == null && parentIDs.Contains(p.Entity.ParentID));
                }
                return children.Select(p => p.Entity).Where(p => Passes(p, devTypes)).Select(Copy).ToList();
            });
        }

        /// <summary>
        /// Removes deleteList (by DeviceID, else by OriginDevCode and ParentID; an entry goes with everything under it),
        /// then adds or updates addList (see SaveEntry); returns one result per entry that failed. A Regional delete
        /// entry whose DeviceID is the peer's code clears the whole catalogue.
        /// </summary>
        internal static List<DevShareResultEntity> SaveShareCatalog(string exDomainCode, List<ShareDevEntity> addList, List<ShareDevEntity> deleteList, DevShareParamEntity param)
        {
            return Request(() =>
            {
                var peer = FindPeer(exDomainCode);
                var errors = new List<DevShareResultEntity>();
                var removed = new List<CatalogEntry>();
                foreach (var item in deleteList ?? new List<ShareDevEntity>())
                {
                    if (item.DeviceType == DevEnum.Regional && item.DeviceID == exDomainCode)
                    {
                        removed.AddRange(peer.ShareOut);
                        peer.ShareOut.Clear();
                        continue;
                    }
                    Func<CatalogEntry, bool> isItem = p => string.IsNullOrEmpty(item.DeviceID)
                        ? p.Entity.OriginDevCode == item.OriginDevCode && p.Entity.ParentID == (item.ParentID ?? string.Empty)
                        : p.Entity.DeviceID == item.DeviceID;
                    var entry = peer.ShareOut.FirstOrDefault(isItem);
                    if (entry != null)
                    {
                        RemoveEntry(peer, entry, removed);
                    }
                    else if (!removed.Any(isItem))
                    {
                        errors.Add(Failure(item, ShareResultCode.EntryNotFound));
                    }
                }
                foreach (var item in addList ?? new List<ShareDevEntity>())
                {
                    int code = SaveEntry(peer, item, param);
                    if (code != 0)
                    {
                        errors.Add(Failure(item, code));
                    }
                }
                return errors;
            });
        }

        internal static void ModifyDeviceID(string exDomainCode, string originDevCode, DevEnum devType, string deviceID)
        {
            Request(() =>
            {
                var peer = FindPeer(exDomainCode);
                var entry = peer.ShareOut.FirstOrDefault(p => p.Entity.OriginDevCode == originDevCode && p.Entity.DeviceType == devType);
                if (entry == null)
                {
                    throw new IVSException(ShareResultCode.EntryNotFound, ShareResultCode.EntryNotFound.ToString());
                }
                if (IsIDTaken(peer, entry, deviceID))
                {
                    throw new IVSException(ShareResultCode.DeviceIDInUse, ShareResultCode.DeviceIDInUse.ToString());
                }
                SetDeviceID(peer, entry, deviceID);
                return 0;
            });
        }

        /// <summary>
        /// What the peer shares here: the entries under parentCode ("{exDomainCode}#0" for the root entries), each with
        /// the validity period of its subscription.
        /// </summary>
        internal static List<ShareDevEntity> GetShareIn(string exDomainCode, string parentCode, List<DevEnum> devTypes)
        {
            return Request(() =>
            {
                var peer = FindPeer(exDomainCode);
                string parentID = parentCode == exDomainCode + "#0" ? string.Empty : parentCode;
                return peer.ShareIn.Where(p => p.ParentID == parentID && Passes(p, devTypes)).Select(p =>
                {
                    var item = Copy(p);
                    var subscription = peer.Subscriptions.FirstOrDefault(s => s.LocalDevCode == p.OriginDevCode);
                    item.StartTime = subscription == null ? string.Empty : subscription.StartTime;
                    item.EndTime = subscription == null ? string.Empty : subscription.EndTime;
                    return item;
                }).ToList();
            });
        }

        internal static List<CatalogSubscribeEntity> GetSubscriptions(string exDomainCode)
        {
            return Request(() => FindPeer(exDomainCode).Subscriptions.Select(Copy).ToList());
        }

        /// <summary>
        /// Adds, updates or (IsCancel) removes subscriptions. An entry belongs to the peer whose incoming catalogue holds
        /// its code, or to peer X for "X#{login domain}"; an unknown code fails the whole request before any change.
        /// </summary>
        internal static void SaveSubscriptions(List<CatalogSubscribeEntity> list)
        {
            Request(() =>
            {
                var targets = list.Select(p => new { Item = p, Peer = FindSubscribePeer(p.LocalDevCode) }).ToList();
                foreach (var target in targets)
                {
                    var existing = target.Peer.Subscriptions.FirstOrDefault(p => p.LocalDevCode == target.Item.LocalDevCode);
                    if (target.Item.IsCancel)
                    {
                        target.Peer.Subscriptions.Remove(existing);
                    }
                    else if (existing != null)
                    {
                        existing.StartTime = target.Item.StartTime ?? string.Empty;
                        existing.EndTime = target.Item.EndTime ?? string.Empty;
                    }
                    else
                    {
                        var added = Copy(target.Item);
                        added.StartTime = added.StartTime ?? string.Empty;
                        added.EndTime = added.EndTime ?? string.Empty;
                        target.Peer.Subscriptions.Add(added);
                    }
                }
                return 0;
            });
        }

        internal static int StartDiagnosis(int numPer, int streamOffTime)
        {
            return Request(() =>
            {
                if (numPer < 1 || numPer > 256 || streamOffTime < 1 || streamOffTime > 256)
                {
                    throw new IVSException(ShareResultCode.InvalidParameter, ShareResultCode.InvalidParameter.ToString());
                }
                if (DiagnosisStatus() == DiagnoseStatusCode.Start)
                {
                    throw new IVSException(ShareResultCode.DiagnosisRunning, ShareResultCode.DiagnosisRunning.ToString());
                }
                diagnoseStarted = DateTime.Now;
                return 0;
            });
        }

        internal static string GetDiagnosisStatus()
        {
            return Request(DiagnosisStatus);
        }

        private static string DiagnosisStatus()
        {
            if (diagnoseStarted == null)
            {
                return diagnoseStatus;
            }
            return DateTime.Now - diagnoseStarted.Value >= diagnoseDuration ? DiagnoseStatusCode.End : DiagnoseStatusCode.Start;
        }

        /// <summary>
        /// An entry whose OriginDevCode the peer holds (with the same ParentID, else anywhere when the entry carries a
        /// DeviceID) is updated: DeviceID and Name. Otherwise it is added, with a fresh ID when its DeviceID is empty. A DeviceID held
        /// by another entry fails. An added domain or group that is a local one brings its local content along when a
        /// param is given: sub-groups, and the devices of the param's DevType kinds (offline ones if ShareOffLineDev).
        /// </summary>
        private static int SaveEntry(Peer peer, ShareDevEntity item, DevShareParamEntity param)
        {
            bool hasID = !string.IsNullOrEmpty(item.DeviceID);
            var entry = peer.ShareOut.FirstOrDefault(p => p.Entity.OriginDevCode == item.OriginDevCode && p.Entity.ParentID == (item.ParentID ?? string.Empty))
                ?? (hasID ? peer.ShareOut.FirstOrDefault(p => p.Entity.OriginDevCode == item.OriginDevCode) : null);
            if (hasID && IsIDTaken(peer, entry, item.DeviceID))
            {
                return ShareResultCode.DeviceIDInUse;
            }
            if (entry != null)
            {
                if (hasID)
                {
                    SetDeviceID(peer, entry, item.DeviceID);
                }
                entry.Entity.Name = string.IsNullOrEmpty(item.Name) ? entry.Entity.Name : item.Name;
                return 0;
            }
            var added = Copy(item);
            added.DeviceID = hasID ? item.DeviceID : NewDeviceID(peer, item.DeviceType);
            added.ParentID = item.ParentID ?? string.Empty;
            added.GroupID = added.ParentID;
            added.DeviceCode = item.OriginDevCode;
            added.ExDomainCode = peer.Entity.ExDomainCode;
            added.DomainCode = peer.Entity.DomainCode;
            peer.ShareOut.Add(new CatalogEntry { Entity = added });
            if (param != null && !added.IsDevice)
            {
                var tokens = (param.DevType ?? string.Empty).Split(',');
                var kinds = Enum.GetValues(typeof(DevEnum)).Cast<DevEnum>().Where(p => tokens.Contains(p.GetAttributeName())).ToList();
                ShareLocalContent(peer, added, kinds, param.ShareOffLineDev);
            }
            return 0;
        }

        private static void ShareLocalContent(Peer peer, ShareDevEntity container, List<DevEnum> kinds, bool withOffline)
        {
            string code = container.OriginDevCode;
            IEnumerable<DeviceGroupEntity> subGroups;
            IEnumerable<DeviceEntity> subDevices;
            if (groups.Any(p => p.GroupCode == code))
            {
                subGroups = groups.Where(p => p.ParentGroupCode == code);
                subDevices = devices.Where(p => p.GroupCode == code);
            }
            else if (code.StartsWith("0#") && domains.Any(p => p.DomainCode == code.Substring(2)))
            {
                subGroups = groups.Where(p => p.DomainCode == code.Substring(2) && p.ParentGroupCode == string.Empty && !p.IsExDomain);
                subDevices = devices.Where(p => p.DomainCode == code.Substring(2) && p.GroupCode == string.Empty);
            }
            else
            {
                return;
            }
            Func<ShareDevEntity, ShareDevEntity> addChild = child =>
            {
                child.DeviceID = NewDeviceID(peer, child.DeviceType);
                child.DeviceCode = child.OriginDevCode;
                child.ParentID = child.GroupID = container.DeviceID;
                child.ParentGroupID = code;
                child.ExDomainCode = peer.Entity.ExDomainCode;
                child.DomainCode = peer.Entity.DomainCode;
                peer.ShareOut.Add(new CatalogEntry { Entity = child });
                return child;
            };
            foreach (var group in subGroups.Where(g => !peer.ShareOut.Any(p => p.Entity.OriginDevCode == g.GroupCode)).ToList())
            {
                var child = addChild(new ShareDevEntity { DeviceType = DevEnum.Group, OriginDevCode = group.GroupCode, Name = group.GroupName });
                ShareLocalContent(peer, child, kinds, withOffline);
            }
            foreach (var device in subDevices.Where(d => (withOffline || d.IsOnline) && !peer.ShareOut.Any(p => p.Entity.OriginDevCode == d.DeviceCode)).ToList())
            {
                var camera = device as CameraEntity;
                var alarm = device as AlarmDevEntity;
                var kind = camera != null ? DevEnum.Camera : alarm.ChannelType == ChannelTypeEnum.AlarmIn ? DevEnum.AlarmIn : DevEnum.AlarmOut;
                if (kinds.Contains(kind))
                {
                    addChild(new ShareDevEntity
                    {
                        DeviceType = kind,
                        OriginDevCode = device.DeviceCode,
                        Name = device.DevName,
                        Address = camera == null ? null : camera.CameraLocation,
                        CamType = camera == null ? 0 : camera.CameraType
                    });
                }
            }
        }

        /// <summary>Removes the entry with everything under it, collecting what went in removed.</summary>
        private static void RemoveEntry(Peer peer, CatalogEntry entry, List<CatalogEntry> removed)
        {
            if (peer.ShareOut.Remove(entry))
            {
                removed.Add(entry);
                peer.ShareOut.Where(p => p.Entity.ParentID == entry.Entity.DeviceID).ToList().ForEach(p => RemoveEntry(peer, p, removed));
            }
        }

        private static void SetDeviceID(Peer peer, CatalogEntry entry, string deviceID)
        {
            string oldID = entry.Entity.DeviceID;
            entry.Entity.DeviceID = deviceID;
            peer.ShareOut.Where(p => p.Entity.ParentID == oldID).ToList().ForEach(p => p.Entity.ParentID = p.Entity.GroupID = deviceID);
        }

        private static bool IsIDTaken(Peer peer, CatalogEntry except, string deviceID)
        {
            return peer.ShareOut.Any(p => p != except && p.Entity.DeviceID == deviceID);
        }

        /// <summary>10-digit base of the login domain, the type code (500 domain, 131 camera, else the kind's number), 7 random digits.</summary>
        private static string NewDeviceID(Peer peer, DevEnum type)
        {
            string typeCode = type == DevEnum.Domain ? "500"
                : type >= DevEnum.AnalogCamera && type <= DevEnum.ExCamera ? "131" : ((int)type).ToString();
            string deviceID;
            do
            {
                deviceID = loginDomainCode.PadRight(10, '0').Substring(0, 10) + typeCode + Utils.GetRandomNum(7);
            }
            while (IsIDTaken(peer, null, deviceID));
            return deviceID;
        }

        private static bool IsNodeCode(string code, string groupID, string domainCode)
        {
            var parts = (code ?? string.Empty).Split('#');
            return parts.Length >= 2 && parts[0] == groupID && parts[parts.Length - 1] == domainCode;
        }

        /// <summary>Domains, groups and device entries are containers and always pass; other kinds when listed.</summary>
        private static bool Passes(ShareDevEntity entity, List<DevEnum> devTypes)
        {
            return entity.DeviceType == DevEnum.Domain || entity.DeviceType == DevEnum.Device || devTypes == null || devTypes.Contains(entity.DeviceType);
        }

        private static IVSDeviceType Kind(IVSDeviceType deviceType)
        {
            return deviceType == IVSDeviceType.Encoder ? IVSDeviceType.Camera : deviceType;
        }

        private static DevShareResultEntity Failure(ShareDevEntity item, int code)
        {
            return new DevShareResultEntity { DeviceCode = item.OriginDevCode, DeviceName = item.Name, DevErrorCode = code.ToString() };
        }

        private static Peer FindPeer(string exDomainCode)
        {
            var peer = peers.FirstOrDefault(p => p.Entity.ExDomainCode == exDomainCode);
            if (peer == null)
            {
                throw new IVSException(ShareResultCode.ExDomainNotFound, ShareResultCode.ExDomainNotFound.ToString());
            }
            return peer;
        }

        private static Peer FindSubscribePeer(string localDevCode)
        {
            var peer = peers.FirstOrDefault(p => localDevCode == p.Entity.ExDomainCode + "#" + loginDomainCode)
                ?? peers.FirstOrDefault(p => p.ShareIn.Any(e => e.OriginDevCode == localDevCode));
            if (peer == null)
            {
                throw new IVSException(ShareResultCode.DeviceNotFound, ShareResultCode.DeviceNotFound.ToString());
            }
            return peer;
        }

        private static T Request<T>(Func<T> body)
        {
            lock (Sync)
            {
                if (peers == null)
                {
                    Load();
                }
                return body();
            }
        }

        private static T Copy<T>(T item)
        {
            return (T)CloneMethod.Invoke(item, null);
        }

        private static void Load()
        {
            XElement root = XDocument.Load(DataFile).Root;
            loginDomainCode = (string)root.Attribute("LoginDomainCode");
            configs = root.Elements("Config").ToList();
            XElement diagnosis = root.Element("Diagnosis");
            diagnoseStatus = (string)diagnosis.Attribute("Status");
            diagnoseDuration = TimeSpan.FromSeconds((double)diagnosis.Attribute("Seconds"));
            diagnoseStarted = null;
            domains = new List<DomainEntity>();
            groups = new List<DeviceGroupEntity>();
            devices = new List<DeviceEntity>();
            root.Elements("Domain").ToList().ForEach(p => LoadDomain(p, string.Empty));
            peers = root.Elements("ExDomain").Select(LoadPeer).ToList();
        }

        private static void LoadDomain(XElement element, string parentCode)
        {
            string code = (string)element.Attribute("Code");
            domains.Add(new DomainEntity { DomainCode = code, DomainName = (string)element.Attribute("Name"), ParentDomainCode = parentCode });
            LoadChildren(element, code, string.Empty);
        }

        private static void LoadChildren(XElement element, string domainCode, string groupCode)
        {
            foreach (var child in element.Elements())
            {
                DeviceEntity device;
                switch (child.Name.LocalName)
                {
                    case "Domain":
                        LoadDomain(child, domainCode);
                        continue;
                    case "Group":
                        var group = new DeviceGroupEntity
                        {
                            GroupID = (string)child.Attribute("ID"),
                            GroupCode = (string)child.Attribute("ID") + "#" + domainCode,
                            GroupName = (string)child.Attribute("Name"),
                            DomainCode = domainCode,
                            ParentGroupCode = groupCode,
                            IsExDomain = (bool?)child.Attribute("ExDomain") ?? false
                        };
                        groups.Add(group);
                        LoadChildren(child, domainCode, group.GroupCode);
                        continue;
                    case "Camera":
                        device = new CameraEntity
                        {
                            DeviceType = IVSDeviceType.Camera,
                            CameraLocation = (string)child.Attribute("Location"),
                            CameraType = (int?)child.Attribute("Type") ?? 0
                        };
                        break;
                    default:
                        bool isInput = child.Name.LocalName == "AlarmIn";
                        device = new AlarmDevEntity
                        {
                            DeviceType = isInput ? IVSDeviceType.AlarmInput : IVSDeviceType.AlarmOut,
                            ChannelType = isInput ? ChannelTypeEnum.AlarmIn : ChannelTypeEnum.AlarmOut
                        };
                        break;
                }
                device.DeviceCode = (string)child.Attribute("Code");
                device.DevName = (string)child.Attribute("Name");
                device.DomainCode = domainCode;
                device.GroupCode = groupCode;
                device.IsOnline = (bool?)child.Attribute("Online") ?? true;
                devices.Add(device);
            }
        }

        private static Peer LoadPeer(XElement element)
        {
            var peer = new Peer
            {
                Entity = new ExDomainEntity
                {
                    ExDomainCode = (string)element.Attribute("Code"),
                    ExDomainName = (string)element.Attribute("Name"),
                    ProtocolType = (ProtocoleEnum)Enum.Parse(typeof(ProtocoleEnum), (string)element.Attribute("Protocol")),
                    DomainCode = loginDomainCode
                }
            };
            foreach (var entry in element.Elements("ShareOut").Elements("Entry"))
            {
                LoadShareOut(peer, entry, string.Empty, null);
            }
            foreach (var entry in element.Elements("ShareIn").Elements("Entry"))
            {
                LoadShareIn(peer, entry, string.Empty);
            }
            peer.Subscriptions.AddRange(element.Elements("Subscribe").Select(p => new CatalogSubscribeEntity
            {
                LocalDevCode = (string)p.Attribute("Code"),
                Direct = DirectEnum.RESOURCE,
                StartTime = (string)p.Attribute("Start") ?? string.Empty,
                EndTime = (string)p.Attribute("End") ?? string.Empty
            }));
            return peer;
        }

        /// <summary>Nesting gives ParentID; entries under an entry with a Conn attribute are that device's channels.</summary>
        private static void LoadShareOut(Peer peer, XElement element, string parentID, string owner)
        {
            var entity = ReadEntry(peer, element, parentID);
            peer.ShareOut.Add(new CatalogEntry { Entity = entity, Owner = owner });
            foreach (var child in element.Elements("Entry"))
            {
                LoadShareOut(peer, child, entity.DeviceID, entity.ConnctionCode ?? owner);
            }
        }

        private static void LoadShareIn(Peer peer, XElement element, string parentCode)
        {
            var entity = ReadEntry(peer, element, parentCode);
            peer.ShareIn.Add(entity);
            foreach (var child in element.Elements("Entry"))
            {
                LoadShareIn(peer, child, entity.OriginDevCode);
            }
        }

        private static ShareDevEntity ReadEntry(Peer peer, XElement element, string parentID)
        {
            string code = (string)element.Attribute("Code");
            return new ShareDevEntity
            {
                DeviceType = (DevEnum)Enum.Parse(typeof(DevEnum), (string)element.Attribute("Type")),
                OriginDevCode = code,
                DeviceCode = code,
                DeviceID = (string)element.Attribute("ID") ?? code.Split('#')[0],
                Name = (string)element.Attribute("Name"),
                ParentID = parentID,
                GroupID = parentID,
                ConnctionCode = (string)element.Attribute("Conn"),
                ExDomainCode = peer.Entity.ExDomainCode,
                DomainCode = peer.Entity.DomainCode,
                StartTime = string.Empty,
                EndTime = string.Empty
            };
        }
    }
}
