// Stand-in for the host client's JALLATIX.CU.Common library: the local device tree (domain, sub-domain, group, device) built from the server, one provider per device type.
using System;
using System.Collections.Generic;
using System.Linq;
using JALLATIX.CU.CommonBusiness.TreeView;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.CU.Entity.Enums;
using JALLATIX.EIVS.CoreService.Utils;

namespace JALLATIX.CU.Common.ViewModel.DeviceTree
{
    /// <summary>The device items of one device type.</summary>
    public class DeviceTreeDataProvider
    {
        public DeviceTreeDataProvider(IVSDeviceType deviceType, List<DeviceTreeItemBaseViewModel> items)
        {
            DeviceType = deviceType;
            Items = items;
        }

        public IVSDeviceType DeviceType { get; private set; }

        public List<DeviceTreeItemBaseViewModel> Items { get; private set; }
    }

    public class DeviceTreeViewModel : DeviceTreeViewModelBase
    {
        private static List<DomainEntity> domains;
        private static List<DeviceGroupEntity> groups;

        private readonly DeviceTreeBusiness business = new DeviceTreeBusiness();
        private readonly CancelableHook hook = new CancelableHook();
        private readonly bool showOfflineDevices;
        private Dictionary<string, TreeItemBase> domainItems = new Dictionary<string, TreeItemBase>();
        private Dictionary<string, TreeItemBase> groupItems = new Dictionary<string, TreeItemBase>();

        /// <summary>types: the device types loaded; showOfflineDevices: offline devices are part of the tree.</summary>
        public DeviceTreeViewModel(List<IVSDeviceType> types, bool showOfflineDevices)
        {
            IVSDeviceTypeList = types;
            ShowDeviceType = types.Contains(IVSDeviceType.Encoder) ? IVSDeviceType.Encoder : IVSDeviceType.Camera;
            this.showOfflineDevices = showOfflineDevices;
            DataProviders = new Dictionary<IVSDeviceType, DeviceTreeDataProvider>();
            DataSource = new List<TreeItemBase>();
            GroupItemList = new List<DeviceGroupItem>();
        }

        public event EventHandler Loaded;

        public event EventHandler DeviceTreeLoaded;

        /// <summary>Groups without devices below them are shown too.</summary>
        public bool ShowEmptyGroups { get; set; }

        /// <summary>Domains of external platforms are left out.</summary>
        public bool IsShowLocalAndSubDomainOnly { get; set; }

        /// <summary>What camera nodes are loaded as: Camera, or Encoder (the encoders' cameras).</summary>
        public IVSDeviceType ShowDeviceType { get; set; }

        public bool IsLazyLoad { get; set; }

        public List<IVSDeviceType> IVSDeviceTypeList { get; set; }

        public bool IsLoading
        {
            get { return Get(() => IsLoading); }
            private set { Set(() => IsLoading, value); }
        }

        /// <summary>The top domains of the last build.</summary>
        public List<TreeItemBase> DataSource { get; private set; }

        /// <summary>Camera kinds are kept under Camera.</summary>
        public Dictionary<IVSDeviceType, DeviceTreeDataProvider> DataProviders { get; private set; }

        public List<DeviceTreeItemBaseViewModel> DevcieItemList
        {
            get { return DataProviders.Values.SelectMany(p => p.Items).ToList(); }
        }

        public List<DeviceGroupItem> GroupItemList { get; private set; }

        /// <summary>Loads the domain and group lists all device trees share (again when refresh is set).</summary>
        public static void LoadDataSource(bool refresh)
        {
            if (refresh || domains == null)
            {
                DeviceTreeBusiness treeBusiness = new DeviceTreeBusiness();
                CancelableHook loadHook = new CancelableHook();
                groups = treeBusiness.GetGroupList(loadHook);
                domains = treeBusiness.GetDomainList(loadHook);
            }
        }

        public override void LoadInfo()
        {
            Build();
        }

