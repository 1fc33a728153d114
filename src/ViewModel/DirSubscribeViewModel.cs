/*
 * Drives a catalog-subscription screen. It holds a tree of external domains and shared devices,
 * tracks which local codes are subscribed, and sends subscribe or cancel requests through
 * DevShareOutBusiness. When the tree reports it has loaded, the subscribed set is rebuilt from the
 * server one external domain at a time, and the tree's roots are then published to RootDataSource
 * between the BeginDataUpdate and EndDataUpdate events. The subscribe and cancel paths build lists
 * of CatalogSubscribeEntity from checked or clicked nodes and save them. Only after a successful
 * save do they add or remove the same codes in SubscribeDict and raise a change notification for
 * it. GetLocalCode is the shared key: device nodes use their Code, and external-domain nodes use
 * "code#loginDomain".
 */
using DevExpress.Xpf.Grid;
using JALLATIX.CU.Common.Utils;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.CU.Common.ViewModel.DeviceTree;
using JALLATIX.CU.DeviceShare.UI;
using JALLATIX.CU.DeviceShare.ViewModel.DirSubscribe;
using JALLATIX.CU.DeviceShareBusiness;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.CU.Entity.Enums;
using JALLATIX.EIVS.CoreService;
using JALLATIX.EIVS.CoreService.Exceptions;
using JALLATIX.EIVS.CoreService.Extensions;
using JALLATIX.EIVS.CoreService.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace JALLATIX.CU.DeviceShare.ViewModel
{
    public class DirSubscribeViewModel : IVSViewModelBase
    {
        /// <summary>
        /// One instance serves both the per-domain subscription queries and every subscribe or
        /// cancel save.
        /// </summary>
        private readonly DevShareOutBusiness devShareOutBusiness = new DevShareOutBusiness();

        /// <summary>
        /// 目录订阅
        /// </summary>
        public DirSubscribeViewModel()
        {
            // Starts empty and is filled only by LoadSubscribeDict after the tree loads, so
            // IsSubscribed reports false for every node before then.
            SubscribeDict = new HashSet<string>();
            // Passes the Subscribe direction and the CAMREA and SERVER device types to the tree.
            ShareInTree = new ShareOutTreeViewModel(DevShareDirectType.Subscribe, new List<DevEnum> { DevEnum.CAMREA, DevEnum.SERVER }, true, false);
            SubscribeItemCommand = new DelegateCommand<TreeItemBase>(SubscribeItem);
            SubscribeChildrenCommand = new DelegateCommand<TreeItemBase>(SubscribeChildren);
            // The handler reloads subscriptions first, so SubscribeDict is current before the new
            // roots become visible; the UI-facing part then runs through the application
            // dispatcher.
            ShareInTree.TreeLoaded +=
                (sender, args) =>
                {
                    LoadSubscribeDict();
                    Application.Current.Dispatcher.CheckAndInvoke(
                        () =>
                        {
                            // Begin and End bracket the single RootDataSource assignment so a
                            // listener can suspend and resume its refresh around the swap; either
                            // event may have no subscribers.
                            if (BeginDataUpdate != null)
                            {
                                BeginDataUpdate(this, null);
                            }
                            RootDataSource = ShareInTree.RootDataSource;
                            if (EndDataUpdate != null)
                            {
                                EndDataUpdate(this, null);
                            }
                        });
                };
        }

        /// <summary>
        /// Delegate supplied from outside that returns the currently selected rows; BatchConfig
        /// applies times to them, and CanRenew treats a null delegate as no selection.
        /// </summary>
        public Func<List<TreeItemBase>> GetSourceSelectedRows;

        /// <summary>
        /// Rebuilds SubscribeDict from scratch with one server query per external domain, adding
        /// each returned LocalDevCode once. A failing domain is logged and skipped, so after an
        /// error the set holds only the codes of domains that answered.
        /// </summary>
        private void LoadSubscribeDict()
        {
            SubscribeDict.Clear();
            ShareInTree.ExDomainList.ForEach(n =>
            {
                try
                {
                    // Local codes come back from the server as stored. Every save sends ExDomain
                    // entries in the "code#loginDomain" form that GetLocalCode builds, so they
                    // match here.
                    devShareOutBusiness.GetCatalogSubscribeList(n.ExDomainCode)
                        .ForEach(p => AddSubscribe(p.LocalDevCode));
                }
                catch (IVSException ie)
                {
                    LogService.Error("Search CATALOG SUBSCRIBE LIST failed, domainCode : " + n.ExDomainCode + "response:" + ie.ResultCode);
                }
            });

        }

        /// <summary>
        /// 打开TREE，一次装载数据
        /// </summary>
        public event EventHandler BeginDataUpdate;
        /// <summary>
        /// 数据装载完毕
        /// </summary>
        public event EventHandler EndDataUpdate;

        /// <summary>
        /// 树的根节点数据
        /// </summary>
        public ObservableCollection<TreeItemBase> RootDataSource
        {
            // Set privately only from the TreeLoaded handler, where it points at the tree's own
            // root collection.
            get { return Get(() => RootDataSource); }
            private set { Set(() => RootDataSource, value); }
        }

        /// <summary>
        /// 共享目录信息
        /// </summary>
        public ShareOutTreeViewModel ShareInTree
        {
            get { return Get(() => ShareInTree); }
            set { Set(() => ShareInTree, value); }
        }

        /// <summary>
        /// A command to 全部订阅
        /// </summary>
        public ICommand SubscribeCommand { get { return new DelegateCommand(Subscribe, CanSubscribe); } }

        /// <summary>
        /// A command to 订阅
        /// </summary>
        public ICommand SubscribeItemCommand { get; set; }

        /// <summary>
        /// A command to 订阅Children
        /// </summary>
        public ICommand SubscribeChildrenCommand { get; set; }

        /// <summary>
        /// A command to 批量配置
        /// </summary>
        public ICommand BatchConfigCommand { get { return new DelegateCommand(BatchConfig, CanRenew); } }

        /// <summary>
        /// A command to 取消订阅
        /// </summary>
        public ICommand CancelSubscribeCommand { get { return new DelegateCommand(CancelSubscribe , CanCancelSubscribe); } }

        /// <summary>
        /// Edits time windows for several rows at once. The dialog is seeded from the tree's
        /// selected item, and on OK the chosen start and end go to every ShareDevTreeItemViewModel
        /// among the selected rows; other row types are skipped. Nothing is sent to the server
        /// here.
        /// </summary>
        private void BatchConfig()
        {
            var item = ShareInTree.TreeViewSelectItem as ShareDevTreeItemViewModel;
            if (item == null)
            {
                return;
            }
            var model = new DirSubscribeTimeViewModel();
            if (!string.IsNullOrEmpty(item.StartTime))
            {
                // Stored times are 14-digit strings in year, month, day, hour, minute, second
                // order; ParseExact throws FormatException on any other shape, and nothing here
                // catches it.
                model.StartTime = DateTime.ParseExact(item.StartTime,
                    "yyyyMMddHHmmss",
                    Thread.CurrentThread.CurrentCulture);
            }
            else
            {
                model.StartTime = DateTime.Now;
            }

            if (!string.IsNullOrEmpty(item.EndTime))
            {
                model.EndTime = DateTime.ParseExact(item.EndTime,
                    "yyyyMMddHHmmss",
                    Thread.CurrentThread.CurrentCulture);
            }
            else
            {
                // With no stored end, the window defaults to a start of now and an end 90 days
                // later.
                model.EndTime = DateTime.Now.AddDays(90);
            }

            var view = new WinDirSubscribeTime(model);
            var result = view.ShowDialog();
            // ShowDialog returns a nullable bool; only an explicit true applies the values, while
            // false or null leaves the rows unchanged.
            if (result.HasValue && result.Value)
            {
                // Formatted once outside the loop so every selected row gets identical strings.
                string stime = model.StartTime.ToString("yyyyMMddHHmmss");
                string etime = model.EndTime.ToString("yyyyMMddHHmmss");
                foreach (var i in GetSourceSelectedRows())
                {
                    var shareItem = i as ShareDevTreeItemViewModel;
                    if (shareItem != null)
                    {
                        shareItem.StartTime = stime;
                        shareItem.EndTime = etime;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a subscribe entry with empty times; SubscribeChildren uses it as the projection
        /// for each child.
        /// </summary>
        private CatalogSubscribeEntity ConverterToSubscribe(TreeItemBase item)
        {
            return new CatalogSubscribeEntity
            {
                LocalDevCode = GetLocalCode(item),
                Direct = DirectEnum.RESOURCE,
                StartTime = String.Empty,
                EndTime = String.Empty
            };
        }

        /// <summary>
        /// Subscribes only the direct children of item that are not yet in SubscribeDict; deeper
        /// descendants are not visited. When none are left, it returns before any server call.
        /// </summary>
        private void SubscribeChildren(TreeItemBase item)
        {
            var list = item.Children.Where(p => !IsSubscribed(p, SubscribeDict))
                .Select(ConverterToSubscribe)
                .ToList();
            try
            {
                if (list.Count == 0)
                {
                    return;
                }
                devShareOutBusiness.SaveSubscribeCatalog(list);
                // Local state follows the server: codes are added only after the save returns
                // without an IVSException.
                list.ForEach(p => AddSubscribe(p.LocalDevCode));
                this.NotifyPropertyChanged(() => SubscribeDict);
            }
            catch (IVSException ie)
            {
                MessageBoxDialog.ShowIVSException(ie);
                return;
            }

        }

        /// <summary>
        /// Acts as a toggle for one node. If the node's local code is already subscribed, it
        /// cancels the node together with the subscribed descendants that GetChilrenRecursion
        /// collects; otherwise it subscribes just the node with empty times.
        /// </summary>
        private void SubscribeItem(TreeItemBase item)
        {
            var list = new List<CatalogSubscribeEntity>();
            var catalog = new CatalogSubscribeEntity
            {
                LocalDevCode = GetLocalCode(item),
                Direct = DirectEnum.RESOURCE,
                StartTime = string.Empty,
                EndTime = string.Empty
            };
            list.Add(catalog);
            if (IsSubscribed(item, SubscribeDict))
            {
                try
                {

                    var childList = SystemUtils.GetChilrenRecursion(item.Children, p => p.Children,
                                                                    p => IsSubscribed(p, SubscribeDict));
                    // Descendant entries carry no times, since the whole list is a cancellation.
                    list.AddRange(childList.Select(p => new CatalogSubscribeEntity
                        {
                            LocalDevCode = GetLocalCode(p),
                            Direct = DirectEnum.RESOURCE
                        }));
                    // Every entry, the clicked node included, is flagged IsCancel so that one save
                    // call removes all of them.
                    list.ForEach(p => p.IsCancel = true);
                    devShareOutBusiness.SaveSubscribeCatalog(list);
                    // Removal from SubscribeDict happens only after the save succeeds; on an
                    // IVSException the set is left untouched and the error is shown.
                    list.ForEach(p => RemoveSubscribe(p.LocalDevCode));
                    this.NotifyPropertyChanged(() => SubscribeDict);

                }
                catch (IVSException ie)
                {
                    MessageBoxDialog.ShowIVSException(ie);
                    return;
                }

            }
            else
            {
                try
                {
                    devShareOutBusiness.SaveSubscribeCatalog(list);
                    list.ForEach(p => AddSubscribe(p.LocalDevCode));
                    this.NotifyPropertyChanged(() => SubscribeDict);
                }
                catch (IVSException ie)
                {
                    MessageBoxDialog.ShowIVSException(ie);
                    return;
                }
            }
        }

        /// <summary>
        /// Batch configuration is enabled only when two or more rows are selected, and is disabled
        /// while the delegate is unset.
        /// </summary>
        private bool CanRenew(object o)
        {
            if (GetSourceSelectedRows == null)
            {
                return false;
            }
            return GetSourceSelectedRows().Count > 1;
        }

        /// <summary>
        /// Single-item version of BatchConfig with the same defaults and dialog. The result is
        /// written only to the tree's selected item and only locally; Subscribe later sends these
        /// times for checked devices.
        /// </summary>
        public void EditSubscribe()
        {
            var item = ShareInTree.TreeViewSelectItem as ShareDevTreeItemViewModel;
            if (item == null)
            {
                return;
            }
            var model = new DirSubscribeTimeViewModel();
            if (!string.IsNullOrEmpty(item.StartTime))
            {
                model.StartTime = DateTime.ParseExact(item.StartTime,
                                                      "yyyyMMddHHmmss",
                                                      Thread.CurrentThread.CurrentCulture);

            }
            else
            {
                model.StartTime = DateTime.Now;
            }

            if (!string.IsNullOrEmpty(item.EndTime))
            {
                model.EndTime = DateTime.ParseExact(item.EndTime,
                                                      "yyyyMMddHHmmss",
                                                      Thread.CurrentThread.CurrentCulture);
            }
            else
            {
                model.EndTime = DateTime.Now.AddDays(90);
            }

            var view = new WinDirSubscribeTime(model);
            var result = view.ShowDialog();
            if (result.HasValue && result.Value)
            {
                // Written back in the same 14-digit format that the parse above expects, so
                // reopening the dialog shows these values.
                item.StartTime = model.StartTime.ToString("yyyyMMddHHmmss");
                item.EndTime = model.EndTime.ToString("yyyyMMddHHmmss");
            }
        }

        /// <summary>
        /// 订阅
        /// </summary>
        private void Subscribe()
        {
            // Walks each external-domain root. A domain whose IsChecked is not true is searched
            // for checked devices instead of being sent whole.
            var list = new List<CatalogSubscribeEntity>();
            // A fully checked domain is sent as a single entry keyed by its local code
            // ("code#loginDomain", as GetLocalCode builds it), and its children are skipped.
            foreach (var domainItem in RootDataSource.OfType<ExDomainTreeItemViewModel>())
            {
                if (domainItem.IsChecked == true)
                {
                    var catalog = new CatalogSubscribeEntity
                    {
                        LocalDevCode = GetLocalCode(domainItem),
                        Direct = DirectEnum.RESOURCE,
                        StartTime = string.Empty,
                        EndTime = string.Empty
                    };
                    list.Add(catalog);
                    continue;
                }
                // RecursionAction receives the device children, a child selector that yields null
                // for a node without children, and a predicate that is false exactly for checked
                // nodes. The action adds only nodes whose IsChecked is true, using the entity's
                // DeviceCode and the node's stored times.
                SystemUtils.RecursionAction(domainItem.Children.OfType<ShareDevTreeItemViewModel>(),
                    p => p.Children == null ? null : p.Children.OfType<ShareDevTreeItemViewModel>(), p => p.IsChecked != true,
                    p =>
                    {
                        if (p.IsChecked == true)
                        {
                            var shareDev = new CatalogSubscribeEntity
                            {
                                LocalDevCode = p.Entity.DeviceCode,
                                Direct = DirectEnum.RESOURCE,
                                StartTime = p.StartTime,
                                EndTime = p.EndTime,
                            };
                            list.Add(shareDev);
                        }
                    });
            }

            // When nothing is checked anywhere, a hint is shown and no request is made.
            if (list.Count == 0)
            {
                MessageBoxDialog.ShowMessage("PleaseData".FindResource(),
                                             "Hint");
                return;
            }

            try
            {
                // The success message appears only after both the save and the local update
                // complete; on an IVSException the error dialog is shown instead.
                devShareOutBusiness.SaveSubscribeCatalog(list);
                list.ForEach(p => AddSubscribe(p.LocalDevCode));
                this.NotifyPropertyChanged(() => SubscribeDict);
            }
            catch (IVSException ie)
            {
                MessageBoxDialog.ShowIVSException(ie);
                return;
            }
            MessageBoxDialog.ShowMessage("SubscribeSuccess".FindResource(),
                                         "Hint".FindResource());


        }

        /// <summary>
        /// Keeps SubscribeDict free of duplicates; adding a code that is already present does
        /// nothing.
        /// </summary>
        private void AddSubscribe(string localCode)
        {
            if (!SubscribeDict.Contains(localCode))
            {
                SubscribeDict.Add(localCode);
            }
        }

        /// <summary>
        /// Always true, so the subscribe command is always enabled; Subscribe itself reports an
        /// empty selection with a hint.
        /// </summary>
        private bool CanSubscribe(object o)
        {
            return true;
        }

        /// <summary>
        /// Always true; CancelSubscribe reports an empty selection itself.
        /// </summary>
        private bool CanCancelSubscribe(object obj)
        {
            return true;
        }

        /// <summary>
        /// Mirrors Subscribe, but the entries are flagged IsCancel and no times are set. A checked
        /// domain is likewise sent once under its local code.
        /// </summary>
        private void CancelSubscribe()
        {
            var list = new List<CatalogSubscribeEntity>();
            // Uses the same tree walk as Subscribe, so a node chosen in both yields the same
            // LocalDevCode.
            foreach (var domainItem in RootDataSource.OfType<ExDomainTreeItemViewModel>())
            {
                if (domainItem.IsChecked == true)
                {
                    var catalog = new CatalogSubscribeEntity
                    {
                        LocalDevCode = GetLocalCode(domainItem),
                        Direct = DirectEnum.RESOURCE,
                        IsCancel = true
                    };
                    list.Add(catalog);
                    continue;
                }
                SystemUtils.RecursionAction(domainItem.Children.OfType<ShareDevTreeItemViewModel>(),
                    p => p.Children == null ? null : p.Children.OfType<ShareDevTreeItemViewModel>(), p => p.IsChecked != true,
                    p =>
                    {
                        if (p.IsChecked == true)
                        {
                            var shareDev = new CatalogSubscribeEntity
                            {
                                LocalDevCode = p.Entity.DeviceCode,
                                Direct = DirectEnum.RESOURCE,
                                IsCancel = true
                            };
                            list.Add(shareDev);
                        }
                    });
            }

            if (list.Count == 0)
            {
                MessageBoxDialog.ShowMessage("PleaseData".FindResource(),
                                             "Hint");
                return;
            }

            try
            {
                devShareOutBusiness.SaveSubscribeCatalog(list);
                // Removal runs only after the server accepts the cancellation; a code not present
                // in SubscribeDict is ignored.
                list.ForEach(p => RemoveSubscribe(p.LocalDevCode));
                this.NotifyPropertyChanged(() => SubscribeDict);
                MessageBoxDialog.ShowMessage("SubscribeSuccess".FindResource(),
                                             "Hint".FindResource());
            }
            catch (IVSException ie)
            {
                MessageBoxDialog.ShowIVSException(ie);
                return;
            }


        }

        /// <summary>
        /// Removing an absent code is a no-op.
        /// </summary>
        private void RemoveSubscribe(string localCode)
        {
            if (SubscribeDict.Contains(localCode))
            {
                SubscribeDict.Remove(localCode);
            }
        }

        /// <summary>
        /// 被订阅的节点
        /// </summary>
        public HashSet<string> SubscribeDict { get; set; }

        /// <summary>
        /// Checks a node's own local code against the set, and a null set means nothing counts as
        /// subscribed. For example, an external domain with Code "D1" under login domain "L0"
        /// matches only the entry "D1#L0".
        /// </summary>
        internal static bool IsSubscribed(TreeItemBase item, HashSet<string> set)
        {
            if (set == null)
            {
                return false;
            }
            string localCode = GetLocalCode(item);
            return set.Contains(localCode);
        }

        /// <summary>
        /// Maps a node to the key used both in SubscribeDict and in save requests. A shared device
        /// yields its Code unchanged, an external domain yields its Code and the login domain
        /// joined by '#', and any other node type yields string.Empty.
        /// </summary>
        private static string GetLocalCode(TreeItemBase item)
        {
            var shareDev = item as ShareDevTreeItemViewModel;
            if (shareDev != null)
            {
                return shareDev.Code;
            }

            var exDomain = item as ExDomainTreeItemViewModel;
            if (exDomain != null)
            {
                return string.Format("{0}#{1}", exDomain.Code, SingletonObj.LoginDomainCode);
            }
            return string.Empty;
        }

        /// <summary>
        /// Reports whether any ancestor, not the node itself, is subscribed, by walking Parent
        /// links upward and testing each ancestor's local code.
        /// </summary>
        internal static bool IsParentSubscribed(TreeItemBase item, HashSet<string> set)
        {
            if (set == null)
            {
                return false;
            }
            TreeItemBase parent = item.Parent;
            int i = 0;
            while (parent != null)
            {
                string localCode = GetLocalCode(parent);
                if (set.Contains(localCode))
                {
                    return true;
                }
                parent = parent.Parent;
                // Bounds the walk so cyclic Parent links cannot loop forever. The check trips with
                // i at 1024 after 1025 ancestors have been tested, and the method then logs and
                // returns false.
                if (i >= 1024)
                {
                    LogService.Error("Something is wrong,dead cycle");
                    return false;
                }
                i++;
            }
            return false;
        }

        /// <summary>
        /// 扩大的加载节点
        /// </summary>
        public void NodeExpand(ExDomainTreeItemViewModel domain)
        {
            // Loads the devices shared by an external domain, keyed by the domain's ExDomainCode
            // with "#0" appended, so "X" gives "X#0".
            List<ShareDevEntity> children;
            ShareInTree.LoadDevInfo(domain.Entity.ExDomainCode,
                                    domain.Entity.DomainCode,
                                    out children,
                                    domain.Entity.ExDomainCode + "#0");
            // A null result leaves the domain's existing ShareList in place.
            if (children != null)
            {
                domain.ShareList = children;
            }

        }

        /// <summary>
        /// Loads the children of a shared device using the first two '#'-separated parts of its
        /// Code, so "A#B#C" gives "A#B"; a Code with no '#' loads nothing.
        /// </summary>
        public void NodeExpand(ShareDevTreeItemViewModel shareDev)
        {
            List<ShareDevEntity> childDevShareList;
            var tempDomainList = shareDev.Code.Split('#');
            if (tempDomainList.Length >= 2)
            {
                ShareInTree.LoadDevInfoEx(shareDev.Entity.ExDomainCode,
                             shareDev.Entity.DomainCode,
                             out childDevShareList,
                             tempDomainList[0] + "#" + tempDomainList[1]);
                var list = childDevShareList.Select(CreateShareItem).ToList();
                if (list != null)
                {
                    shareDev.Children.AddRange(list, false);
                    // Parent is set on every new child so that IsParentSubscribed and later
                    // expansions can walk back up to this device.
                    list.ForEach(p => p.Parent = shareDev);
                }
            }
        }

        /// <summary>
        /// Wraps each loaded entity in its own tree item; NodeExpand uses it as the Select
        /// projection.
        /// </summary>
        private ShareDevTreeItemViewModel CreateShareItem(ShareDevEntity p)
        {
            return new ShareDevTreeItemViewModel(p);
        }

    }
}
