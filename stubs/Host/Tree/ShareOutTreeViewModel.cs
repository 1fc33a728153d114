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
        private readonly List<DevEnum> devTypes;
        private readonly bool showHiddenDomains;

        /// <summary>
        /// The catalogues that peers share here (direct: Subscribe), loaded level by level as nodes expand (isLazyLoad:
        /// true); devTypes: the kinds shown; showHiddenDomains: SCP peers are shown too.
        /// </summary>
        public ShareOutTreeViewModel(DevShareDirectType direct, List<DevEnum> devTypes, bool isLazyLoad, bool showHiddenDomains)
        {
            this.devTypes = devTypes;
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
            RootDataSource = new ObservableCollectionAdv<TreeItemBase>(ExDomainList.Select(p => new ExDomainTreeItemViewModel(p)));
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
    }
}
