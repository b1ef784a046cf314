/*
 * Turns one file or directory record from the collected diagnostic data into a row for the file
 * list grid, and exports, views or opens that file's contents. The Columns enum fixes the column
 * indexes, and GetValue turns each index into a display or sort value, mostly from the wrapped
 * IFsObject and, for files, from the version info and archive path cached at construction.
 * ViewFile and OpenExternal both depend on IsExportable and lead to ExportToFile. ExportToFile
 * takes the copy from the 7z archive when one is present and the item has an archive path, and
 * otherwise from the contents stored in the database, decrypting where needed. ResolveConflict
 * picks a free destination name before anything is written, and GridColumnAttribute carries each
 * column's data type and visibility.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Os;
using Transform = Alvovio.Diag.Tables.TextFileTransform.Transform;
using Alvovio.Diag.Framework.Win;
using Alvovio.Help;
using Alvovio.Help.DC;
using Globals = Alvovio.Help.Globals;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// Wraps either an IFileInfo or an IDirectoryInfo, and which of the two it holds decides the
    /// icon, whether the row can be descended into and whether it can be exported.
    /// </summary>
    public class FileDirItemModel : FileRegItemModel
    {
        /// <summary>
        /// Member order sets the integer index that GetValue receives, counting from UID = 0, so
        /// inserting or reordering members shifts every later index. The single-argument attribute
        /// form types a column as string.
        /// </summary>
        public enum Columns : int
        {
            [GridColumn(typeof(long), GridColumnType.Internal)]             UID,
            [GridColumn(typeof(int), GridColumnType.Icon)]                  Icon,
            [GridColumn(typeof(SortingString<string>), GridColumnType.Visible)]          Filename,
            [GridColumn(typeof(string), GridColumnType.Permissions)]        Permissions,
            [GridColumn(GridColumnType.HiddenInExplorer)]                   ParentPath,
            [GridColumn(GridColumnType.Hidden)]                             ShortFilename,
            Attributes,
            [GridColumn(typeof(SortingString<long>), GridColumnType.Visible)]            FileSize,
            [GridColumn(typeof(long), GridColumnType.Hidden)]               FileSizeInBytes,
            [GridColumn(typeof(DateTime), GridColumnType.Visible)]          TimeCreated,
            [GridColumn(typeof(DateTime), GridColumnType.Visible)]          TimeModified,
            [GridColumn(typeof(DateTime), GridColumnType.Hidden)]           TimeAccessed,
            [GridColumn(typeof(bool), GridColumnType.Hidden)]               Exists,
            Error,
            [GridColumn(typeof(int), GridColumnType.Hidden)]                ReparseTag,
            [GridColumn(GridColumnType.Hidden)]                             FileFormat,
            [GridColumn(GridColumnType.Hidden)]                             ContentsPart,
            [GridColumn(GridColumnType.Hidden)]                             FileHashMD5,
            [GridColumn(GridColumnType.Hidden)]                             FileHashSHA1,
            [GridColumn(GridColumnType.Hidden)]                             FileHashSHA256,
            [GridColumn(typeof(bool), GridColumnType.Hidden)]               IsProtectedOSFile,
            [GridColumn(GridColumnType.Hidden)]                             SigStatus,
            [GridColumn(typeof(bool), GridColumnType.Internal)]             HasPermissions,
            [GridColumn(typeof(bool), GridColumnType.Hidden)]               IsComplete,
            FileVersion,
            FileDescription,
            [GridColumn(GridColumnType.Hidden)]                             Comments,
            CompanyName,             
            [GridColumn(GridColumnType.Hidden)]                             ProductName,
            [GridColumn(GridColumnType.Hidden)]                             ProductVersion,
            [GridColumn(GridColumnType.Hidden)]                             XRefs
        }
        /// <summary>
        /// The wrapped record; it stays null only after the protected constructor, a case that
        /// TimeModified, IsLink and HasPermissions allow for.
        /// </summary>
        private IFsObject _item;
        /// <summary>
        /// Set only by the IFileInfo constructor, so for directories every version column returns
        /// an empty string.
        /// </summary>
        private IFileVersion _versioninfo;
        /// <summary>
        /// Also file-only; a non-empty value makes the item exportable and sends exports through
        /// the archive.
        /// </summary>
        private string _path_in_archive;

        public override int GetItemType()
        {
            // Passes no database, whereas the Icon column passes the caller's Db to GetFileType.
            return (int)GetFileType(null);
        }

        public override long UID
        {
            get { return _item.UID; }
        }

        public override DateTime TimeModified
        {
            get
            {
                // A missing record reports DateTime.MinValue, the same value SetFileTime treats as
                // no time recorded.
                return (_item != null) ? _item.TimeModified : DateTime.MinValue;
            }
        }

        /// <summary>
        /// Finds whether the items lie in more than one directory and narrows common_parent to the
        /// deepest folder they all share. An empty list returns false with an empty common parent.
        /// The first item seeds the parent from its own directory; each later path shortens the
        /// parent one level at a time until the path lies below it: it starts with the parent,
        /// compared ignoring case, followed by a separator.
        /// </summary>
        public static bool DoFilesSpanMultipleDirs(List<FileRegItemModel> items, out string common_parent)
        {
            // With no items there is nothing to compare, so the out value is set to an empty
            // string rather than null.
            if (items.Count == 0)
            {
                common_parent = "";
                return false;
            }

            bool single_dir = true;
            common_parent = null;
            foreach (FileRegItemModel item in items)
            {
                string f = item.FullPath;
                if (common_parent == null)
                {
                    // The first path only seeds the parent and is never compared, so a single item
                    // returns false with its own directory as the parent.
                    common_parent = LongPath.GetDirectory(f);
                    continue;
                }
                // StartsWith alone is not enough: with parent C:\a\b and path C:\a\bc\y.txt the
                // prefix matches, but the character at index 6 is 'c', not a separator, so the
                // parent is still shortened. A parent of "/" is accepted for any path that starts
                // with it. The loop also stops once the parent is empty or a lone backslash.
                while (common_parent.Length > 0 && common_parent != "\\" &&
                       !(f.StartsWith(common_parent, StringComparison.InvariantCultureIgnoreCase) &&
                         (common_parent == "/" || f.IndexOfAny(new[] { '\\', '/' }, common_parent.Length) == common_parent.Length)))
                {
                    // Any shortening means this path lies outside the directory seen so far.
                    single_dir = false;
                    common_parent = LongPath.GetDirectory(common_parent);
                }
            }
            // Paths that all share one directory never enter the loop, so single_dir stays true
            // and the result is false.
            return !single_dir;
        }

        public override Type AvailableColumnsEnum
        {
            get
            {
                return typeof(Columns);
            }
        }


        public FileDirItemModel(IFileInfo info)
        {
            // Version info and the archive path are read once here and reused by GetValue and the
            // export methods.
            _item = info;
            _versioninfo = info.Version;
            _path_in_archive = info.GetPathInArchive();
        }

        public FileDirItemModel(IDirectoryInfo info)
        {
            // Directories get no version info or archive path, so the file-only columns and
            // exports fall back to empty values or false.
            _item = info;
        }

        protected FileDirItemModel() { }

        internal static string TranslateAttributes(FileAttributes attrib)
        {
            // Letters are appended in this fixed order whatever the flag order, so
            // Hidden|ReadOnly|Archive gives "AHR". No attribute flags gives an empty string.
            StringBuilder sb = new StringBuilder();
            if (attrib.HasFlag(FileAttributes.Archive))
                sb.Append('A');
            if (attrib.HasFlag(FileAttributes.Compressed))
                sb.Append('C');
            if (attrib.HasFlag(FileAttributes.Directory))
                sb.Append('D');
            if (attrib.HasFlag(FileAttributes.Encrypted))
                sb.Append('E');
            if (attrib.HasFlag(FileAttributes.Hidden))
                sb.Append('H');
            if (attrib.HasFlag(FileAttributes.Normal))
                sb.Append('N');
            if (attrib.HasFlag(FileAttributes.NotContentIndexed))
                sb.Append('I');
            if (attrib.HasFlag(FileAttributes.Offline))
                sb.Append('O');
            if (attrib.HasFlag(FileAttributes.ReadOnly))
                sb.Append('R');
            if (attrib.HasFlag(FileAttributes.ReparsePoint))
                sb.Append('L');
            if (attrib.HasFlag(FileAttributes.SparseFile))
                sb.Append('P');
            if (attrib.HasFlag(FileAttributes.System))
                sb.Append('S');
            if (attrib.HasFlag(FileAttributes.Temporary))
                sb.Append('T');
            return sb.ToString();
        }

        /// <summary>
        /// Archived contents are reported as "All" without looking at ContentsPart. Values outside
        /// the three listed parts give an empty string.
        /// </summary>
        public static string TranslateContentsPart(IFileInfo info, string archive_path)
        {
            // A directory row passes null here, so its ContentsPart column is empty.
            if (info == null)
                return "";

            if (!String.IsNullOrEmpty(archive_path))
                return "All"; // We can't know at this point.

            ContentPart p = info.ContentsPart;
            // Each of the three listed parts returns its enum name, such as "Tail".
            switch (p)
            {
                case ContentPart.Tail:
                    return info.ContentsPart.ToString();
                case ContentPart.Beginning:
                    return info.ContentsPart.ToString();
                case ContentPart.Entirely:
                    return info.ContentsPart.ToString();
            }
            return "";
        }

        public static string TranslateFileFormat(IFsObject item)
        {
            // Directories are named before the file cast. Any other item that is not an IFileInfo
            // falls through to "Unknown".
            if (item is IDirectoryInfo)
                return "Directory";
            IFileInfo info = item as IFileInfo;
            if (info != null)
            {
                // Only these four formats are named; every other Format value gives "Unknown".
                switch (info.Format)
                {
                    case FormatType.Text:
                    case FormatType.Xml:
                    case FormatType.Binary:
                    case FormatType.Html:
                        return info.Format.ToString();
                }
            }
            return "Unknown";
        }

        private FileDirListModel.FileType GetFileType(Db db)
        {
            // A file that matches none of the cases below keeps the plain File type.
            FileDirListModel.FileType fmt = FileDirListModel.FileType.File;

            IDirectoryInfo dir = _item as IDirectoryInfo;
            if (dir != null)
            {
                if (dir.Exists)
                {
                    // An existing directory with no parent UID is shown as a drive, and any other
                    // existing directory as a plain folder.
                    if (dir.ParentUID == 0)
                        fmt = FileDirListModel.FileType.HardDrive;
                    else
                        fmt = FileDirListModel.FileType.Directory;
                }
                else
                {
                    fmt = FileDirListModel.FileType.MissingDirectory;
                }

                // Moves to the next FileType value, so an item with permissions gets an icon index
                // one higher than the same item without them.
                if (dir.HasPermissionsDb(db))
                    fmt++;
                return fmt;
            }

            // The cast is to the concrete Os.FileInfo, not IFileInfo, so other file
            // implementations stay File apart from the permissions step.
            Os.FileInfo info = _item as Os.FileInfo;
            if (info != null)
            {
                // The Format switch below runs after this check; it keeps ExeFile for a Binary
                // format and replaces it when the format is Html, Text or Xml.
                if (info.ExeFileType != ExecutableFileType.NotExecutable)
                    fmt = FileDirListModel.FileType.ExeFile;
                switch (info.Format)
                {
                    case FormatType.Binary:
                        // An executable with Binary format keeps ExeFile, and a non-executable
                        // binary becomes BinaryFile. Any format not listed leaves ExeFile or File
                        // as set above.
                        if (fmt != FileDirListModel.FileType.ExeFile)
                            fmt = FileDirListModel.FileType.BinaryFile;
                        break;
                    case FormatType.Html:
                        fmt = FileDirListModel.FileType.HtmlFile;
                        break;
                    case FormatType.Text:
                        fmt = FileDirListModel.FileType.TextFile;
                        break;
                    case FormatType.Xml:
                        fmt = FileDirListModel.FileType.XmlFile;
                        break;
                }

                // An Os.FileInfo gets the same one-step increment when it has permissions. Any
                // other file returns plain File untouched.
                if (info.HasPermissionsDb(db))
                    fmt++;
            }
            return fmt;
        }

        private static string TranslateSigStatus(IFileInfo file)
        {
            if (file == null)
                return "";
            SigStatusType s = file.SigStatus;
            // Only Valid and Invalid produce a text id; every other status shows as an empty
            // string.
            switch (s)
            {
                case SigStatusType.Valid:
                case SigStatusType.Invalid:
                    // The result is a text id, such as "SigStatus_Valid_LT".
                    return "SigStatus_" + file.SigStatus.ToString() + "_LT";
            }
            return "";
        }

        public override object GetValue(int index, Db db = null)
        {
            // The index is cast without range checking, so a value outside Columns matches no case
            // and reaches the null at the end.
            Columns col = (Columns)index;
            IFileInfo file = _item as IFileInfo;
            IDirectoryInfo dir = _item as IDirectoryInfo;

            switch (col)
            {
                case Columns.Attributes:
                    return TranslateAttributes(_item.Attributes);
                case Columns.Comments:
                    // The version columns give an empty string both when version info is absent
                    // and when the field itself is null.
                    return (_versioninfo != null) ? _versioninfo.Comments ?? "" : "";
                case Columns.CompanyName:
                    return (_versioninfo != null) ? _versioninfo.CompanyName ?? "" : "";
                case Columns.ContentsPart:
                    return TranslateContentsPart(file, _path_in_archive);
                case Columns.Error:
                    // The stored error code is shown as a WinError translated for display.
                    return ((WinError)_item.Error).TranslateForDisplay();
                case Columns.Exists:
                    return _item.Exists;
                case Columns.FileDescription:
                    return (_versioninfo != null) ? _versioninfo.FileDescription ?? "" : "";
                case Columns.FileFormat:
                    return TranslateFileFormat(_item);
                case Columns.FileHashMD5:
                    return (file != null) ? file.MD5 ?? "" : "";
                case Columns.FileHashSHA1:
                    return (file != null) ? file.SHA1 ?? "" : "";
                case Columns.FileHashSHA256:
                    return (file != null) ? file.SHA256 ?? "" : "";
                case Columns.Filename:
                    {
                        string n = _item.Name ?? "";
                        // The sort key carries a "d" or "f" prefix so a sort on the key keeps
                        // directories and files apart, while the displayed text stays the bare
                        // name. A folder "src" has key "dsrc" and shows "src".
                        return new SortingString<string>((dir != null ? "d" : "f") + n, n);
                    }
                case Columns.FileSize:
                    {
                        // Directories report size 0. The unsigned size is cast to long for both
                        // the sort key and the text from SdConvert.FormatSize.
                        ulong n = (file == null) ? 0 : file.Size;
                        return new SortingString<long>((long)n, SdConvert.FormatSize((long)n));
                    }
                case Columns.FileSizeInBytes:
                    {
                        ulong n = (file == null) ? 0 : file.Size;
                        return (long)n;
                    }
                case Columns.FileVersion:
                    return (_versioninfo != null) ? _versioninfo.Version ?? "" : "";
                case Columns.HasPermissions:
                    // This column asks the database-aware check, whereas the HasPermissions
                    // property reads the item's own flag.
                    return _item.HasPermissionsDb(db);
                case Columns.Icon:
                    // Gives the same value as GetItemType except that the Db is passed to the
                    // permission check.
                    return (int)GetFileType(db);
                case Columns.IsComplete:
                    return dir != null && dir.IsComplete;
                case Columns.IsProtectedOSFile:
                    return file != null && file.IsProtected;
                case Columns.ParentPath:
                    // The directory is taken from the native path; a null result shows as an empty
                    // string.
                    return LongPath.GetDirectory(_item.NativePath) ?? "";
                case Columns.Permissions:
                    // Uses the base class text, which is built once and cached on first request.
                    return GetPermissions();
                case Columns.ProductName:
                    return (_versioninfo != null) ? _versioninfo.ProductName ?? "" : "";
                case Columns.ProductVersion:
                    return (_versioninfo != null) ? _versioninfo.ProductVersion ?? "" : "";
                case Columns.ReparseTag:
                    return (int)_item.ReparseTag;
                case Columns.XRefs:
                    return XRefs;
                case Columns.ShortFilename:
                    // Falls back to the long name when no short name was recorded.
                    return _item.ShortName ?? _item.Name ?? "";
                case Columns.SigStatus:
                    return TranslateSigStatus(file);
                case Columns.TimeAccessed:
                    return _item.TimeAccessed;
                case Columns.TimeCreated:
                    return _item.TimeCreated;
                case Columns.TimeModified:
                    return _item.TimeModified;
                case Columns.UID:
                    return _item.UID;

            }
            // Every Columns member has a case above, so null here means the index was outside the
            // enum.
            return null;
        }

        public override bool IsDescendable
        {
            get
            {
                // Only directories can be opened as a child listing.
                return _item is IDirectoryInfo;
            }
        }

        public override bool IsViewableFile
        {
            get
            {
                // Viewing has exactly the same precondition as exporting.
                return IsExportable;
            }
        }

        public override bool IsExportable
        {
            get
            {
                if (IsDescendable)
                    return false;
                // A file can be exported if its contents were stored in the database or it has a
                // path inside the archive.
                return (_item as IFileInfo).AreContentsCollectedInDatabase || !String.IsNullOrEmpty(_path_in_archive);
            }
        }

        public override bool IsEncrypted
        {
            get
            {
                // Directories and other non-file items count as not encrypted.
                return (_item as IFileInfo)?.IsEncrypted ?? false;
            }
        }

        public override string ItemName
        {
            get { return _item.Name; }
        }

        public override string FullPath
        {
            get { return _item.NativePath; }
        }


        // Returns true if the item is a symbolic link or a mount point (junction):
        public override bool IsLink
        {
            get
            {
                // A null item is treated as tag 0. Only the two tags below count as links, and any
                // other tag gives false.
                uint tag = _item == null ? 0 : _item.ReparseTag;
                if (tag == 0xA000000Cu ||
                    tag == 0xA0000003u)
                    return true;
                return false; // And Still Here? Must not be a link.
            }
        }

        virtual public bool ViewFile(string viewpath)
        {
            // Non-exportable items and directories are refused before any UI is created.
            if (!IsViewableFile)
                return false;

            IFileInfo finfo = _item as IFileInfo;
            if (finfo == null)
                return false;

            try
            {
                DataViewerTab dataviewtab = DataViewerTab.Instance;

                // Create a view
                TextEditorView ctrl;
                // The view is built and its UI created first, and it joins the viewer tab only
                // after PreloadFile succeeds.
                ctrl = new TextEditorView(this, finfo.Name, viewpath);
                ctrl.LoadData(false);
                ctrl.CreateUI();

                // Attempt to load file
                TextEditor.LoadFileResult result = ctrl.PreloadFile();
                // No tab is added for any failed load.
                if (result != TextEditor.LoadFileResult.Ok)
                {
                    if (result == TextEditor.LoadFileResult.FileTooLarge)
                    {
                        // A file too large for the viewer is offered to an external application,
                        // and true is returned whichever answer the user gives.
                        AskToOpenFileInExternalApp();
                        
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

                // Open window
                DockingTabItem tab = dataviewtab.Add(ctrl, viewpath);
                tab.TabName = finfo.Name;
                return true;
                                       
                
            }
            catch (System.Exception ex)
            {
                // Any exception during building or loading is shown to the user and reported as a
                // failed view.
                ex.ReportToUser("View file exception:");
                return false;
            }
        }

        protected void AskToOpenFileInExternalApp()
        {
            // Only a Yes answer triggers OpenExternal, and its result is not passed back.
            if (Alvovio.Diag.Ui.SdMessageBox.Show("The selected item is too large to view here.\nWould you like to open it in an external application?", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                this.OpenExternal();
            }
        }

        virtual public bool OpenExternal()
        {
            if (!IsExportable)
                return false;

            // The copy goes to the application's private temp folder under the item's name,
            // numbered if needed; an existing "a.txt" leads to "a (1).txt".
            string placepath = ResolveConflict(Path.Combine(App.Current.PrivateTempDir, ItemName), true);
            // Conflict resolution is off here because placepath was already made free just above.
            if (!ExportToFile(placepath, false, new Transform[0]))
                return false;

            try
            {
                // A copy detected as executable is not opened, and the same failure message as any
                // other error is shown.
                if (FileInfoCollector.GetExecutableFileType(placepath, false) != ExecutableFileType.NotExecutable)
                {
                    Alvovio.Diag.Ui.SdMessageBox.Show("Failed to open file.");
                    return false;
                }

                // The result of opening the copy with its associated application becomes the
                // method's result.
                return Process.OpenWith(placepath);
            }
            catch
            {
                Alvovio.Diag.Ui.SdMessageBox.Show("Failed to open file.");
                return false;
            }
        }

        internal virtual bool ExportToFile(string destination_path, bool resolve_conflict, params Transform[] preferred_transforms)
        {
            // Without resolve_conflict an existing destination gives null, so nothing is
            // overwritten and false is returned.
            string dest = ResolveConflict(destination_path, resolve_conflict);
            if (dest == null)
                return false;

            IFileInfo finfo = _item as IFileInfo;
            // The archive is preferred whenever both the archive and an archive path exist, even
            // if contents are also in the database.
            if (App.Current.IsArchivePresent && !String.IsNullOrEmpty(_path_in_archive))
                return ExportToFile(_path_in_archive, dest, IsEncrypted, Globals.UserSdb.Current.Sdb.UserSdbKey);
            if (finfo != null && finfo.AreContentsCollectedInDatabase)
            {
                // An encrypted file adds Xrei after the caller's preferred transforms instead of
                // replacing them.
                if (IsEncrypted)
                    preferred_transforms = preferred_transforms.Concat(new Transform[]{Transform.Xrei}).ToArray();
                return ExportToFile(finfo, dest, preferred_transforms);
            }
            // A directory, or a file with neither archive path nor stored contents, cannot be
            // exported.
            return false;
        }

        protected string ResolveConflict(string destination_path, bool resolve_conflict)
        {
            int i = 0;
            string dbl_ext = LongPath.GetFileExtension(destination_path);
            // basepath is the destination minus the extension that GetFileExtension reports, so
            // numbers go before that extension.
            string basepath = destination_path.Substring(0, destination_path.Length - dbl_ext.Length);
            string dest = destination_path;
            // Counts up from 1 until no file of that name exists. A free path is returned
            // unchanged; File.Exists ignores directories of the same name.
            while (File.Exists(dest))
            {
                if (!resolve_conflict)
                    return null;
                ++i;
                dest = basepath + " (" + i.ToString() + ")" + dbl_ext;
            }
            return dest;
        }

        internal static bool ExportToFile(string path_in_archive, string destination_path, bool isEncrypted, UserSdbKey userSdbKey)
        {
            if (!App.Current.IsArchivePresent)
                return false;

            try
            {
                IArchive archive = App.Current.OpenFiles7z();
                // A failed extraction is shown to the user with the destination path before
                // returning false.
                if (!archive.ExtractFile(path_in_archive, destination_path, null))
                {
                    Alvovio.Diag.Ui.SdMessageBox.Show("Unable to create file \"" + destination_path + "\"");
                    return false;
                }
                // Unencrypted content is complete as extracted.
                if (!isEncrypted)
                    return true;
                // A non-null but invalid key leaves the extracted file encrypted and still reports
                // success. A null key goes on to Decrypt.
                if ((userSdbKey != null) && (!userSdbKey.IsValid))
                    return true;
                // The extracted file is read as text, decrypted with the user key and written back
                // over itself as UTF-8.
                string text = UserSdbEncryption.Decrypt(File.ReadAllText(destination_path), userSdbKey);
                File.WriteAllText(destination_path, text, Encoding.UTF8);
                return true;
            }
            catch (System.Exception ex)
            {
                ex.ReportToUser();
                return false;
            }
        }

        private delegate void SetFileTimestamp(string path, DateTime timestamp);
        private static void SetFileTime(SetFileTimestamp fn, string path, DateTime timestamp)
        {
            try
            {
                // DateTime.MinValue marks a time that was not recorded, so it is skipped. Errors
                // are swallowed so a timestamp failure never fails the export.
                if (timestamp != DateTime.MinValue)
                    fn(path, timestamp);
            }
            catch { }
        }

        internal static bool ExportToFile(IFileInfo fileinfo, string destination_path, params Transform[] preferred_transforms)
        {
            // get the data
            try
            {
                // open db and get file info and data
                using (Db sdb = App.Current.Sdb.OpenDb())
                {
                    Transform? transform;
                    // Asks for the stored data in Text format, trying the preferred transforms.
                    Blob blob = TextFileCollector.GetFileData(sdb, fileinfo.UID, out transform, FormatType.Text, preferred_transforms);

                    // Stored bytes are decrypted only when the blob is encrypted and a valid
                    // decryption key exists; otherwise they are written exactly as stored.
                    if (blob.IsEncrypted && DecryptKeys.IsDecryptionKeyValid)
                        blob.data = UserSdbEncryption.DecryptAsBytes(blob.data, Globals.UserSdb.Current.Sdb.UserSdbKey);

                    string destdir = LongPath.GetDirectory(destination_path);
                    // Creates any missing parent folders so File.Create below can open the
                    // destination.
                    if (!Directory.Exists(destdir))
                        Directory.CreateDirectory(destdir);

                    // write to file; Create truncates a file of the same name
                    using (FileStream fs = File.Create(destination_path))
                    {
                        fs.Write(blob.data, 0, blob.data.Length);
                    }

                    // Set timestamps to that of the file on the client
                    SetFileTime(File.SetCreationTimeUtc, destination_path, fileinfo.TimeCreated);
                    // These run after the stream is closed because writing the data updates the
                    // last-write time, which would overwrite a time set earlier. The stored times
                    // go through the UTC setters, so they are treated as UTC.
                    SetFileTime(File.SetLastWriteTimeUtc, destination_path, fileinfo.TimeModified);
                    SetFileTime(File.SetLastAccessTimeUtc, destination_path, fileinfo.TimeAccessed);

                    return true;
                }
            }
            catch (System.Exception ex)
            {
                // print any error messages
                ex.ReportToUser();
                // Any database, decryption or I/O failure is shown to the user and reported as
                // false; a partly written file may remain.
                return false;
            }
        }

        public string ExportToDir(string path_in_archive, string destination_dir, bool resolve_conflict, bool isEncrypted, UserSdbKey userSdbKey)
        {
            // The destination is the directory joined with the item name, numbered if needed; the
            // final path is returned so the caller knows where the file landed, or null on
            // failure.
            string destpath = ResolveConflict(LongPath.Combine(destination_dir, ItemName), resolve_conflict);
            if (destpath != null && ExportToFile(path_in_archive, destpath, isEncrypted, userSdbKey))
                return destpath;
            return null;
        }

        public override bool HasPermissions
        {
            get
            {
                return _item != null && _item.HasPermissions;
            }
        }

        public override void GetPermissions(ICollection<string> out_permissions)
        {
            // Items without permissions add nothing. Any exception below is swallowed, keeping
            // whatever entries were already added.
            if (_item.HasPermissions)
            {
                try
                {
                    using (Db mydb = App.Current.Sdb.OpenDb())
                    {
                        // Which permissions are read depends on the platform recorded in the
                        // user's data settings; any other platform adds nothing.
                        if (Globals.UserSdb.Current.Sdb.Settings.PlatformId == Globals.PlatformId.Windows)
                        {
                            SecurityDescriptor security = null;
                            // On Windows the descriptor is looked up by the item's UID in the file
                            // or directory table, and each permission string is added; no
                            // descriptor adds nothing.
                            if (_item is IFileInfo)
                                security = FileSecurityDescriptor.Lookup(mydb, _item.UID);
                            else if (_item is IDirectoryInfo)
                                security = DirectorySecurityDescriptor.Lookup(mydb, _item.UID);
                            if (security != null)
                                foreach (string p in security.GetPermissions())
                                    out_permissions.Add(p);
                        }
                        else if (Globals.UserSdb.Current.Sdb.Settings.PlatformId == Globals.PlatformId.Unix)
                        {
                            // On Unix the item is cast to IUnixFs and a single entry, its access
                            // permission as text, is added.
                            out_permissions.Add(((IUnixFs)_item).FileAccessPermission.ToString());
                        }
                    }
                }
                catch { }
            }

        }

    }

    [AttributeUsage(AttributeTargets.Field)]
    public class GridColumnAttribute : Attribute
    {
        /// <summary>
        /// The values used when a column carries no attribute: a visible string column.
        /// </summary>
        public static GridColumnAttribute Default = new GridColumnAttribute(typeof(string), GridColumnType.Visible);

        /// <summary>
        /// Visibility defaults to Visible when only the data type is given.
        /// </summary>
        public GridColumnAttribute(Type t, GridColumnType visibility = GridColumnType.Visible)
        {
            DataType = t;
            ColumnType = visibility;
        }

        public GridColumnAttribute(GridColumnType visibility)
            : this(typeof(string), visibility)
        {

        }

        public GridColumnType ColumnType
        {
            get;
            private set;
        }

        public Type DataType
        {
            get;
            private set;
        }
    }
}
