/*
 * Builds a directory explorer tree from the FsDirectories table, loading children only when a node
 * is opened. Initialize fills DirsWithChildren with every directory uid that appears as a parent,
 * and each new tree item uses that set to decide whether it gets an expander. GetTreeRoots shows
 * either the top-level directories or the directories of a multi-directory view, with the chosen
 * filters applied. After that, FillNode queries the children of an opened node.
 * FillDefaultParentNode walks a path through the tree and fills each node on the way, so that the
 * default path can be selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.DC;
using Globals = Alvovio.Help.Globals;

namespace Alvovio.Diag.Ui.Net4
{
    public class DirFileExpModel : ExpModelBase
    {
        /// <summary>
        /// Set by the constructors. Derived classes overwrite it with their own items model.
        /// </summary>
        protected IItemsFromExpModel _ItemsModel;
        public override IItemsFromExpModel ItemsModel { get { return _ItemsModel; } }

        public long DirID { get; set; }

        /// <summary>
        /// Holds the uids of directories known to have children. Tree items check it to decide
        /// whether to show an expander before any child has been loaded.
        /// </summary>
        public Set<long> DirsWithChildren = new Set<long>();

        public DirFileExpModel()
        {
            _ItemsModel = new FilesFromExpModel();
        }
        
        public override void Initialize()
        {
            FillDirsWithChildren();
        }

        /// <summary>
        /// Leaves _ItemsModel null for a derived class to assign. The ExpModelBase constructor
        /// still runs and creates PathFilterList.
        /// </summary>
        protected DirFileExpModel(bool dummy)
        {
        }

        /// <summary>
        /// For derivations that do not do a tree lazy load-on-demand, override this to create the dict for use by FillTreeNode
        /// </summary>
        public virtual void FillDirsWithChildren()
        {
            // Any failure while reading is ignored. The set then keeps whatever was added before
            // the error, which may be nothing, and the affected directories show no expander.
            try
            {
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    using (Sql<FsDirectories> sql = new Sql<FsDirectories>(db))
                    {
                        // Selects only the distinct parent uids. A directory has children exactly
                        // when its uid shows up here as some row's parent.
                        sql.AddFieldKeyword(FsDirectories.ParentDirectory_LTH, SqlInst.Keyword.DISTINCT);
                        foreach (DataRow row in sql.ExecuteRows().Rows)
                        {
                            long parentDirUid = SdConvert.ChangeType<long>(row[0]);
                            DirsWithChildren.Add(parentDirUid);
                        }
                    }
                }
            }
            catch 
            {
            }
        }

        public DirFileExpModel(ViewTreeItem viewerTreeItem) : this()
        {
            // Chains to the default constructor first, so _ItemsModel is already set. GetTreeRoots
            // needs ViewerTreeItem to be set.
            ViewerTreeItem = viewerTreeItem;
        }

        public override void GetTreeRoots(ObservableCollection<object> selectedFilters = null)
        {
            ViewMultiDir fsVMD = ViewerTreeItem.GetViewObject() as ViewMultiDir;
            // A ViewMultiDir view shows its grouped directories as roots. Any other view object,
            // or none, falls back to the top-level directories.
            ExpTreeRootItem root = fsVMD == null ? GetDriveRoots(selectedFilters) : GetViewRoots(fsVMD, selectedFilters);
            SetRoot(root);
        }

        /// <summary>
        /// Fill a tree with just the top level dirs
        /// </summary>
        /// <param name="selectedFilters"></param>
        private ExpTreeRootItem GetDriveRoots(ObservableCollection<object> selectedFilters)
        {
            List<ExpTreeItem> items = new List<ExpTreeItem>();
            ExpTreeRootItem root = new ExpTreeRootItem("Computer");
            root.IsExpanded = true;

            using (Db db = App.Current.Sdb.OpenDb())
            {
                // Parent uid 0 marks a top-level directory.
                SqlWhere where = new SqlWhere();

                where.And(FsDirectories.ParentDirectory_LTH, SqlWhere.Operator.Equals, 0);

                // The filter clause is ANDed as one group. Inside the group, ConstructSqlFilter
                // ORs the chosen filters together.
                if (selectedFilters != null && selectedFilters.Count > 0)
                     where.And(ConstructSqlFilter(selectedFilters));
               
                foreach (IDirectoryInfo m in DirectoryInfo.LookupWithConditions(db, where))
                {
                    // The expander flag comes from DirsWithChildren, so a drive whose uid never
                    // appears as a parent cannot be expanded.
                    items.Add(new ExpTreeItem(
                        new FileDirItemModel(m), root, DirsWithChildren.Contains(m.UID), false));
                }

                items.Sort();
                foreach (ExpTreeItem node in items)
                {
                    root.Items.Add(node);
                }
                // Refreshes the whole-table counts shown next to each filter each time the roots
                // are rebuilt.
                UpdateTreeFilterCounts(db);             
            }
            return root;
        }


        private ExpTreeRootItem GetViewRoots(ViewMultiDir view, ObservableCollection<object> selectedFilters)
        {
            // The root is named after the last part of the view's path.
            MultiDirRootItem root = new MultiDirRootItem(view);
            root.IsExpanded = true;

            List<ExpTreeItem> items = new List<ExpTreeItem>();

            using (Db db = App.Current.Sdb.OpenDb())
            {
                SqlWhere where = new SqlWhere();

                if (selectedFilters != null && selectedFilters.Count > 0)
                    where.And(ConstructSqlFilter(selectedFilters));

                foreach (IDirectoryInfo m in DirectoryInfo.LookupDirsInGroups(db, view.Groups, where))
                {
                    items.Add(new ExpTreeItem(new FileDirItemModel(m), 
                        root, DirsWithChildren.Contains(m.UID), true));

                    // Records each listed directory's uid on the root item.
                    root.DirUids.Add(m.UID);
                }

                items.Sort();
                foreach (ExpTreeItem node in items)
                {
                    root.Items.Add(node);
                }
                UpdateTreeFilterCounts(db);
            }

            return root;
        }

        public class MultiDirRootItem : ExpTreeRootItem
        {
            public MultiDirRootItem(ViewMultiDir view)
                : base(LongPath.GetFilename(view.Path))
            { DirUids = new List<long>(); }

            public List<long> DirUids { get; private set; }

            /// <summary>
            /// Reports -1 instead of a directory uid.
            /// </summary>
            public override long ItemUid { get { return -1; } }        
        }

        private SqlWhere ConstructSqlFilter(ObservableCollection<object> filters)
        {
            SqlWhere sqlWhere = new SqlWhere();

            if (filters != null)
            {
                // Each entry must be a FilterBy, or the cast throws. Codes not listed below add
                // nothing, and an empty list gives an empty clause.
                foreach (FilterBy f in filters)
                {
                    // The filters are ORed: choosing Collected and Errors matches rows where
                    // Exists_LTHD is true or Error_LTHD is true.
                    switch (f.Code)
                    {
                        case FilterBy.Filters.Collected:
                            sqlWhere.Or(FsDirectories.Exists_LTHD, SqlWhere.Operator.Equals, true);
                            break;
                        case FilterBy.Filters.NotExists:
                            sqlWhere.Or(FsDirectories.Exists_LTHD, SqlWhere.Operator.Equals, false);
                            break;
                        case FilterBy.Filters.Errors:
                            sqlWhere.Or(FsDirectories.Error_LTHD, SqlWhere.Operator.Equals, true);
                            break;
                    }
                }
            }
            return sqlWhere;
        }

        internal override void FillNode(ExpTreeItem node)
        {
            // Nodes that are not load-on-demand already hold their children and are left as they
            // are.
            if (node.IsLoadOnDemand)
            {
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    SqlWhere where = new SqlWhere();

                    where.And(FsDirectories.ParentDirectory_LTH, SqlWhere.Operator.Equals, node.ItemUid);
                    // Passing DirsWithChildren lets each newly loaded child decide whether it gets
                    // its own expander.
                    node.Fill(DirectoryInfo.LookupWithConditions(db, where), DirsWithChildren);
                }
                // Expands the node as soon as its children are in place.
                node.IsExpanded = true;
            }
        }

        /// <summary>
        /// Update the filter tool tip line with various stats. This only gets called once. 
        /// </summary>
        private void UpdateTreeFilterCounts(Db db)
        {
            // These counts cover the whole table and ignore the selected filters.
            string sql = "Select COUNT(Exists_LTHD) from FsDirectories where Exists_LTHD = 1" ;
            int RecordsCollected = Sql.ExecuteScalar<int>(db, sql) ;

            sql = "Select COUNT(Exists_LTHD) from FsDirectories where Exists_LTHD = 0";
            int RecordsNotFound = Sql.ExecuteScalar<int>(db, sql);

            sql = "Select COUNT(Error_LTHD) from FsDirectories where ERROR_LTHD = 1";
            int RecordsWithErrors = Sql.ExecuteScalar<int>(db, sql);

            // Each count goes to the FilterBy with the matching code. Entries with other codes
            // keep their Count.
            foreach (FilterBy f in PathFilterList)
            {
                switch (f.Code)
                {
                    case FilterBy.Filters.Collected:  f.Count = RecordsCollected;  break;
                    case FilterBy.Filters.Errors  :   f.Count = RecordsWithErrors; break;
                    case FilterBy.Filters.NotExists : f.Count = RecordsNotFound ;  break;
                }
            }
        }

        private void UpdateGridFilterCounts(ExpTreeItem Parent)
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                // Doubling apostrophes keeps the uid text inside the quoted SQL literals below.
                string parentUid = Convert.ToString(Parent.Uid).Replace("'", "''");
                string sql = "Select COUNT(Exists_LTHD) from FsDirectories where ParentDirectory_LTH = '" + parentUid + "' AND Exists_LTHD = 1";
                int RecordsCollected = Sql.ExecuteScalar<int>(db, sql);

                sql = "Select COUNT(Exists_LTHD) from FsFiles where ParentDirectory_LTH = '" + parentUid + "' AND Exists_LTHD = 1";
                int FilesCollected = Sql.ExecuteScalar<int>(db, sql);

                sql = "Select COUNT(Exists_LTHD) from FsFiles where ParentDirectory_LTH = '" + parentUid + "' AND Exists_LTHD = 0";
                int RecordsNotFound = Sql.ExecuteScalar<int>(db, sql);

                sql = "Select COUNT(Exists_LTHD) from FsDirectories where ParentDirectory_LTH = '" + parentUid + "' AND Exists_LTHD = 0";
                int DirsNotFound = Sql.ExecuteScalar<int>(db, sql);

                sql = "Select COUNT(Error_LTHD) from FsDirectories where ParentDirectory_LTH = '" + parentUid + "' AND ERROR_LTHD = 1";
                int RecordsWithErrors = Sql.ExecuteScalar<int>(db, sql);

                sql = "Select COUNT(Error_LTHD) from FsFiles where ParentDirectory_LTH = '" + parentUid + "' AND Error_LTHD = 1";
                int FilesWithErrors = Sql.ExecuteScalar<int>(db, sql);
            }
        }
        
        public override ExpTreeItem FillDefaultParentNode(string path)
        {
            // The explorer must already hold a root, which GetTreeRoots adds through SetRoot.
            ExpTreeItem firstNode = (ExpTreeItem)Explorer.Items[0];
            // The separator follows the platform the collected data came from, not the platform
            // this code runs on.
            char folderSeparatorchar = Globals.UserSdb.Current.Sdb.Settings.IsWindows ? '\\' : '/';

            if (firstNode != null)
            {
                // On Windows, "C:\Windows" splits into "C:" and "Windows". On Unix, "/usr/bin"
                // splits into "", "usr" and "bin".
                string[] items = path.Split(new char[] { folderSeparatorchar });
                bool first = true;
                foreach (string item in items)
                {
                    if (firstNode.IsLoadOnDemand)
                    {
                        FillNode(firstNode);
                    }

                    ExpTreeItem node;
                    if (first)
                    {
                        // The first segment is looked up with the separator added back: "C:" is
                        // looked up as "C:\", and the empty Unix segment as "/".
                        node = firstNode.FindChild(item + folderSeparatorchar);
                        first = false;
                    }
                    else
                    {
                        node = firstNode.FindChild(item);
                    }

                    if (node == null)
                    {
                        // Returns the deepest node that matched, so a path that is only partly
                        // known still selects its nearest loaded ancestor.
                        return firstNode;
                    }
                    else
                    {
                        firstNode = node;
                    }
                }
            }
            return firstNode;
        }

        public override string GetDefaultPathFromViewTbl()
        {
            // Only a ViewDirectory supplies a path. Any other view gives null, and
            // SetDefaultSelection then selects the first node.
            ViewDirectory vd = ViewerTreeItem.GetViewObject() as ViewDirectory;
            if (vd != null)
            {
                return vd.DirPath;
            }
            return null;
        }
    }
}
