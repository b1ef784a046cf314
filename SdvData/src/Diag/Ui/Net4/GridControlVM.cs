/*
 * Drives a WPF DataGrid from a GridControlTable. LoadTable wires the table's columns into grid
 * columns, and once the view exists ReloadDataTable applies the column filters, the default sort
 * and the status bar counts. Three StatusBarItem objects are bound to TotalCount, DisplayedCount
 * and SelectedCount, which the load, filter and selection code keep current. Context menu commands
 * change column visibility and line collapsing through MaxDesiredTextHeight. The selection is read
 * from the grid's selected cells, counting only visible columns, and turned into tab-delimited
 * clipboard text or a CSV export in displayed order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Framework.Language;
using Alvovio.Help;
namespace Alvovio.Diag.Ui.Net4
{
	[Localize]
	public class GridControlVM : Ui.Net3.UserControlViewModel<GridControl>
	{
		/// <summary>
		/// One list shared by every column that has an icon data index, so all such columns index
		/// into the same images.
		/// </summary>
		private List<Image> _IconImages = null;
		private GridControlTable _Table = null;
		/// <summary>
		/// Set by OnCreated. Until then LoadTable only stores the table, and OnCreated performs the
		/// deferred reload.
		/// </summary>
		private bool _IsCreated = false;
		private GridControlColumn _DefaultSortColumn = null;
		private int _TotalCount = 0; // number of rows in the grid control (before any filtering)
		private int _DisplayedCount = 0; // number of displayed rows (after filtering)
		private int _SelectedCount = 0; // number of selected rows

		public EncryptedData EncryptedData { get { return _encryptedData; } set { _encryptedData = value; OnPropertyChanged("EncryptedData"); } }
		private EncryptedData _encryptedData = new EncryptedData() { State = EncryptedData.StateType.Unknown };


		public GridControlVM(GridControl grid)
			: base(grid)
		{
			Columns = new List<GridControlColumn>();
			// These are translation ids, not display text.
			ShowColumnsStr = "ShowColumns_LT";
			ShowAllColumnsStr = "ShowAllColumns_LT";
			HideColumnStr = "HideColumn_LT";
			CollapseLinesStr = "GridCollapseToFirstLine_LT";
			ShowAllLinesStr = "GridShowAllLines_LT";
			InitStatusBar();
		}

		[Localize]
		public List<GridControlColumn> Columns { get; private set; }

		/// <summary>
		/// Null when no table is loaded, and also when the table's Rows is not a
		/// List&lt;GridControlRow&gt;, because of the as cast.
		/// </summary>
		public List<GridControlRow> Rows
		{
			get
			{
				if (_Table != null)
					return _Table.Rows as List<GridControlRow>;
				return null;
			}
		}

		/// <summary>
		/// Null urls give an empty list. Otherwise the list has exactly one Image per url, in the
		/// same order.
		/// </summary>
		private List<Image> LoadImages(IEnumerable<string> urls)
		{
			List<Image> image_list = new List<Image>();
			if (urls != null)
			{
				foreach (string url in urls)
				{
					try
					{
						image_list.Add(new Image { Source = new BitmapImage(new Uri(url)) });
					}
					catch
					{
						// An empty image keeps the later icons at their indexes.
						image_list.Add(new Image());
					}
				}
			}
			return image_list;
		}

		/// <summary>
		/// Columns with a null DataType still get GridVM but no DataGrid column, and they do not
		/// use up a display index. For example, columns A (typed), B (null) and C (typed) get
		/// display indexes 0 and 1 for A and C.
		/// </summary>
		public void LoadTable(GridControlTable t, IEnumerable<string> icon_images = null)
		{
			_IconImages = LoadImages(icon_images);
			// Only columns with an icon data index share the icon list. A URL that fails to load
			// gives an empty image in its place, so indexes into Icons do not shift.
			foreach (GridControlColumn col in t.Columns)
				if (col.IconDataIndex != null)
					col.Icons = _IconImages;
			_Table = t;
			Columns = t.Columns;
			_DefaultSortColumn = t.DefaultSortColumn;
			View.DataGrid.Columns.Clear();
			int display_index = 0;
			foreach (GridControlColumn column in Columns)
			{
				column.GridVM = this;
				if (column.DataType != null)
					View.DataGrid.Columns.Add(column.CreateDataGridColumn(display_index++));
			}
			// Before the view is created, the reload is left to OnCreated.
			if (_IsCreated)
				ReloadDataTable(t);
		}

		protected override void OnCreated()
		{
			_IsCreated = true;
			if (_Table != null)
				ReloadDataTable(_Table);
		}

		/// <summary>
		/// Rows is announced before ApplyFilter, which reads the grid's ItemsSource and Items to
		/// set DisplayedCount. TotalCount is taken from the unfiltered Rows, and the selection
		/// count restarts at zero.
		/// </summary>
		public void ReloadDataTable(GridControlTable t)
		{
			_Table = t;
			UpdateIsoText();
			OnPropertyChanged("Rows");
			ApplyFilter();
			SortDefault(); // use the database default sort column
			if (Rows != null)
				TotalCount = Rows.Count; // update the total in the status bar; ApplyFilter set the displayed count
			SelectedCount = 0;
		}

		/// <summary>
		/// Null triggers are skipped. Triggers are appended to the existing RowStyle, so repeated
		/// calls add to earlier ones.
		/// </summary>
		public void ApplyRowFormats(IEnumerable<TriggerBase> formats)
		{
			foreach (var each in formats)
				if (each != null)
					this.View.DataGrid.RowStyle.Triggers.Add(each);
		}

		// sort rows using a gridcontrol column defined as the default sort
		private void SortDefault()
		{
			// The grid column whose Header is the default sort column object gets an ascending
			// sort. All other columns lose their sort arrow, and Refresh re-sorts the items.
			if (null != _DefaultSortColumn)
			{
				View.DataGrid.Items.SortDescriptions.Clear();
				foreach (var column in View.DataGrid.Columns)
				{
					column.SortDirection = null;
					if (column.Header == _DefaultSortColumn)
					{
						View.DataGrid.Items.SortDescriptions.Add(new SortDescription(column.SortMemberPath, ListSortDirection.Ascending));
						column.SortDirection = ListSortDirection.Ascending;
					}
				}
				View.DataGrid.Items.Refresh();
			}
		}

		//v--- StatusBar ###
		public ObservableCollection<StatusBarItem> StatusBarItems { get { return _StatusBarItems; } }
		private ObservableCollection<StatusBarItem> _StatusBarItems = new ObservableCollection<StatusBarItem>();

		/// <summary>
		/// Each binding uses this view model as Source, so the OnPropertyChanged calls in the count
		/// setters update the matching item's Value. Items are added in the order Total, Displayed,
		/// Selected.
		/// </summary>
		private void InitStatusBar()
		{
			TotalStr = "Total_LT"; // language dependent!!
			DisplayedStr = "Displayed_LT"; // language dependent!!
			SelectedStr = "Selected_LT"; // language dependent!!
			StatusBarItem item;
			item = new StatusBarItem();
			BindingOperations.SetBinding(item, StatusBarItem.TitleProperty, new Binding("TotalStr") { Source = this });
			BindingOperations.SetBinding(item, StatusBarItem.ValueProperty, new Binding("TotalCount") { Source = this });
			StatusBarItems.Add(item);
			item = new StatusBarItem();
			BindingOperations.SetBinding(item, StatusBarItem.TitleProperty, new Binding("DisplayedStr") { Source = this });
			BindingOperations.SetBinding(item, StatusBarItem.ValueProperty, new Binding("DisplayedCount") { Source = this });
			StatusBarItems.Add(item);
			item = new StatusBarItem();
			BindingOperations.SetBinding(item, StatusBarItem.TitleProperty, new Binding("SelectedStr") { Source = this });
			BindingOperations.SetBinding(item, StatusBarItem.ValueProperty, new Binding("SelectedCount") { Source = this });
			StatusBarItems.Add(item);
		}

		public LtString TotalStr { get; set; } // "Total_LT" for translation
		public LtString DisplayedStr { get; set; } // "Displayed_LT" for translation
		public LtString SelectedStr { get; set; } // "Selected_LT" for translation

		public int TotalCount
		{
			get { return _TotalCount; }
			set { _TotalCount = value; OnPropertyChanged("TotalCount"); }
		}

		public int DisplayedCount
		{
			get { return _DisplayedCount; }
			set { _DisplayedCount = value; OnPropertyChanged("DisplayedCount"); }
		}

		public int SelectedCount
		{
			get { return _SelectedCount; }
			set { _SelectedCount = value; OnPropertyChanged("SelectedCount"); }
		}

		/// <summary>
		/// Counts distinct rows that have at least one selected cell in a visible column.
		/// </summary>
		internal void RefreshSelectedRowCount()
		{
			SelectedCount = GetSelectedRowSet().Count;
		}
		//^--- StatusBar ###

		/******************************************************************************/

		//v--context menu for GridControl
		public LtString ShowColumnsStr { get; set; } // "{LT(ShowColumns_LT):LT}" for translation
		public LtString ShowAllColumnsStr { get; set; } // "{LT(ShowAllColumns_LT):LT}" for translation
		public LtString HideColumnStr { get; set; } // "{LT(HideColumn_LT):LT}" for translation
		public LtString CollapseLinesStr { get; set; }
		public LtString ShowAllLinesStr { get; set; }

		/// <summary>
		/// A finite MaxDesiredTextHeight means lines are collapsed, so the menu offers to show all
		/// lines; infinity offers to collapse.
		/// </summary>
		[NonLocalize]
		[DependsOn("CollapseLinesStr", "ShowAllLinesStr", "MaxDesiredTextHeight")]
		public LtString ToggleCollapseStr
		{
			get
			{
				return !double.IsInfinity(this.MaxDesiredTextHeight) ? ShowAllLinesStr : CollapseLinesStr;
			}
		}

		/// <summary>
		/// Each get creates a new command. Dialog items carry their Index into Columns, and
		/// visibility is copied back only when the dialog returns true. The two notifications are
		/// raised either way.
		/// </summary>
		public ICommand ShowColumnsCmd
		{
			get
			{
				return new Ui.Net3.RelayCommand(o =>
					{
						var wnd = new ShowColumns();
						wnd.Owner = Application.Current.MainWindow;
						wnd.Initialize(Columns);
						var result = wnd.ShowDialog();
						if (true == result)
						{
							foreach (GridColumn item in wnd.ViewModel.Items)
							{
								Columns[item.Index].IsVisible = item.IsVisible;
							}
						}
						OnPropertyChanged("AreColumnsHidden");
						OnPropertyChanged("AreMultipleColumnsShown");
					});
			}
		}

		public ICommand ShowAllColumnsCmd
		{
			get
			{
				return new Ui.Net3.RelayCommand(o =>
					{
						Columns.ForEach(column => column.IsVisible = true);
						OnPropertyChanged("AreColumnsHidden");
						OnPropertyChanged("AreMultipleColumnsShown");
					});
			}
		}

		public ICommand HideColumnCmd
		{
			get
			{
				return new Ui.Net3.RelayCommand(o =>
					{
						// Acts on whichever column ContextMenuColumn currently holds.
						ContextMenuColumn.IsVisible = false;
						OnPropertyChanged("AreColumnsHidden");
						OnPropertyChanged("AreMultipleColumnsShown");
					});
			}
		}

		public ICommand ToggleCollapseCmd
		{
			get
			{
				return new Ui.Net3.RelayCommand(o =>
				{
					// Switches between the collapsed height of 18 and unlimited height.
					this.MaxDesiredTextHeight = double.IsInfinity(this.MaxDesiredTextHeight) ? 18 : double.PositiveInfinity;
				});
			}
		}

		internal GridControlColumn ContextMenuColumn { get; set; }

		public bool AreColumnsHidden
		{
			get
			{
				return Columns.TrueForAny(column => !column.IsVisible);
			}
		}

		/// <summary>
		/// Stops counting at the second visible column.
		/// </summary>
		public bool AreMultipleColumnsShown
		{
			get
			{
				int count = 0;
				foreach (var item in Columns)
				{
					if (item.IsVisible)
					{
						++count;
						if (count > 1)
							return true;
					}
				}
				return false;
			}
		}

		public ObservableCollection<MenuItem> CellContextMenuItems
		{
			get { return _CellContextMenuItems; }
		}
		private ObservableCollection<MenuItem> _CellContextMenuItems = new ObservableCollection<MenuItem>();

		internal delegate void AddViewSpecificCellContextMenuItemsFn(List<MenuItem> items, bool multiple_rows, GridControlVM vm);
		internal AddViewSpecificCellContextMenuItemsFn AddViewSpecificCellContextMenuItems;

		/// <summary>
		/// Menu order is Select all, copy, any items added by AddViewSpecificCellContextMenuItems,
		/// then collapse or show-all. The bound collection is cleared and refilled in place.
		/// </summary>
		internal void RefreshCellContextMenu()
		{
			var items = new List<MenuItem>();
			bool multiple_rows = this.AreMultipleRowsSelected;
			items.Add(CreateMenuItem("SelectAll_LT", vm => this.View.DataGrid.SelectAll()));
			items.Add(CreateMenuItem(multiple_rows ? "CopyRowsToClipboard_LT" : "CopyRowToClipboard_LT", CopySelectedRows));
			if (AddViewSpecificCellContextMenuItems != null)
				AddViewSpecificCellContextMenuItems(items, multiple_rows, this);
			if (double.IsInfinity(MaxDesiredTextHeight))
				items.Add(CreateMenuItem(CollapseLinesStr.Id, o => this.MaxDesiredTextHeight = 18));
			else
				items.Add(CreateMenuItem(ShowAllLinesStr.Id, o => this.MaxDesiredTextHeight = double.PositiveInfinity));
			_CellContextMenuItems.Clear();
			foreach (MenuItem item in items)
				_CellContextMenuItems.Add(item);
		}

		/// <summary>
		/// The id is translated once, when the item is built, and the command hands this view model
		/// to the action.
		/// </summary>
		internal MenuItem CreateMenuItem(string ltid, Action<GridControlVM> action)
		{
			return new MenuItem()
			{
				Header = ltid.Translate(),
				Command = new Ui.Net3.RelayCommand(o => action(this))
			};
		}

		private GridControlRow GetCellRow(DataGridCellInfo cell)
		{
			return cell.Item as GridControlRow;
		}

		private GridControlColumn GetCellColumn(DataGridCellInfo cell)
		{
			return cell.Column.Header as GridControlColumn;
		}

		private object GetCellValue(DataGridCellInfo cell)
		{
			return GetCellColumn(cell).GetCellValue(GetCellRow(cell));
		}

		private string GetCellText(DataGridCellInfo cell)
		{
			return GetCellColumn(cell).GetCellText(GetCellRow(cell));
		}

		/// <summary>
		/// Cells in hidden columns are ignored. The result is true as soon as a second distinct row
		/// appears.
		/// </summary>
		public bool AreMultipleRowsSelected
		{
			get
			{
				GridControlRow row0 = null;
				foreach (DataGridCellInfo cell in View.DataGrid.SelectedCells)
				{
					GridControlColumn col = GetCellColumn(cell);
					if (col.IsVisible)
					{
						GridControlRow row = GetCellRow(cell);
						if (row0 == null)
							row0 = row;
						else if (row0 != row)
							return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Returns the row only when all selected visible cells lie in one row. It returns null
		/// when nothing is selected or several rows are.
		/// </summary>
		public GridControlRow SelectedRow
		{
			get
			{
				GridControlRow result = null;
				foreach (DataGridCellInfo cell in View.DataGrid.SelectedCells)
				{
					GridControlColumn col = GetCellColumn(cell);
					if (col.IsVisible)
					{
						GridControlRow row = GetCellRow(cell);
						if (result == null)
							result = row;
						else if (result != row)
							return null;
					}
				}
				return result;
			}
		}

		/// <summary>
		/// The set removes duplicates, so a row with several selected cells counts once.
		/// </summary>
		private Set<GridControlRow> GetSelectedRowSet()
		{
			Set<GridControlRow> rows = new Set<GridControlRow>();
			foreach (DataGridCellInfo cell in View.DataGrid.SelectedCells)
			{
				GridControlColumn col = GetCellColumn(cell);
				if (col.IsVisible)
					rows.Add(GetCellRow(cell));
			}
			return rows;
		}

		/// <summary>
		/// Order follows View.DataGrid.Items, which is the grid's current sort and filter.
		/// </summary>
		internal List<GridControlRow> GetSelectedRowsInDisplayOrder()
		{
			var rows = new List<GridControlRow>();
			Set<GridControlRow> sel_rows = GetSelectedRowSet();
			foreach (object item in View.DataGrid.Items)
			{
				GridControlRow row = item as GridControlRow;
				if (sel_rows.Contains(row))
					rows.Add(row);
			}
			return rows;
		}

		internal class GridControlCellInfo
		{
			public GridControlRow Row;
			public GridControlColumn Column;
		}

		/// <summary>
		/// Groups the selected visible cells by row. Rows are then ordered by the grid's items and
		/// cells within a row by column DisplayIndex. populated_columns holds every column with at
		/// least one such cell, in the sorted set's order.
		/// </summary>
		private List<List<GridControlCellInfo>> GetSelectedCellsInDisplayOrder(out List<GridControlColumn> populated_columns)
		{
			var row_map = new Dictionary<GridControlRow, List<GridControlCellInfo>>();
			var col_set = new SortedSet<GridControlColumn>();
			foreach (DataGridCellInfo cell in View.DataGrid.SelectedCells)
			{
				GridControlColumn col = GetCellColumn(cell);
				if (col.IsVisible)
				{
					GridControlRow row = GetCellRow(cell);
					col_set.Add(col);
					List<GridControlCellInfo> row_cells;
					if (!row_map.TryGetValue(row, out row_cells))
					{
						row_cells = new List<GridControlCellInfo>();
						row_map[row] = row_cells;
					}
					row_cells.Add(new GridControlCellInfo { Row = row, Column = col });
				}
			}
			var result = new List<List<GridControlCellInfo>>();
			foreach (object item in View.DataGrid.Items)
			{
				GridControlRow row = item as GridControlRow;
				List<GridControlCellInfo> row_cells;
				if (row_map.TryGetValue(row, out row_cells))
				{
					row_cells.Sort((a, b) => a.Column.DisplayIndex.CompareTo(b.Column.DisplayIndex));
					result.Add(row_cells);
				}
			}
			populated_columns = new List<GridControlColumn>(col_set);
			return result;
		}

		/// <summary>
		/// Columns without a DataType are excluded, because LoadTable gave them no grid column.
		/// </summary>
		internal List<GridControlColumn> GetVisibleColumnsInDisplayOrder()
		{
			var cols = new List<GridControlColumn>();
			foreach (GridControlColumn col in Columns)
				if (col.IsVisible && col.DataType != null)
					cols.Add(col);
			cols.Sort((a, b) => a.DisplayIndex.CompareTo(b.DisplayIndex));
			return cols;
		}

		public void CopySelectedCells()
		{
			List<GridControlColumn> populated_columns;
			var rows = GetSelectedCellsInDisplayOrder(out populated_columns);
			SdClipboard.SetText(GetTabDelimitedCopyText(rows, populated_columns));
		}

		public void CopySelectedRows()
		{
			CopySelectedRows(null);
		}

		/// <summary>
		/// The unused parameter gives this method the Action&lt;GridControlVM&gt; shape that
		/// CreateMenuItem needs.
		/// </summary>
		private void CopySelectedRows(GridControlVM vm)
		{
			var rows = GetSelectedRowsInDisplayOrder();
			SdClipboard.SetText(GetTabDelimitedCopyText(rows, true));
		}

		/// <summary>
		/// Every row, header included, becomes one line. Cells are separated by tabs, the trailing
		/// tab is cut, and each line ends with \r\n. Header text comes from each column's
		/// ToString().
		/// </summary>
		private string GetTabDelimitedCopyText(List<GridControlRow> rows, bool include_header = true)
		{
			var showncols = GetVisibleColumnsInDisplayOrder();
			var b = new System.Text.StringBuilder();
			if (include_header)
			{
				foreach (GridControlColumn col in showncols)
				{
					b.Append(EscapeForTabDelimited(col.ToString()));
					b.Append('\t');
				}
				b.Length--; // remove last tab
				b.Append("\r\n");
			}
			foreach (GridControlRow row in rows)
			{
				foreach (GridControlColumn col in showncols)
				{
					b.Append(EscapeForTabDelimited(col.GetCellText(row)));
					b.Append('\t');
				}
				b.Length--; // remove last tab
				b.Append("\r\n");
			}
			return b.ToString();
		}

		private string GetTabDelimitedCopyText(List<List<GridControlCellInfo>> rows, List<GridControlColumn> populated_columns)
		{
			var b = new System.Text.StringBuilder();
			foreach (List<GridControlCellInfo> row in rows)
			{
				int show_col_index = 0;
				foreach (GridControlCellInfo cell in row)
				{
					// Pads with a tab for each populated column passed before this cell. For
					// example, with populated display indexes 0, 2 and 5 and a row holding cells
					// at 2 and 5, the line is "\tA\tB".
					for (; cell.Column.DisplayIndex > populated_columns[show_col_index].DisplayIndex; show_col_index++)
						b.Append('\t');
					b.Append(EscapeForTabDelimited(cell.Column.GetCellText(cell.Row)));
				}
				b.Append("\r\n");
			}
			return b.ToString();
		}

		private static char[] badtabdelimchars = new char[] { '\r', '\n', '\t', '"' };

		/// <summary>
		/// Null becomes empty. Text containing CR, LF, tab or a quote is wrapped in quotes with its
		/// inner quotes doubled, so say "hi" becomes "say ""hi""".
		/// </summary>
		private string EscapeForTabDelimited(string text)
		{
			if (text == null)
				return "";
			if (text.IndexOfAny(badtabdelimchars) < 0)
				return text;
			text = text.Replace("\"", "\"\"");
			return '"' + text + '"';
		}

		/// <summary>
		/// Nothing is written unless the user confirms the save dialog.
		/// </summary>
		public void ExportTableRows(bool entire_table)
		{
			string ext_filter = "CommaSeparatedValues_LT".Translate() + " (*.csv)|*.csv";
			string title = (entire_table ? "ExportTable_LT" : "ExportRows_LT").Translate() + "...";
			var dlg = new Microsoft.Win32.SaveFileDialog() { Filter = ext_filter, OverwritePrompt = true, Title = title };
			var result = dlg.ShowDialog();
			if (true == result)
				ExportTableRowsToCSV(dlg.FileName, entire_table);
		}


		/// <summary>
		/// Always runs a full-table export and always reports true.
		/// </summary>
		public bool ExportTo(string filename, BackgroundWorker bw)
		{
			ExportTableRowsToCSV(filename, true, bw);
			return true;
		}

		/// <summary>
		/// A full export takes View.DataGrid.Items, so it writes the filtered and sorted view, not
		/// every loaded row. Only the visible typed columns are written.
		/// </summary>
		private void ExportTableRowsToCSV(string filename, bool entire_table, BackgroundWorker bw = null)
		{
			System.Collections.IEnumerable rows = View.DataGrid.Items;
			if (!entire_table)
				rows = GetSelectedRowsInDisplayOrder();
			var table = new GridControlTable(GetVisibleColumnsInDisplayOrder(), null);
			table.ExportRowsToCSV(filename, bw, rows);
		}

		/// <summary>
		/// When no column is filtered, the view filter is removed. Otherwise a row must be accepted
		/// by every filtered column. DisplayedCount is read after the filter is set, so it reflects
		/// the new filter.
		/// </summary>
		public void ApplyFilter()
		{
			var filtered_columns = Columns.FindAll(col => col.IsFiltered);
			if (filtered_columns.Count == 0)
			{
				// make sure all rows are displayed
				CollectionViewSource.GetDefaultView(View.DataGrid.ItemsSource).Filter = null;
				DisplayedCount = View.DataGrid.Items.Count;
			}
			else
			{
				CollectionViewSource.GetDefaultView(View.DataGrid.ItemsSource).Filter =
				  new Predicate<object>
				  (
					(object o) =>
					{
						var row = o as GridControlRow;
						return null != row &&
							(filtered_columns.TrueForAll((column) => column.FilterAccepts(row, false))); // take matching rows, behaviour is AND
					}
				  );
				DisplayedCount = View.DataGrid.Items.Count;
			}
		}

		/// <summary>
		/// Nothing is evaluated until the result is enumerated, and each enumeration starts a new
		/// pass.
		/// </summary>
		public IEnumerable<GridControlRow> GetAllRowsMatchingCustomFilter(GridControlColumn column)
		{
			return new Enumerable<GridControlRow>(() => GetAllRowsMatchingCustomFilterEnumerator(column));
		}

		/// <summary>
		/// With no active filters, every row in Rows is returned; with no rows, the enumerator is
		/// null.
		/// </summary>
		private IEnumerator<GridControlRow> GetAllRowsMatchingCustomFilterEnumerator(GridControlColumn column)
		{
			List<GridControlColumn> filtered_columns = Columns.FindAll(col => col.IsFiltered);
			if (filtered_columns.Count == 0)
			{
				if (Rows != null)
					return Rows.GetEnumerator();
				else
					return null;
			}
			else
			{
				return GetAllRowsMatchingCustomFilterEnumerator(filtered_columns, column);
			}
		}

		/// <summary>
		/// FilterAccepts gets true as its second argument only for ignore_picklist_column and false
		/// for every other column. Rows come from Rows, not from the grid view.
		/// </summary>
		private IEnumerator<GridControlRow> GetAllRowsMatchingCustomFilterEnumerator(List<GridControlColumn> filtered_columns, GridControlColumn ignore_picklist_column)
		{
			if (null != Rows)
				foreach (GridControlRow row in Rows)
					if (filtered_columns.TrueForAll(column => column.FilterAccepts(row, column == ignore_picklist_column))) // take matching rows, behaviour is AND
						yield return row;
		}

		//^--context menu for GridControl

		public double MaxDesiredTextHeight
		{
			get { return _MaxDesiredTextHeight; }
			set { _MaxDesiredTextHeight = value; OnPropertyChanged("MaxDesiredTextHeight"); }
		}
		/// <summary>
		/// Starts collapsed at 18, so the first toggle shows all lines.
		/// </summary>
		private double _MaxDesiredTextHeight = 18;

		/// <summary>
		/// The Edit Copy entry copies the selected cells, not whole rows.
		/// </summary>
		public class MenuItems : ViewSpecificMenuItems
		{
			private GridControlVM _GridVM;

			public MenuItems(GridControlVM gridvm)
			{
				_GridVM = gridvm;
				this.EditCopyItem = new Ui.Net3.SdMenuItem("Copy_LT", () => _GridVM.CopySelectedCells());
			}
		}
	}
}
