/*
 * Converts a System.Data table, or a given column list and row sequence, into grid columns and
 * rows for the data grid controls, and writes them back out as CSV or DataTable form. Load builds
 * one column per data column and marks the icon, permissions, hidden and non-displayable columns,
 * then ReloadRows either converts the rows into a list or keeps a streaming table for later
 * conversion. The Rows property hides that choice: streaming sources are converted as they are
 * enumerated, while list rows were converted once during Load. SetTranslation, the exports and
 * ToDataTable all work from Columns and Rows, so Load or the column constructor must run before
 * them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Data;
using System.ComponentModel;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net4
{

    /// <summary>
    /// A simple container of rows and column data to help transfer information about bound datatables to each of the datagridcontrols.
    /// </summary>
    public class GridControlTable
    {
        /// <summary>
        /// Set only when Load received a DataTableStreamingBase; its rows are converted lazily in
        /// GetStreamingRows.
        /// </summary>
        private DataTableStreamingBase _StreamingTable;
        /// <summary>
        /// Rows that Load has already converted from an ordinary DataTable; null while a streaming
        /// source is in use.
        /// </summary>
        private List<GridControlRow> _Rows;
        /// <summary>
        /// Rows given to the constructor; their values are converted in place each time Rows is
        /// enumerated.
        /// </summary>
        private IEnumerable<GridControlRow> _RowsEnumerable;

        public List<GridControlColumn> Columns { get; private set; }

        public IEnumerable<GridControlRow> Rows
        {
            get
            {
                // A streaming source takes precedence over the list; with neither set and Load
                // never called, this returns null.
                if (_StreamingTable != null || _RowsEnumerable != null)
                    return GetStreamingRows(); //Potentially Streaming
                return _Rows;   //Not streaming
            }
        }

        /// <summary>
        /// Decides whether CreateColumn stores header names as ColumnName or LocalColumnName, which
        /// in turn decides the database SetTranslation uses for them; it must be set before Load to
        /// affect the columns.
        /// </summary>
        public TranslationContext TranslateHeadersVia { get; set; }
        /// <summary>
        /// Read during Load, so it must be set beforehand; DefaultSortColumn then becomes the
        /// column at that position.
        /// </summary>
        public int? DefaultSortColumnIndex { get; set; }
        public GridControlColumn DefaultSortColumn { get; private set; }

        public GridControlTable()
        {
            // Headers default to the slave translation context, so CreateColumn fills ColumnName
            // unless a caller switches to local.
            TranslateHeadersVia = TranslationContext.slave;
        }

        public GridControlTable(List<GridControlColumn> columns, IEnumerable<GridControlRow> rows = null)
            : this()
        {
            Columns = columns;
            // Rows passed here are used as given, without Load; Rows later converts their values
            // through these columns.
            _RowsEnumerable = rows;
        }

        /// <summary>
        /// Rebuilds Columns from d with one column per data column, in order, so Columns[i] matches
        /// data column i and ConvertRow can read source values by position. The icon column sits
        /// just before the column it decorates: with icon_column = 1, reaching data column 2 hides
        /// column 1 and clears its DataType, and column 2 records IconDataIndex 1 plus the
        /// permissions index if one is given. With a null d, Columns ends empty and so does the row
        /// list.
        /// </summary>
        public void Load(System.Data.DataTable d, IEnumerable<int> columns_to_hide = null, IEnumerable<string> displayable_column_ltids = null, int icon_column = -1, int permissions_column = -1)
        {
            Columns = new List<GridControlColumn>();
            if (d != null)
            {
                int i = 0;
                foreach (DataColumn data_column in d.Columns)
                {
                    // The permissions column is kept but hidden, and its DataType is cleared; this
                    // check runs first, so a permissions column that directly follows the icon
                    // column is not given the icon.
                    if (i >= 0 && i == permissions_column)
                    {
                        Columns.Add(CreateColumn(data_column.Caption, data_column.DataType, i));
                        Columns[i].DataType = null;
                        Columns[i].IsVisible = false;
                    }
                    else if (i > 0 && i == icon_column + 1)
                    {
                        // Columns[i - 1] already exists because columns are added in order, so the
                        // icon column can be changed after it was added.
                        Columns[i - 1].DataType = null;
                        Columns[i - 1].IsVisible = false;
                        if (permissions_column < 0)
                        {
                            Columns.Add(CreateColumnWithIcon(data_column.Caption, data_column.DataType, i));
                        }
                        else
                        {
                            Columns.Add(CreateColumnWithIconAndPermissions(data_column.Caption, data_column.DataType, i, permissions_column));
                        }
                    }
                    else
                    {
                        Columns.Add(CreateColumn(data_column.Caption, data_column.DataType, i));
                    }
                    // This only matches when DefaultSortColumnIndex was set before this call.
                    if (DefaultSortColumnIndex == i)
                    {
                        DefaultSortColumn = Columns[i];
                    }
                    ++i;
                }

                // Indices are positions in Columns; both the current and the default visibility
                // are turned off.
                if (columns_to_hide != null)
                {
                    foreach (int idx in columns_to_hide)
                    {
                        Columns[idx].IsVisible = false;
                        Columns[idx].DefaultVisible = false;
                    }
                }

                // When a list of LTIDs is given, every column whose LTID is not in it keeps its
                // place but has its DataType cleared, as the icon and permissions columns do; the
                // Set turns each check into a membership test and collapses duplicate LTIDs.
                if (displayable_column_ltids != null)
                {
                    Set<string> ltids = new Set<string>();
                    foreach (var ltid in displayable_column_ltids)
                    {
                        ltids.Add(ltid);
                    }

                    foreach (var c in Columns)
                    {
                        if (!ltids.Contains(c.LTID))
                        {
                            c.DataType = null;
                        }
                    }
                }
            }
            // Runs even when d is null, which leaves an empty row list.
            ReloadRows(d);
        }

        private void ReloadRows(System.Data.DataTable d)
        {
            // A streaming table is kept as it is, so its rows are converted only when Rows is
            // enumerated; every other table is converted now, and each path clears the other
            // path's fields.
            DataTableStreamingBase dt_streaming = d as DataTableStreamingBase;
            if (dt_streaming != null)
            {
                _Rows = null;
                _StreamingTable = dt_streaming;
                _RowsEnumerable = null;
                return;
            }
            _Rows = new List<GridControlRow>();
            _RowsEnumerable = null;
            _StreamingTable = null;
            if (d != null)
            {
                foreach (DataRow row in d.Rows)
                {
                    _Rows.Add(ConvertRow(row));
                }
            }
        }

        /// <summary>
        /// Reads source values by position, so it relies on Columns matching the data columns one
        /// to one, as Load builds them; dblang is passed to each column's ConvertValue.
        /// </summary>
        private GridControlRow ConvertRow(DataRow source_row, DbLang dblang = null)
        {
            var row = new GridControlRow(Columns.Count);
            for (int i = 0; i < Columns.Count; ++i)
            {
                row[i] = Columns[i].ConvertValue(source_row[i], dblang);
            }
            return row;
        }

        /// <summary>
        /// Nothing here runs until enumeration starts. For a streaming table, one DbLang stays open
        /// for the whole pass and is disposed when the loop ends or the enumerator is disposed
        /// early; each new pass opens it again and converts the rows afresh.
        /// </summary>
        private IEnumerable<GridControlRow> GetStreamingRows()
        {
            if (_StreamingTable != null)
            {
                using (var dblang = App.Current.Sdb.OpenDbLang())
                {
                    foreach (DataRow row in _StreamingTable.Rows)
                    {
                        yield return ConvertRow(row, dblang);
                    }
                }
            }
            else if (_RowsEnumerable != null)
            {
                foreach (GridControlRow row in _RowsEnumerable)
                {
                    ConvertRowValues(row);
                    yield return row;
                }
            }
        }

        /// <summary>
        /// Unlike ConvertRow, this addresses each cell by the column's DataIndex, overwrites the
        /// row's own value and passes no DbLang by default.
        /// </summary>
        private void ConvertRowValues(GridControlRow row, DbLang dblang = null)
        {
            for (int i = 0; i < Columns.Count; ++i)
            {
                row[Columns[i].DataIndex] = Columns[i].ConvertValue(row[Columns[i].DataIndex], dblang);
            }
        }

        private GridControlColumn CreateColumnWithIcon(string name, Type datatype, int data_index)
        {
            var col = CreateColumn(name, datatype, data_index);
            // The icon data sits in the data column just before this one, which matches the check
            // in Load.
            col.IconDataIndex = data_index - 1;
            return col;
        }

        private GridControlColumn CreateColumnWithIconAndPermissions(string name, Type datatype, int data_index, int permissions_index)
        {
            var col = CreateColumn(name, datatype, data_index);
            col.IconDataIndex = data_index - 1;
            col.PermissionsDataIndex = permissions_index;
            return col;
        }

        private GridControlColumn CreateColumn(string name, Type datatype, int data_index)
        {
            var col = new GridControlColumn { DataType = datatype, DataIndex = data_index };
            // Only one of the two names is set, so SetTranslation translates each header against
            // exactly one database.
            if (TranslateHeadersVia == TranslationContext.local)
            {
                col.LocalColumnName = name;
            }
            else
            {
                col.ColumnName = name;
            }
            return col;
        }

        /// <summary>
        /// Translates the headers and columns of simple gridcontroltables
        /// </summary>
        public void SetTranslation()
        {
            string sel_iso = App.Current.Iso;
            // ColumnName and every LtStrings entry are translated against the Sdb language
            // database, and LocalColumnName against the local one; both databases are opened once
            // for all columns.
            using (var db = App.Current.Sdb.OpenDbLang())
            using (var local_db = App.Current.OpenDbLang(TranslationContext.local))
            {
                foreach (var col in Columns)
                {
                    if (col.ColumnName != null)
                        col.ColumnName.SetTranslation(sel_iso, db, Alvovio.Diag.Framework.DbLang.Ignore.DoNotIgnore);
                    if (col.LocalColumnName != null)
                        col.LocalColumnName.SetTranslation(sel_iso, local_db, Alvovio.Diag.Framework.DbLang.Ignore.DoNotIgnore);

                    //Go through each lt localized string and call settranslation
                    foreach (var value in col.LtStrings)
                    {
                        value.SetTranslation(sel_iso, db, Alvovio.Diag.Framework.DbLang.Ignore.DoNotIgnore);
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites filename with UTF-8 text: one header row from Columns, then one line per item
        /// of rows, or of Rows when rows is null. Items that are not GridControlRow are skipped.
        /// The cell buffer is reused for every row, and CheckForCancel is called before each row
        /// when bw is given.
        /// </summary>
        public void ExportRowsToCSV(string filename, BackgroundWorker bw, System.Collections.IEnumerable rows = null)
        {

            using (var stream = new StreamWriter(filename, false, System.Text.Encoding.UTF8))
            {
                CSVWriter csv = new CSVWriter(stream, true);
                //Write headers
                csv.WriteRow(Columns);

                string[] text_cells = new string[Columns.Count];

                if (rows == null)
                    rows = Rows;

                foreach (var r in rows)
                {
                    if (bw != null)
                        bw.CheckForCancel();

                    GridControlRow row = r as GridControlRow;
                    if (row != null)
                    {
                        //Write row
                        for (int i = 0; i < Columns.Count; ++i)
                        {
                            text_cells[i] = Columns[i].GetCellText(row);
                        }
                        csv.WriteRow(text_cells);
                    }
                }
            }
        }


        /// <summary>
        /// Builds a DataTable with one column per grid column, named by the column's ToString and
        /// typed by its DataType. Each cell takes the column's value and falls back to its text if
        /// reading or storing the value throws. An item that is not a GridControlRow still adds an
        /// empty row.
        /// </summary>
        public DataTable ToDataTable(BackgroundWorker bw)
        {
            DataTable dt = new DataTable();
            foreach (var col in Columns)
            {
                dt.Columns.Add(new DataColumn(col.ToString(), col.DataType));
            }
            foreach (object r in Rows)
            {
                if (bw != null)
                    bw.CheckForCancel();

                var row = dt.NewRow();
                GridControlRow gridRow = r as GridControlRow;
                if (gridRow != null)
                {
                    for (int i = 0; i < Columns.Count; ++i)
                    {
                        try
                        {
                            row[i] = Columns[i].GetCellValue(gridRow);
                        }
                        catch
                        {
                            row[i] = Columns[i].GetCellText(gridRow);
                        }
                    }
                }
                dt.Rows.Add(row);
            }
            return dt;
        }

        /// <summary>
        /// Only the schema is built here; the helper produces rows lazily when the returned table
        /// is enumerated, so the cancellation checks happen during that enumeration.
        /// </summary>
        public DataTableStreamingBase ToDataTableStreaming(BackgroundWorker bw)
        {
            DataTable dt = new DataTable();
            foreach (var col in Columns)
            {
                dt.Columns.Add(new DataColumn(col.ToString(), col.DataType));
            }
            return new DataTableFromEnumerable(dt, ToDataTableStreamingHelper(bw, dt));
        }

        private IEnumerable<DataRow> ToDataTableStreamingHelper(BackgroundWorker bw, DataTable dt)
        {
            foreach (GridControlRow r in Rows)
            {
                if (bw != null)
                    bw.CheckForCancel();
                // The table is cleared before each row, so it holds no rows beyond the schema;
                // each row it yields is new and detached.
                dt.Clear();
                var row = dt.NewRow();
                if (r != null)
                {
                    for (int i = 0; i < Columns.Count; ++i)
                    {
                        try
                        {
                            // DateTime columns are filled from the cell text rather than the
                            // value; null becomes DBNull.
                            if (Columns[i].DataType == typeof(DateTime))
                                row[i] = (object)Columns[i].GetCellText(r) ?? DBNull.Value;
                            else
                                row[i] = Columns[i].GetCellValue(r) ?? DBNull.Value;
                        }
                        catch
                        {
                            // If the value fails, the text is tried, and if that fails too the
                            // cell becomes DBNull, so one bad cell does not stop the stream.
                            try
                            {
                                row[i] = (object)Columns[i].GetCellText(r) ?? DBNull.Value;
                            }
                            catch
                            {
                                row[i] = DBNull.Value;
                            }
                        }
                    }
                }
                yield return row;
            }
        }
    }
}
