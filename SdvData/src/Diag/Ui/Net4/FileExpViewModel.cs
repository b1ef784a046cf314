using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.ComponentModel;
using Alvovio.Help.DC;
using Alvovio.Diag.Os;
using System.Windows.Forms;
using System.Collections.ObjectModel;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Ui;
using Type = System.Type;

namespace Alvovio.Diag.Ui.Net4
{
    class FileExpViewModel : SdvTabViewModel<FileRegExp>
    {
        #region Props
        public ExpModelBase ExpModel { get; private set; }
        public Expander TreeExpander { get; private set; }
        public ObservableCollection<string> Permission { get; set; }
        #endregion

        #region DependencyProps
        /// <summary>
        /// Dependency Props
        /// </summary>
        public class DependencyProps : DependencyObject
        {
            /// <summary>
            /// Tree Width
            /// </summary>
            public static readonly DependencyProperty TreeColWidthProperty =
                DependencyProperty.Register("TreeColWidth", typeof(GridLength), typeof(DependencyProps));

            /// <summary>
            /// Tree Width
            /// </summary>
            public GridLength TreeColWidth
            {
                get { return (GridLength)GetValue(TreeColWidthProperty); }
                set { SetValue(TreeColWidthProperty, value); }
            }
        }

        /// <summary>
        /// TreeColMinWidth
        /// </summary>
        public double TreeColMinWidth { get; set; }

        /// <summary>
        /// Linkage for PropertyBinding
        /// </summary>
        public DependencyProps DProps { get; set; }
        #endregion

        #region FilterBy
        public ObservableCollection<FilterBy> DirFilterList
        {
            get { return this.ExpModel.PathFilterList; }
            set { this.ExpModel.PathFilterList = value; }
        }
        #endregion
        #region ctor
        public FileExpViewModel(FileRegExp view, SdvTabView tabview)
            : base(view, tabview)
        {
            // DependencyProps init
            DProps = new DependencyProps();
            DProps.TreeColWidth = new GridLength(150);
            _ExpandedTreeColWidth = DProps.TreeColWidth.Value;

            // We need to init a default value
            Permission = new ObservableCollection<string>();
            Permission.Add("No selection");
        }
        #endregion

        #region Data
        IItemsFromExpModel GridModel;
        FileRegList Grid;
        double _ExpandedTreeColWidth;
        #endregion
        #region ViewModel
        internal void Initialize(ExpModelBase displayItem, FileRegList grid, Explorer expTree)
        {
            this.ExpModel = displayItem;
            this.ExpModel.Explorer = expTree;

            this.GridModel     = displayItem.ItemsModel;
            this.ViewTreeItem  = displayItem.ViewerTreeItem;

            this.Grid = grid;

            // Populate menu items - base in view permissions
            CreateExportMenus(this.ExportType, base.View.ViewSpecificMenuItems.ExportMenuItems);
        }
        /// <summary>
        /// Load Data for the current view
        /// </summary>
        protected override void OnLoadData()
        {
            this.ExpModel.GetTreeRoots(null);
        }

        /// <summary>
        /// View just created
        /// </summary>
        protected override void OnViewCreated()
        {
            LoadData();
            ExpModel.SetDefaultSelection();
        }
        /// <summary>
        /// Fired when Tab closes
        /// </summary>
        protected override void OnClosed()
        {
            if (this.Grid != null)
                this.Grid.CloseGrid();
        }

        /// <summary>
        /// Fired when Tree gets a new selection to fill the grid
        /// </summary>
        internal void OnSelectionChanged(ExpTreeItem item)
        {
            if (item != null)
            {
                ExpModel.UpdatePathInfo(item);
                
                GridModel.FillFrom(item);
                Grid.Reload();

                if (ComparisonPipe.Current.State == ComparisonPipe.ConnectionState.Connected && !ComparisonPipe.Current.CmdInProgress)
                {
                    ComparisonPipe.Current.SendCmd(new CompareCmd(CompareCmdAction.ExpItemSelect, item.Path));
                }
            }
            else
            {
                ExpModel.UpdatePathInfo(null);
                GridModel.Clear();
                Grid.Reload();
            }
        }

        /// <summary>
        /// Event when a directory get expanded
        /// </summary>
        /// <param name="expTreeItem">Expanded item</param>
        public void OnDirTreeExpanding(ExpTreeItem expTreeItem)
        {
            ExpModel.FillNode(expTreeItem);
        }

        /// <summary>
        /// Event when a directory get expanded
        /// </summary>
        /// <param name="expTreeItem">Expanded item</param>
        public void OnDirTreeExpanded(ExpTreeItem expTreeItem)
        {
            ExpModel.FillNode(expTreeItem);
        }

        /// <summary>
        /// Event when a directory is selected
        /// </summary>
        /// <param name="expTreeItem">Selected tree item</param>
        public void OnDirTreeSelected(ExpTreeItem expTreeItem)
        {
            OnPropertyChanged("ExpModel");
        }
        /// <summary>
        /// Event when a filter has changed
        /// </summary>
        /// <param name="selctedItems"></param>
        public void OnGridFilterChanged(ObservableCollection<object> selctedItems)
        {

        }

        #region Export
        ExportableViewOptions ExportType
        {
            get
            {
                // Export options depend on model:
                ExportableViewOptions what = ExportableViewOptions.ExportTable | ExportableViewOptions.ExportRows;

                if (this.GridModel.CanExportFiles)
                {
                    what |= ExportableViewOptions.ExportItemToApp | ExportableViewOptions.ExportItems;
                }

                return what;
            }
        }
        /// <summary>
        /// DefaultFormat for export
        /// </summary>
        public SaveFormat DefaultExportFormat { get { return null; } }

        /// <summary>
        /// Export as CSV
        /// </summary>
        /// <param name="filename">output file</param>
        /// <param name="bw">report progress</param>
        /// <returns></returns>
        public bool ExportTo(string filename, BackgroundWorker bw)
        {
            // We don't use CVS exporting in general. But not supported yet
            return false;
        }

        /// <summary>
        /// Export as CSV or Files
        /// </summary>
        public void Export(ExportableViewOptions which)
        {
            switch (which)
            {
                case ExportableViewOptions.ExportTable:
                    this.Grid.GridBase.ViewModel.ExportTableRows(true);
                    break;
                case ExportableViewOptions.ExportRows:
                    this.Grid.GridBase.ViewModel.ExportTableRows(false);
                    break;

                case ExportableViewOptions.ExportItems: // different modes to export files
                    if (this.GridModel.CanExportFiles) this.ExportItems();
                    break;
                case ExportableViewOptions.ExportItemToApp:
                    if (this.GridModel.CanExportFiles) this.OpenItemsExternal();
                    break;
            }
        }

        /// <summary>
        /// Export Selected Items (passed on to Type for processing)
        /// </summary>
        public void ExportItems()
        {
            if (this.GridModel.CanExportFiles)
            {
                Grid.ViewModel.ExportFiles();
            }
        }

        /// <summary>
        /// Open Selected Items (passed on to Type for processing)
        /// </summary>
        public void OpenItemsExternal()
        {
            if (this.GridModel.CanExportFiles)
            {
                Grid.ViewModel.OpenExternal();
            }
        }

        public bool OpenItem(string ItemPath)
        {
            return Grid.ViewModel.OpenItemByPath(ItemPath);
        }
        #endregion

        #endregion
    }
}
