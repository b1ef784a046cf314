/*
 * Builds the tabular view of a list of file or registry items from a column enum. The enum's
 * members become DataTable columns and grid column descriptors, and their GridColumnAttribute
 * decides which columns are icons, permissions, hidden or internal. GetDataTable first lays out
 * the columns, refreshing the hidden and available column lists and the icon and permissions
 * positions. The generic subclass then fills one row per item through a single opened database.
 * The constructor turns the subclass's icon names into image URIs, and subclasses supply the enum,
 * the items and the mapping from a row back to its item.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Help;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net4
{
    public abstract class FileRegListModel
    {
        /// <summary>
        /// IconResourceNames is read here, before any derived constructor body runs. Its overrides
        /// must therefore not depend on fields a derived constructor sets. The value -1 marks that
        /// no icon or permissions column has been found yet.
        /// </summary>
        public FileRegListModel()
        {
            IconColumn = -1;
            PermissionsColumn = -1;
            HiddenColumns = new List<int>();

            // Load Icons
            foreach (string IconResourceName in IconResourceNames)
                LoadImage(IconResourceName);
        }

        public abstract Type AvailableColumnsEnum { get; }

        public virtual void Initialize()
        {
        }

        public virtual bool IsExplorerView
        {
            get { return false; }
        }

        public abstract int DefaultSortColumnIndex { get; }
        public abstract int ItemsCount { get; }
        /// <summary>
        /// Holds the enum value of the column marked Icon, or -1 when none is. CreateDataTable sets
        /// it, and if several members are marked, the last one wins; PermissionsColumn below works
        /// the same way for Permissions.
        /// </summary>
        public int IconColumn { get; private set; }
        public int PermissionsColumn { get; private set; }
        /// <summary>
        /// Holds the enum values of columns the grid should not show. Internal and Hidden columns
        /// are always listed, and HiddenInExplorer columns are listed only in explorer view.
        /// </summary>
        public List<int> HiddenColumns { get; private set; }
        public List<string> IconList { get; private set; }
        /// <summary>
        /// Display names of the columns a user may show, in enum order. Internal, Icon and
        /// Permissions columns are left out.
        /// </summary>
        public ICollection<string> AvailableColumns { get { return _AvailableColumns; } }
        protected abstract ICollection<string> IconResourceNames { get; }
        public abstract FileRegItemModel GetItem(DataRow row);
        public abstract FileRegItemModel GetItem(GridControlRow row);
        public abstract FileRegItemModel GetItemByPath(string ItemPath);
        List<string> _AvailableColumns = new List<string>();

        virtual public bool CanOpenDirectory
        {
            get { return false; }
        }
        virtual public bool CanShowPermissions
        {
            get { return true; }
        }
        virtual public bool CanExportFiles
        {
            get { return false; }
        }

        virtual public void ParseObjectFromXml(object ObjectFromXml)
        {
        }

        /// <summary>
        /// Must run before AvailableColumns, HiddenColumns, IconColumn and PermissionsColumn are
        /// read. Each call refills the hidden and available lists from empty.
        /// </summary>
        protected DataTable CreateDataTable()
        {
            DataTable dt = new DataTable();
            HiddenColumns.Clear();
            _AvailableColumns.Clear();

            // Populate Each Column
            foreach (int key in AvailableColumnsEnum.GetEnumValues())
            {
                // Fetch the Column String
                String col = System.Enum.GetName(AvailableColumnsEnum, key);
                string lth_colname = GetActualColumnName(col);

                // Customize based on Atributes
                object[] attrs = AvailableColumnsEnum.GetMember(col)[0].GetCustomAttributes(typeof(GridColumnAttribute), false);
                if (attrs.Length != 0)
                {
                    GridColumnAttribute attr = attrs[0] as GridColumnAttribute ?? GridColumnAttribute.Default;
                    
                    switch(attr.ColumnType)
                    {
                        case GridColumnType.Icon:
                            // Icon and Permissions get headers of one and two spaces. DataTable
                            // column names must be unique, so the two blank-looking headers have
                            // to differ.
                            lth_colname = " ";
                            IconColumn = key;
                            break;

                        case GridColumnType.Permissions:
                            lth_colname = "  ";
                            PermissionsColumn = key;
                            break;

                        // Internal columns are still added to the table, but they are hidden and
                        // never offered in AvailableColumns.
                        case GridColumnType.Internal:
                            HiddenColumns.Add(key);
                            break;

                        case GridColumnType.Hidden:
                            HiddenColumns.Add(key);
                            _AvailableColumns.Add(lth_colname);
                            break;

                        // These columns are offered in every view but hidden only when
                        // IsExplorerView is true, which the base property never returns.
                        case GridColumnType.HiddenInExplorer:
                            if (IsExplorerView)
                                HiddenColumns.Add(key);
                            _AvailableColumns.Add(lth_colname);
                            break;

                        case GridColumnType.Visible:
                        default:
                            _AvailableColumns.Add(lth_colname);
                            break;
                    }                  

                    dt.Columns.Add(new DataColumn(lth_colname, attr.DataType));
                }
                else
                {
                    // Members without the attribute become visible string columns.
                    _AvailableColumns.Add(lth_colname);
                    dt.Columns.Add(new DataColumn(lth_colname, typeof(string)));
                }
            }

            return dt;
        }

        /// <summary>
        /// Describes the grid's user-facing columns, walking the enum the same way as
        /// CreateDataTable. Icon, Internal and Permissions members are skipped entirely, so a
        /// GridColumn's key is its enum value, not its position in this list.
        /// </summary>
        public List<GridColumn> GetColumnList()
        {
            List<GridColumn> listColumns = new List<GridColumn>();

            // Populate Each Column
            foreach (int key in AvailableColumnsEnum.GetEnumValues())
            {
                // Fetch the Column String
                String col = System.Enum.GetName(AvailableColumnsEnum, key);
                string lth_colname = GetActualColumnName(col);

                // Customize based on Atributes
                object[] attrs = AvailableColumnsEnum.GetMember(col)[0].GetCustomAttributes(typeof(GridColumnAttribute), false);
                if (attrs.Length != 0)
                {
                    GridColumnAttribute attr = attrs[0] as GridColumnAttribute ?? GridColumnAttribute.Default;

                    switch (attr.ColumnType)
                    {
                        case GridColumnType.Icon:
                        case GridColumnType.Internal:
                        case GridColumnType.Permissions:
                            continue;

                        case GridColumnType.Hidden:
                            listColumns.Add(new GridColumn(key, lth_colname, is_visible: false, default_visible: false));
                            break;

                        case GridColumnType.HiddenInExplorer:
                            bool bVisible = !IsExplorerView;
                            listColumns.Add(new GridColumn(key, lth_colname, is_visible: bVisible, default_visible: bVisible));
                            break;

                        case GridColumnType.Visible:
                        default:
                            listColumns.Add(new GridColumn(key, lth_colname, is_visible: true, default_visible: true));
                            break;
                    }
                }
                else
                {
                    listColumns.Add(new GridColumn(key, lth_colname, is_visible: true, default_visible: true));
                }
            }

            return listColumns;
        }

        /// <summary>
        /// The column layout must come before the fill, because FillDataTable writes into the
        /// columns that CreateDataTable adds.
        /// </summary>
        public DataTable GetDataTable()
        {
            // Create Table then fill it
            DataTable dt = CreateDataTable();
            FillDataTable(dt);
            return dt;
        }
        /// <summary>
        /// Checks against the raw enum member names, not the _LTH display names.
        /// </summary>
        public bool IsValidColumn(string column_id)
        {
            return AvailableColumnsEnum.GetEnumNames().Contains(column_id);
        }

        /// <summary>
        /// Example: Filename gives FileRegList_Filename_LTH. The view model finds its highlight
        /// columns by names built this way.
        /// </summary>
        public string GetActualColumnName(string column_id)
        {
            return "FileRegList_" + column_id + "_LTH";
        }

        virtual public void OpenDirectory(FileRegItemModel item)
        {
        }
        
        /// <summary>
        /// Records a WPF pack URI for &lt;name&gt;.png in the SdvData assembly's Images folder. No
        /// file is opened here, and IconList is created on first use.
        /// </summary>
        void LoadImage(string image_filename_no_ext)
        {
            if (IconList == null)
                IconList = new List<string>();
            string file = @"pack://application:,,,/SdvData;component/Images/" + image_filename_no_ext +".png";
            IconList.Add(file);            
        }


        protected abstract void FillDataTable(DataTable dt);
    }

    public abstract class FileRegListModel<T> : FileRegListModel where T : FileRegItemModel
    {
        public override int ItemsCount
        {
            get { return Items.Count; }
        }
        public abstract ICollection<T> Items { get; }

        /// <summary>
        /// A linear scan with ordinal, case-sensitive string equality. The first match wins, and no
        /// match gives null.
        /// </summary>
        public override FileRegItemModel GetItemByPath(string ItemPath)
        {
            foreach(T item in Items)
            {
                if (item.FullPath == ItemPath)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// One database connection is opened for the whole fill and disposed afterwards. Each cell
        /// comes from the item's GetValue for the column's enum value, which is used directly as
        /// the column index.
        /// </summary>
        protected override void FillDataTable(DataTable dt)
        {
            Array ArrayOfColumns = AvailableColumnsEnum.GetEnumValues();
            using (Alvovio.Diag.Framework.Db sdb = Alvovio.Help.Globals.UserSdb.Current.OpenDb())
            {
                foreach (T item in Items)
                {
                    DataRow NewRow = dt.NewRow();
                    foreach (int key in ArrayOfColumns)
                        NewRow[key] = item.GetValue(key, sdb);
                    dt.Rows.Add(NewRow);
                }
            }
        }
    };
}
