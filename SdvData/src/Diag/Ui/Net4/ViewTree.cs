/*
 * Builds the navigation tree of views from the view-path rows in the database and lets a node
 * export the views beneath it. ViewTree turns each backslash-separated path into a chain of
 * ViewTreeItem nodes, creating missing parents on the way and tracking every path in a dictionary
 * so each path gets one node. Custom tools come from a plugin XML file and are kept in a static
 * list that GetToolInfo searches later. After loading, nodes with no name are folded into their
 * parents, separators are inserted, and everything is sorted by priority. The export commands on a
 * node collect its exportable descendants and hand them to ViewExporter, and the template selector
 * picks a template for separators or normal items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Plugins;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// The collection itself holds the top-level nodes; deeper nodes live in each item's Children.
    /// </summary>
    public class ViewTree : ObservableCollection<ViewTreeItem>
    {
        /// <summary>
        /// Static, so it is shared by every tree. LoadToolPlugins clears and refills it, and
        /// GetToolInfo reads it.
        /// </summary>
        static private List<ToolInfo> ToolsList = new List<ToolInfo>();
        /// <summary>
        /// Maps each full path added through AddView to its node, so a path that has already been
        /// seen reuses its node instead of getting a duplicate.
        /// </summary>
        private Dictionary<string, ViewTreeItem> _ViewTreeDictionary = new Dictionary<string, ViewTreeItem>();

        public ViewTree()
        {
            ViewTreeItem item = null;

            try
            {
                // Only a DbException is caught below; any other exception from the query or the
                // loop leaves the constructor.
                using (Db sdb = App.Current.Sdb.OpenDb())
                {
                    using (var sql = new Sql<SdViewPathTbl>(sdb))
                    {
                        // The field order here fixes the ItemArray indices used below: 0 is the
                        // path, 1 is the view row id and 2 is DisplayedBy.
                        sql.AddFields(SdViewPathTbl.Path, SdViewPathTbl.ViewRowIdFK, SdViewTbl.DisplayedBy);
                        sql.Join(SqlInst.JoinType.Inner, SdViewTbl.RowId, SdViewPathTbl.ViewRowIdFK);
                        // In ascending order a path sorts before any longer path it is a prefix
                        // of. So a parent's own row usually reaches AddView before its children,
                        // and a placeholder is created only when no row exists for the parent.
                        sql.AddOrderBy(SdViewPathTbl.Path, SqlInst.OrderBy.AscendCaseIns);

                        var table = sql.ExecuteRows();
                        foreach (DataRow row in table.Rows)
                        {
                            string path = row.ItemArray[0].ToString();
                            string name;
                            // Only the leaf name is used for the item; the full path still goes to
                            // AddView, which rebuilds the parent chain from it.
                            SplitPath(path, out name);

                            long viewRowId = Convert.ToInt64(row.ItemArray[1]);
                            string displayedBy = row.ItemArray[2].ToString();

                            item = new ViewTreeItem(viewRowId, name, displayedBy);

                            // The custom-tools node gets one child per valid plugin, and it is
                            // added only when at least one tool was loaded.
                            if (name.Equals("CustomTools_LT"))
                            {
                                LoadToolPlugins(item);

                                if (ToolsList.Count > 0)
                                    AddView(item, path);
                            }
                            else if (name.Equals("FilesInArchive_LT"))
                            {
                                // The archive-files node appears only when an archive is present.
                                if (App.Current.IsArchivePresent == true)
                                    AddView(item, path);
                            }
                            else
                                AddView(item, path);
                        }
                    }
                }
            }
            catch (DbException)
            {
                // If we have no views, just return
            }

            // Runs even after a failed query, on whatever nodes were added before the failure.
            // Collapsing comes before separators because it raises priorities, and AddSeparators
            // splits items by priority.
            CollapseEmptyNodes(this);
            AddSeparators(this);

            // Sorting comes last so separators take part in it. A separator has priority 0, so it
            // sorts after every item whose priority was raised.
            Sort();
        }

        #region "sorting"

        /// <summary>
        /// Sorts all children of this object, including recusrively
        /// </summary>
        internal void Sort()
        {
            // Sorts the top level with the same comparison the items use, and then each item sorts
            // its own subtree.
            this.Sort(ViewTreeItem.SortFn);
            foreach (ViewTreeItem item in this)
            {
                item.Sort();
            }
        }

        #endregion

        #region protected

        /// <summary>
        /// Returns the part before the name, or null when BisectAtLast gives no name. In that case
        /// the whole path is the name and the null tells AddView the node is top level.
        /// </summary>
        private string SplitPath(string path, out string name)
        {
            // Name is after the last slash
            string newpath = path.BisectAtLast('\\', out name);

            if (name == null)
            {
                name = newpath;
                return null;
            }
            else
            {
                return newpath;
            }
        }

        /// <summary>
        /// Each Plugin element must have child nodes and attributes, a Type equal to Tool, a Name,
        /// and AssemblyName and DataType children naming an existing file. Each accepted tool
        /// becomes a child of parentitem with row id 0 and DisplayedBy "SdvData.Tool".
        /// </summary>
        internal static void LoadToolPlugins(ViewTreeItem parentitem)
        {
            // Clearing first keeps repeated loads from adding the same tools twice.
            ToolsList.Clear();

            string plugindir = App.Current.ExecutionDir;
            string pluginxmlpath = System.IO.Path.Combine(plugindir, "SymDiagViewerPlugins.xml");

            if (System.IO.File.Exists(pluginxmlpath))
            {

                // An exception from loading or reading the XML is swallowed, and the tools added
                // before it remain in the list and under the parent.
                try
                {

                    XmlDocument doc = new XmlDocument();
                    doc.Load(pluginxmlpath);
                    XmlNodeList toolnodes = doc.GetElementsByTagName("Plugin");

                    if (toolnodes != null && toolnodes.Count > 0)
                    {
                        for (int i = 0; i < toolnodes.Count; i++)
                        {
                            XmlNode pluginnode = toolnodes[i];

                            if (pluginnode.HasChildNodes &&
                                pluginnode.Attributes.Count > 0)
                            {
                                // An entry with no Name, a missing or non-Tool Type, or an
                                // incomplete or missing assembly is skipped; the scan goes on.
                                string toolname = pluginnode.Attributes["Name"]?.Value;

                                string plugintype = pluginnode.Attributes["Type"]?.Value;
                                if (String.IsNullOrEmpty(plugintype) || (plugintype.CompareTo("Tool") != 0))
                                    continue;
                                if (String.IsNullOrEmpty(toolname))
                                    continue;

                                string assembly = null;
                                string classname = null;

                                // If an element repeats, the last AssemblyName or DataType wins.
                                // The assembly name is taken relative to the execution directory.
                                for (int j = 0; j < pluginnode.ChildNodes.Count; j++)
                                {
                                    XmlNode node = pluginnode.ChildNodes[j];
                                    if (node.Name.CompareTo("AssemblyName") == 0)
                                        assembly = System.IO.Path.Combine(plugindir, node.InnerText);
                                    else if (node.Name.CompareTo("DataType") == 0)
                                        classname = node.InnerText;
                                }

                                if (String.IsNullOrEmpty(assembly) || String.IsNullOrEmpty(classname))
                                    continue;
                                if (System.IO.File.Exists(assembly) == false)
                                    continue;

                                ToolInfo toolinfo = new ToolInfo();
                                toolinfo.Name = toolname;
                                toolinfo.ResourceFile = assembly;
                                toolinfo.ControlType = classname;

                                // The list entry and the tree child are added together, so
                                // ToolsList.Count matches the number of tool children added by
                                // this call.
                                ToolsList.Add(toolinfo);

                                // add tool
                                ViewTreeItem item = new ViewTreeItem(0, toolinfo.Name, "SdvData.Tool");
                                item.Parent = parentitem;
                                parentitem.Children.Add(item);

                            }

                        }
                    }
                }

                catch
                {
                }
            }

        } // LoadToolPlugins

        /// <summary>
        /// Collapses nodes with no name into their parents, raising the
        /// priority of the children that are moved up.
        /// </summary>
        /// <param name="tree">The tree to process (used for recursion)</param>
        private void CollapseEmptyNodes(ObservableCollection<ViewTreeItem> tree)
        {
            // Removes and moves are only collected during the loop, because changing an
            // ObservableCollection while it is being enumerated throws.
            List<ViewTreeItem> moves = new List<ViewTreeItem>();
            List<ViewTreeItem> removes = new List<ViewTreeItem>();

            foreach (ViewTreeItem item in tree)
            {
                if (LtString.IsNullOrEmpty(item.Name))
                {
                    // Recursing before lifting means nested empty nodes have already been
                    // flattened. Example: an empty node containing an empty node containing X
                    // lifts X once (priority 1) and then again (priority 2).
                    CollapseEmptyNodes(item.Children);
                    moves.AddRange(item.Children);
                    removes.Add(item);
                }
                else
                    CollapseEmptyNodes(item.Children);
            }
            foreach (ViewTreeItem item in removes)
                tree.Remove(item);
            foreach (ViewTreeItem item in moves)
            {
                // Each level an item is lifted adds one to its priority, which later sorts it
                // ahead of items that were never lifted.
                item.Priority++;
                tree.Add(item);
            }
        }

        /// <summary>
        /// Adds separators between views and non-views
        /// </summary>
        /// <param name="tree">The tree to process</param>
        private void AddSeparators(ObservableCollection<ViewTreeItem> tree)
        {
            // Items with priority above zero count as views and the rest as non-views, so a
            // separator is added only when a level has both.
            bool hasViews = false;
            bool hasNonViews = false;
            foreach (var item in tree)
            {
                // Children are handled first, so each nested collection gets its own separator
                // when it mixes both kinds.
                AddSeparators(item.Children);
                if (item.Priority <= 0)
                    hasNonViews = true;
                else
                    hasViews = true;
            }
            if (hasViews && hasNonViews)
                tree.Add(new ViewTreeSeparator());
        }

        /// <summary>
        /// Recursive function to add the passed in path to the tree if one upsn't already there.
        /// </summary>
        /// <param name="viewTreeItem"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        private ViewTreeItem AddView(ViewTreeItem viewTreeItem, string path)
        {
            // Return the existing item if there is one
            ViewTreeItem result = GetItemFromDictionary(path);
            // When the path already has a node, that node is returned and the item passed in is
            // not used.
            if (result != null)
                return result;

            // Get the name from the path
            string name;
            // Parent nodes created by recursion get row id 0 and DisplayedBy "NoDisplay".
            string newpath = SplitPath(path, out name);

            if (viewTreeItem == null)
                viewTreeItem = new ViewTreeItem(0, name, "NoDisplay");

            try
            {
                // The item is registered before its parent is resolved. If anything below throws,
                // the exception is swallowed, the item stays in the dictionary without a place in
                // the tree, and null is returned.
                _ViewTreeDictionary.Add(path, viewTreeItem);
  
                if (newpath == null) // Top Level Node
                {
                    base.Add(viewTreeItem);
                    return viewTreeItem;
                }
                else
                {
                    // Recursing on the parent path creates or reuses every ancestor up to the top
                    // level. Example: a path with three segments reaches base.Add at the first
                    // segment.
                    ViewTreeItem parentItem = AddView(null, newpath);
                    viewTreeItem.Parent = parentItem;
                    parentItem.Children.Add(viewTreeItem);
                    return viewTreeItem;
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Lookup view path in dictionary
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public ViewTreeItem GetItemFromDictionary(string path)
        {
            // A null path makes ContainsKey throw; that exception is caught here and null is
            // returned.
            try
            {
                if (_ViewTreeDictionary.ContainsKey(path) == true)
                {
                    ViewTreeItem itemCheck;
                    if (_ViewTreeDictionary.TryGetValue(path, out itemCheck))
                        return itemCheck;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Find ToolInfo that has passed in name
        /// </summary>
        /// <param name="toolname"></param>
        /// <returns></returns>
        static internal ToolInfo GetToolInfo(string toolname)
        {
            // Compares names with CompareTo, so the match follows the current culture's
            // comparison; the first match wins and null means no tool has that name.
            foreach (ToolInfo tool in ToolsList)
            {
                if (tool.Name.CompareTo(toolname) == 0)
                {
                    return tool;
                }
            }

            return null;
        }

        #endregion
    }

    /// <summary>
    /// Visual separator between view items
    /// </summary>
    public class ViewTreeSeparator : ViewTreeItem
    {
        /// <summary>
        /// A blank name and priority 0 make it a non-view item to AddSeparators and to the sort.
        /// </summary>
        public ViewTreeSeparator()
        {
            this.Name = "";
        }
        public override bool IsSeparator
        {
            get
            {
                return true;
            }
        }
        public override bool IsSelected
        {
            get
            {
                return false;
            }
            // The setter discards the value, so a separator never shows as selected.
            set
            {
            }
        }
    }

    /// <summary>
    /// Class that is used to represent a single item in the view navigation pane
    /// </summary>
    [Alvovio.Diag.Framework.Language.Localize]
    public class ViewTreeItem : UiPropertyChange
    {
        #region Public Properties

        /// <summary>
        /// Holds the localizable display name, while _IsoName keeps the raw string passed to the
        /// constructor.
        /// </summary>
        [Alvovio.Diag.Framework.Language.LocalizeFromCollected]
        public LtString Name
        {
            get;
            set;
        }
        public string TabName
        {
            get
            {
                return Name.ToString();
            }
        }
        /// <summary>
        /// Built from the raw names, unlike TranslatedTabPath.
        /// </summary>
        public string TabLTIDPath
        {
            get
            {
                return GetTabPath();
            }
        }
        public string TranslatedTabPath
        {
            get
            {
                return GetTranslatedTabPath();
            }
        }

        /// <summary>
        /// Gets or sets the priority of the view. Items with a higher priority sort first.
        /// Items moved up from a parent with no name get their priority raised by one.
        /// </summary>
        public Int32 Priority { get; set; }
        
        /// <summary>
        /// Synthesized property that adds exclamation points to node names based on the priority.
        /// This sorts focused nodes to the top.
        /// </summary>
        public string PriorityName
        {
            get
            {
                // Example: priority 2 with name text "Logs" gives "!!Logs"; priority 0 or less
                // gives the plain name text.
                if (Priority <= 0)
                {
                    return Name.Text;
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < Priority; i++)
                        sb.Append('!');
                    sb.Append(this.Name.Text);
                    return sb.ToString();
                }
            }
        }

        public string GetTranslatedTabPath()
        {
            // The root contributes its Id while every deeper level contributes its Text, and the
            // levels are joined with backslashes.
            if (Parent != null)
                return Parent.GetTranslatedTabPath() + '\\' + Name.Text;
            else
                return Name.Id;
        }
        public string GetTabPath()
        {
            if (Parent != null)
                return Parent.GetTabPath() + '\\' + this._IsoName;

            return this._IsoName;
        }
        public string GetNonTranslatedPathName()
        {
            // Removes "_LT" anywhere in the joined path. Example: "Files_LT\Disk_LT" becomes
            // "Files\Disk".
            return (Parent == null ? this._IsoName : Parent.GetNonTranslatedPathName() + '\\' + this._IsoName).Replace("_LT", string.Empty);
        }
        public virtual bool IsSeparator
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Set only by the three-argument constructor, so items made with the default constructor
        /// have none.
        /// </summary>
        private string _IsoName;
        public bool IsExpanded
        {
            get;
            set;
        }

        private bool _IsSelected;
        public virtual bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                // Raises the change notification on every set, even when the value stays the same.
                _IsSelected = value;
                this.OnPropertyChanged("IsSelected");
            }
        }

        [Alvovio.Diag.Framework.Language.Localize]
        public ObservableCollection<ViewTreeItem> Children
        { get; private set; }

        public ViewTreeItem Parent
        {
            get;
            set;
        }
        /// <summary>
        /// Always normal weight, whatever the node.
        /// </summary>
        public System.Windows.FontWeight ItemWeight
        {
            get
            {
                return FontWeights.Normal;
            }
        }

        public long ViewRowId
        {
            get;
            set;
        }

        public string DisplayedBy
        {
            get;
            set;
        }

        /// <summary>
        /// Returns an object only when the view record names an object type. Lookup and creation
        /// errors are shown to the user and give null.
        /// </summary>
        public object GetViewObject()
        {
            try
            {
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    SdView viewInfo = SdView.Lookup(db, ViewRowId);
                    // Only views that name an object type produce an object. Errors are shown to
                    // the user and give null.
                    if (!String.IsNullOrEmpty(viewInfo.ObjectType))
                        return viewInfo.GetObject(App.Current.ExecutionDir);
                }
                return null;
            }
            catch (Exception e)
            {
                e.ReportToUser();
                return null;
            }
        }

        public Ui.SaveFormat DefaultExportFormat { get; set; }
        /// <summary>
        /// A node counts as exportable when the constructor found a default export format for its
        /// view.
        /// </summary>
        public bool HasDefaultExport { get { return this.DefaultExportFormat != null; } }
        /// <summary>
        /// The limits 1 and 2 let the counts stop early: Any stops at the first exportable node and
        /// Multiple stops at the second.
        /// </summary>
        public bool HasDefaultExportAny { get { return _HasDefaultExportRecursive(1) >= 1; } }
        public bool HasDefaultExportMultiple { get { return _HasDefaultExportRecursive(2) >= 2; } }

        /// <summary>
        /// If remaining when it ends are greater than zero, it has returned early and inaccurately accounted for the remaining count present in children
        /// </summary>
        /// <param name="remaining"></param>
        private int _HasDefaultExportRecursive(int remaining)
        {
            // Example with remaining 2: an exportable node gives count 1, its first exportable
            // child is asked for 1 more and returns 1, and the loop returns 2 before visiting any
            // other child.
            int count = this.HasDefaultExport ? 1 : 0;
            foreach (ViewTreeItem child in this.Children)
            {
                if (count >= remaining)
                    return count;
                count += child._HasDefaultExportRecursive(remaining - count);
            }
            return count;
        }

        public List<ViewTreeItem> GetExportableDescendents()
        {
            List<ViewTreeItem> views = new List<ViewTreeItem>();
            GetExportableDescendents(views);
            return views;
        }

        /// <summary>
        /// Walks depth-first and puts each node before its children, and the node itself is
        /// included when it is exportable.
        /// </summary>
        private void GetExportableDescendents(List<ViewTreeItem> views)
        {
            if (this.HasDefaultExport)
                views.Add(this);
            foreach (ViewTreeItem child in this.Children)
                child.GetExportableDescendents(views);
        }

        /// <summary>
        /// Separate from ViewExporter.ExportType; Export below maps these choices onto that enum.
        /// </summary>
        private enum ExportType { File, ZipArchive, XlsxWorkbook };

        public System.Windows.Input.ICommand ExportCmd
        {
            get
            {
                return new RelayCommand((object o) =>
                {
                    this.Export(ExportType.File);
                });
            }
        }
        /// <summary>
        /// Passes File like ExportCmd, which reaches the folder export whenever more than one view
        /// is found.
        /// </summary>
        public System.Windows.Input.ICommand ExportToFolderCmd
        {
            get
            {
                return new RelayCommand((object o) =>
                {
                    this.Export(ExportType.File);
                });
            }
        }
        public System.Windows.Input.ICommand ExportToZipCmd
        {
            get
            {
                return new RelayCommand((object o) =>
                {
                    this.Export(ExportType.ZipArchive);
                });
            }
        }
        public System.Windows.Input.ICommand ExportToXlsxCmd
        {
            get
            {
                return new RelayCommand((object o) =>
                {
                    this.Export(ExportType.XlsxWorkbook);
                });
            }
        }
        /// <summary>
        /// A single exportable view is always exported to one file, whatever type was asked for.
        /// With several, ZipArchive and XlsxWorkbook pick their own exports and File falls through
        /// to the folder export.
        /// </summary>
        private void Export(ExportType type)
        {
            List<ViewTreeItem> items = this.GetExportableDescendents();
            if (items.Count <= 0)
            {
                LtMessageBox.Show("NoExport_LT");
                return;
            }
            else if (items.Count == 1)
            {
                ExportSingleView(items[0]);
            }
            else if (type == ExportType.ZipArchive)
            {
                this.ExportToZip(items);
            }
            else if (type == ExportType.XlsxWorkbook)
            {
                this.ExportToWorkbook(items);
            }
            else
            {
                this.ExportToFolder(items);
            }
        }

        /// <summary>
        /// Exports a single view to a file
        /// </summary>
        /// <param name="item"></param>
        private void ExportSingleView(ViewTreeItem item)
        {
            // The suggested name is this node's name plus the item's path below it. Cancelling the
            // dialog gives null, and then nothing is exported.
            string filename = this.AskForExportPath(this.GenerateViewFilename(item), item.DefaultExportFormat);
            if (filename != null)
            {
                new ViewExporter()
                {
                    ExportMethod = ViewExporter.ExportType.ToFile,
                    Items = new List<ViewTreeItem>() { item },
                    BaseItem = this,
                    DestinationPath = filename
                }.Export();
            }
        }

        private void ExportToWorkbook(List<ViewTreeItem> items)
        {
            // The suggested name comes from this node, because all the views go into one workbook.
            string filename = this.AskForExportPath(this.GenerateViewFilename(this), SaveFormats.ExcelWorkbook);
            if (filename != null)
            {
                new ViewExporter()
                {
                    ExportMethod = ViewExporter.ExportType.ToWorkbook,
                    Items = items,
                    BaseItem = this,
                    DestinationPath = filename
                }.Export();
            }
        }


        /// <summary>
        /// Exports multiple items to a zip file
        /// </summary>
        /// <param name="items"></param>
        private void ExportToZip(List<ViewTreeItem> items)
        {
            // Listing SevenZip first makes the suggested name use its extension. ViewExporter
            // later picks a zip or a 7z archive by whether the chosen name ends in .zip.
            string filename = this.AskForExportPath(this.GenerateViewFilename(this), SaveFormats.SevenZip, SaveFormats.Zip);
            if (filename != null)
            {
                new ViewExporter()
                {
                    ExportMethod = ViewExporter.ExportType.ToArchive,
                    Items = items,
                    BaseItem = this,
                    DestinationPath = filename
                }.Export();
            }
        }

        /// <summary>
        /// Exports items to a folder
        /// </summary>
        /// <param name="items"></param>
        private void ExportToFolder(List<ViewTreeItem> items)
        {
            // A null or empty result means no folder was chosen, and then nothing is exported.
            string folder = Ui.SdFolderBrowserDialog.ShowDialog(LtString.GetText("ExportViewsToFolderDescription_LT"));
            if (!String.IsNullOrEmpty(folder))
            {
                new ViewExporter()
                {
                    ExportMethod = ViewExporter.ExportType.ToFolder,
                    Items = items,
                    BaseItem = this,
                    DestinationPath = folder
                }.Export();
            }
        }

        /// <summary>
        /// Prompts the user to save a single item
        /// </summary>
        /// <returns></returns>
        private string AskForExportPath(string filenamebase, params SaveFormat[] save_formats)
        {
            // save_formats needs at least one entry, because the first one gives the suggested
            // extension.
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.FileName = this.GenerateSafeSaveName(filenamebase, save_formats[0]);
            dialog.Filter = SaveFormat.FilterString(save_formats);
            dialog.OverwritePrompt = true;
            dialog.Title = LtString.GetText("Export_LT");

            // ShowDialog returns a nullable bool, and only true (the user confirmed) returns a
            // path.
            if (dialog.ShowDialog() == true)
                return dialog.FileName;

            return null;
        }

        /// <summary>
        /// Gets a name not containing invalid characters to save before a file name
        /// </summary>
        /// <param name="filenamebase">The base save name</param>
        /// <param name="save_format">The save format to use</param>
        /// <returns></returns>
        private string GenerateSafeSaveName(string filenamebase, SaveFormat save_format)
        {
            StringBuilder filename = new StringBuilder();

            HashSet<char> invalid_path_chars = new HashSet<char>(
                System.IO.Path.GetInvalidFileNameChars());
            // Backslashes are invalid file-name characters too, so a relative path such as
            // "Logs\Boot" becomes "Logs-Boot" before the extension is added.
            foreach (char c in filenamebase)
            {
                filename.Append(invalid_path_chars.Contains(c) ? '-' : c);
            }

            return filename.ToString() + '.' + save_format.FileExtensions[0];
        }

        /// <summary>
        /// Generates a filename base (without extension) for the provided item,
        /// including a relative path if there are children
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private string GenerateViewFilename(ViewTreeItem item)
        {
            try
            {

                // Takes the item's translated path after this node's own, so an item equal to this
                // node gives just the node name. If the item's path is shorter, Substring throws
                // and the catch returns the node name.
                string relpath = item.TranslatedTabPath.Substring(this.TranslatedTabPath.Length)
                    .TrimStart('\\').ReplaceRecursive("\\\\", "\\");
                if (!String.IsNullOrEmpty(relpath))
                    relpath = "\\" + relpath;

                return this.Name.Text + relpath;
            }
            catch
            {
                return this.Name.Text;
            }
        }
        #endregion Export

        #region Public

        /// <summary>
        /// Default constructor, needed for some odd reason for the collection to bind
        /// </summary>
        public ViewTreeItem()
        {
            // Children always exists after construction, so the recursive walks never meet a null
            // collection.
            this.Children = new ObservableCollection<ViewTreeItem>();
            this.IsExpanded = false;
            this.IsSelected = false;
        }

        public ViewTreeItem(long viewRowId, string name, string displayedBy)
            : this()
        {
            ViewRowId = viewRowId;

            this._IsoName = name;
            // The same string is kept raw in _IsoName and as the localizable Name.
            this.Name = name;

            DisplayedBy = displayedBy;
            this.IsExpanded = false;
            this.IsSelected = false;

            // Determine whether this is exportable
            try
            {
                // A view is created only to ask for its export format. If creation fails or the
                // view is not exportable, DefaultExportFormat stays null and the item counts as
                // non-exportable.
                SdvTabView v = DataViewerViewModel.CreateView(this);
                if (v != null)
                {
                    IExportableView export = v as IExportableView;
                    if (export != null)
                        this.DefaultExportFormat = export.DefaultExportFormat;
                }
            }
            catch
            {
            }
        }

        #endregion Public

        #region sorting

        /// <summary>
        /// Sorts all children of this object, including recusrively
        /// </summary>
        internal void Sort()
        {
            // Recursion reaches every descendant, so one call on a node orders its whole subtree.
            this.Children.Sort(ViewTreeItem.SortFn);
            foreach (ViewTreeItem item in this.Children)
            {
                item.Sort();
            }
        }

        internal static int SortFn(ViewTreeItem a, ViewTreeItem b)
        {
            // The result is negated so higher priority comes first; for equal priorities the names
            // decide, because PriorityName then has the same number of exclamation marks on both
            // sides.
            int prioritycompare = a.Priority.CompareTo(b.Priority);
            if (prioritycompare != 0)
                return -prioritycompare;

            return a.PriorityName.CompareTo(b.PriorityName);
        }

        #endregion
    }

    /// <summary>
    /// Class used to select the correct template for a view tree item
    /// </summary>
    public class ViewTreeItemTemplateSelector : System.Windows.Controls.DataTemplateSelector
    {
        /// <summary>
        /// Gets or sets the normal template
        /// </summary>
        public System.Windows.DataTemplate NormalTemplate { get; set; }
        
        /// <summary>
        /// Gets or sets the separator template
        /// </summary>
        public System.Windows.DataTemplate SeparatorTemplate { get; set; }

        /// <summary>
        /// Selects the template
        /// </summary>
        /// <param name="item"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            // Anything that is not a ViewTreeItem gets null, which leaves the choice to the
            // default template selection.
            ViewTreeItem vtitem = item as ViewTreeItem;
            if (vtitem == null)
                return null;

            if (!vtitem.IsSeparator)
                return this.NormalTemplate;
            return this.SeparatorTemplate;
        }
    }
}
