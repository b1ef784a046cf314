/*
 * Base for tab view models, plus the menu item used for their export entries. A tab model holds
 * its SdvTabView and tree item, and assigning ViewTreeItem copies the item's name id and path into
 * TabName and TabPath with change notifications. LoadData runs OnLoadData at most once per
 * instance. OnCreated wraps OnViewCreated so a failure is reported instead of thrown.
 * CreateExportMenus turns a flags value into ExportMenuItem entries whose commands call Export on
 * the tab view.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Help;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net4
{
    public class ExportMenuItem : SdMenuItem
    {
        public ExportableViewOptions ExportType { get; private set;}

        public ExportMenuItem(string ltid, ExportableViewOptions flag, IExportableView view)
        {
            this.Name = ltid;
            this.ExportType = flag;
            // The command captures view and flag, so running it calls view.Export(flag) on the
            // view given here and ignores the command parameter.
            this.Command = new RelayCommand(o => {view.Export(flag);});
        }
    }

    /// <summary>
    /// Base class that provides a standadized implementation of a tab model(viewmodel)
    /// </summary>
    [Localize]
    public abstract class SdvTabViewModel<T> : SdvViewModel<T> where T : UserControl
    {
        private bool _DataLoaded = false;

        // tab info in the parent tree view
        private ViewTreeItem _ViewTreeItem;
        private string _TabName;
        private string _TabPath;

        public SdvTabView TabView
        {
            get;
            private set;
        }
        
        /// <summary>
        /// The flag is set before OnLoadData runs, so a load that throws or re-enters is not tried
        /// again.
        /// </summary>
        public void LoadData()
        {
            if (!_DataLoaded)
            {
                _DataLoaded = true;
                OnLoadData();
            }
        }

        protected virtual void OnLoadData()
        {
        }
        
        // user by view class which is derived from UI::View 
        protected virtual void OnViewCreated()
        {
        }

        /// <summary>
        /// Sealed, so subclasses hook in through OnViewCreated; any exception it throws is reported
        /// with a message and then swallowed.
        /// </summary>
        protected sealed override void OnCreated()
        {
            try
            {
                OnViewCreated();
            }
            catch (Exception exception)
            {
                exception.ReportToAlvovio("Failed to load view", "");
            }
        }

        /// <summary>
        /// Appends one item for each listed flag that options contains, in this fixed order, and
        /// keeps any items already in menu_items. Nothing is added when TabView does not implement
        /// IExportableView.
        /// </summary>
        protected virtual void CreateExportMenus(ExportableViewOptions options, ObservableCollection<ExportMenuItem> menu_items)
        {
            AddExportMenuItem(menu_items, options, ExportableViewOptions.ExportTable, "TableToFile_LT");
            AddExportMenuItem(menu_items, options, ExportableViewOptions.ExportRows, "RowsToFile_LT");
            AddExportMenuItem(menu_items, options, ExportableViewOptions.ExportItems, "ItemsToFile_LT");
            AddExportMenuItem(menu_items, options, ExportableViewOptions.ExportItemToApp, "ItemToApp_LT");
            AddExportMenuItem(menu_items, options, ExportableViewOptions.ExportText, "TextToFile_LT");
            AddExportMenuItem(menu_items, options, ExportableViewOptions.ExportAllText, "AllTextToFile_LT");
            AddExportMenuItem(menu_items, options, ExportableViewOptions.ExportWinLogEvt, "ExportWinLogEvt_LT");
            UpdateIsoText();
        }

        private void AddExportMenuItem (ObservableCollection<ExportMenuItem> items, ExportableViewOptions options, ExportableViewOptions flag, string ltid)
        {
            if (options.HasFlag(flag))
            {
                if (TabView is IExportableView)
                {
                    items.Add(new ExportMenuItem(ltid, flag, TabView as IExportableView));
                }
            }
        }

        internal object ObjectFromXml { get; set; }

        #region SdvTabViewModel<T>

        /// <summary>
        /// ViewTreeItem of node in the tree view
        /// </summary>
        public ViewTreeItem ViewTreeItem
        {
            get { return _ViewTreeItem; }
            // value must be non-null. Each derived property raises PropertyChanged through its own
            // setter.
            set 
            { 
                _ViewTreeItem = value;
                TabName = _ViewTreeItem.Name.Id;
                TabPath = _ViewTreeItem.TabLTIDPath;
            }
        }

        public string TabName
        {
            get { return _TabName; }
            set { _TabName = value; OnPropertyChanged("TabName"); }
        }

        public string TabPath
        {
            get { return _TabPath; }
            set { _TabPath = value; OnPropertyChanged("TabPath"); }
        }

        /// <summary>
        /// tabview defaults to null, and then CreateExportMenus adds no items.
        /// </summary>
        public SdvTabViewModel(T view, SdvTabView tabview = null) : base (view)
        {
            TabView = tabview;
        }

        /// <summary>
        /// this can be overriden by Tab views that need parsed data structures
        /// in order to display.This method is called by TabViewControl class for 
        /// all tabs after the xml is loaded from file/stream
        /// </summary>
        public virtual void ParseObjectFromXml()
        {
        }

        #endregion
    }
}