        public void Reload()
        {
            IsRefreshing = true;
            try
            {
                Build();
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>Brings the loaded devices up to date from the server (their online state); the rows stay as they are.</summary>
        public void Refresh()
        {
            foreach (DeviceTreeDataProvider provider in DataProviders.Values.ToList())
            {
                IVSDeviceType deviceType = provider.DeviceType == IVSDeviceType.Camera ? ShowDeviceType : provider.DeviceType;
                Dictionary<string, DeviceEntity> devices = business.GetDeviceList(deviceType, hook).ToDictionary(p => p.DeviceCode);
                foreach (DeviceTreeItemBaseViewModel item in provider.Items.Where(p => devices.ContainsKey(p.Code)))
                {
                    item.DeviceEntity.IsOnline = devices[item.Code].IsOnline;
                }
            }
        }

        /// <summary>Loads one device type from the server, shows its items under their groups and registers its provider.</summary>
        public DeviceTreeDataProvider AddData(IVSDeviceType deviceType)
        {
            DeviceTreeDataProvider provider = CreateProvider(deviceType);
            StartDataUpdate(() =>
            {
                foreach (IGrouping<TreeItemBase, DeviceTreeItemBaseViewModel> children in provider.Items.GroupBy(p => p.Parent))
                {
                    children.Key.Children.AddRangeByOrder(children, SourceOrder);
                }
            });
            return provider;
        }

        public DeviceTreeDataProvider GetProvider(IVSDeviceType deviceType)
        {
            DeviceTreeDataProvider provider;
            return DataProviders.TryGetValue(deviceType, out provider) ? provider : null;
        }

        public void AddProvider(DeviceTreeDataProvider provider)
        {
            DataProviders[provider.DeviceType] = provider;
        }

        public void RemoveDataprovider(DeviceTreeDataProvider provider)
        {
            DataProviders.Remove(provider.DeviceType);
        }

        /// <summary>Server-side name search over the whole tree: until the next build the tree shows only the matching devices and their ancestors.</summary>
        public void QuerySubDevInGreatNet(DevSearchParamEntity param, List<IVSDeviceType> deviceTypes)
        {
            HashSet<string> codes = new HashSet<string>(business.QueryDevices(param, deviceTypes).Select(p => p.DeviceCode));
            HashSet<TreeItemBase> keep = new HashSet<TreeItemBase>();
            foreach (DeviceTreeItemBaseViewModel item in DevcieItemList.Where(p => codes.Contains(p.Code)))
            {
                for (TreeItemBase node = item; node != null && keep.Add(node); node = node.Parent)
                {
                }
            }
            // Rows are hidden, not removed, so the next search and a refresh see the whole tree.
            foreach (TreeItemBase item in SystemUtils.GetChilrenRecursion(DataSource, p => p.Children, null).Concat(DevcieItemList))
            {
                item.IsVisible = keep.Contains(item);
            }
        }

        /// <summary>Stops running loads and empties the tree.</summary>
        public void CleanUp()
        {
            hook.IsCanceled = true;
            DataProviders.Clear();
            DataSource = new List<TreeItemBase>();
            GroupItemList = new List<DeviceGroupItem>();
            StartDataUpdate(() => RootDataSource.Clear());
        }

        private void Build()
        {
            IsLoading = true;
            try
            {
                LoadDataSource(false);
                domainItems = domains.Where(p => !IsShowLocalAndSubDomainOnly || !p.IsExDomain)
                    .ToDictionary(p => p.DomainCode, p => (TreeItemBase)new DomainTreeItem(p));
                groupItems = groups.Where(p => domainItems.ContainsKey(p.DomainCode))
                    .ToDictionary(p => p.GroupCode, p => (TreeItemBase)new DeviceGroupItem(p));
                foreach (DomainTreeItem domain in domainItems.Values)
                {
                    domain.Parent = Find(domainItems, domain.Entity.ParentDomainCode);
                }
                foreach (DeviceGroupItem group in groupItems.Values)
                {
                    group.Parent = Find(groupItems, group.Entity.ParentGroupCode) ?? domainItems[group.Entity.DomainCode];
                }
                DataProviders.Clear();
                List<TreeItemBase> items = domainItems.Values.Concat(groupItems.Values).ToList();
                foreach (IVSDeviceType deviceType in IVSDeviceTypeList)
                {
                    items.AddRange(CreateProvider(deviceType).Items);
                }
                foreach (IGrouping<TreeItemBase, TreeItemBase> children in items.Where(p => p.Parent != null).GroupBy(p => p.Parent))
                {
                    List<TreeItemBase> list = children.ToList();
                    list.Sort(SourceOrder);
                    children.Key.Children.AddRange(list);
                }
                List<DeviceGroupItem> emptyGroups = groupItems.Values.OfType<DeviceGroupItem>().Where(p => !ShowEmptyGroups && !HasDevice(p)).ToList();
                emptyGroups.ForEach(p => p.Parent.Children.Remove(p));
                GroupItemList = groupItems.Values.OfType<DeviceGroupItem>().Except(emptyGroups).ToList();
                DataSource = domainItems.Values.Where(p => p.Parent == null).OrderBy(p => p.DisplayText, StringComparer.Ordinal).ToList();
                StartDataUpdate(() =>
                {
                    RootDataSource.Clear();
                    RootDataSource.AddRange(DataSource);
                });
            }
            finally
            {
                IsLoading = false;
            }
            Raise(Loaded);
            Raise(DeviceTreeLoaded);
        }

        private DeviceTreeDataProvider CreateProvider(IVSDeviceType deviceType)
        {
            bool isCamera = deviceType == IVSDeviceType.Camera || deviceType == IVSDeviceType.Encoder;
            List<DeviceTreeItemBaseViewModel> items = business.GetDeviceList(isCamera ? ShowDeviceType : deviceType, hook)
                .Where(p => showOfflineDevices || p.IsOnline)
                .Select(CreateItem)
                .Where(p => p.Parent != null)
                .ToList();
            DeviceTreeDataProvider provider = new DeviceTreeDataProvider(isCamera ? IVSDeviceType.Camera : deviceType, items);
            AddProvider(provider);
            return provider;
        }

        private DeviceTreeItemBaseViewModel CreateItem(DeviceEntity entity)
        {
            DeviceTreeItemBaseViewModel item = entity is CameraEntity
                ? new CameraTreeItemViewModel((CameraEntity)entity)
                : (DeviceTreeItemBaseViewModel)new AlarmDevItemViewModel((AlarmDevEntity)entity);
            item.Parent = Find(groupItems, entity.GroupCode) ?? Find(domainItems, entity.DomainCode);
            return item;
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private static TreeItemBase Find(Dictionary<string, TreeItemBase> items, string code)
        {
            TreeItemBase item;
            return code != null && items.TryGetValue(code, out item) ? item : null;
        }

        private static bool HasDevice(TreeItemBase item)
        {
            return item is DeviceTreeItemBaseViewModel || item.Children.Any(HasDevice);
        }

        /// <summary>Groups first, then the other items, each by name.</summary>
        private static int SourceOrder(TreeItemBase a, TreeItemBase b)
        {
            int kind = (a is DeviceGroupItem ? 0 : 1) - (b is DeviceGroupItem ? 0 : 1);
            return kind != 0 ? kind : string.CompareOrdinal(a.DisplayText, b.DisplayText);
        }
    }
}
