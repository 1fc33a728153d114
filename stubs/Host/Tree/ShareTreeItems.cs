// Stand-in for the host client's JALLATIX.CU.Common library: the items of the share catalogue trees (external domains and catalogue entries).
using System.Collections.Generic;
using System.Linq;
using JALLATIX.CU.Common.ViewModel.DeviceTree;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.CU.Entity.Enums;

namespace JALLATIX.CU.Common.ViewModel
{
    public class ShareDevTreeItemViewModel : TreeItemBase, IShareDevice
    {
        public ShareDevTreeItemViewModel(ShareDevEntity entity)
        {
            Entity = entity;
            Children.CollectionChanged += (sender, args) => isLoadedTreeNode |= Children.Count > 0;
        }

        public ShareDevEntity Entity { get; private set; }

        /// <summary>The origin code of the shared item.</summary>
        public override string Code
        {
            get { return Entity.OriginDevCode; }
        }

        public override string DisplayText
        {
            get { return Entity.Name; }
        }

        public DevEnum DeviceType
        {
            get { return Entity.DeviceType; }
        }

        public string DeviceID
        {
            get { return Entity.DeviceID; }
            set
            {
                Entity.DeviceID = value;
                RaiseDeviceID();
            }
        }

        public string StartTime
        {
            get { return Entity.StartTime; }
            set
            {
                Entity.StartTime = value;
                NotifyPropertyChanged(() => StartTime);
            }
        }

        public string EndTime
        {
            get { return Entity.EndTime; }
            set
            {
                Entity.EndTime = value;
                NotifyPropertyChanged(() => EndTime);
            }
        }

        public bool IsDev
        {
            get { return Get(() => IsDev); }
            set { Set(() => IsDev, value); }
        }

        /// <summary>True once children were loaded under this item.</summary>
        public bool isLoadedTreeNode { get; set; }

        public void RaiseDeviceID()
        {
            NotifyPropertyChanged(() => DeviceID);
        }
    }
}

namespace JALLATIX.CU.Common.ViewModel.DeviceTree
{
    public class ExDomainTreeItemViewModel : TreeItemBase
    {
        private List<ShareDevEntity> shareList;

        public ExDomainTreeItemViewModel(ExDomainEntity entity)
        {
            Entity = entity;
        }

        public ExDomainEntity Entity { get; private set; }

        public override string Code
        {
            get { return Entity.ExDomainCode; }
        }

        public override string DisplayText
        {
            get { return Entity.ExDomainName; }
        }

        /// <summary>The peer's first catalogue level; setting it replaces the children.</summary>
        public List<ShareDevEntity> ShareList
        {
            get { return shareList; }
            set
            {
                shareList = value;
                Children.Clear();
                Children.AddRange(value.Select(p => new ShareDevTreeItemViewModel(p) { Parent = this }));
            }
        }
    }
}
