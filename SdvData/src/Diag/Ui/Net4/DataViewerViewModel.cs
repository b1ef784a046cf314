using System;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui.Net3;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Alvovio.Diag.Ui.Elements;
using Alvovio.Diag.Viewer.Ui;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net4
{
	/// <summary>
    /// assume it is only closed once
	/// </summary>
    [Localize]
	public class DataViewerViewModel : UserControlViewModel<DataViewer>
	{
        public ObservableCollection<KeyValuePair<Int32, String>> ProfileList { get {return _ProfileList; } }
        public Int32 SelectedProfile { get; set; }

		public GridLength TreeColWidth
		{
			get { return _TreeColWidth; }
			set
			{
				_TreeColWidth = value;
				OnPropertyChanged("TreeColWidth");
			}
		}

		[Localize]
		public ViewTree ViewTree
		{
			get { return _ViewTree; }
		}

		public ViewTreeItem SelectedViewTreeItem { get; set; }

        /// <summary>
        /// This currently fills nothing, so ProfileList stays empty.
        /// </summary>
        public void FillProfileList()
        {
        }

        public void FillViewTree(String profile)
        {
			// A new, empty tree replaces the old one each time this runs. The profile argument is
			// not used here.
			_ViewTree = new ViewTree();
        }


        ObservableCollection<KeyValuePair<Int32, String>> _ProfileList = new ObservableCollection<KeyValuePair<Int32, String>>();

        //
        // Constructor
        //
        public DataViewerViewModel()
        {
            user_width = false;
            // This reads View while still in the constructor, so it depends on the base class
            // already holding the view.
            View.TreeExpander.IsOpen = true;
            TreeColWidth = new GridLength( 150 );
            // The subscription is never removed in the code shown, so the handler lives as long as
            // AppUi3.Current.
            AppUi3.Current.OnNavigate += new AppUi3.NavigateEventHandler(Current_OnNavigate);
        }

        
        private void Current_OnNavigate(object sender, AppUi3.NavigateEventArgs eventargs)
        {
            // This asks only when leaving the data viewer page while connected for comparison. OK
            // drops the connection, and Cancel keeps the user on the page.
            if (eventargs.Page != "DataViewer_LT" && ComparisonPipe.Current.State == ComparisonPipe.ConnectionState.Connected)
            {
                if (Ui.LtMessageBox.Show(LtString.Format("MovingFromDataViewer_LT", "Alvovio Diagnostic Tool Viewer"),
                                Alvovio.Help.UiNames.ThisApp, System.Windows.Forms.MessageBoxButtons.OKCancel)
                                == System.Windows.Forms.DialogResult.OK)
                {
                    // Release the connection and open DataViewer
                    ComparisonPipe.Current.ReleaseConnection();
                }
                else
                {
                    eventargs.Cancel = true;
                }
            }
        }

		protected override void OnCreated()
		{
            try
            {
                (AppUi3.Current.Settings as UserSettings).PluginsFinished.WaitOne();
                (AppUi3.Current.Settings as UserSettings).AddPluginViews();
                FillProfileList();
                OnPropertyChanged("ProfileList");
                FillViewTree("All");
                // Texts are localized before the tree change is announced, so the tree is first
                // shown already translated.
                UpdateIsoText();
                OnPropertyChanged("ViewTree");

                // Display the current comparison state on the menu item
                _ComparisonMenuItem.SetName();

                // Subscribe to compare cmds coming from PipeComparisonHelper, once even when
                // creation runs again
                ComparisonPipe.Current.ProcessCompareCmd -= ProcessCompareCmdSdvData;
                ComparisonPipe.Current.ProcessCompareCmd += ProcessCompareCmdSdvData;

                // This viewer is done processing the cmd from the cmp client
                // Go ahead and reset the variables
                ComparisonPipe.Current.CmdInProgress = false;
            }
            catch (Exception e)
            {
                e.ReportToUser("Unable to display views due to exception:", true);
            }
		}

		protected override void OnClosing()
		{
            // Assigning null detaches every subscriber, not just this view model. This relies on
            // the class comment that it is closed only once.
            ComparisonPipe.Current.ProcessCompareCmd = null;
        }

        protected override void OnLoaded()
        {
            // When the ReloadViewTree flag is set, the whole creation step runs again, and the
            // flag is cleared afterwards so it reloads only once.
            if (Alvovio.Diag.Framework.App.Current.VarList.Get<bool>("ReloadViewTree", false))
            {
                OnCreated();
                Alvovio.Diag.Framework.App.Current.VarList.Add("ReloadViewTree", false);
            }

            AddMenuItems();

            // Coming back from a different view and we should verify
            // that the command is no longer in progress
            ComparisonPipe.Current.CmdInProgress = false;
        }

        protected override void OnUnloaded()
        {
            RemoveMenuItems();
        }

        protected override void OnIsoChanged()
        {
            base.OnIsoChanged();

            if (ViewTree != null)
            {
                // The tree is re-sorted because item names change with the language, and so does
                // their order.
                ViewTree.Sort();
            }
        }

        public DockingTabItem AddView(ViewTreeItem viewTreeItem)
        {
            DockingTabItem TabCreated = _AddViewHelper(viewTreeItem);
            if( TabCreated != null)
            {
                // The tab title follows the tree item's Name, so it updates when the item is
                // re-translated.
                BindingOperations.SetBinding(TabCreated, DockingTabItem.TabNameProperty, new Binding("Name") { Source = viewTreeItem });
            }
            return TabCreated;
        }

        private DockingTabItem _AddViewHelper(ViewTreeItem viewTreeItem)
        {
            DataViewerTab tab = DataViewerTab.Instance;
            // to notify server viewtree item has been clicked
            new ViewClicked(viewTreeItem);

            try
            {
                SdvTabView newTabControl = CreateView(viewTreeItem);
                if (newTabControl != null)
                {
                    // Data is loaded before the UI is created, because CreateUI may depend on it.
                    // Any exception is reported, and the method returns null with no tab added.
                    newTabControl.LoadData();

                    newTabControl.CreateUI();

                    return tab.Add(newTabControl);
                }
            }
            catch (Exception ex)
            {
                ex.ReportToAlvovio("Error loading view");
            }

            return null;
        }

        internal static SdvTabView CreateView(ViewTreeItem viewTreeItem)
        {
            // Unknown DisplayedBy values fall through to NoDisplayView, so this never returns null
            // for a non-null item.
            switch (viewTreeItem.DisplayedBy)
            {
                case "SdvData.Grid":
                case "SdvData.EnumFlags":
                case "SdvData.VarClassView":
                case "SdvData.SchedTasks":
                case "SdvData.LogView":
                case "SdvData.WinEvtLog":
                    return new GridView(viewTreeItem);

                case "SdvData.VarClassGrid":
                    return new SdDataGridTab(viewTreeItem);

                case "SdvData.InsightGrid":
                    return new InsightGridView(viewTreeItem);

                case "SdvData.FileExp":
                    return new FileRegExpView(new DirFileExpModel(viewTreeItem));

                case "SdvData.RegExp":
                    return new FileRegExpView(new RegExpModel(viewTreeItem));

                case "SdvData.DeviceExp":
                    return new DeviceExpView(new DeviceExpModel(viewTreeItem));

                case "SdvData.TextFile":
                    return new TextEditorView(viewTreeItem);

                case "SdvData.DbVarTextEditorView":
                    return new TextEditor2View(viewTreeItem, new DbVarTextEditor2Data(viewTreeItem));

                case "SdvData.UserControlView":
                    return new UserControlView(viewTreeItem);

                case "SdvData.TextFileList":
                    return new FileListView(viewTreeItem, new TextFileModel());

                case "SdvData.Archive":
                    return new FileRegExpView(new ArchiveExpModel(viewTreeItem));

                case "SdvData.RegKeyValueList":
                    return new FileListView(viewTreeItem, new RegKeyModel());

                case "SdvData.BinaryFileList":
                    return new FileListView(viewTreeItem, new BinaryFileModel());

                case "SdvData.FilesNotFound":
                case "SdvData.MissingFiles":
                    return new FileListView(viewTreeItem, new FilesNotFoundModel());

                case "SdvData.FilePermissions":
                    return new FileListView(viewTreeItem, new FilePermissionsModel());

                case "SdvData.MissingRegistry":
                    return new FileListView(viewTreeItem, new RegNotFoundModel());

                case "SdvData.RegistryPermissions":
                    return new FileListView(viewTreeItem, new RegPermissionsModel());

                case "SdvData.CollectedFiles":
                case "SdvData.ExportableFiles":
                    return new FileListView(viewTreeItem, new ExportableFileModel());

                case "SdvData.FlowDoc":
                    return new FlowDocView(viewTreeItem);

                case "SdvData.ViewError":
                    return new DisplayErrorView(viewTreeItem);

                case "SdvData.ExceptionError":
                    return new DisplayExceptionView(viewTreeItem);

                case "SdvData.Tool":
                    return new ToolsView(viewTreeItem, ViewTree.GetToolInfo(viewTreeItem.Name.Id));

                case "SdvData.ccSettings":
                    return new ExplorerV2.SettingsTab(viewTreeItem);

                default:
                    return new NoDisplayView(viewTreeItem);
            }
        }

        
        //
        // widths of the grid columnsd in the DataViewer page
        // We can resize the columns depending upon the content of the tree. This leaves
        // the entire tree to be visible rather than using the slider at the end of the tree to see more of the tree.
        // In the UI portion of the DataViewer.xaml.cs we need to handle the size changings using the following Methods
        // 
        // 1) SetColumnWidth:
        //         In this method we simply set the Width of the Column given the GridLength as an argument
        // 2) TestTree_Expanded:
        //         Event handler for expanding the Tree test control, if user merely expanded the size of the tree ( w
        //         without adjusting any grid column width) then adjust the grid columds  depending
        //         on the TreTreView's Actual width else if user has adjusted the Grid Column then set the new Column Widths
        //         depending on the width of the column given by the use
        //
        // 3) TestTree_Collapsed:
        //         Event handler for collapseing the Tree test control, Collpase the Column to 0 width
        //         If the user has specifed the column width ( using the splitter between the treeview and the filenamecontrol check for the bool value to test
        //         whether the user has specified seperately the width then save it and use it eariler and restores the 
        //         customer specified size when the tree is expanded again.
        //
        // 4) SplitterTree_DragDelta:
        //         Event handler for the Resize of the column, when the user resizes the column, then we set the 
        //         "user_width" variable to true and finally update the new column width using the "SetColumnWidth" method
        //
        // 5) SetAutoTreeWidth:
        //         During the initial loading process when run on a different system the column width should be set 
        //         depending on the length of the file names in the tree control.
        //

        GridLength _TreeColWidth;
        ViewTree _ViewTree;
        GridLength DesiredTreeColWidth;
        GridLength? UserTreeColWidth;
        bool user_width;


        //
        // Event handler for the Expanded even in the TestTree Tree Control
        // When expanded adjust the grid columns depending on the TreeView's width
        // if not dependent on user specified width else use user speified column widths
        // 
        internal void TreeExpander_Expanded()
        {
            // A width that the user saved at collapse time is restored once and then discarded.
            // Otherwise the width goes back to the automatic one.
            if (user_width && UserTreeColWidth != null)
            {
                TreeColWidth = (GridLength)UserTreeColWidth;
                UserTreeColWidth = null;
            }
            else
            {
                SetAutoTreeWidth();
            }
        }

        internal void TreeExpander_Collapsed()
        {
            if (user_width)
            {
                // The width is saved only when the user has dragged the splitter. Collapsing then
                // sets the column to Auto.
                UserTreeColWidth = TreeColWidth;
            }
            TreeColWidth = new GridLength(1, GridUnitType.Auto);
        }

        //
        // Event Handler for the DragDelta event ( ie) when the user resizes the columns and 
        // finally sets the column widths as specified by the users
        //
        internal void TreeCol_DragDelta()
        {
            // After any drag, automatic resizing stops until SetAutoTreeWidth clears the flag.
            user_width = true;
        }

        internal void ResetTreeWidth(double newExtentWidth)
        {
            // A 50 pixel margin is added to the tree extent. For example, an extent of 200 gives
            // 250. An extent of zero or less keeps the last desired width.
            if (newExtentWidth > 0) DesiredTreeColWidth = new GridLength(newExtentWidth + 50);
            if (!user_width)
            {
                TreeColWidth = DesiredTreeColWidth;
            }
        }

        internal void SetAutoTreeWidth()
        {
            user_width = false;
            // This clears the user override and applies the last computed desired width.
            TreeColWidth = DesiredTreeColWidth;
        }

        /// <summary>
        /// Get some menu items from the system menu bar
        /// </summary>
        void AddMenuItems()
        {
            DynamicMenus.View.SxSCompareItems = _SxSCompareItems;

            AddViewMenuItems();
        }

        // Don't want to recalc this later so we can use the copy that
        // Dynamic View Menu satisfies as well
        static ComparisonMenuItem _ComparisonMenuItem = new ComparisonMenuItem();

        // Put comparison menu item directly into the settings
        static List<SdMenuItem> _SxSCompareItems = new List<SdMenuItem>()
        {
            _ComparisonMenuItem, // Compare State.
        };

        [Localize]
        public List<SdMenuItem> SxSCompareMenuItems { get{ return _SxSCompareItems;} }

        // Create and initialize a viewer, etc...
        internal abstract class ViewInitializer
        {
            public abstract FrameworkElement UI { get; }
            public abstract void Initialize();
        }

        private class ViewInitializer<T> : ViewInitializer where T : FrameworkElement, new()
        {
            System.Action<T> _Initializer;
            T _UI;

            public override FrameworkElement UI
            {
                get { return _UI; }
            }

            public ViewInitializer(System.Action<T> initializer)
            {
                // The UI element is built eagerly in the constructor, and the initializer runs
                // only when Initialize is called.
                _UI = new T();                
                _Initializer = initializer;
            }

            public override void Initialize()
            {
                if (_Initializer != null)
                {
                    _Initializer(_UI);
                }
            }
        }
        // Call the view specific methods in the current StvUserControl (if there)
        internal void AddViewMenuItems()
        {
            // Get the user control for the current view
            ViewSpecificMenuItems menuItems = null;
            IStvUserControl userControl = GetActiveStvUserControl();
            if (userControl != null)
            {
                menuItems = userControl.ViewSpecificMenuItems;
            }

            // With no active view or no view-specific items, the menus go back to the defaults
            // instead of keeping the previous tab's items.
            if (menuItems == null)
            {
                // Reset the View Menu items to fill with standard view items
                RemoveViewMenuItems();
            }
            else
            {
                // View Menu
                DynamicMenus.View.ViewSpecificItems = menuItems.ViewMenuItems;

                // Export Menu
                DynamicMenus.Export.ViewSpecificItems = menuItems.ExportMenuItems;

                // Edit Copy Menu
                DynamicMenus.Edit.CopyItem = menuItems.EditCopyItem;
            }
        }

        // NOTE: This is on the main viewer Window
        // Yields null if no tab open
        IStvUserControl GetActiveStvUserControl()
        {
            DataViewerTabFrame activeTabFrame = GetActiveTabFrame();
            if (activeTabFrame != null)
            {
                // This casts from the frame's View, which is already null for a control that does
                // not implement the interface.
                return activeTabFrame.View as IStvUserControl;
            }

            return null;
        }

        // NOTE: This is on the main viewer Window
        // Yields null if no tab open
        DataViewerTabFrame GetActiveTabFrame()
        {
            var activeTab = View.ViewerDockingPanel.ActiveTab;
            if (activeTab != null)
            {
                return activeTab.TabContent as DataViewerTabFrame;
            }
            return null;
        }
        
        /// <summary>
        /// Remove some menu items from the system menu bar
        /// </summary>
        void RemoveMenuItems()
        {
            DynamicMenus.View.SxSCompareItems = null;
            RemoveViewMenuItems();
        }

        // Remove the current view and reset to the defaults
        void RemoveViewMenuItems()
        {
            DynamicMenus.View.ViewSpecificItems = null;
            DynamicMenus.Export.ViewSpecificItems = null;
            DynamicMenus.Edit.CopyItem = null;
        }

        #region Compare
        [Localize]
        class ComparisonMenuItem : SdMenuItem
        {
            public LtString NameOn { get; set; }
            public LtString NameOff { get; set; }
            public ComparisonMenuItem()
            {
                NameOn = "ComparisonON_LT";
                NameOff = "ComparisonOFF_LT";

                Name = NameOn;

                Command = new RelayCommand((o) => ToggleComparisonPipeState());
                VisibleForReportFileStatuses = Alvovio.Help.OpenReportFileStatus.Open_BaseZip;

                // The subscription is tied to the static item, so the menu label follows state
                // changes made from any source.
                ComparisonPipe.Current.CompareStateChanged += SetName;
            }

            public void SetName()
            {
                // Stopped, Failed and Listening all count as "not comparing", so the item
                // offers to turn comparison on. Any other state offers to turn it off.
                if (ComparisonPipe.Current.State == ComparisonPipe.ConnectionState.Stopped ||
                    ComparisonPipe.Current.State == ComparisonPipe.ConnectionState.Failed ||
                    ComparisonPipe.Current.State == ComparisonPipe.ConnectionState.Listening)
                {
                    Name = NameOn;
                }
                else
                {
                    Name = NameOff;
                }
            }

            void ToggleComparisonPipeState()
            {
                if (ComparisonPipe.Current.State == ComparisonPipe.ConnectionState.Stopped ||
                    ComparisonPipe.Current.State == ComparisonPipe.ConnectionState.Failed ||
                    ComparisonPipe.Current.State == ComparisonPipe.ConnectionState.Listening)
                {

                    // what instances of dalrelin viewer are listening to comparison
                    List<String> pipenames = ComparisonPipe.Current.GetOtherViewerPipeNames();

                    // are there any instances that we can connect to
                    if (pipenames == null || pipenames.Count <= 0)
                    {
                        LtMessageBox.Show(new LtString("NoInstanceOtherDalreLinViewer_LT"), "CompareDatabase_LT", System.Windows.Forms.MessageBoxButtons.OK);
                    }
                    else
                    {
                        using (Alvovio.Diag.Viewer.Ui.Dialogs.ViewerInstances dialog = new Alvovio.Diag.Viewer.Ui.Dialogs.ViewerInstances(pipenames))
                        {
                            dialog.ShowDialog();
                            // Cancelling the dialog leaves the state unchanged; SetName below just
                            // re-applies the current label.
                            if (dialog.DialogResult == System.Windows.Forms.DialogResult.OK)
                            {
                                string ReliancePN = dialog.GetSelectedPipeName();

                                ComparisonPipe.Current.EstablishConnection(ReliancePN);
                            }
                        }
                    }
                }
                else
                {
                    ComparisonPipe.Current.ReleaseConnection();
                }

                SetName();
            }
        }

        private void UpdateViewMenuItem()
        {
            _ComparisonMenuItem.SetName();
        }

        #region Functions related to CMP to call-in-View

        private void ProcessCompareCmdSdvData(CompareCmd cmd)
        {
            bool actionToCallInView = false;
            switch (cmd.action)
            {
                case CompareCmdAction.ExpandView:
                    actionToCallInView = ExpandCollapseTreeviewItem(cmd.data as string, false);
                    break;

                case CompareCmdAction.CollpaseView:
                    actionToCallInView = ExpandCollapseTreeviewItem(cmd.data as string, true);
                    break;

                case CompareCmdAction.Selectview:
                    actionToCallInView = SelectTreeviewItem(cmd.data as string);
                    break;

                case CompareCmdAction.PinView:
                    actionToCallInView = SetTabPinState(cmd.data as string, true);
                    break;

                case CompareCmdAction.UnpinView:
                    actionToCallInView = SetTabPinState(cmd.data as string, false);
                    break;

                case CompareCmdAction.SelectTabView:
                    actionToCallInView = SelectTabView(cmd.data as string);
                    break;

                case CompareCmdAction.CloseView:
                    actionToCallInView = CloseTabView(cmd.data as string);
                    break;

                case CompareCmdAction.ExpItemExpand:
                    actionToCallInView = ExpandCollapseFileRegExpItem(cmd.data as string, false);
                    break;

                case CompareCmdAction.ExpItemCollapse:
                    actionToCallInView = ExpandCollapseFileRegExpItem(cmd.data as string, true);
                    break;

                case CompareCmdAction.ExpItemSelect:
                    actionToCallInView = SelectFileRegExpItem(cmd.data as string);
                    break;
            }

            // When no view-side work was started, or the command had no effect, the in-progress
            // flag is cleared here. Otherwise it stays set for the view to clear.
            if (!actionToCallInView)
            {
                ComparisonPipe.Current.CmdInProgress = false;
            }
        }

        private bool ExpandCollapseTreeviewItem(string ViewPath, bool bCheckWith)
        {
            bool actionToCallInView = true;
            ViewTreeItem item = this.ViewTree.GetItemFromDictionary(ViewPath);
            if (item != null)
            {
                // bCheckWith is the state the item must currently be in. A request that is already
                // satisfied, or a path that is not found, returns false.
                if (item.IsExpanded == bCheckWith)
                {
                    item.IsExpanded = !bCheckWith;
                    item.OnPropertyChanged("IsExpanded");
                }
                else
                {
                    actionToCallInView = false;
                }
            }
            else
            {
                actionToCallInView = false;
            }

            return actionToCallInView;
        }

        private bool SelectTreeviewItem(string ViewPath)
        {
            bool actionToCallInView = true;
            ViewTreeItem item = this.ViewTree.GetItemFromDictionary(ViewPath);
            if (item != null)
            {
                // Selecting an item that is already selected counts as no action, so the flag is
                // released right away.
                if (!item.IsSelected)
                {
                    item.IsSelected = true;
                    item.OnPropertyChanged("IsSelected");
                }
                else
                {
                    actionToCallInView = false;
                }
            }
            else
            {
                actionToCallInView = false;
            }

            return actionToCallInView;
        }

        private bool LoadTreeviewItem(string ViewPath)
        {
            bool actionToCallInView = true;
            ViewTreeItem item = this.ViewTree.GetItemFromDictionary(ViewPath);
            if (item != null)
            {
                if (item.IsSelected)
                {
                    // Only an item that is already selected opens; the new tab then replaces the
                    // unpinned tabs.
                    View.ViewerDockingPanel.RemoveUnpinnedTabs(AddView(item));
                }
                else
                {
                    actionToCallInView = false;
                }
            }
            else
            {
                actionToCallInView = false;
            }

            return actionToCallInView;
        }

        private bool SetTabPinState(string ViewPath, bool newState)
        {
            bool actionToCallInView = false;

            foreach (DockingTabItem tab in DataViewerTab.Instance.DocumentContainer.Tabs)
            {
                // Set the state only if it is not yet in the state we want
                if ((tab.TabContent as DataViewerTabFrame).TabView.ViewTreeItem.TabLTIDPath.Equals(ViewPath) && tab.Pinned != newState)
                {
                    tab.Pinned = newState;
                    break;
                }
            }

            return actionToCallInView;
        }

        private bool SelectTabView(string ViewPath)
        {
            bool actionToCallInView = false;
            foreach (DockingTabItem tab in DataViewerTab.Instance.DocumentContainer.Tabs)
            {
                if ((tab.TabContent as DataViewerTabFrame).TabView.ViewTreeItem.TabLTIDPath.Equals(ViewPath))
                {
                    DataViewerTab.Instance.DocumentContainer.ActivateTab(tab);
                    actionToCallInView = true;
                    break;
                }
            }

            return actionToCallInView;
        }

        private bool CloseTabView(string ViewPath)
        {
            bool actionToCallInView = false;
            foreach (DockingTabItem tab in DataViewerTab.Instance.DocumentContainer.Tabs)
            {
                // The tab is removed from the container before its view is closed.
                SdvTabView currentView = (tab.TabContent as DataViewerTabFrame).TabView;
                if (currentView.ViewTreeItem.TabLTIDPath.Equals(ViewPath))
                {
                    DataViewerTab.Instance.DocumentContainer.CloseTab(tab);
                    currentView.Close(this);

                    break;
                }
            }

            return actionToCallInView;
        }

        private bool SortColumn(SortColumnCmdData sortColumn)
        {
            return false;
        }
        
        private bool SelectGridRange()
        {
            return false;
        }

        private bool ExpandCollapseFileRegExpItem(string ItemPath, bool bCheckWith)
        {
            bool actionToCallInView = false;
            try
            {
                if (DataViewerTab.Instance.DocumentContainer.ActiveTab == null)
                {
                    actionToCallInView = false;
                }
                else
                {
                    // This throws if the active tab is not a FileRegExpView. The exception is
                    // swallowed and the method returns false.
                    FileRegExpView currentView = (FileRegExpView)(DataViewerTab.Instance.DocumentContainer.ActiveTab.TabContent as DataViewerTabFrame).TabView;
                    if (currentView != null)
                    {
                        if (!bCheckWith)
                            actionToCallInView = currentView.ExpandItem(ItemPath);
                        else
                            actionToCallInView = currentView.CollapseItem(ItemPath);
                        return actionToCallInView;
                    }
                }
            }
            catch (Exception)
            { }

            return false;
        }

        private bool SelectFileRegExpItem(string ItemPath)
        {
            try
            {
                // There is no null check on ActiveTab here. With no tab open, the resulting
                // exception is caught and the method returns false.
                FileRegExpView currentView = (FileRegExpView)(DataViewerTab.Instance.DocumentContainer.ActiveTab.TabContent as DataViewerTabFrame).TabView;
                if (currentView != null)
                {
                    return currentView.SelectItem(ItemPath);
                }
            }
            catch (Exception)
            { }

            return false;
        }

        #endregion

        #endregion
    }
}
