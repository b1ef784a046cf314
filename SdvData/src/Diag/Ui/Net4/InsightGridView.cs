using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui.Net3;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// Grid tab for flagged files; rows are sorted and the second column is the default sort.
    /// </summary>
    public class InsightGridView : GridView
    {
        InsightGridVM _grid;

        public InsightGridView(ViewTreeItem item) : base(item)
        {
        }

        public override void Export(ExportableViewOptions which)
        {
            if (_grid != null)
                _grid.Export(which);
        }

        /// <summary>
        /// Falls back to writing the raw table rows to CSV when the UI has not been created yet, so
        /// export works before the tab is shown.
        /// </summary>
        public override bool ExportTo(string path, BackgroundWorker bw)
        {
            if (_grid != null)
                return _grid.ExportTo(path, bw);

            ExportTableRowsToCSV(path, bw);
            return true;
        }

        /// <summary>
        /// LoadData must have run first, since the grid is loaded from _Table here.
        /// </summary>
        protected override FrameworkElement OnCreateUI()
        {
            _grid = new InsightGrid(this).ViewModel;
            _grid.LoadTable(_Table);
            return _grid.View;
        }

        public override void LoadData(bool useStreaming = false)
        {
            _Table = new GridControlTable();
            _Table.DefaultSortColumnIndex = 1;
            // The first column is the SmrLpFile row id that InsightClicked looks up, so set its type to null
            _Table.Load(GetDataTable(useStreaming), null, null, -1, -1);
            // A null DataType keeps the row id column out of the grid, copies and exports.
            if (_Table.Columns.Count > 0) _Table.Columns[0].DataType = null;  // Hide the row id column
        }

    }
}
