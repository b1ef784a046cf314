/*
 * Drives the file or registry list control. It loads the model's table into the grid, applies row
 * highlighting, builds the context menu for the current selection, and carries out the view, open,
 * copy and export commands. Initialize must hand it a model and a view path before Reload, the
 * menu or any command runs, since all of them use the model. Selected grid rows are mapped back to
 * items through the model's GetItem. An export goes from ExportFiles to ExportFilesToDir, which
 * may ask how to lay out files from several folders, and then to ExportFile, which handles an
 * existing target for each file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Permissions;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;
using System.IO;
using Alvovio.Diag.Ui.Net3;
using Microsoft.Win32;
using Alvovio.Diag.Tables;


namespace Alvovio.Diag.Ui.Net4
{
    [Localize]
    public class FileRegListViewModel : UserControlViewModel<FileRegList>
    {
        private FileRegListModel _model;
        private ViewSpecificMenuItems _ViewSpecificMenuItems;
        
        /// <summary>
        /// Both properties read through the view on every access, so they follow whatever grid the
        /// view currently holds.
        /// </summary>
        private GridControl _grid { get { return base.View.GridBase; } }
        private GridControlVM _gridvm { get { return _grid.ViewModel; } }


        [Localize] public ViewSpecificMenuItems ViewSpecificMenuItems { get { return _ViewSpecificMenuItems; } }


        /// <summary>
        /// The menu items are built from the view's grid view model, so the view's grid must exist
        /// when this constructor runs.
        /// </summary>
        public FileRegListViewModel(FileRegList control)
            : base(control)
        {
            _ViewSpecificMenuItems = new GridControlVM.MenuItems(_gridvm);                
        }

        /// <summary>
        /// Passed to ViewFile for items opened by double-click or by the View menu entry. It stays
        /// empty until Initialize is called.
        /// </summary>
        string _viewpath = "";
        public void Initialize(string ViewPath, FileRegListModel model)
        {
            _viewpath = ViewPath;
            _model = model;
        }

        /// <summary>
        /// Fills the cell context menu for the current selection. Entries inserted at index 0 end
        /// up above those added earlier. For one exportable, viewable file the final order is View,
        /// Export, OpenExternal, then the copy entries.
        /// </summary>
        void AddCellContextMenuItems(List<MenuItem> menu_items, bool multiple_rows, GridControlVM vm)
        {
            bool bIsFile = false;
            bool bIsDirectory = false;
            bool bAllExportable = true;
            bool bAnyExportable = false;
            int nItems = 0;

            ICollection<FileRegItemModel> SelectedItems = GetSelectedItems();

            foreach (FileRegItemModel item in SelectedItems)
            {
                nItems++;
                if (item.IsExportable) bAnyExportable = true;
                else bAllExportable = false;

                // These flags keep only the last item's values; they are read only when exactly
                // one item is selected.
                bIsDirectory = item.IsDescendable;
                bIsFile = item.IsViewableFile;
            }

            // The singular label is used only for exactly one item; zero or several items get the
            // plural label.
            menu_items.Add(vm.CreateMenuItem(((nItems == 1) ? "CopyPathToClipboard_LT" : "CopyPathsToClipboard_LT"), OnCopyPaths));

            // The permissions entry appears when at least one selected item has permissions.
            if (_model.CanShowPermissions)
            {
                if (SelectedItems.TrueForAny(item => 
                    {   
                        return item.HasPermissions;
                    } ))
                    menu_items.Add(vm.CreateMenuItem("CopyPermissionsToClipboard_LT", OnCopyPermissions));
            }            

            // Specific
            if ((nItems == 1) && (bAnyExportable))
                menu_items.Insert(0, vm.CreateMenuItem("OpenExternal_LT", OnOpenExternalApp));

            if (nItems == 1)
            {
                if (bAnyExportable)
                    menu_items.Insert(0, vm.CreateMenuItem (LtString.Format("{1}...", "Export_LT"), OnExport));

                if (bIsDirectory && _model.CanOpenDirectory)
                {
                    MenuItem menu_item = vm.CreateMenuItem("Open_LT", OnOpenDirectory);
                    menu_item.FontWeight = FontWeights.Bold;
                    menu_items.Insert(0, menu_item);
                }
                else if (bIsFile)
                {
                    MenuItem menu_item = vm.CreateMenuItem("View_LT", OnView);
                    menu_item.FontWeight = FontWeights.Bold;
                    menu_items.Insert(0, menu_item);
                }
            }
            else
            {
                // With several items, the label tells whether all or only some of them would be
                // exported. With no selection, bAllExportable keeps its initial true, so the
                // all-items label is chosen.
                if (bAllExportable)
                    menu_items.Insert(0, vm.CreateMenuItem(LtString.Format("{1}...", "ExportSelectedItems_LT"), OnExport));
                else if (bAnyExportable)
                    menu_items.Insert(0, vm.CreateMenuItem(LtString.Format("{1}...", "ExportSomeSelectedItems_LT"), OnExport));
            }
        }

        /// <summary>
        /// Formats are applied after the load because CreateHighlightFormat looks up columns in the
        /// grid view model, which has them only once a table is loaded.
        /// </summary>
        internal void LoadTable(GridControlTable t, IEnumerable<string> icons)
        {
            _gridvm.LoadTable(t, icons);
            _gridvm.ApplyRowFormats(GetHighlightFormats());
        }

        protected override void OnCreated()
        {
            // From here on, the grid calls AddCellContextMenuItems whenever it builds a cell
            // context menu.
            _gridvm.AddViewSpecificCellContextMenuItems = AddCellContextMenuItems;
        }
        protected override void OnClosed()
        {
            if (_grid != null)
                _grid.ViewModel.Close(this);
        }

        /// <summary>
        /// Builds four row rules: ContentsPart equal to Beginning, ContentsPart equal to Tail, the
        /// Error column through the converter path, and an Exists value whose Id equals False_LT.
        /// The last rule also greys and italicises the text. A rule whose column is not in the grid
        /// comes back as null.
        /// </summary>
        public List<TriggerBase> GetHighlightFormats()
        {
            List<TriggerBase> Formats = new List<TriggerBase>();
            Formats.Add(CreateHighlightFormat(Color.FromRgb(255, 192, 128), Colors.Black, false, "FileRegList_ContentsPart_LTH", "Beginning", true, ""));
            Formats.Add(CreateHighlightFormat(Color.FromRgb(255, 192, 128), Colors.Black, false, "FileRegList_ContentsPart_LTH", "Tail", true, ""));
            Formats.Add(CreateHighlightFormat(Color.FromRgb(255, 192, 192), Colors.Black, false, "FileRegList_Error_LTH", "", false));
            Formats.Add(CreateHighlightFormat(Color.FromRgb(224, 224, 224), Color.FromRgb(64, 64, 64), true, "FileRegList_Exists_LTH", "False_LT", true, ".Id"));
            return Formats;
        }

        /// <summary>
        /// Builds a trigger on one row cell, with the binding path Values[DataIndex] plus the
        /// suffix; DataIndex 3 with suffix .Id binds Values[3].Id. With equals set, the trigger
        /// fires when the cell equals value. Otherwise the cell goes through EqualityConverter with
        /// value as the parameter, and the trigger fires when that yields false.
        /// </summary>
        private DataTrigger CreateHighlightFormat(Color bgcolor, Color fgcolor, bool italic, string field, object value, bool equals, string suffix = "")
        {            
            GridControlColumn col = _gridvm.Columns.Find(item => { return item.LTID == field; });
            if (col != null)
            {
                DataTrigger trigger = new DataTrigger();
                if (equals)
                {
                    trigger.Binding = new Binding("Values[" + col.DataIndex + "]" + suffix) { Mode = BindingMode.OneWay };
                    trigger.Value = value;
                }
                else
                {
                    trigger.Binding = new Binding("Values[" + col.DataIndex + "]" + suffix)
                    {
                        Mode = BindingMode.OneWay,
                        Converter = new EqualityConverter(),
                        ConverterParameter = value
                    };
                    trigger.Value = false;
                }
                
                // Black means keep the default foreground, so no setter is added for it.
                if (fgcolor != Colors.Black)
                    trigger.Setters.Add(new Setter { Property = Control.ForegroundProperty, Value = new SolidColorBrush(fgcolor) });
                
                // The background brush is stored in the element's Tag, not in a background
                // property.
                trigger.Setters.Add(new Setter { Property = FrameworkElement.TagProperty, Value = new SolidColorBrush(bgcolor) });
                
                if (italic)
                    trigger.Setters.Add(new Setter { Property = Control.FontStyleProperty, Value = FontStyles.Italic });

                return trigger;
            }
            return null;
        }
        
        /// <summary>
        /// Re-reads the grid's current row on each access. It returns null when no row is selected
        /// or when the model cannot map the row.
        /// </summary>
        FileRegItemModel SelectedItem
        {
            get
            {
                GridControlRow row = _gridvm.SelectedRow;
                if (row == null)
                    return null;

                return _model.GetItem(row);
            }
        }

        private ICollection<FileRegItemModel> GetSelectedItems()
        {
            List<FileRegItemModel> Items = new List<FileRegItemModel>();

            // Items follow display order, one per selected row, so copied paths appear in the
            // order shown.
            foreach (GridControlRow row in _gridvm.GetSelectedRowsInDisplayOrder())
                Items.Add(_model.GetItem(row));
            
            return Items;
        }
        internal void OnCellDoubleClicked()
        {
            ModifierKeys keys = Keyboard.Modifiers;

            // Double-clicks made while any modifier key is held are ignored.
            if (keys == ModifierKeys.None)
            {
                FileRegItemModel item = SelectedItem;
                if (item != null)
                {
                    // Descendable items open as directories. Every other item goes to ViewFile,
                    // which reports when it cannot show the item.
                    if (item.IsDescendable)
                        OpenDirectory();
                    else
                        ViewFile();
                }
            }
        }
        internal void OnSelectionChanged()
        {
            // The permissions panel follows the selected row and receives null when nothing maps.
            View.Permissions.ViewModel.SetForObject(SelectedItem);
        }

        public void SetPermissions(string Path, ObservableCollection<string> Permissions)
        {
            View.Permissions.ViewModel.SetPermissionsData(Path, Permissions);

        }

        void OnView(GridControlVM vm)
        {
            ViewFile();
        }

        void OnExport(GridControlVM vm)
        {
            ExportFiles();
        }
        internal void ExportFiles()
        {
            // A copy is passed because the static ExportFiles removes non-exportable items from
            // the list it receives.
            ExportFiles(new List<FileRegItemModel>(GetSelectedItems()));
        }

        void OnOpenExternalApp(GridControlVM vm)
        {
            OpenExternal();
        }

        void OnCopyRows(GridControlVM vm)
        {
            vm.CopySelectedRows();
        }

        void OnCopyPaths(GridControlVM vm)
        {
            // Paths are joined one per line, with no trailing newline.
            StringBuilder paths = new StringBuilder();
            foreach (FileRegItemModel item in GetSelectedItems())
            {
                if (paths.Length > 0) paths.Append(Environment.NewLine);
                paths.Append(item.FullPath);
            }

            SdClipboard.SetText(paths.ToString());
        }
        void OnCopyPermissions(GridControlVM vm)
        {
            StringBuilder permissions = new StringBuilder();
            foreach (FileRegItemModel item in GetSelectedItems())
            {
                // Items without permissions are skipped, and a doubled newline is passed as the
                // delimiter between the rest.
                if (item.HasPermissions)
                    permissions.AppendDelimited(item.GetPermissions(), Environment.NewLine + Environment.NewLine);
            }

            SdClipboard.SetText(permissions.ToString());
        }      

        void OnProperties(GridControlVM vm)
        {
            SdMessageBox.Show("OnProperties");
        }

        void OnOpenDirectory(GridControlVM vm)
        {
            OpenDirectory();
        }
        void OpenDirectory()
        {
            // A model that cannot open directories reports that before the selection is checked.
            // After that, a missing or non-descendable selection does nothing.
            if (!_model.CanOpenDirectory)
            {
                LtMessageBox.Show("CannotOpenDirectoryView_LT");
                return;
            }

            FileRegItemModel item = SelectedItem;
            if ((item == null) || (!item.IsDescendable)) return;
            _model.OpenDirectory(item);
        }
        void ViewFile()
        {
            // Only FileDirItemModel items can be viewed. A selected item of another kind returns
            // without a message; only an empty selection is reported.
            FileDirItemModel item = SelectedItem as FileDirItemModel;
            if (item == null)
            {
                if (SelectedItem == null)
                    SdMessageBox.Show("No file is selected.");
                return;
            }

            if (!item.IsViewableFile)
            {
                SdMessageBox.Show("The file \"" + item.ItemName + "\" cannot be viewed because its contents were not collected."); 
                return;
            }

            // The view path from Initialize is handed to the item's ViewFile, and false means the
            // item could not be shown.
            if (!item.ViewFile(_viewpath))
                SdMessageBox.Show("The file \"" + item.ItemName + "\" cannot be viewed.");            
        }

        /// <summary>
        /// Requires exactly one selected item that is an exportable FileDirItemModel. Each failed
        /// check shows its own message and returns false; otherwise the item's own OpenExternal
        /// result is returned.
        /// </summary>
        internal bool OpenExternal()
        {
            List<FileRegItemModel> Items = new List<FileRegItemModel>(GetSelectedItems());
            if (Items.Count == 0)
            {
                LtMessageBox.Show("NoItemsSelectedToOpen_LT");
                return false;
            }

            if (Items.Count != 1)
            {
                LtMessageBox.Show("SelectOneItemToOpen_LT");
                return false;
            }

            FileDirItemModel p = Items.First() as FileDirItemModel;
            if ((p == null) || (!p.IsExportable))
            {
                LtMessageBox.Show("SelectItemCannotOpen_LT");
                return false;
            }

            if (p.IsEncrypted)
            {
                if (!DecryptKeys.IsDecryptionKeyValid)
                {
                }
            }

            return p.OpenExternal();
        }
        /// <summary>
        /// Checks run in order. An empty list is reported first, then a list with no exportable
        /// item, where a single item gets a message with its name. Non-exportable items are then
        /// dropped from the caller's list and a folder is requested. An empty or null answer ends
        /// the export without writing anything.
        /// </summary>
        public static void ExportFiles(List<FileRegItemModel> items)
        {
            if (items.Count == 0)
            {
                LtMessageBox.Show("NoItemsSelectedForExport_LT");
                return;
            }

            // Check Exportable
            bool bAtLeastOneFile = false;
            foreach (FileRegItemModel item in items)
                if (item.IsExportable)
                { bAtLeastOneFile = true; break; }

            if (!bAtLeastOneFile)
            {
                if (items.Count == 1)
                    LtMessageBox.Show(LtString.Format("CannotCollectFile_LT", items.First().ItemName));
                else
                    LtMessageBox.Show("NoneItemSelected_LT");

                return;
            }

            // Remove Non-exportable items
            items.RemoveAll(item => { return !item.IsExportable; });

            // Export
            string _ExportDir = SdFolderBrowserDialog.ShowDialog("Select the folder where you wish to export the files.");
            if (!String.IsNullOrEmpty(_ExportDir))
            {
                if (items.TrueForAny(p => { return p.IsEncrypted; }))
                {
                    if (!DecryptKeys.IsDecryptionKeyValid)
                    {
                    }
                }

                ExportFilesToDir(items, _ExportDir);
            }
        }

        /// <summary>
        /// Files from one folder are exported flat with no further question. When they span several
        /// folders, the user picks one of two layouts. Files only flattens and sets resolve, while
        /// Recreate folders keeps the paths below the common parent; any other answer returns -1.
        /// The result counts exported files, and a cancel inside ExportFile returns the count
        /// reached so far.
        /// </summary>
        static int ExportFilesToDir(List<FileRegItemModel> items, string dir)
        {
            bool flatten = true;
            bool resolve = false;
            string common_parent_dir;
                        
            if (FileDirItemModel.DoFilesSpanMultipleDirs(items, out common_parent_dir))
            {                
                // Ask
                string response = LtMessageBox.Show("ExportMultipleLocations_LT", null,
                    new string[] { "FilesOnly_LT", "RecreateFolders_LT", "Cancel_LT" });

                switch (response)
                {
                    case "RecreateFolders_LT":
                        flatten = false;
                        break;

                    case "FilesOnly_LT":
                        resolve = true;
                        break;

                    default: // Cancel
                        return -1;
                }
            }
       
            int Exported = 0;
            foreach (FileRegItemModel item in items)
            {
                int ret = ExportFile(item as FileDirItemModel, dir, common_parent_dir, flatten, resolve);
                if (ret < 0) return Exported; // User cancelled
                Exported += ret;
            }

            return Exported;
        }

        /// <summary>
        /// Returns 1 when the file is exported, 0 when it is skipped or fails, and -1 when the user
        /// cancels; any exception counts as 0. With resolve set, the existing-target checks are
        /// skipped and resolve is passed on to ExportToFile.
        /// </summary>
        static int ExportFile(FileDirItemModel item, string dir, string common_parent_dir, bool flatten, bool resolve)
        {
            if ((item == null) || (!item.IsExportable))
                return 0;

            try
            {
                string filename = CalcExportPath(item, dir, common_parent_dir, flatten);

                if (!resolve)
                {
                    // A directory already at the target path makes this file be skipped.
                    if (System.IO.Directory.Exists(filename))
                        return 0;

                    if (File.Exists(filename))
                    {
                        var box = SdMessageBox.Show("The file \"" + filename + "\" already exists.\nWould you like to overwrite it?", "",
                                            MessageBoxButton.YesNoCancel);
                        switch (box)
                        {
                            // Yes deletes the old file, so the export writes a fresh one.
                            case MessageBoxResult.Yes:
                                File.Delete(filename);
                                break;

                            case MessageBoxResult.No:
                                // "No" exports to the name the user picks instead; no pick skips the file.
                                SaveFileDialog dialog = new SaveFileDialog
                                                        {
                                                            FileName = filename,
                                                            InitialDirectory = Path.GetDirectoryName(filename),
                                                            CheckPathExists = true,
                                                            RestoreDirectory = true,
                                                            Filter = "All files (*.*)|*.*"
                                                        };
                                if (dialog.ShowDialog() != true)
                                    return 0;
                                filename = dialog.FileName;
                                // File.Delete does nothing when the chosen file does not exist, so
                                // a new name passes through.
                                File.Delete(filename);
                                break;

                            case MessageBoxResult.Cancel:
                                return -1;  // User cancelled
                        }                        
                    }
                }

                return (item.ExportToFile(filename, resolve) ? 1 : 0);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Example with dir D:\Out: when flattened, item a.txt gives D:\Out\a.txt. When paths are
        /// kept, common parent C:\Data and full path C:\Data\Logs\a.txt give D:\Out\Logs\a.txt.
        /// FullPath must begin with the common parent for the Substring to cut at the right place.
        /// </summary>
        static string CalcExportPath(FileDirItemModel item, string dir, string common_parent_dir, bool flatten)
        {
            if (flatten)
                return Path.Combine(dir, item.ItemName);
            else
            {
                string Relative;
                if (String.IsNullOrEmpty(common_parent_dir))
                {
                    // With no common parent the whole path is used after Sanitize, so
                    // C:\Data\a.txt lands in D:\Out\C\Data\a.txt.
                    Relative = Sanitize(item.FullPath);
                    return Path.Combine(dir, Relative);
                }

                Relative = item.FullPath.Substring(common_parent_dir.Length);
                // Leading separators are trimmed because Path.Combine returns a rooted second path
                // on its own, which would drop dir.
                return Path.Combine(dir, Relative.TrimStart('\\', '/'));
            }
        }

        /// <summary>
        /// Removes leading backslashes and every colon, so \\server\share\x becomes server\share\x.
        /// Forward slashes are left as they are.
        /// </summary>
        private static string Sanitize(string relative_dir)
        {
            while (relative_dir.StartsWith(@"\"))
                relative_dir = relative_dir.Substring(1);

            // Strip Drive Letters
            return relative_dir.Replace(":", "");
        }
     
        /// <summary>
        /// Arguments are evaluated left to right, so GetDataTable runs before HiddenColumns,
        /// AvailableColumns, IconColumn and PermissionsColumn are read. Those values therefore
        /// reflect the layout just built.
        /// </summary>
        internal void Reload()
        {
            GridControlTable t = new GridControlTable
            {
                DefaultSortColumnIndex = _model.DefaultSortColumnIndex,
                TranslateHeadersVia = TranslationContext.FrameworkTranslation
            };
            t.Load(_model.GetDataTable(), _model.HiddenColumns, _model.AvailableColumns, _model.IconColumn, _model.PermissionsColumn);

            // A grid without columns yet is loaded whole; one already loaded reloads its rows.
            if (_gridvm.Columns.Count == 0)
                _gridvm.LoadTable(t, _model.IconList);
            else
                _gridvm.ReloadDataTable(t);


            // A failure while applying the highlight formats is ignored; the table load above
            // still stands.
            try 
            {
                _gridvm.ApplyRowFormats(GetHighlightFormats());
            }
            catch { }
        }

        /// <summary>
        /// Looks the item up by exact path. Directories go to the model's OpenDirectory. Viewable
        /// files are viewed with their own FullPath as the view path, unlike ViewFile, which uses
        /// the path from Initialize. A path that matches nothing does nothing.
        /// </summary>
        public bool OpenItemByPath(string ItemPath)
        {
            FileRegItemModel item = _model.GetItemByPath(ItemPath);
            if (item != null)
            {
                if (item.IsDescendable)
                {
                    _model.OpenDirectory(item);
                }
                else if (item.IsViewableFile)
                {
                    if (! ((FileDirItemModel)item).ViewFile(item.FullPath))
                        SdMessageBox.Show("The file \"" + item.ItemName + "\" cannot be viewed.");            
                }
            }
            return false;
        }
    };
}
