/*
 * Loads one table of diagnostic data for a view tree item and shows and exports it as a grid.
 * LoadData chooses a loader from the item's DisplayedBy value and stores the result in _Table.
 * OnCreateUI then builds the grid UI around that table, so LoadData must run first. Once the UI
 * exists, exports go through its view model. Before that, ExportTo writes CSV straight from
 * _Table. The same EncryptedData instance goes to the SQL loader and to the UI, so both see the
 * same decryptability state.
 */
using System;
using System.Xml.XPath;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.Remoting;

using Alvovio.Diag.Os;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Views;
using Alvovio.Help;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework.WinApi;

namespace Alvovio.Diag.Ui.Net4
{
	public class GridView : SdvExportableTabView
	{
		private GridViewUiVM _gridviewuivm;
		protected GridControlTable _Table;
		private EncryptedData _encryptedData = new EncryptedData();

		public GridView(ViewTreeItem item, bool create_ui = true) : base(item)
		{
		}

		public override SaveFormat DefaultExportFormat
		{
			get
			{
				return SaveFormats.CSV;
			}
		}

		public override void Export(ExportableViewOptions which)
		{
			if (_gridviewuivm != null)
			{
				_gridviewuivm.Export(which);
			}
		}

		public override bool ExportTo(string path, BackgroundWorker bw)
		{
			if (_gridviewuivm != null)
			{
				return _gridviewuivm.ExportTo(path, bw);
			}
			else
			{
				this.ExportTableRowsToCSV(path, bw);
				return true;
			}
		}

		public override DataTable GetExportDataTable(BackgroundWorker bw)
		{
			// Only visible columns with a known DataType are exported. The sort runs only when
			// Rows is really a List, and it reorders _Table's own rows in place, not a copy.
			List<GridControlColumn> columns_to_display = _Table.Columns.FindAll(delegate(GridControlColumn column) { return column.IsVisible && column.DataType != null; });
			IEnumerable<GridControlRow> rows = _Table.Rows;
			List<GridControlRow> rowsList = rows as List<GridControlRow>;

			if (rowsList != null && _Table.DefaultSortColumn != null)
			{
				rowsList.Sort(_Table.DefaultSortColumn.CompareRows);
			}

			GridControlTable export_table = new GridControlTable(columns_to_display, rows);
			export_table.SetTranslation();
			return export_table.ToDataTableStreaming(bw);
		}

		protected void ExportTableRowsToCSV(string filename, BackgroundWorker bw = null)
		{
			List<GridControlColumn> columns_to_display = _Table.Columns.FindAll(delegate(GridControlColumn column) { return column.IsVisible && column.DataType != null; });
			IEnumerable<GridControlRow> rows = _Table.Rows;
			List<GridControlRow> rowsList = rows as List<GridControlRow>;

			if (rowsList != null && _Table.DefaultSortColumn != null)
			{
				rowsList.Sort(_Table.DefaultSortColumn.CompareRows);
			}

			GridControlTable export_table = new GridControlTable(columns_to_display, rows);
			export_table.SetTranslation();
			export_table.ExportRowsToCSV(filename, bw);
		}

		protected override FrameworkElement OnCreateUI()
		{
			// This passes the EncryptedData that GetDataTable also hands to FromSqlQuery, so the
			// grid reads the decryptability state that loading set.
			this._gridviewuivm = (new GridViewUi(this, _encryptedData)).ViewModel;
			this._gridviewuivm.LoadTable(this._Table);
			return this._gridviewuivm.View;
		}

		public override void LoadData(bool useStreaming = false)
		{
			this._Table = new GridControlTable();
			this._Table.Load(GetDataTable(useStreaming));
		}

		protected DataTable GetDataTable(bool useStreaming)
		{
			// Matching is exact. Any DisplayedBy value not listed here is treated as a view backed
			// by a stored SQL query.
			switch (this.ViewTreeItem.DisplayedBy)
			{
				case "SdvData.VarClassView":
					return LoadDataTable.FromVarClass(this.ViewTreeItem);
				case "SdvData.EnumFlags":
					return LoadDataTable.FromEnumFlags(this.ViewTreeItem);
				case "SdvData.SchedTasks":
					return LoadDataTable.FromSchedTasks();
				case "SdvData.LogView":
					return LoadDataTable.FromLogView(this.ViewTreeItem);
				default:
					return LoadDataTable.FromSqlQuery(this.ViewTreeItem, useStreaming, _encryptedData, DecryptKeys.GetDecryptSource());
			}
		}
	}
}
