/*
 * Grid tab view for a file list. LoadData initializes the model, parses the view row's stored
 * object into it, and on any failure parses null instead. It then builds a GridControlTable from
 * the model's data table and column settings. OnCreateUI wraps that table in a FileList control,
 * whose view model then takes over exports.
 */
using System;
using System.ComponentModel;
using System.Windows;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui.Net4;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net4
{
    public class FileListView : GridView
    {

        FileRegListModel _Model;
        /// <summary>
        /// Null until OnCreateUI runs; both export methods check it.
        /// </summary>
        FileListViewModel _filelist;

        public FileListView(ViewTreeItem item, FileRegListModel model) : base(item, true)
        {
          _Model = model;
        }

        #region ViewBase Overrides
        public override void LoadData(bool useStreaming = false)
        {
            _Model.Initialize();
            try
            {
                var viewid = ViewTreeItem.ViewRowId;
                using (var db = App.Current.Sdb.OpenDb())
                {
                    var viewRow = SdView.Lookup(db, viewid);
                    _Model.ParseObjectFromXml(viewRow.GetObject(App.Current.ExecutionDir));
                }
            }
            catch (Exception)
            {
                // The model still gets a parse call, with null, so the table below is built either
                // way.
                _Model.ParseObjectFromXml(null);
            }

            // OnCreateUI hands this _Table on, so it expects LoadData to have run first.
            _Table = new GridControlTable { DefaultSortColumnIndex = _Model.DefaultSortColumnIndex, TranslateHeadersVia = TranslationContext.PermName };
            _Table.Load(_Model.GetDataTable(), _Model.HiddenColumns, _Model.AvailableColumns, _Model.IconColumn, _Model.PermissionsColumn);
        }

        public override void Export(ExportableViewOptions which)
        {
            if (_filelist != null)
            {
                _filelist.Export(which);
            }
        }

        public override bool ExportTo(string path, BackgroundWorker bw)
        {
            if (_filelist != null)
            {
                return _filelist.ExportTo(path, bw);
            }

            // Without a UI, the rows are written as CSV straight from the grid, and the method
            // returns true.
            ExportTableRowsToCSV(path, bw);
            return true;
        }
        #endregion

        protected override FrameworkElement OnCreateUI()
        {
            _filelist = new FileList(this, _Model).ViewModel;
            _filelist.LoadTable(_Table);
            return _filelist.View;
        }
    }
}
