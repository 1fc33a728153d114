// Stand-in for the host client's JALLATIX.CU.Common library: the tree of the catalogues that peers share to this platform, one root per peer.
using System;
using System.Collections.Generic;
using System.Linq;
using JALLATIX.CU.CommonBusiness.Device;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.CU.Entity.Enums;
using JALLATIX.EIVS.CoreService.Utils;

namespace JALLATIX.CU.Common.ViewModel.DeviceTree
{
    public class ShareOutTreeViewModel : TreeViewModelBase
    {
        private readonly DevShareBusiness business = new DevShareBusiness();
        private readonly CancelableHook hook = new CancelableHook();
        private readonly DevShareDirectType direct;
        private readonly List<DevEnum> devTypes;
        private readonly bool isLazyLoad;
        private readonly bool showHiddenDomains;

        /// <summary>
        /// direct: the direction whose catalogues are read; devTypes: the kinds shown; isLazyLoad: a peer's catalogue
        /// loads level by level as nodes expand (otherwise whole at LoadInfo); showHiddenDomains: SCP peers are shown too.
        /// </summary>
        public ShareOutTreeViewModel(DevShareDirectType direct, List<DevEnum> devTypes, bool isLazyLoad, bool showHiddenDomains)
        {
            this.direct = direct;
            this.devTypes = devTypes;
            this.isLazyLoad = isLazyLoad;
            this.showHiddenDomains = showHiddenDomains;
            ExDomainList = new List<ExDomainEntity>();
        }

        /// <summary>Raised when LoadInfo has built the tree.</summary>
        public event EventHandler TreeLoaded;

        /// <summary>The peers shown.</summary>
        public List<ExDomainEntity> ExDomainList { get; private set; }

        /// <summary>The selected row, set by the view.</summary>
        public TreeItemBase TreeViewSelectItem
        {
            get { return Get(() => TreeViewSelectItem); }
            set { Set(() => TreeViewSelectItem, value); }
        }

        /// <summary>Loads the peers into a new RootDataSource, then raises TreeLoaded.</summary>
        public override void LoadInfo()
        {
            ExDomainList = business.GetExDomainList().Where(p => showHiddenDomains || p.ProtocolType != ProtocoleEnum.SCP).ToList();
            List<ExDomainTreeItemViewModel> roots = ExDomainList.Select(p => new ExDomainTreeItemViewModel(p)).ToList();
            if (!isLazyLoad)
            {
                roots.ForEach(LoadWhole);
            }
            RootDataSource = new ObservableCollectionAdv<TreeItemBase>(roots);
            EventHandler handler = TreeLoaded;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>The catalogue entries under parentCode ("{exDomainCode}#0" for the peer's first level).</summary>
        public void LoadDevInfo(string exDomainCode, string domainCode, out List<ShareDevEntity> children, string parentCode)
        {
            children = business.GetSubscribeCatalog(exDomainCode, parentCode, devTypes, hook);
            children.ForEach(p =>
            {
                p.ExDomainCode = exDomainCode;
                p.DomainCode = domainCode;
            });
        }

        /// <summary>The children of the catalogue node with code "a#b".</summary>
        public void LoadDevInfoEx(string exDomainCode, string domainCode, out List<ShareDevEntity> list, string code)
        {
            LoadDevInfo(exDomainCode, domainCode, out list, code);
        }

        private void LoadWhole(ExDomainTreeItemViewModel root)
        {
            List<ShareDevTreeItemViewModel> items = business.GetShareCataLogList(root.Code, direct, devTypes, hook)
                .Select(p => new ShareDevTreeItemViewModel(p)).ToList();
            Dictionary<string, ShareDevTreeItemViewModel> byCode = items.ToDictionary(p => p.Code);
            foreach (ShareDevTreeItemViewModel item in items)
            {
                ShareDevTreeItemViewModel parent;
                item.Parent = byCode.TryGetValue(item.Entity.ParentID, out parent) ? parent : (TreeItemBase)root;
                item.Parent.Children.Add(item);
            }
        }
    }
}
