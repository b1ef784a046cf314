/*
 * Holds the explorer logic that the directory, archive and registry models share. A derived model
 * fills the Explorer control through GetTreeRoots and SetRoot, and loads children on demand
 * through FillNode. The path methods here split a backslash path and walk FindChild one segment at
 * a time from the root item, expanding, collapsing or selecting along the way. Path and
 * PathModifiedDateTimeStr are dependency properties, so UpdatePathInfo refreshes any binding to
 * them.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;


namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// Base model for Explorer. Contains functionality common to all other classes.
    /// </summary>
    public abstract class ExpModelBase : DependencyObject
    {
        /// <summary>
        /// Supplies the model for the items pane. Each derived class returns its own.
        /// </summary>
        public abstract IItemsFromExpModel ItemsModel { get; }

        /// <summary>
        /// Loads whatever a model needs before GetTreeRoots runs, such as the sets used to decide
        /// expanders.
        /// </summary>
        public abstract void Initialize();

        /// <summary>
        /// Update the tree with children of "node"
        /// </summary>
        /// <param name="node"></param>
        internal abstract void FillNode(ExpTreeItem node);

        public ViewTreeItem ViewerTreeItem { get; set; }
        public Explorer Explorer { get; set; }
        /// <summary>
        /// Created in the constructor. Derived classes write filter counts into its entries.
        /// </summary>
        public ObservableCollection<FilterBy> PathFilterList { get; set; }

        # region -=> Backing storage for bindable properties as DependenyProperties <=-

        /// <summary>
        /// Kept as dependency properties, so setting them through the wrappers below notifies any
        /// bound view.
        /// </summary>
        private static readonly DependencyProperty PathProperty =
            DependencyProperty.Register("Path", typeof(string), typeof(ExpModelBase));

        private static readonly DependencyProperty PathModifiedDateTimeStrProperty =
            DependencyProperty.Register("PathModifiedDateTimeStr", typeof(string), typeof(ExpModelBase));

        # endregion

        public bool IsLoadOnDemand { get; set; }
        public string Path
        {
            get { return GetValue(PathProperty) as string; }
            set { SetValue(PathProperty, value); }
        }
        public string PathModifiedDateTimeStr
        {
            get { return GetValue(PathModifiedDateTimeStrProperty) as string; }
            set { SetValue(PathModifiedDateTimeStrProperty, value); }
        }

        public ExpModelBase()
        {
            // Every model starts with the standard filter list.
            PathFilterList = FilterBy.CreateList();
        }

        public virtual void GetTreeRoots(ObservableCollection<object> selectionFilters = null) { }

        /// <summary>
        /// Highlight in the treeView the node associated with the file or directory of the current viewer tree item
        /// </summary>
        internal void SetDefaultSelection()
        {
            // Any error while selecting is ignored, so an explorer that is empty or not yet filled
            // just ends up with no selection.
            try
            {
                string filePath;

                // A failing view lookup counts as having no path. RegExpModel relies on this when
                // its view is not a registry key.
                try { filePath = GetDefaultPathFromViewTbl(); }
                catch { filePath = null; }

                if (!string.IsNullOrEmpty(filePath))
                {
                    // FillDefaultParentNode may stop early. In that case the deepest ancestor
                    // found is selected instead of the full path.
                    ExpTreeItem desiredItem = FillDefaultParentNode(filePath);
                    if (desiredItem != null)
                        desiredItem.IsSelected = true;
                }
                else
                {
                    // if not there, just highlight the first node. 
                    foreach (var item in Explorer.Items)
                    {
                        // Non-ExpTreeItem entries are skipped, so the first real tree item gets
                        // the selection.
                        if (item is ExpTreeItem)
                        {
                            (item as ExpTreeItem).IsSelected = true;
                            break; //first one only
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This has to be overridden in the appropriate derived class if the path should be displayed in the tree on entry
        /// </summary>
        /// <returns></returns>
        public virtual string GetDefaultPathFromViewTbl()
        {
            return null;
        }

        /// <summary>
        /// Clears the Explorer and sets the rootitem to the explorer
        /// </summary>
        /// <param name="item"></param>
        protected void SetRoot(ExpTreeItem item)
        {
            // Clearing first leaves the given item as the only root, which the path methods read
            // as Items[0].
            Explorer.Items.Clear();
            Explorer.Items.Add(item);
        }

        /// <summary>
        /// Loads up the parents needed for displaying the path
        /// </summary>
        /// <param name="path"></param>
        public virtual ExpTreeItem FillDefaultParentNode(string path)
        {
            // Needs at least one root item. With an empty Items collection the index throws.
            ExpTreeItem firstNode = (ExpTreeItem)Explorer.Items[0];
            if (firstNode != null)
            {
                // Only backslashes separate segments, and empty segments are kept.
                string[] items = path.Split(new char[] { '\\' });
                bool first = true;
                foreach (string item in items)
                {
                    // Loads the current node's children before searching them, so the walk can
                    // reach nodes that were never opened.
                    if (firstNode.IsLoadOnDemand)
                    {
                        FillNode(firstNode);
                    }
                    // A drive segment such as "d:" is matched as "d:\\", as in ExpandAllNodesInPath.
                    string TempItem = first && item.EndsWith(":") ? item + @"\" : item;
                    first = false;
                    ExpTreeItem node = firstNode.FindChild(TempItem);
                    if (node == null)
                        return firstNode;
                    else
                        firstNode = node;
                }
            }
            return firstNode;
        }

        /// <summary>
        /// Expands the given path
        /// </summary>
        /// <param name="path"></param>
        public virtual bool ExpandAllNodesInPath(string path)
        {
            // Becomes true only if some node's expansion actually changed, so the caller can tell
            // whether the tree moved.
            bool RetVal = false;
            ExpTreeItem firstNode = (ExpTreeItem)Explorer.Items[0];
            if (firstNode != null)
            {
                // The root is expanded even when the path is empty.
                if (!firstNode.IsExpanded)
                {
                    firstNode.IsExpanded = true;
                    RetVal = true;
                }

                if (string.IsNullOrEmpty(path))
                    return RetVal;

                // Empty segments are dropped, so "d:\a\" and "d:\\a" both give "d:" and "a".
                string[] items = path.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                if (items == null || items.Length < 1)
                    return RetVal;

                bool first = true;
                foreach (string item in items)
                {
                    string TempItem = item;
                    if (first)
                    {
                        if (item.EndsWith(":"))
                            TempItem = item + @"\";
                        first = false;
                    }

                    // Unlike FillDefaultParentNode, this walk does not call FillNode itself.
                    ExpTreeItem node = firstNode.FindChild(TempItem);
                    if (node == null)
                    {
                        // Stops at the first unknown segment, and the part of the path already
                        // matched stays expanded.
                        break;
                    }

                    if (!node.IsExpanded)
                    {
                        node.IsExpanded = true;
                        RetVal = true;
                    }
                    firstNode = node;
                }
            }
            return RetVal;
        }

        /// <summary>
        /// Collapses a given node in the TreeView. 
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public virtual bool CollapseNode(string path)
        {
            bool RetVal = false;
            // An empty path means collapse the root. A given path collapses only its last node and
            // leaves the root and the ancestors open.
            bool CollapseAll = string.IsNullOrEmpty(path);

            ExpTreeItem firstNode = (ExpTreeItem)Explorer.Items[0];
            if (firstNode != null)
            {
                // The root is collapsed only in the empty-path case.
                if (firstNode.IsExpanded && CollapseAll)
                {
                    firstNode.IsExpanded = false;
                    RetVal = true;
                }

                if (CollapseAll)
                    return RetVal;

                // Example: "d:\a" looks up "d:\" under the root, then "a", and collapses only "a".
                string[] items = path.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                if (items == null || items.Length < 1)
                    return RetVal;

                bool first = true;
                foreach (string item in items)
                {
                    string TempItem = item;
                    if (first)
                    {
                        if (item.EndsWith(":"))
                            TempItem = item + @"\";
                        first = false;
                    }

                    ExpTreeItem node = firstNode.FindChild(TempItem);
                    if (node == null)
                    {
                        // If any segment is missing, nothing is collapsed.
                        firstNode = null;
                        break;
                    }
                    firstNode = node;
                }

                if (firstNode != null )
                     if ( firstNode.IsExpanded)
                     {
                        firstNode.IsExpanded = false;
                        RetVal = true;
                     }
               
            }
            return RetVal;
        }

        /// <summary>
        /// Expands a given path and selects it e.g. "d:\administration\Exchmem"
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public virtual bool SelectNodeByPath(string path)
        {
            // Expands the root and every node along the path, then selects the last one. Returns
            // true if any state changed.
            bool RetVal = false;
            ExpTreeItem firstNode = (ExpTreeItem)Explorer.Items[0];
            if (firstNode != null)
            {
                if (!firstNode.IsExpanded)
                {
                    firstNode.IsExpanded = true;
                    RetVal = true;
                }

                if (string.IsNullOrEmpty(path))
                    return RetVal;

                string[] items = path.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                if (items == null || items.Length < 1)
                    return RetVal;

                bool first = true;
                foreach (string item in items)
                {
                    string TempItem = item;
                    if (first)
                    {
                        if (item.EndsWith(":"))
                            TempItem = item + @"\";
                        first = false;
                    }

                    ExpTreeItem node = firstNode.FindChild(TempItem);
                    if (node == null)
                    {
                        // A missing segment leaves the ancestors already matched expanded but
                        // selects nothing.
                        firstNode = null;
                        break;
                    }

                    if (!node.IsExpanded)
                    {
                        node.IsExpanded = true;
                        RetVal = true;
                    }
                    firstNode = node;
                }
                // Re-selecting an item that is already selected does not count as a change.
                if (firstNode != null && !firstNode.IsSelected)
                {
                    firstNode.IsSelected = true;
                    RetVal = true;
                }
            }
            return RetVal;
        }

        internal virtual void UpdatePathInfo(ExpTreeItem item)
        {
            if (item == null)
            {
                Path = null;  
                PathModifiedDateTimeStr = null;
            }
            else
            {
                // DateTime.MinValue stands for an unknown modification time and is shown as text
                // instead of a date.
                if (item.ModifiedDate.Equals(DateTime.MinValue))
                {
                    Path = item.Path;
                    PathModifiedDateTimeStr = "Last Modified: Unknown";
                }
                else
                {
                    Path = item.Path;
                    // "G" gives the short date followed by the long time in the current culture.
                    PathModifiedDateTimeStr = "Last Modified: " + item.ModifiedDate.ToString("G");
                }
            }
        }

        /// <summary>
        /// Export the desired file to a file of given format.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="option"></param>
        /// <param name="filename"></param>
        internal virtual void ExportFile(GridExport.ExportFormats format, GridExport.ExportOptions option, string filename)
        {
            
        }
    }
}
