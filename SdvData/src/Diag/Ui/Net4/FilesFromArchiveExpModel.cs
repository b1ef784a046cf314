/*
 * Lists the contents of the archive node selected in an explorer tree, split into directories and
 * files, for the list pane beside the tree. FillFrom replaces both sets from the selected item's
 * archive node, and Clear empties them. Items returns directories first, then files. Rows from a
 * DataRow or a grid row are mapped back to models by the UID in column 0 and the file type in
 * column 1. OpenDirectory relies on Initialize having supplied the explorer; it expands the
 * current tree item and selects the item with the opened model's UID.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// Selecting item should select Items in Explorer and show contents
    /// </summary>
    class FilesFromArchiveExpModel : FileRegListModel<ArchiveItemModel>, IItemsFromExpModel
    {
        /// <summary>
        /// Both maps are keyed by UID and kept apart, so a directory and a file with the same UID
        /// do not replace each other.
        /// </summary>
        private Dictionary<long, ArchiveItemModel> _files = new Dictionary<long, ArchiveItemModel>();
        private Dictionary<long, ArchiveItemModel> _dirs = new Dictionary<long, ArchiveItemModel>();
        private Explorer _explorer;

        public override ICollection<ArchiveItemModel> Items
        {
            get
            {
                var result = new List<ArchiveItemModel>(_dirs.Values);
                result.AddRange(_files.Values);

                return result;
            }
        }

        public override FileRegItemModel GetItem(DataRow row)
        {
            try
            {
                // Any failed cast, such as a column of another type, makes this return null
                // instead of throwing.
                long uid = (long)row[0];
                FileDirListModel.FileType type = (FileDirListModel.FileType)(int)row[1];
                return GetItem(uid, type.IsExpandable());
            }
            catch
            {
                return null;
            }
        }

        public override FileRegItemModel GetItem(GridControlRow row)
        {
            try
            {
                long uid = (long)row[0];
                FileDirListModel.FileType type = (FileDirListModel.FileType)(int)row[1];
                return GetItem(uid, type.IsExpandable());
            }
            catch
            {
                return null;
            }
        }

        public override System.Type AvailableColumnsEnum
        {
            get { return typeof(ArchiveItemModel.Columns); }
        }

        /// <summary>
        /// Sorts by the Filename column by default.
        /// </summary>
        public override int DefaultSortColumnIndex { get { return (int)ArchiveItemModel.Columns.Filename; } }

        protected override ICollection<string> IconResourceNames
        {
            get { return typeof(FileDirListModel.FileType).GetEnumNames(); }
        }

        /// <summary>
        /// Looks only in the set that is_directory picks. An unknown UID gives null.
        /// </summary>
        public ArchiveItemModel GetItem(long uid, bool is_directory)
        {
            ArchiveItemModel item;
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
            // Both sets are emptied first, so if enumeration throws, the list keeps only what was
            // added before the exception.
            _files.Clear();
            _dirs.Clear();
            try
            {
                foreach (ArchiveItemModel model in item.ItemAsArchiveitem.Node.Contents)
                {
                    // IsDescendable decides the set. A later model with the same UID replaces an
                    // earlier one.
                    if (model.IsDescendable)
                    {
                        _dirs[model.UID] = model;
                    }
                    else
                    {
                        _files[model.UID] = model;
                    }
                }
            }
            catch
            {
                // There are random null exceptions that are masking the Access Violation error that really occurs.
            }
        }

        public override bool IsExplorerView
        {
            get { return true; }
        }

        public override bool CanOpenDirectory
        {
            get { return true; }
        }

        public override void OpenDirectory(FileRegItemModel item)
        {
            // Expands the current selection so that the item selected next is visible beneath it.
            var current = _explorer.Tree.SelectedItem as ExpTreeItem;
            if (current != null)
            {
                current.IsExpanded = true;
            }
            // The search starts at the current selection's subtree, so a matching child of the
            // opened folder is found before a match elsewhere in the tree.
            _explorer.SelectItem(e => e.ItemUid == item.UID);
        }

        public void Initialize(Explorer explorer)
        {
            _explorer = explorer;
        }
    }
}
