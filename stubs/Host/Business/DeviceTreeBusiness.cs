// Stand-in for the host client's JALLATIX.CU.CommonBusiness library: the device-tree data, each load a request to the platform server.
using System.Collections.Generic;
using System.Linq;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.CU.Entity.Enums;
using JALLATIX.EIVS.CoreService.Utils;
using JALLATIX.EIVS.Service.Proxy;

namespace JALLATIX.CU.CommonBusiness.TreeView
{
    /// <summary>
    /// A load whose hook is cancelled returns an empty list. With IsDeviceFullCached the device lists are kept after
    /// their first load (LoadAlarmDevDataSource fills the alarm part); without it every load asks the server.
    /// </summary>
    public class DeviceTreeBusiness
    {
        private static readonly Dictionary<IVSDeviceType, List<DeviceEntity>> Cache = new Dictionary<IVSDeviceType, List<DeviceEntity>>();

        /// <summary>The client's setting to keep all devices cached (false by default); turning it off drops the cache.</summary>
        public static bool IsDeviceFullCached
        {
            get { return isDeviceFullCached; }
            set
            {
                lock (Cache)
                {
                    isDeviceFullCached = value;
                    Cache.Clear();
                }
            }
        }

        private static bool isDeviceFullCached;

        /// <summary>Loads the alarm inputs and outputs into the cache; refresh reloads ones already cached.</summary>
        public static void LoadAlarmDevDataSource(bool refresh)
        {
            lock (Cache)
            {
                foreach (var kind in new[] { IVSDeviceType.AlarmInput, IVSDeviceType.AlarmOut })
                {
                    if (refresh || !Cache.ContainsKey(kind))
                    {
                        Cache[kind] = PlatformServer.GetDevices(kind);
                    }
                }
            }
        }

        public List<DomainEntity> GetDomainList(CancelableHook hook)
        {
            return IsCanceled(hook) ? new List<DomainEntity>() : PlatformServer.GetDomains();
        }

        public List<DeviceGroupEntity> GetGroupList(CancelableHook hook)
        {
            return IsCanceled(hook) ? new List<DeviceGroupEntity>() : PlatformServer.GetGroups();
        }

        /// <summary>CameraEntity items for Camera and Encoder, AlarmDevEntity items for AlarmInput and AlarmOut.</summary>
        public List<DeviceEntity> GetDeviceList(IVSDeviceType deviceType, CancelableHook hook)
        {
            if (IsCanceled(hook))
            {
                return new List<DeviceEntity>();
            }
            var kind = deviceType == IVSDeviceType.Encoder ? IVSDeviceType.Camera : deviceType;
            if (!IsDeviceFullCached)
            {
                return PlatformServer.GetDevices(kind);
            }
            lock (Cache)
            {
                if (!Cache.ContainsKey(kind))
                {
                    Cache[kind] = PlatformServer.GetDevices(kind);
                }
                return Cache[kind].ToList();
            }
        }

        /// <summary>Server-side search: the devices of those kinds whose name holds the DevName fuzzy value (any case), one page.</summary>
        public List<DeviceEntity> QueryDevices(DevSearchParamEntity param, List<IVSDeviceType> deviceTypes)
        {
            return PlatformServer.QueryDevices(param, deviceTypes);
        }

        private static bool IsCanceled(CancelableHook hook)
        {
            return hook != null && hook.IsCanceled;
        }
    }
}
