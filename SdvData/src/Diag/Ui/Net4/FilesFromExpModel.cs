/*
 * Fills the list pane beside a file-system explorer tree with the directories and files under the
 * selected tree item, read from the database. For a multi-directory root item it lists that root's
 * directories themselves. For any other item it lists the subdirectories and files whose parent
 * directory is the item's UID. Items returns directories before files, and GetItem looks up a UID
 * in the set that is_directory picks. OpenDirectory works only after Initialize has supplied the
 * explorer.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// Selecting item should select Items in Explorer and show contents
    /// </summary>
    class FilesFromExpModel : FileDirListModel, IItemsFromExpModel
    {
        /// <summary>
        /// Separate maps keyed by UID, so a file and a directory that share a UID do not overwrite
        /// each other.
        /// </summary>
        private Dictionary<long, FileDirItemModel> _files = new Dictionary<long, FileDirItemModel>();
        private Dictionary<long, FileDirItemModel> _dirs = new Dictionary<long, FileDirItemModel>();
        private Explorer _explorer;

        public override bool IsExplorerView
        {
            get { return true; }
        }

        public override ICollection<FileDirItemModel> Items
        {
            get
            {
                var result = new List<FileDirItemModel>(_dirs.Values);
                result.AddRange(_files.Values);

                return result;
            }
        }

        public override FileDirItemModel GetItem(long uid, bool is_directory)
        {
            FileDirItemModel item;
            if (is_directory)
            {
                return _dirs.TryGetValue(uid, out item) ? item : null;
            }
            else
            {
                return _files.TryGetValue(uid, out item) ? item : null;
            }
        }

        public void Clear()
        {
            _files.Clear();
            _dirs.Clear();
        }

        public void FillFrom(ExpTreeItem item)
        {
            // Both sets are emptied before querying, so a failed lookup leaves a partial or empty
            // list rather than the previous item's contents.
            _files.Clear();
            _dirs.Clear();
            try
            {
                using (Db sdb = App.Current.Sdb.OpenDb())
                {
                    // A multi-directory root has no single parent UID, so its listed directories
                    // are shown and no files are shown.
                    if (item is DirFileExpModel.MultiDirRootItem)
                    {
                        // The UIDs go in one IN list for a single query.
                        SqlWhere conditions = new SqlWhere().And(Tables.FsDirectories.UID, SqlWhere.Operator.In, (item as DirFileExpModel.MultiDirRootItem).DirUids);

                        foreach (IDirectoryInfo dirInfo in DirectoryInfo.LookupWithConditions(sdb, conditions))
                        {
                            _dirs[dirInfo.UID] = new FileDirItemModel(dirInfo);
                        }

                    }
                    else
                    {
                        // Children are found through the parent-directory link, first
                        // subdirectories and then files, each matched on the item's UID.
                        SqlWhere conditions = new SqlWhere().And(FsDirectories.ParentDirectory_LTH, SqlWhere.Operator.Equals, item.ItemUid);

                        foreach (IDirectoryInfo dirInfo in DirectoryInfo.LookupWithConditions(sdb, conditions))
                        {
                            _dirs[dirInfo.UID] = new FileDirItemModel(dirInfo);
                        }

                        conditions = new SqlWhere().And(FsFiles.ParentDirectory_LTH, SqlWhere.Operator.Equals, item.ItemUid);

                        foreach (IFileInfo fileInfo in FileInfo.LookupWithConditions(sdb, conditions))
                        {
                            _files[fileInfo.UID] = new FileDirItemModel(fileInfo);
                        }
                    }
                }
            }
            catch
            {
                // There are random null exceptions that are masking the Access Violation error that really occurs.
            }
        }

        public override bool CanOpenDirectory
        {
            get { return true; }
        }

        /// <summary>
        /// Expands the current selection, then selects the tree item whose UID equals the opened
        /// directory's UID, searching from the current selection first.
        /// </summary>
        public override void OpenDirectory(FileRegItemModel item)
        {
            var current = _explorer.Tree.SelectedItem as ExpTreeItem;
            if (current != null)
            {
                current.IsExpanded = true;
            }
            _explorer.SelectItem(e => e.ItemUid == item.UID);
        }

        public void Initialize(Explorer explorer)
        {
            _explorer = explorer;
        }
    }
}
