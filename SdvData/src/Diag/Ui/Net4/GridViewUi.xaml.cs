/*
 * Builds the grid tab UI and the static loaders that turn view definitions into DataTables.
 * GridViewUi creates a GridViewUiVM as its DataContext, and the view model forwards export
 * requests and context-menu entries to the inner grid's view model. LoadDataTable has one loader
 * per kind of view: a variable class's properties, scheduled tasks joined with their triggers,
 * bits of a flags value, log entries, and a stored SQL query. The SQL path can stream, decrypt
 * text cells, or run pluggable field converters and display types. LogTypeFieldTypes supplies
 * column types for log views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Data;

using System.Globalization;

using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Globals = Alvovio.Help.Globals;

namespace Alvovio.Diag.Ui.Net4
{
	/// <summary>
	/// Interaction logic for GridViewUi.xaml
	/// </summary>

	public partial class GridViewUi : UserControl, IStvUserControl
	{
		/// <summary>
		/// The grid's own view model gets the same EncryptedData as the loader, so the grid and the
		/// loaded table share one decryptability state.
		/// </summary>
		public GridViewUi(SdvTabView view, EncryptedData encryptedData)
		{
			this.InitializeComponent();
			this.DataContext = new GridViewUiVM(this, view, encryptedData);
            GridBase.ViewModel.EncryptedData = encryptedData;
		}

		internal GridViewUiVM ViewModel
		{
			get
			{
				// The as cast yields null if the DataContext has been replaced with another
				// object, and callers such as ViewSpecificMenuItems then throw.
				return this.DataContext as GridViewUiVM;
			}
		}

		public ViewSpecificMenuItems ViewSpecificMenuItems
		{
			get
			{
				return ViewModel.ViewSpecificMenuItems;
			}
		}
	}

	/// <summary>
	/// Sits between the tab view and the inner grid control. Whole-table and row exports are passed
	/// to View.GridBase.ViewModel, and a cell context-menu entry is added that routes back into
	/// Export.
	/// </summary>
	internal class GridViewUiVM : SdvTabViewModel<GridViewUi>
    {
        private ViewSpecificMenuItems _ViewSpecificMenuItems;
        public EncryptedData EncryptedData { get; }
        public GridViewUiVM(GridViewUi control, SdvTabView view, EncryptedData encryptedData) : base(control, view)
        {
            EncryptedData = encryptedData;
            // ExportType reads TabView.ViewTreeItem.DisplayedBy, so the set of export menu entries
            // is fixed once, here, when the view model is built.
            this._ViewSpecificMenuItems = new GridControlVM.MenuItems(View.GridBase.ViewModel);
            CreateExportMenus(ExportType, _ViewSpecificMenuItems.ExportMenuItems);

            // Replacing this delegate is how the grid's cell context menu gets the export entry
            // that AddCellContextMenuItems builds.
            View.GridBase.ViewModel.AddViewSpecificCellContextMenuItems
                = new GridControlVM.AddViewSpecificCellContextMenuItemsFn(this.AddCellContextMenuItems);
        }

        internal void LoadTable(GridControlTable t)
        {
            View.GridBase.ViewModel.LoadTable(t);
        }

        void AddCellContextMenuItems(List<MenuItem> menu_items, bool multiple_rows, GridControlVM vm)
        {
            // Only the label key depends on multiple_rows. Both labels run the same ExportRows
            // export.
            menu_items.Add(
                vm.CreateMenuItem(
                    multiple_rows ? "ExportRowsToFile_LT" : "ExportRowToFile_LT",
                    delegate { ExportSelectedRows(vm); }
                )
            );
        }

        void ExportSelectedRows(GridControlVM vm)
        {
            // ExportRows maps to ExportTableRows(false) in Export, as opposed to true for the
            // whole table.
            Export(ExportableViewOptions.ExportRows);
        }

        /// <summary>
        /// Whole-table and selected-row export are always offered; ExportWinLogEvt is added only
        /// for "SdvData.WinEvtLog".
        /// </summary>
        private ExportableViewOptions ExportType
        {
            get
            {
                var type = ExportableViewOptions.ExportTable
                        | ExportableViewOptions.ExportRows;

                if(TabView.ViewTreeItem.DisplayedBy.Equals("SdvData.WinEvtLog"))
                {
                    type |= ExportableViewOptions.ExportWinLogEvt;
                }

                return type;
            }
        }

        public SaveFormat DefaultExportFormat
        {
            get
            {
                return SaveFormats.CSV;
            }
        }

        public bool ExportTo(string filename, BackgroundWorker bw)
        {
            return View.GridBase.ViewModel.ExportTo(filename, bw);
        }
        
        public void Export(ExportableViewOptions which)
        {
            // Matching is on single values. A combined flag value such as ExportTable | ExportRows
            // matches no case and does nothing.
            switch (which)
            {
                case ExportableViewOptions.ExportTable:
                    View.GridBase.ViewModel.ExportTableRows(true);
                    break;

                case ExportableViewOptions.ExportRows:
                    View.GridBase.ViewModel.ExportTableRows(false);
                    break;

                case ExportableViewOptions.ExportWinLogEvt:
                    // The event-log export opens its own dialog and does not use the grid's rows.
                    var exportEvtVM = new ExportEvtVM();
                    exportEvtVM.ShowDialog();
                    break;
            }
        }

        [Framework.Language.Localize]
        public ViewSpecificMenuItems ViewSpecificMenuItems
        {
            get { return _ViewSpecificMenuItems; }
        }
    }

    /// <summary>
    /// Each loader returns null when loading fails. Most catch every exception, while FromSqlQuery
    /// catches only DbException and lets others propagate.
    /// </summary>
    internal static class LoadDataTable
    {

        /// <summary>
        /// Finds the view's definition row, reads its view type, and looks up the variable class
        /// whose Source equals that type. It then instantiates that class and emits one Name/Value
        /// row per public property. Any failure, such as a missing lookup or a failed cast, ends in
        /// the null return.
        /// </summary>
        public static DataTable FromVarClass(ViewTreeItem view)
        {
            try
            {
                long RowId = view.ViewRowId;

                using (var db = App.Current.Sdb.OpenDb())
                {
                    var SdViewItem = Tables.SdView.Lookup(db, RowId);

                    ViewObject viewObject = SdViewItem.GetObject(App.Current.ExecutionDir) as ViewObject;

                    var where = new SqlWhere();

                    where.And(Tables.SdVarClassTbl.Source, SqlWhere.Operator.Equals, viewObject.ViewType);

                    var varClass = Tables.SdVarClass.Lookup(db, where);

                    object myclass = varClass.GetObject(App.Current.ExecutionDir);
                    // An indexed property would make GetValue with a null index throw, which also
                    // lands in the null return.
                    PropertyInfo[] property = myclass.GetType().GetProperties();

                    var dt = new DataTable("VarClassTable");
                    dt.Columns.Add(new DataColumn("Name_LTH", typeof(string)));
                    dt.Columns.Add(new DataColumn("Value_LTH", typeof(string)));

                    foreach (PropertyInfo p in property)
                    {
                        var row = dt.NewRow();
                        row[0] = p.Name;
                        var val = p.GetValue(myclass, null);
                        // A null property value becomes an empty string, so the Value column never
                        // holds DBNull.
                        if (val == null)
                        {
                            row[1] = string.Empty;
                        }
                        else
                        {
                            row[1] = val.ToString();
                        }

                        dt.Rows.Add(row);
                    }
                    return dt;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Left-joins tasks to their triggers, so a task with several triggers comes back as
        /// several result rows. Consecutive rows with the same path are then collapsed into one
        /// output row, and a task with no trigger still appears once.
        /// </summary>
        public static DataTable FromSchedTasks()
        {
            try
            {
                var dt = new DataTable();
                dt.Columns.Add("Enabled_LTHD", typeof(bool));
                dt.Columns.Add("Name_LTH", typeof(string));
                dt.Columns.Add("Description_LTH", typeof(string));
                dt.Columns.Add("Trigger_LTH", typeof(string));
                dt.Columns.Add("Status_LTHD", typeof(string));
                dt.Columns.Add("LastRun_LTH", typeof(DateTime));
                dt.Columns.Add("ExitCode_LTH", typeof(int));
                dt.Columns.Add("NextRun_LTH", typeof(DateTime));
                dt.Columns.Add("TaskFlags_LTH", typeof(string));

                using (var db = Globals.UserSdb.Current.Sdb.OpenDb())
                {
                    DataRow prev_row = null;
                    DataRow new_row = null;
                    DataRowCollection rows = null;

                    // Join ScheduledTasks and ScheduledTaskTriggers
                    using (var sql = new Sql<ScheduledTasks>(db))
                    {
                        sql.AddField(ScheduledTasks.Path_LTH);
                        sql.AddField(ScheduledTasks.Description_LTH);
                        sql.AddField(ScheduledTasks.Status_LTHD);
                        sql.AddField(ScheduledTasks.LastRunTime_LTH);
                        sql.AddField(ScheduledTasks.LastTaskResult_LTH);
                        sql.AddField(ScheduledTasks.NextRunTime_LTH);
                        sql.AddField(ScheduledTasks.Flags_LTH);

                        sql.Join(SqlInst.JoinType.Left,
                            ScheduledTaskTriggers.TaskPath_LTH,
                            ScheduledTasks.Path_LTH);

                        sql.AddField(ScheduledTaskTriggers.TriggerType_LTHD);

                        rows = sql.ExecuteRows().Rows;
                    }

                    // The joined row columns follow the AddField order: 0 path, 1 description, 2
                    // status, 3 last run, 4 last result, 5 next run, 6 flags, 7 trigger type.
                    foreach (DataRow row in rows)
                    {
                        // Example: rows (A, daily), (A, logon), (B, null) give A with "Multiple
                        // triggers" and B with "None". Only adjacent rows are compared, so equal
                        // paths that are not next to each other produce separate output rows.
                        if (prev_row != null && row[0].ToString() == prev_row[0].ToString())
                        {
                            new_row[3] = "Multiple triggers"; // Row[0] = Path, Row[1] = Description
                        }
                        else
                        {
                            // A row is finished only when the next distinct path begins, so the
                            // row for the final path is added after the loop.
                            if (new_row != null)
                            {
                                dt.Rows.Add(new_row);
                            }

                            new_row = dt.NewRow();
                            StTaskFlags taskFlags = (StTaskFlags)Convert.ToInt32(row[6]);
                            // Enabled is the inverse of the Disabled bit in the flags column.
                            new_row[0] = !taskFlags.HasFlag(StTaskFlags.Disabled);
                            new_row[1] = row[0];
                            new_row[2] = row[1];
                            object trigger = row[7];
                            if (trigger == null || trigger is DBNull)
                            {
                                new_row[3] = "None";
                            }
                            else
                            {
                                new_row[3] = ((TaskSchedulerApi.TaskTriggerType)Convert.ToInt32(row[7])).ToString();
                            }
                            new_row[4] = (StTaskStatus)Convert.ToInt32(row[2]);
                            // A timestamp equal to DateTime.MinValue is stored as DBNull instead
                            // of the minimum date. Next run at 394 is handled the same way.
                            new_row[5] = SdConvert.ChangeType<DateTime>(row[3]).Equals(DateTime.MinValue) ? DBNull.Value : (object)SdConvert.ChangeType<DateTime>(row[3]);
                            new_row[6] = row[4];
                            new_row[7] = SdConvert.ChangeType<DateTime>(row[5]).Equals(DateTime.MinValue) ? DBNull.Value : (object)SdConvert.ChangeType<DateTime>(row[5]);
                            new_row[8] = taskFlags.ToString();

                            prev_row = row;
                        }
                    }

                    // Add the last row
                    if (new_row != null)
                    {
                        dt.Rows.Add(new_row);
                    }
                }
                return dt;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Reads one integer through the view's SQL and emits one row per named enum value, showing
        /// whether all of that value's bits are set.
        /// </summary>
        public static DataTable FromEnumFlags(ViewTreeItem view)
        {
            try
            {
                var dt = new DataTable();
                dt.Columns.Add("Flag_LTHD", typeof(string));
                dt.Columns.Add("Enabled_LTH", typeof(bool));

                using (var db = App.Current.Sdb.OpenDb())
                {
                    var SdViewItem = Tables.SdView.Lookup(db, view.ViewRowId);

                    var flagsViewObject = (Framework.Views.ScEnumFlagsView.Data)SdViewItem.GetObject(App.Current.ExecutionDir);
                    UInt64 enumValue = 0;
                    using (var sql = flagsViewObject.Sql.GetSql(db))
                    {
                        // The long is cast to UInt64. In an unchecked context a negative value
                        // keeps its bit pattern, so the bits are tested as stored.
                        enumValue = (UInt64)sql.ExecuteScalar<long>();
                    }

                    foreach (var flag in flagsViewObject.EnumValues)
                    {
                        // A zero value is skipped because (x & 0) == 0 would always report it as
                        // enabled. Example: with enumValue 6 (binary 0110), flag 2 gives true and
                        // flag 10 (1010) gives false because only part of its bits are set.
                        if (flag.value != 0)
                        {
                            var row = new object[] { flag.name, (enumValue & flag.value) == flag.value };

                            dt.Rows.Add(row);
                        }
                    }
                }
                return dt;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Column 0 is always Timestamp, followed by one column per name in the log type's field
        /// list. Entries are read newest first, and each entry's CSV fields are parsed into the
        /// row. If the log type is not found, a table holding only the Timestamp column is
        /// returned.
        /// </summary>
        public static DataTable FromLogView(ViewTreeItem view)
        {
            try
            {
                int RowCount = 0;
                var dt = new DataTable();
                dt.Columns.Add("Timestamp_LTH", typeof(DateTime));

                using (var db = App.Current.Sdb.OpenDb())
                {
                    var SdViewItem = Tables.SdView.Lookup(db, view.ViewRowId);

                    var logViewObject = (Framework.Views.ScLogView.Data)SdViewItem.GetObject(App.Current.ExecutionDir);

                    var logType = Tables.LogType.Lookup(db, logViewObject.LogType);

                    if (logType != null)
                    {
                        var logTypeFieldTypes = new LogTypeFieldTypes(logType.Type);

                        int count = 0;
                        var columnNames = CSVReader.ParseRow(logType.FieldNames, '\"');
                        List<string> columnTypes = null;
                        if (logType.FieldTypes != null)
                        {
                            columnTypes = CSVReader.ParseRow(logType.FieldTypes, '\"');
                        }


                        foreach (var name in columnNames)
                        {
                            // LogTypeFieldTypes gives fixed int and DateTime types for the one
                            // known log type and string for everything else.
                            dt.Columns.Add(name, logTypeFieldTypes.GetType(name));
                        }

                        count = columnNames.Count;

                        var entries = Tables.LogEntry.LookupList(db, logViewObject.LogType).OrderByDescending(p => p.Timestamp);
                        foreach (var e in entries)
                        {
                            DataRow row = dt.NewRow();
                            row[0] = e.Timestamp;

                            var fields = CSVReader.ParseRow(e.Fields, '\"');

                            // Field i goes into column i + 1 because column 0 holds the timestamp.
                            // Fields beyond the header count are dropped, and a short entry leaves
                            // its trailing cells unset.
                            for (int i = 0; i < count && i < fields.Count; i++)
                            {
                                if (columnTypes != null)
                                {
                                    // We are retrieving a new file, so we have the type
                                    if (i < columnTypes.Count && columnTypes[i].ToLower() == "datetime")
                                    {
                                        // The text must match the exact invariant pattern. Any
                                        // other format throws, and the catch then turns the whole
                                        // load into null.
                                        row[i + 1] = DateTime.ParseExact(fields[i], "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                                    }
                                    else
                                    {
                                        row[i + 1] = fields[i];
                                    }
                                }
                                else
                                {
                                    // We are using and older version that doesn't have the field type
                                    // So we'll just assume everything is a string
                                    row[i + 1] = fields[i];
                                }
                            }

                            dt.Rows.Add(row);
                            RowCount++;
                            // The check runs after the add, so at most 5000 rows are kept. The
                            // message is shown once and the truncated table is still returned.
                            if (RowCount == 5000)
                            {
                                LtMessageBox.Show("TooManyRecords_LT");
                                break;
                            }
                        }
                    }

                    return dt;
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Divides by 1024 while the value is at least 1024 and moves one suffix up each time.
        /// Example: 1536 gives 1.5 and one step, so "1.5 KB". 500 stays "500 B". The number is
        /// formatted with the current culture.
        /// </summary>
        static string FormatBytes(long bytes)
        {
            string[] Suffix = { "B", "KB", "MB", "GB", "TB" };
            int i;
            double dblSByte = bytes;
            for (i = 0; i < Suffix.Length && bytes >= 1024; i++, bytes /= 1024)
            {
                dblSByte = bytes / 1024.0;
            }

            return string.Format("{0:0.##} {1}", dblSByte, Suffix[i]);
        }

        /// <summary>
        /// The SqlSelectSerialize flag for encrypted data decides whether to set up decryption, and
        /// the stored Sql plus its converters decide the rest. A DbException is reported and ends
        /// in null. Other exceptions, such as one thrown when the view object is not a
        /// SqlSelectSerialize, propagate to the caller.
        /// </summary>
        public static DataTable FromSqlQuery(ViewTreeItem view, bool useStreaming, EncryptedData encryptedData, DecryptSource decryptSource)
        {
            Dictionary<string, IFieldConverter> field_converters;
            List<FieldDisplayType> displayTypes;

            // Find the Sql statement from SdView
            SqlSelectSerialize sql_serialize = view.GetViewObject() as SqlSelectSerialize;
            var isDecryptable = false;
            if (sql_serialize?.HasEncryptedData == true)
            {
                encryptedData.SetDecryptable(decryptSource);
                // SetDecryptable updates the shared EncryptedData, so the grid sees the result
                // even when this load later fails.
                isDecryptable = encryptedData.IsDecryptable;
            }

            using (var sql = GetSqlFromSdViewTbl(view.ViewRowId, out field_converters, out displayTypes))
            {
                if (sql != null)
                {
                    string statement = sql.StatementSelect;
                    if (!string.IsNullOrEmpty(statement))
                    {
                        try
                        {

                            // Streaming is used only when requested and when no converter or
                            // display type has to rewrite values, since the streaming table is
                            // returned without any post-processing.
                            if (useStreaming && field_converters.Count == 0 && (displayTypes?.Count ?? 0) == 0)
                            {
                                try
                                {
                                    // This connection is not disposed here and stays with the
                                    // returned streaming table. If creation fails with a
                                    // DbException, the error is reported and loading falls through
                                    // to the buffered path below.
                                    return new DataTableStreaming(Globals.UserSdb.Current.Sdb.OpenDb(), statement);
                                }
                                catch (DbException dbEx)
                                {
                                    dbEx.ReportToAlvovio("Error loading data for view", "LoadDataTable.FromSqlQuery.DataTableStreaming"); // Fallback into default
                                }
                            }

                            using (var db = Globals.UserSdb.Current.Sdb.OpenDb())
                            {
                                var dataTable = DataReaderToDataTableStreaming.SetDataTable(db, statement);
                                if (isDecryptable)
                                {
                                    // With decryption, the converter map only selects which
                                    // columns to decrypt. Converted values and display types are
                                    // not applied on this path.
                                    return field_converters.Count > 0 ? DecryptDt(dataTable, field_converters) : DecryptDt(dataTable);
                                }
                                else
                                {
                                    return ConvertFields(dataTable, field_converters, displayTypes);
                                }
                            }
                        }
                        catch (DbException dbEx)
                        {
                            dbEx.ReportToAlvovio("Error loading data for view", "LoadDataTable.FromSqlQuery");
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Only text cells are decrypted; typed cells stay as they are.
        /// </summary>
        private static DataTable DecryptDt(DataTable dt)
        {
            var decryptKey = Globals.UserSdb.Current.Sdb.UserSdbKey;
            foreach (DataRow dataRow in dt.Rows)
            {
                for (int i = 0; i < dt.Columns.Count; i++)
                    if (dataRow[i] is string) dataRow[i] = UserSdbEncryption.Decrypt(dataRow[i].ToString(), decryptKey);
            }
            return dt;
        }

        /// <summary>
        /// Only columns whose names have a converter are decrypted. Example: converters for "A" on
        /// a table with columns "B" and "C" match nothing, so the call falls back to decrypting
        /// every string cell.
        /// </summary>
        private static DataTable DecryptDt(DataTable dt, Dictionary<string, IFieldConverter> fieldConverters)
        {
            var columnsToDecrypt = new List<int>();
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                if (fieldConverters.ContainsKey(dt.Columns[i].ColumnName))
                    columnsToDecrypt.Add(i);
            }

            if (columnsToDecrypt.Count == 0)
                return DecryptDt(dt);

            var decryptKey = Globals.UserSdb.Current.Sdb.UserSdbKey;
            foreach (DataRow dataRow in dt.Rows)
            {
                foreach (var columnIndex in columnsToDecrypt)
                    if (dataRow[columnIndex] is string) dataRow[columnIndex] = UserSdbEncryption.Decrypt(dataRow[columnIndex].ToString(), decryptKey);
            }
            return dt;
        }

        /// <summary>
        /// Each FieldConverters entry is read as [field name, type name, assembly file relative to
        /// ExecutionDir]. An entry that fails to load or does not implement IFieldConverter is
        /// skipped silently. The view object must be a SqlSelectSerialize, or the first property
        /// access throws.
        /// </summary>
        private static Sql GetSqlFromSdViewTbl(long sdViewRowId, out Dictionary<string, IFieldConverter> FieldConverters, out List<FieldDisplayType> displayTypes)
        {
            using (var db = App.Current.Sdb.OpenDb())
            {
                var SdViewItem = Tables.SdView.Lookup(db, sdViewRowId);
                var sql_serialize = SdViewItem.GetObject(App.Current.ExecutionDir) as SqlSelectSerialize;

                FieldConverters = new Dictionary<string, IFieldConverter>();
                if (sql_serialize.FieldConverters != null)
                {
                    foreach (string[] entry in sql_serialize.FieldConverters)
                    {
                        try
                        {
                            var handle = Activator.CreateInstanceFrom(Path.Combine(App.Current.ExecutionDir, entry[2]), entry[1]);
                            if (handle != null)
                            {
                                IFieldConverter converter = handle.Unwrap() as IFieldConverter;
                                if (converter != null)
                                {
                                    // A later entry for the same field name replaces an earlier
                                    // one.
                                    FieldConverters[entry[0]] = converter;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                displayTypes = sql_serialize.FieldDisplayTypes;

                // Get the Sql statement from the serialize object
                // The serialize object can read either the old sql string or full sql object
                return sql_serialize.GetSql(db);
            }
        }

        /// <summary>
        /// With no converters, only display types are applied, or the input table is returned
        /// unchanged. With converters, display types are ignored and a new table is built.
        /// </summary>
        private static DataTable ConvertFields(DataTable dt, Dictionary<string, IFieldConverter> field_converters, List<FieldDisplayType> displayTypes)
        {
            if (field_converters == null || field_converters.Count == 0)
            {
                if (displayTypes != null)
                {
                    return SetColumnHeaderTypes(dt, displayTypes);
                }
                else
                {
                    return dt;
                }
            }

            // Clone copies the schema without rows. A column's DataType can only be changed while
            // its table holds no data, which is why the retyping happens on the empty clone.
            DataTable converted_dt = dt.Clone();
            // BeginLoadData suspends notifications, index upkeep and constraints during the bulk
            // add. EndLoadData turns them back on and can throw if a constraint is now broken.
            converted_dt.BeginLoadData();
            var converted_columns = new List<KeyValuePair<int, IFieldConverter>>();
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                IFieldConverter converter;
                if (field_converters.TryGetValue(dt.Columns[i].ColumnName, out converter))
                {
                    // Store orig index of the columns so we can convert them
                    converted_columns.Add(new KeyValuePair<int, IFieldConverter>(i, converter));

                    // Make sure the column's target type is a string
                    converted_dt.Columns[i].DataType = typeof(string);
                }
            }

            // Convert the fields and store the result in our DataTable
            foreach (DataRow row in dt.Rows)
            {
                DataRow new_row = converted_dt.NewRow();
                // ItemArray returns a new array, so converting entries in it leaves the source row
                // untouched.
                object[] itemarray = row.ItemArray;
                foreach (KeyValuePair<int, IFieldConverter> column in converted_columns)
                {
                    itemarray[column.Key] = column.Value.Convert(itemarray[column.Key]);
                }
                new_row.ItemArray = itemarray;
                converted_dt.Rows.Add(new_row);
            }

            converted_dt.EndLoadData();

            return converted_dt;
        }

        /// <summary>
        /// Retypes columns whose names exactly match a display type, then copies the raw values
        /// across. A value the new column type cannot hold makes the ItemArray assignment throw.
        /// </summary>
        private static DataTable SetColumnHeaderTypes(DataTable dt, List<FieldDisplayType> displayTypes)
        {
            DataTable converted_dt = dt.Clone();
            converted_dt.BeginLoadData();

            foreach (DataColumn column in converted_dt.Columns)
            {
                FieldDisplayType type = displayTypes.Find(p => p.FieldName == column.ColumnName);
                if (type != null)
                {
                    column.DataType = type.GetDisplayType();
                }
            }

            foreach (DataRow row in dt.Rows)
            {
                var new_row = converted_dt.NewRow();
                new_row.ItemArray = row.ItemArray;
                converted_dt.Rows.Add(new_row);
            }

            converted_dt.EndLoadData();

            return converted_dt;
        }
    }

    /// <summary>
    /// Maps log field names to DataTable column types. Only the one log type matched in the
    /// constructor gets preset types, and a name not found in the map falls back to string.
    /// </summary>
    public class LogTypeFieldTypes
    {
        readonly Dictionary<string, Type> _FieldTypes;

        public LogTypeFieldTypes(string logType)
        {
            if (logType == "EPClient_TrafficLog_LT")
            {
                // The static map is shared, not copied, so any write to _FieldTypes on such an
                // instance changes it for all of them.
                _FieldTypes = _TrafficLogs;
            }
            else
            {
                _FieldTypes = new Dictionary<string, Type>();
            }
        }

        /// <summary>
        /// Pairs names with types position by position, stopping at the shorter list. "int" and
        /// "datetime" are matched case-insensitively, other types become string, and existing
        /// entries are overwritten.
        /// </summary>
        private void ReadFieldTypesFromDb(string logType)
        {
            using (var db = Globals.UserSdb.Current.OpenDb())
            {
                var logTypeFromDb = Tables.LogType.Lookup(db, logType);

                if (logTypeFromDb != null && !string.IsNullOrEmpty(logTypeFromDb.FieldTypes))
                {
                    var fieldTypes = Framework.CSVReader.ParseRow(logTypeFromDb.FieldTypes, '\"');
                    var fieldNames = Framework.CSVReader.ParseRow(logTypeFromDb.FieldNames, '\"');

                    for (int i = 0; i < fieldNames.Count && i < fieldTypes.Count; i++)
                    {
                        Type type = typeof(string);

                        switch (fieldTypes[i].ToLower())
                        {
                            case "int":
                                type = typeof(int);
                                break;

                            case "datetime":
                                type = typeof(DateTime);
                                break;
                        }

                        _FieldTypes[fieldNames[i]] = type;
                    }
                }
            }
        }

        public Type GetType(string fieldName)
        {
            Type type;
            if (!_FieldTypes.TryGetValue(fieldName, out type))
            {
                type = typeof(string);
            }

            return type;
        }

        private static readonly Dictionary<string, Type> _TrafficLogs = new Dictionary<string, Type>()
        {
            { "SyLog_RemotePort_LTH", typeof(int) },
            { "SyLog_LocalPort_LTH", typeof(int) },
            { "SyLog_BeginTime_LTH", typeof(DateTime) },
            { "SyLog_EndTime_LTH", typeof(DateTime) },
            { "SyLog_Count_LTH", typeof(int) }
        };
    }
}
