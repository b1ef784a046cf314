/*
 * View model for the Insight grid tab: it wraps the tab's GridControl and forwards loading,
 * closing and exporting to that grid's own view model. It also adds one Insight button, the export
 * menu entries and a copy-path cell menu item. The button starts disabled, since IsEnabled
 * defaults to false, until OnSelectionChanged runs. Clicking it turns each selected row's first
 * value into a file lookup and opens a scan dialog on the resulting list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Ui.Net4
{
    public class InsightGridVM : SdvTabViewModel<InsightGrid>
    {
        #region Properties
        /// <summary>
        /// Holds only the Insight button added in the constructor; OnSelectionChanged enables or
        /// disables every entry together.
        /// </summary>
        public ObservableCollection<ButtonItem> ButtonList { get; set; }

        ViewSpecificMenuItems _ViewSpecificMenuItems;
        [Localize]
        public ViewSpecificMenuItems ViewSpecificMenuItems { get { return _ViewSpecificMenuItems; } }

        public GridControl GridBase { get { return View.GridBase; } }
        public GridControlVM GridBaseVM { get { return GridBase.ViewModel; } }
        #endregion

        #region Constructors
        public InsightGridVM(InsightGrid grid, SdvTabView view)
            : base(grid, view)
        {
            this.ButtonList = new ObservableCollection<ButtonItem>();
            this.ButtonList.Add(new InsightButton()
            {
                Command = new RelayCommand(o => InsightClicked())
            });

            // Menu items are built from the grid's view model, and the export entries are then
            // added to that same set.
            _ViewSpecificMenuItems = new GridControlVM.MenuItems(GridBaseVM);
            CreateExportMenus(ExportType, ViewSpecificMenuItems.ExportMenuItems);
            // Hands the grid a callback that appends the copy-path item to its cell context menu.
            GridBaseVM.AddViewSpecificCellContextMenuItems = AddCellContextMenuItems;
        }

        void AddCellContextMenuItems(List<MenuItem> menu_items, bool multiple_rows, GridControlVM vm)
        {
            // The label switches between singular and plural with the selection, and both variants
            // run OnCopyPaths.
            menu_items.Add(vm.CreateMenuItem(multiple_rows ? "CopyPathsToClipboard_LT" : "CopyPathToClipboard_LT", OnCopyPaths));
        }

        void OnCopyPaths(GridControlVM vm)
        {
            // Columns are found by their localization ids, not by position; if either is absent
            // nothing is copied and the clipboard keeps its content.
            GridControlColumn file_name_column = GridBaseVM.Columns.Find(col => col.LTID == "FileName_LTH");
            GridControlColumn path_column = GridBaseVM.Columns.Find(col => col.LTID == "Path_LTH");

            if (file_name_column != null && path_column != null)
            {
                var selected_rows = GridBaseVM.GetSelectedRowsInDisplayOrder();

                StringBuilder text = new StringBuilder();
                foreach (GridControlRow row in selected_rows)
                {
                    // A separator goes before every entry but the first, so three rows give three
                    // lines with no trailing newline.
                    if (text.Length > 0)
                        text.Append(Environment.NewLine);
                    // Path.Combine joins folder and name, e.g. C:\Data and a.txt give
                    // C:\Data\a.txt.
                    text.Append(Path.Combine(path_column.GetCellText(row), file_name_column.GetCellText(row)));
                }

                SdClipboard.SetText(text.ToString());
            }
        }

        internal void OnSelectionChanged()
        {
            // Enabled when one row is selected or several are; with no selection every button is
            // disabled.
            bool isEnabled = GridBaseVM.SelectedRow != null || GridBaseVM.AreMultipleRowsSelected;
            foreach (var item in this.ButtonList)
                item.IsEnabled = isEnabled;

        }

        /// <summary>
        /// The first column of each row holds the file's row id, which is converted to a long for the
        /// lookup.
        /// </summary>
        void InsightClicked()
        {
            List<SmrItem> infected_file_list = new List<SmrItem>();
            using (Db db = App.Current.Sdb.OpenDb())
            {
                foreach (GridControlRow selected in GridBaseVM.GetSelectedRowsInDisplayOrder())
                {
                    SmrLpFile infected_file = SmrLpFile.Lookup(db, Convert.ToInt64(selected.Values[0]));
                    infected_file_list.Add(new LpSmrItem(infected_file, true));
                }
            }

            // The dialog opens only after the database connection is disposed, with the list
            // already filled.
            new InsightScanVM(infected_file_list).ShowDialog();
        }
        #endregion

        #region Methods

        internal void LoadTable(GridControlTable t)
        {
            GridBaseVM.LoadTable(t, null);
        }

        protected override void OnClosed()
        {
            GridBaseVM.Close(this);
        }

        #endregion

        class InsightButton : ButtonItem
        {
            /// <summary>
            /// The icon object is created once per button and the same instance is returned on
            /// every Icon read.
            /// </summary>
            object _Icon = new Alvovio.Diag.Ui.Net3.IconInsight();

            public override bool IsVisible
            {
                get { return true; }
            }

            public override object Icon
            {
                get { return _Icon; }
            }

            public override string Title
            {
                // Looked up through Translate on each read rather than stored.
                get { return "Insight_LT".Translate(); }
            }
        }

        ExportableViewOptions ExportType
        {
            get { return ExportableViewOptions.ExportTable | ExportableViewOptions.ExportRows; }
        }

        public SaveFormat DefaultExportFormat
        {
            get { return SaveFormats.CSV; }
        }

        public bool ExportTo(string filename, BackgroundWorker bw)
        {
            return GridBaseVM.ExportTo(filename, bw);
        }

        /// <summary>
        /// ExportTable exports every table row and ExportRows only the selected rows; other
        /// flag values do nothing.
        /// </summary>
        public void Export(ExportableViewOptions which)
        {
            switch (which)
            {
                case ExportableViewOptions.ExportTable:
                    GridBaseVM.ExportTableRows(true);
                    break;
                case ExportableViewOptions.ExportRows:
                    GridBaseVM.ExportTableRows(false);
                    break;
            }
        }
    }
}
