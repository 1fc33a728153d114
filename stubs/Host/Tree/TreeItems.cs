// Stand-in for the host client's JALLATIX.CU.Common library: the items of the local device tree (domains, groups, cameras, alarm channels).
using JALLATIX.CU.Entity.DTO;
using JALLATIX.CU.Entity.Enums;

namespace JALLATIX.CU.Common.ViewModel
{
    public abstract class TreeItemBase : IVSViewModelBase
    {
        protected TreeItemBase()
        {
            Children = new ObservableCollectionAdv<TreeItemBase>();
            IsChecked = false;
            IsVisible = true;
        }

        public TreeItemBase Parent { get; set; }

        public ObservableCollectionAdv<TreeItemBase> Children { get; private set; }

        public abstract string Code { get; }

        public abstract string DisplayText { get; }

        public bool? IsChecked
        {
            get { return Get(() => IsChecked); }
            set { Set(() => IsChecked, value); }
        }

        public bool IsExpanded
        {
            get { return Get(() => IsExpanded); }
            set { Set(() => IsExpanded, value); }
        }

        /// <summary>False while a search leaves the row out.</summary>
        public bool IsVisible
        {
            get { return Get(() => IsVisible); }
            set { Set(() => IsVisible, value); }
        }

        public void NotifyChecked()
        {
            NotifyPropertyChanged(() => IsChecked);
        }

        // A list without a template shows an item by its text.
        public override string ToString()
        {
            return DisplayText;
        }
    }
}

namespace JALLATIX.CU.Common.ViewModel.DeviceTree
{
    /// <summary>An item that can carry a share device ID.</summary>
    public interface IShareDevice
    {
        string DeviceID { get; set; }

        void RaiseDeviceID();
    }

    /// <summary>A source-tree item; its DeviceID is the ID it would be shared under.</summary>
    public abstract class TreeItemViewModelBase : TreeItemBase, IShareDevice
    {
        public string DeviceID
        {
            get { return Get(() => DeviceID); }
            set { Set(() => DeviceID, value); }
        }

        public void RaiseDeviceID()
        {
            NotifyPropertyChanged(() => DeviceID);
        }
    }

    /// <summary>A node that holds other nodes: a domain or a device group.</summary>
    public abstract class GroupTreeItemBase : TreeItemViewModelBase
    {
    }

    public class DomainTreeItem : GroupTreeItemBase
    {
        public DomainTreeItem(DomainEntity entity)
        {
            Entity = entity;
        }

        public DomainEntity Entity { get; private set; }

        public override string Code
        {
            get { return Entity.DomainCode; }
        }

        public override string DisplayText
        {
            get { return Entity.DomainName; }
        }
    }

    public class DeviceGroupItem : GroupTreeItemBase
    {
        public DeviceGroupItem(DeviceGroupEntity entity)
        {
            Entity = entity;
        }

        public DeviceGroupEntity Entity { get; private set; }

        public override string Code
        {
            get { return Entity.GroupCode; }
        }

        public override string DisplayText
        {
            get { return Entity.GroupName; }
        }
    }

    public abstract class DeviceTreeItemBaseViewModel : TreeItemViewModelBase
    {
        protected DeviceTreeItemBaseViewModel(DeviceEntity entity)
        {
            DeviceEntity = entity;
        }

        public DeviceEntity DeviceEntity { get; private set; }

        public override string Code
        {
            get { return DeviceEntity.DeviceCode; }
        }

        public override string DisplayText
        {
            get { return DeviceEntity.DevName; }
        }

        public bool IsOnline
        {
            get { return DeviceEntity.IsOnline; }
        }

        /// <summary>The share kind of the device (camera, alarm in, alarm out).</summary>
        public abstract DevEnum DeviceType { get; }
    }

    public class CameraTreeItemViewModel : DeviceTreeItemBaseViewModel
    {
        public CameraTreeItemViewModel(CameraEntity entity) : base(entity)
        {
        }

        public CameraEntity Entity
        {
            get { return (CameraEntity)DeviceEntity; }
        }

        public string CameraCode
        {
            get { return Entity.CameraCode; }
        }

        public string CameraName
        {
            get { return Entity.CameraName; }
        }

        public int CameraType
        {
            get { return Entity.CameraType; }
        }

        public override DevEnum DeviceType
        {
            get { return DevEnum.Camera; }
        }
    }

    public class AlarmDevItemViewModel : DeviceTreeItemBaseViewModel
    {
        public AlarmDevItemViewModel(AlarmDevEntity entity) : base(entity)
        {
        }

        public AlarmDevEntity Entity
        {
            get { return (AlarmDevEntity)DeviceEntity; }
        }

        public override DevEnum DeviceType
        {
            get { return Entity.ChannelType == ChannelTypeEnum.AlarmOut ? DevEnum.AlarmOut : DevEnum.AlarmIn; }
        }
    }
}
