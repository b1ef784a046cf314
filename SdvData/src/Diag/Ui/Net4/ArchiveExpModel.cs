/*
 * Turns the file list of an opened 7z archive into an in-memory folder tree and shows its folders
 * in the explorer. FillFromArchive gives each packed file a uid and files it in _items under its
 * directory path. CreateDirItemsRecursive then adds a folder item for each tree node, keeps
 * counting with the same uid counter, and records the folder in _dirs. GetTreeRoots builds every
 * ExpTreeItem in one pass, so FillNode has nothing left to load when a node is opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Ui.Net4
{
    public class ArchiveExpModel : DirFileExpModel
    {
        private FilesFromArchiveExpModel _model = new FilesFromArchiveExpModel();
        private Tree<ArchiveItemModel>   _items = new Tree<ArchiveItemModel>();
        /// <summary>
        /// Opened as a field initializer, so it runs before either constructor body.
        /// </summary>
        private IArchive _archive = App.Current.OpenFiles7z();
        // Holds all dir items so we can set them up after reading all packs items.
        private List<ArchiveItemModel> _dirs = new List<ArchiveItemModel>();

        public ArchiveExpModel()
        {
            // Replaces the FilesFromExpModel that the DirFileExpModel constructor set, so the
            // items pane reads from the archive model instead.
            _ItemsModel = _model;
            FillFromArchive();
        }

        public ArchiveExpModel(ViewTreeItem viewerTreeItem) : base(viewerTreeItem)
        {
            // The base(viewerTreeItem) chain also runs DirFileExpModel's default constructor, so
            // the items model has to be replaced here as well.
            _ItemsModel = _model;
        }

        public override void Initialize()
        {
            FillFromArchive();
        }

        private void FillFromArchive()
        {
            // Uid 0 is left free for the "Archive" root in GetTreeRoots. Files take 1, 2, 3 and so
            // on, and folders follow: with three files, the first folder gets 4.
            long uid = 1;

            List<IZipFileInfo> items = new List<IZipFileInfo>();
            _archive.ListPackedFiles(ref items);

            foreach (IZipFileInfo file in items)
            {
                ArchiveItemModel item = new ArchiveItemModel(file, uid);
                // Files are grouped by their directory part, so "a/b/c.txt" goes under "a/b", and
                // a file at the top of the archive has an empty directory name.
                _items.Add(System.IO.Path.GetDirectoryName(file.filename), item);
                ++uid;
            }

            CreateDirItemsRecursive(_items.Root, "", ref uid);
        }

        private void CreateDirItemsRecursive(Tree<ArchiveItemModel>.Node node, string path, ref long next_uid)
        {
            foreach (Tree<ArchiveItemModel>.Node child in node.Children)
            {
                string childPath = System.IO.Path.Combine(path, child.Name);
                // The folder item keeps its tree node, which AddTreeDirsRecursive follows through
                // item.Node to go down a level.
                ArchiveItemModel item = new ArchiveItemModel(childPath, child, next_uid++);
                _dirs.Add(item);
                // AddTreeDirsRecursive walks the parent's Contents, so this step is what makes the
                // folder show up in the tree.
                node.Contents.Add(item);

                // The uid is advanced before the child subtree is numbered, so every folder gets
                // its own uid.
                CreateDirItemsRecursive(child, childPath, ref next_uid);
            }
        }

        public override void FillDirsWithChildren()
        {
            foreach (ArchiveItemModel it in _dirs) 
            {
                // Only folder items are checked, and they come from the list built during
                // FillFromArchive.
                if (it.HasChildren) DirsWithChildren.Add(it.UID);
            }
        }

        public override void GetTreeRoots(System.Collections.ObjectModel.ObservableCollection<object> selectedFilters = null)
        {
            ExpTreeItem root = new ExpTreeItem(
                new ArchiveItemModel("Archive", _items.Root, 0), null, false, false);
            root.IsExpanded = true;
            
            AddTreeDirsRecursive(root, _items.Root);

            SetRoot(root);
        }

        private void AddTreeDirsRecursive(ExpTreeItem to, Tree<ArchiveItemModel>.Node from)
        {
            List<ExpTreeItem> items = new List<ExpTreeItem>();

            if (from != null)
            {
                foreach (ArchiveItemModel item in from.Contents)
                {
                    // Only items that report IsDescendable become tree nodes; other items are not
                    // added to the tree.
                    if (item.IsDescendable)
                    {
                        ExpTreeItem itemNode = new ExpTreeItem(item, to, false, false);
                        AddTreeDirsRecursive(itemNode, item.Node);
                        items.Add(itemNode);
                    }
                }
            }
            
            if (to != null)
            {
                // Each level's children are sorted before they are attached, using ExpTreeItem's
                // own ordering.
                items.Sort();
                foreach (ExpTreeItem node in items)
                {
                    to.Items.Add(node);
                }
            }
        }

        internal override void FillNode(ExpTreeItem node)
        {
            // not lazy, no need to do this
        } 
    }

}
