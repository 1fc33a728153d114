/*
 * View model for an editor that picks source devices and shares them into an external domain. The
 * constructor reads one configuration value to decide whether the source tree holds encoders or
 * cameras, builds the commands and sets the initial filter flags. The toggle properties then edit
 * ShowDevTypes or hide and re-show offline or shared devices in the source tree. Choosing an
 * external domain loads its share data and refreshes the source tree on a background task, but
 * only once IsInit is false. AddGroupInShare adds a dialog-created entry to the share tree and to
 * the share lists and dictionaries that the class's other methods also read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JALLATIX.CU.Common.ViewModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using JALLATIX.CU.Common.ViewModel.DeviceTree;
using JALLATIX.CU.Common.Utils;
using JALLATIX.CU.CommonBusiness.Common;
using JALLATIX.CU.CommonBusiness.Device;
using JALLATIX.EIVS.CoreService.Utils;
using DevExpress.Xpf.Grid;
using System.Threading.Tasks;
using JALLATIX.CU.DeviceShare.UI;
using JALLATIX.CU.Entity.DTO;
using System.Windows.Controls;
using JALLATIX.EIVS.CoreService.Extensions;
using JALLATIX.CU.Entity.Enums;
using JALLATIX.CU.DeviceShare.ViewModel.DeviceShare;
using System.Timers;
using JALLATIX.CU.DeviceShareBusiness;
using System.Collections;


namespace JALLATIX.CU.DeviceShare.ViewModel
{
    public partial class DeviceShareEditorViewModel : TreeViewModelBase
    {
        public const string RootParentGroupID = "-1";

        internal const int SubCodeLength = 10;
        internal const int WholeCodeLength = 20;

        /// <summary>
        /// Callbacks set from outside; they stay null until assigned, so code that runs before the
        /// view exists cannot rely on them.
        /// </summary>
        public Func<List<TreeItemBase>> GetSourceSelectedRows;
        public Func<List<TreeItemBase>> GetShareSelectedRows;
        public Func<List<TreeItemBase>> GetShareSelectedRow;
        public Action SourceBeginAction;
        public Action SourceEndAction;

        public Action<TreeItemBase> ZoomToItemInSourceTree;
        public Action<ShareDevTreeItemViewModel> ZoomToItemInShareTree;

        public Action<List<TreeItemBase>> SelectSourceItems { get; set; }

        /// <summary>
        /// Hides the base class's SourceTree with the concrete DeviceTreeViewModel built in the
        /// constructor.
        /// </summary>
        public new DeviceTreeViewModel SourceTree { get; set; }
        public List<TreeItemViewModelBase> SourceSelectedRows
        {
            get { return Get(() => SourceSelectedRows); }
            set { Set(() => SourceSelectedRows, value); }
        }

        public ObservableCollectionAdv<ExDomainTreeItemViewModel> ExDomainItems { get; set; }

        private const int IndexOfNetworkSource = 13;

        private const int LastRandomCount = 6;

        public ExDomainTreeItemViewModel SelectedExDomainItem
        {
            get { return Get(() => SelectedExDomainItem); }
            set
            {
                Set(() => SelectedExDomainItem, value);
                // While IsInit is true, setting a domain only stores it and loads nothing; a null
                // value also loads nothing.
                if (!IsInit&&value!=null)
                {
                    IsLoading = true;
                    // The share data for the chosen domain is loaded before the source tree is
                    // refreshed, and IsLoading is cleared only after both. All three steps run on
                    // a thread-pool thread, not the UI thread.
                    Task.Factory.StartNew(() =>
                        {
                            this.LoadShareInfo(value);
                            this.SourceTreeRefresh();
                            IsLoading = false;
                        });
                }

            }
        }

        public TreeItemBase ShareFocusedRow
        {
            get { return Get(() => ShareFocusedRow); }
            set { Set(() => ShareFocusedRow, value); }
        }
        public IEnumerable<ShareDevTreeItemViewModel> SelectedShareItems
        {
            get
            {
                // Lazy query, evaluated again on each enumeration; IsChecked == true leaves out
                // both unchecked and indeterminate (null) items.
                return SharedItemList.Where(p => p.IsChecked == true);
            }
        }
        public string SourceSearchText
        {
            get { return Get(() => SourceSearchText); }
            set
            {
                // Returns early on an unchanged value, so no change notification is raised.
                if (SourceSearchText == value)
                {
                    return;
                }
                Set(() => SourceSearchText, value);

            }
        }

        public bool IsShowOnlyShared
        {
            get { return Get(() => IsShowOnlyShared); }
            set
            {
                if (IsShowOnlyShared == value)
                {
                    return;
                }
                Set(() => IsShowOnlyShared, value);
                // Going by the calls, true hides shared devices in the source tree and false shows
                // them again.
                if (value)
                    HideSharedDevices();
                else
                    ShowSharedDevices();
                // Removing or re-adding nodes can change which nodes have children, so the expand
                // buttons are recomputed from the first root node of the view's source tree.
                if (CtrlDeviceShareEditor != null)
                {
                    if (CtrlDeviceShareEditor.sourceView.Nodes.Any())
                    {
                        DXTreeListHelper.ProcessNodeExpandButtonVisible(CtrlDeviceShareEditor.sourceView.Nodes.First());
                    }
                }
                // Clears the source selection, because selected rows may now be hidden.
                SelectSourceItems(new List<TreeItemBase>());
            }
        }

        /// <summary>
        /// Passed to the share result window when adding an entry fails.
        /// </summary>
        private Dictionary<string, TreeItemBase> SharingSourceItems { get; set; }

        /// <summary>
        /// 查找结果列表。
        /// </summary>
        public ObservableCollectionAdv<DeviceTreeItemBaseViewModel> SourceSearchedItems { get; set; }


        /// <summary>
        /// 是否初始化
        /// </summary>
        private bool IsInit { get; set; }


        public bool IsShowCamera
        {
            get { return Get(() => IsShowCamera); }
            set
            {
                Set(() => IsShowCamera, value);
                // The Contains check keeps DevEnum.Camera from being added twice; Remove does
                // nothing if it is missing. ShowDevTypes must exist before this setter runs, which
                // is why the constructor creates it first.
                if (value)
                {
                    if (!ShowDevTypes.Contains(DevEnum.Camera))
                        ShowDevTypes.Add(DevEnum.Camera);
                }
                else
                {
                    ShowDevTypes.Remove(DevEnum.Camera);
                }

            }
        }
        public bool IsShowAlarmIn
        {
            get { return Get(() => IsShowAlarmIn); }
            set
            {
                Set(() => IsShowAlarmIn, value);
                // Same add-once/remove rule as IsShowCamera, for DevEnum.AlarmInput.
                if (value)
                {
                    if (!ShowDevTypes.Contains(DevEnum.AlarmInput))
                        ShowDevTypes.Add(DevEnum.AlarmInput);
                }
                else
                {
                    ShowDevTypes.Remove(DevEnum.AlarmInput);
                }

            }

        }

        public bool IsShowAlarmOut
        {
            get { return Get(() => IsShowAlarmOut); }
            set
            {
                Set(() => IsShowAlarmOut, value);
                // Same add-once/remove rule, for DevEnum.AlarmOutput.
                if (value)
                {
                    if (!ShowDevTypes.Contains(DevEnum.AlarmOutput))
                        ShowDevTypes.Add(DevEnum.AlarmOutput);
                }
                else
                {
                    ShowDevTypes.Remove(DevEnum.AlarmOutput);
                }

            }
        }


        public bool IsEnabledAlarmIn
        {
            get { return Get(() => IsEnabledAlarmIn); }
            set { Set(() => IsEnabledAlarmIn, value); }
        }


        public bool IsEnabledAlarmOut
        {
            get { return Get(() => IsEnabledAlarmOut); }
            set { Set(() => IsEnabledAlarmOut, value); }
        }



        public CtrlDeviceShareEditor CtrlDeviceShareEditor { get; set; }



        readonly DevShareBusiness deviceShareBusiness = new DevShareBusiness();




        public bool IsShareOffLineDev
        {
            get { return Get(() => IsShareOffLineDev); }
            // There is no equality guard, so every assignment runs the show or hide path again.
            set
            {
                Set(() => IsShareOffLineDev, value);
                if (value)
                {
                    ShowOffLineDevices();
                }
                else
                {
                    HideOffLineDevices();
                }
                // Both null checks matter because the constructor sets this property before any
                // editor control or SelectSourceItems callback has been assigned.
                if (CtrlDeviceShareEditor != null)
                {
                    if (CtrlDeviceShareEditor.sourceView.Nodes.Any())
                    {
                        DXTreeListHelper.ProcessNodeExpandButtonVisible(CtrlDeviceShareEditor.sourceView.Nodes.First());
                    }
                }
                if (SelectSourceItems != null)
                {
                    SelectSourceItems(new List<TreeItemBase>());
                }
            }
        }

     

        
        DeviceShareHelper helper = new DeviceShareHelper();

        private Dictionary<IVSDeviceType, DeviceTreeDataProvider> hiddenProviders = new Dictionary<IVSDeviceType, DeviceTreeDataProvider>();

        private CancelableHook _cancelHook = new CancelableHook();

        private DevShareOutBusiness shareOutBusiness = new DevShareOutBusiness();

        /// <summary>
        /// The interval is 10000 ms (10 seconds). System.Timers.Timer raises Elapsed on a
        /// thread-pool thread, and the constructor attaches the handler without starting the timer.
        /// </summary>
        private System.Timers.Timer checkDiagnoseResultTimer = new System.Timers.Timer(10000d);

        private void HideOffLineDevices()
        {
            // Only CameraTreeItemViewModel items with IsOnline == false qualify; for other item
            // types the ?. gives null, and null == false is false. Grouping by Parent lets each
            // parent remove all its offline children in one call. ToList runs the query before the
            // tree changes.
            var offLineDevices =
                this.SourceTree.DevcieItemList.Where(p => (p as CameraTreeItemViewModel)?.IsOnline == false).GroupBy(p => p.Parent, p => p).ToList();
            // The removal runs inside StartDataUpdate so the tree is changed as one batch.
            StartDataUpdate(() =>
            {

                offLineDevices.ForEach(p =>
                    {
                        p.Key.Children.RemoveList(p);
                    });
            });
        }

        private void ShowOffLineDevices()
        {
            var offLineDevices =
this.SourceTree.DevcieItemList.Where(p => (p as CameraTreeItemViewModel)?.IsOnline == false).GroupBy(p => p.Parent, p => p).ToList();
            StartDataUpdate(() =>
            {
                offLineDevices.ForEach(p =>
                {
                    // AddRangeByOrder with SourceOrderComparer puts the items back in sorted order
                    // instead of adding them at the end.
                    p.Key.Children.AddRangeByOrder(p, SourceOrderComparer);
                });
            });
        }




        public ICommand AddToShareCommand
        { get; set; }

        public ICommand CancelShareCommand
        { get; set; }

        public ICommand SourceRefreshCommand
        { get; set; }

        public ICommand ShareToOtherCommand
        { get; set; }

        public ICommand ShowDeviceTypeCommand
        { get; set; }

        public ICommand ClearDeviceIDCommand
        { get; set; }

        public ICommand ClearChildrenDeviceIDCommand
        { get; set; }

        public ICommand AutoGenerateDeviceIDCommand
        { get; set; }

        public ICommand AutoGenerateChildrenCommand
        { get; set; }

        public ICommand FollowDeviceIDCommand
        { get; set; }
        public ICommand FromOrginCodeCommand
        { get; set; }

        public ICommand SetNetworkSourceCommand
        { get; set; }
        public ICommand SetNetworkSourceInShareCommand
        { get; set; }
        public ICommand AddGroupInShareCommand { get; set; }
        public ICommand ImportDeviceCommand
        {
            // Unlike the commands created in the constructor, this getter builds a new
            // DelegateCommand on every read.
            get { return new DelegateCommand(ImportDevice, CanExeBatchUpdate); }
        }

        public ICommand ExportDeviceCommand
        {
            get { return new DelegateCommand(ExportDevice, CanExeBatchUpdate); }
        }

        public ICommand CheckShareItemCommand { get; set; }

        public DeviceShareEditorViewModel()
        {
            #region Command初始化
            AddToShareCommand = new DelegateCommand(AddToShare, CanAddToShare);
            CancelShareCommand = new DelegateCommand(CancelShare, CanCancelShare);
            SourceRefreshCommand = new DelegateCommand(SourceTreeRefresh, CanSourceTreeRefresh);
            ShareToOtherCommand = new DelegateCommand(ShareToOther, CanShareToOther);
            ShowDeviceTypeCommand = new DelegateCommand<DevEnum>(ShowDeviceType, CanShowDeviceType);
            ClearDeviceIDCommand = new DelegateCommand(ClearDeviceID);
            ClearChildrenDeviceIDCommand = new DelegateCommand(ClearChildrenDeviceID);
            AutoGenerateDeviceIDCommand = new DelegateCommand(AutoGenerate);
            AutoGenerateChildrenCommand = new DelegateCommand(AutoGenerateChildren);
            FollowDeviceIDCommand = new DelegateCommand(FollowDeviceID);
            SetNetworkSourceCommand = new DelegateCommand<int>(SetNetworkSource);
            SetNetworkSourceInShareCommand = new DelegateCommand<int>(SetNetworkSourceInShare);
            AddGroupInShareCommand = new DelegateCommand(AddGroupInShare, CanAddGroupInShare);
            CheckShareItemCommand = new DelegateCommand<TreeItemBase>(CheckShareItem);
            #endregion

            CommonBusinesses commonBusinesses = new CommonBusinesses();
            // Only the first ConfigList entry is read. The value "1" builds an encoder source
            // tree; any other value builds a camera tree, including a missing config, a null list
            // or an empty list (value stays "").
            var config = commonBusinesses.GetConfigInfo("ShadowCameraExDomainSharing", "SMU_CFG");
            string value = "";
            if (config != null && config.ConfigList != null&&config.ConfigList.Count()>0)
            {
                value = config.ConfigList[0].ConfigValue;
            }
            if ("1" == value)
            {
                SourceTree = new DeviceTreeViewModel(new List<Entity.Enums.IVSDeviceType> { Entity.Enums.IVSDeviceType.Encoder }, true)
                {
                    ShowEmptyGroups=true,
                    IsShowLocalAndSubDomainOnly=true
                };
                SourceTree.ShowDeviceType = Entity.Enums.IVSDeviceType.Encoder;
            }
            else
            {
                SourceTree = new DeviceTreeViewModel(new List<Entity.Enums.IVSDeviceType> { Entity.Enums.IVSDeviceType.Camera }, true)
                {
                    ShowEmptyGroups = true,
                    IsShowLocalAndSubDomainOnly = true
                };
                SourceTree.ShowDeviceType = Entity.Enums.IVSDeviceType.Camera;
            }

            // Handlers are attached once here; this view model wires the source tree's update and
            // load events only in this constructor.
            SourceTree.BeginDataUpdate += SourceTree_BeginDataUpdate;
            SourceTree.EndDataUpdate += SourceTree_EndDataUpdate;
            SourceTree.DeviceTreeLoaded += SourceTree_DeviceTreeLoaded;
            ExDomainItems = new ObservableCollectionAdv<ExDomainTreeItemViewModel>();


            // Set before the toggles below; it blocks domain loading in SelectedExDomainItem until
            // it is cleared.
            IsInit = true;
            // Starts with Local and Camera, so IsShowCamera = true on the next line finds Camera
            // already present and adds nothing.
            ShowDevTypes = new List<DevEnum> { DevEnum.Local, DevEnum.Camera };
            IsShowCamera = true;
            SharingSourceItems = new Dictionary<string, TreeItemBase>();

            // Runs the show path for offline devices while CtrlDeviceShareEditor and
            // SelectSourceItems are still null, which the setter's null checks allow for.
            IsShareOffLineDev = true;
            checkDiagnoseResultTimer.Elapsed += checkDiagnoseResultTimer_Elapsed;
            SourceTree.Loaded += new EventHandler(SourceTree_Loaded);
        }

        void SourceTree_Loaded(object sender, EventArgs e)
        {
            // Applies the shared-device filter again whenever the source tree reports Loaded, so
            // nodes that come with a load are filtered as well.
            if (IsShowOnlyShared)
            {
                HideSharedDevices();
            }
        }


        private List<ShareDevTreeItemViewModel> _sharedItemList = new List<ShareDevTreeItemViewModel>();

        #region 逻辑方法
        public void CheckShareItem(TreeItemBase item)
        {
            // An indeterminate (null) item counts as unchecked. For example, clicking a partly
            // checked group clears the group and all of its children.
            bool? newCheck = item.IsChecked == true;
            if (newCheck == false)
            {
                var sourceParent = item.Parent;
                // When unchecking, every ancestor up to the root is set to false before
                // SetParentCheck recomputes the parent states from the item.
                while (sourceParent != null)
                {
                    sourceParent.IsChecked = false;
                    sourceParent = sourceParent.Parent;
                }
            }
            DeviceTreeViewModelBase.SetChildrenCheck(item, newCheck == true);
            DeviceTreeViewModelBase.SetParentCheck(item, newCheck);
            // Tells the visible share items to raise their checked-state notification so the grid
            // repaints.
            RaiseShareVisibleItems(p => p.NotifyChecked());
        }

        private List<DeviceGroupItem> exDomainGroupList = new List<DeviceGroupItem>();
        List<string> ExportContent = new List<string>();

        public Func<string, DialogViewModelBase> GetDialogAction { get; set; }

        private T GetDialog<T>() where T : DialogViewModelBase
        {
            // Looks the dialog up by the full type name of T. It returns null when no lookup is
            // set or when the result is not a T.
            return GetDialogAction == null ? null : GetDialogAction(typeof(T).FullName) as T;
        }

        private void AddGroupInShare()
        {

            var currentItem = ShareFocusedRow;
            var share = currentItem as ShareDevTreeItemViewModel;
            var dlg = GetDialog<AddGroupViewModel>();
            if (dlg == null)
            {
                return;
            }
            TreeItemBase parentItem;
            // A focused share device gets its new entry added beside it, under its parent; a
            // focused group or other row becomes the parent itself.
            if (share != null && share.Entity.IsDevice)
            {
                parentItem = currentItem.Parent;
            }
            else
            {
                parentItem = currentItem;
            }
            // The dialog gets the parent ID, the business object, the existing share IDs and the
            // selected domain's code. SelectedExDomainItem must therefore be set before this runs.
            dlg.ParentID = this.GetParentID(parentItem);
            dlg.Business = deviceShareBusiness;
            dlg.ShareIDs = helper.ShareIDs;
            dlg.ExDomainCode = SelectedExDomainItem.Entity.ExDomainCode;

            if (dlg.ShowDialog() == true)
            {
                // If any entries failed, the result window opens on the UI dispatcher and nothing
                // is added to the share tree.
                if (dlg.AddErrorList.Count > 0)
                {
                    Application.Current.Dispatcher.CheckAndInvoke(() =>
                        {
                            var win = new UI.DeviceShare.WinDeviceShareResult(SelectedExDomainItem.Entity, dlg.AddErrorList, SharingSourceItems);

                            win.ShowDialog();
                        });
                    return;
                }
                // The new device ID is registered with the helper so later ID checks include it.
                helper.AddDeviceID(dlg.DeviceID);
                var newItem = new ShareDevTreeItemViewModel(dlg.ShareEntity);
                newItem.Parent = parentItem;
                // InsertByOrder with ShareItemCompare keeps siblings in sorted order.
                parentItem.Children.InsertByOrder(ShareItemCompare, newItem, clone: true);

                SharedItemList.Add(newItem);

                // Keyed by the origin device code with duplicates allowed, since one origin code
                // can map to several share items. ShareItemDict below is keyed by DeviceID and
                // overwrites any earlier entry with that ID.
                DeviceCodeShareItemsDict.AddDuplicateKey(newItem.Entity.OriginDevCode, newItem);
                this.ShareItemDict[newItem.DeviceID] = newItem;

            }


        }
        #endregion
    }



}
