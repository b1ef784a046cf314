/*
 * Drives a file list tab by wrapping the view's file grid and routing export requests to it.
 * Initialize must run first, because it stores the model that ExportType, LoadTable and Export
 * read. Row and table exports go to the grid's view model. File export and opening files
 * externally go to the file list's view model, and only while the model reports CanExportFiles.
 */
using Alvovio.Diag.Framework.Language;


using Alvovio.Diag.Ui.Net4;


namespace Alvovio.Diag.Ui.Net4
{
    public class FileListViewModel : SdvTabViewModel<FileList>
    {
        public FileListViewModel(FileList list, SdvTabView view)
            : base(list, view)
        {
        }

        /// <summary>
        /// Stays null until Initialize runs, so LoadTable, Export or ExportType called earlier
        /// throw NullReferenceException.
        /// </summary>
        public FileRegListModel Model { get; set; }

        /// <summary>
        /// Read from View on each access rather than cached, so it always reflects the view's
        /// current file list.
        /// </summary>
        public FileRegList Files
        {
            get { return View.Files; }
        }

        /// <summary>
        /// Closing the tab also closes the inner grid.
        /// </summary>
        protected override void OnClosed()
        {
            Files.CloseGrid();
        }

        [Localize]
        public ViewSpecificMenuItems ViewSpecificMenuItems
        {
            get
            {
                return View.ViewSpecificMenuItems;
            }
        }
        
        /// <summary>
        /// Model must be set before the export menus are built, since ExportType reads it.
        /// </summary>
        public void Initialize(FileRegListModel model)
        {
            Model = model;
            CreateExportMenus(ExportType, this.ViewSpecificMenuItems.ExportMenuItems);
        }

        internal void LoadTable(GridControlTable t)
        {
            // The model's icon list is passed with the table so the grid can draw row icons.
            View.Files.ViewModel.LoadTable(t, Model.IconList);
        }

        #region ExportableView Overrides

        /// <summary>
        /// Row export is always offered; file export and opening externally only when the model
        /// allows it.
        /// </summary>
        private ExportableViewOptions ExportType
        {
            get 
            {
                // For example, CanExportFiles false gives ExportRows|ExportTable; true adds
                // ExportItems and ExportItemToApp, for four options.
                var exportType = ExportableViewOptions.ExportRows | ExportableViewOptions.ExportTable;
                if (Model.CanExportFiles)
                {
                    exportType |= ExportableViewOptions.ExportItems | ExportableViewOptions.ExportItemToApp;
                }
                return exportType;
            }
        }

        public SaveFormat DefaultExportFormat
        {
            get
            {
                return SaveFormats.CSV;
            }
        }

        public bool ExportTo(string filename, System.ComponentModel.BackgroundWorker bw)
        {
            // The grid view model's result is returned unchanged, along with the same worker.
            return Files.GridBase.ViewModel.ExportTo(filename, bw);
        }

        /// <summary>
        /// File actions re-check CanExportFiles, so a stale menu choice does nothing.
        /// </summary>
        public void Export(ExportableViewOptions which)
        {
            // The switch matches exact values, so a combined flag value or an unlisted option does
            // nothing.
            switch (which)
            {
                case ExportableViewOptions.ExportTable:
                    // The two row cases differ only in the flag passed: true for the whole table,
                    // false for rows.
                    Files.GridBase.ViewModel.ExportTableRows(true);
                    break;
                case ExportableViewOptions.ExportRows:
                    Files.GridBase.ViewModel.ExportTableRows(false);
                    break;
                case ExportableViewOptions.ExportItems:
                    if (Model.CanExportFiles)
                    {
                        ExportItems();
                    }
                    break;
                case ExportableViewOptions.ExportItemToApp:
                    if (Model.CanExportFiles)
                    {
                        OpenItemsExternal();
                    }
                    break;
            }
        }

        /// <summary>
        /// This method and OpenItemsExternal check CanExportFiles themselves, so direct callers are
        /// gated as well as Export.
        /// </summary>
        public void ExportItems()
        {
            if (Model.CanExportFiles)
            {
                Files.ViewModel.ExportFiles();
            }
        }

        public void OpenItemsExternal()
        {
            if (Model.CanExportFiles)
            {
                Files.ViewModel.OpenExternal();
            }
        }
        #endregion
    }
}
