/*
 * Shows one collected file in a tab as plain text, a hex dump, reformatted XML or HTML, and
 * exports either the shown text or the file itself. One of the Initialize overloads sets File,
 * fills the font list and builds the menus. When the view is created, OnLoadData calls
 * EditorChanged and then LoadFile, which calls PreloadFile to fill the _preloaded_* fields, either
 * from the database or from a copy exported out of the archive. LoadFile then builds the format
 * and encoding choices and calls DisplayFile. Changing SelectedFormat or SelectedEncoding decodes
 * the kept raw bytes again through ReloadFile, without reading the database. The _preloaded_*
 * fields are the state all these steps share, and the menu bindings read HasText and
 * HasSelectedText from them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Data;
using Microsoft.Win32;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Os;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;
using Transform = Alvovio.Diag.Tables.TextFileTransform.Transform;

using Alvovio.Help;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// View model for a TextEditor tab. Everything it shows comes from the _preloaded_* fields,
    /// which PreloadFile or PreloadFileFromFileSystem fill and ReloadFile derives again.
    /// </summary>
    public class TextEditorViewModel : SdvTabViewModel<TextEditor>
    {
        /// <summary>
        /// Set only by the view-row overload of Initialize. When it is null, DisplayFile binds the
        /// editor font to the font list; otherwise DisplayFile applies its family and size.
        /// </summary>
        private DisplayFont _DisplayFont;
        private bool      _FontSelectionEnabled;
        private bool      _FontSizeColorEnabled;
        private string    _SelectedText;

        /// <summary>
        /// Undecoded bytes, kept so ReloadFile and the formatted XML view can decode them again in
        /// another encoding. Set to null when the text is too large or loading fails.
        /// </summary>
        private byte[]                  _preloaded_raw;
        /// <summary>
        /// Bytes given to the HTML view. When there is no HTML rendition, this falls back to
        /// _preloaded_raw or to a UTF-8 message.
        /// </summary>
        private byte[]                  _preloaded_html;
        /// <summary>
        /// Encoding detected for _preloaded_raw. Binary makes SetAvailableFormats add and select
        /// the hex dump format.
        /// </summary>
        private Blob.EncodingType       _preloaded_encoding;
        /// <summary>
        /// Text for every format except HTML. Null means not loaded yet: LoadFile calls PreloadFile
        /// only while it is null, and the error paths of both preload methods set it to an empty
        /// string.
        /// </summary>
        private string                  _preloaded_text;
        /// <summary>
        /// Set when the file's Format has the Html flag. It decides whether an HTML rendition is
        /// fetched, whether PreloadFile skips the 1 M character limit, and whether HTML is offered
        /// as a format.
        /// </summary>
        private bool                    _preloaded_format_html;
        /// <summary>
        /// Tells the view whether encrypted content could be decrypted; PreloadFile sets its State.
        /// </summary>
        private EncryptedData           _EncryptedData = new EncryptedData();

        private CharEncoding    _SelectedEncoding;
        private DocFormat       _SelectedFormat;

        public EncryptedData EncryptedData { get { return _EncryptedData; } }

        public TextEditorViewModel(TextEditor ed, SdvTabView view): base(ed, view)
        {
        }
    

        /// <summary>
        /// Holds the view and export menus that Initialize fills.
        /// </summary>
        ViewSpecificMenuItems _ViewSpecificMenuItems = new ViewSpecificMenuItems();
        ObservableCollection<FontFamily> _FontFamilies = new ObservableCollection<FontFamily>();

        /// <summary>
        /// Resolves File from the view row, which can give null; with no File, the two view menu
        /// items below are not added.
        /// </summary>
        internal void Initialize(ViewTreeItem viewTreeItem)
        {
            File = GetFileFromViewtbl(viewTreeItem, out _DisplayFont);

            Initialize();
        }

        /// <summary>
        /// The collected file the view row names (its TextFileSerialize), or null when there is no
        /// view row, as for a file of the archive explorer. The collector's views name no font.
        /// </summary>
        FileDirItemModel GetFileFromViewtbl(ViewTreeItem viewTreeItem, out DisplayFont display_font)
        {
            display_font = null;
            // Only a TextFileSerialize view object yields a file. A null item or any other view
            // type gives null.
            var view = viewTreeItem == null ? null : viewTreeItem.GetViewObject() as TextFileSerialize;
            if (view == null)
                return null;

            // The database is opened only for this lookup and is disposed after the model is built
            // from the file info.
            using (Db db = App.Current.Sdb.OpenDb())
            {
                IFileInfo fi = Alvovio.Diag.Os.FileInfo.Lookup(db, view.FileUID);
                return fi == null ? null : new FileDirItemModel(fi);
            }
        }

        /// <summary>
        /// Used when the caller already has the file model. _DisplayFont stays null, so the editor
        /// font follows the font list.
        /// </summary>
        internal void Initialize(FileDirItemModel file)
        {
            this.File = file;
            Initialize();
        }

        /// <summary>
        /// File must be set before this runs, because ExportType and the view menu items both
        /// depend on it.
        /// </summary>
        internal void Initialize()
        {
            // WinForms font enumeration is turned into WPF FontFamily objects by name; a name
            // whose conversion throws is skipped.
            foreach (System.Drawing.FontFamily f in System.Drawing.FontFamily.Families)
            {
                try
                {
                    _FontFamilies.Add(new FontFamily(f.Name));
                }
                catch
                {
                    continue;
                }
            }
            
            // Sorted by display name so the font list is alphabetical.
            _FontFamilies.Sort((a, b) => { return a.ToString().CompareTo(b.ToString()); });

            // ExportType is read once here, so the export menu reflects whether the file was
            // exportable at initialization.
            CreateExportMenus(ExportType, ViewSpecificMenuItems.ExportMenuItems);

            if (File != null)
            {
                // Both handlers read File.ItemName, so these items are added only when a file is
                // set.
                ViewSpecificMenuItems.ViewMenuItems.Add(new SdMenuItem("ExportToFile_LT", () => LT_To_File_Click(this, null)));
                ViewSpecificMenuItems.ViewMenuItems.Add(new SdMenuItem("ExportToApplication_LT", () => LT_To_Application_Click(this, null)));
            }
        }

        public Alvovio.Diag.Ui.Net4.FileDirItemModel File { get; set; }
        /// <summary>
        /// 0 when there is no file.
        /// </summary>
        public long FileId { get { return File == null ? 0 : File.UID; } }


        public ObservableCollection<FontFamily> FontFamilies { get { return _FontFamilies;        } }

        public bool FontSelectionEnabled
        {
            get{ return _FontSelectionEnabled; }
            set{ _FontSelectionEnabled = value; OnPropertyChanged("FontSelectionEnabled");}
        }

        public bool FontSizeColorEnabled
        {
            get{ return _FontSizeColorEnabled; }
            set{ _FontSizeColorEnabled = value; OnPropertyChanged("FontSizeColorEnabled");}
        }

        /// <summary>
        /// Loading is routed through EditorChanged so the first load and later reloads take the
        /// same path.
        /// </summary>
        protected override void OnLoadData()
        {
            EditorChanged();
        }

        #region UI Event handlers

        protected override void OnViewCreated()
        {
            LoadData();
            
        }

        /// <summary>
        /// Releases the browser control that DisplayFile uses for HTML.
        /// </summary>
        protected override void OnClosed()
        {
            View.DisposeWebBrowser();
        }

        /// <summary>
        /// LoadFile calls PreloadFile only while _preloaded_text is null. After the first load,
        /// this call only rebuilds the format and encoding lists and displays again.
        /// </summary>
        internal void EditorChanged()
        {
            LoadFile();
        }

        /// <summary>
        /// The dialog receives the edit control, FileId and item name, and is disposed once the
        /// modal dialog closes.
        /// </summary>
        void LT_To_File_Click(object sender, RoutedEventArgs e)
        {
            using(TextEditorExport dlg = new TextEditorExport(TextEditorExport.ExportDestinationTypes.File, View.EditControl, FileId, File.ItemName))
            {
                dlg.ShowDialog();
            }
        }

        void LT_To_Application_Click(object sender, RoutedEventArgs e)
        {
            using (TextEditorExport dlg = new TextEditorExport(TextEditorExport.ExportDestinationTypes.Application, View.EditControl, FileId, File.ItemName))
            {
                dlg.ShowDialog();
            }
        }

        #endregion

        #region export

        [Localize]
        public ViewSpecificMenuItems ViewSpecificMenuItems { get { return _ViewSpecificMenuItems; } }
        public SaveFormat DefaultExportFormat               { get { return null; } }

        public bool ExportTo(string filename, System.ComponentModel.BackgroundWorker bw)
        {
            return false;
        }

        /// <summary>
        /// Routes each export option to its method; any other option does nothing.
        /// ExportText(false) writes only the selection, and ExportText(true) writes the whole text.
        /// </summary>
        public void Export(ExportableViewOptions which)
        {
            switch(which)
            {
            case ExportableViewOptions.ExportItems:
                ExportItem();
                return;

            case ExportableViewOptions.ExportItemToApp:
                OpenExternal();
                return;

            case ExportableViewOptions.ExportText:
                ExportText(false);
                return;

            case ExportableViewOptions.ExportAllText:
                ExportText(true);
                return;
            }

        }
        #endregion

        #region CreateExportMenus
        /// <summary>
        /// After the base builds the items, the enabled state of the two text exports is bound to
        /// HasSelectedText and HasText on this object. Those properties must therefore raise change
        /// notifications, which the preload methods and DisplayFile do.
        /// </summary>
        protected override void CreateExportMenus(ExportableViewOptions options, ObservableCollection<ExportMenuItem> menu_items)
        {
            base.CreateExportMenus(options, menu_items);

            foreach (ExportMenuItem item in menu_items)
            {
                switch (item.ExportType)
                {
                case ExportableViewOptions.ExportText:
                    BindingOperations.SetBinding(item, SdMenuItem.IsEnabledProperty, new Binding("HasSelectedText") {  Source = this});
                    break;

                case ExportableViewOptions.ExportAllText:
                    BindingOperations.SetBinding(item, SdMenuItem.IsEnabledProperty, new Binding("HasText") {  Source = this});
                    break;
                }
            }
        }
        #endregion // CreateExportMenus

        /// <summary>
        /// The two text exports are always offered; exporting the file or opening it in an
        /// application only when File exists and is exportable. Example: with File null this gives
        /// ExportText | ExportAllText.
        /// </summary>
        ExportableViewOptions ExportType
        {
            get
            {
                ExportableViewOptions options = ExportableViewOptions.ExportText | ExportableViewOptions.ExportAllText;

                if (File != null && File.IsExportable)
                    options |= ExportableViewOptions.ExportItemToApp | ExportableViewOptions.ExportItems;

                return options;
            }
        }

        /// <summary>
        /// Null and empty text both give false.
        /// </summary>
        public bool HasText
        {
            get
            {
                return (_preloaded_text ?? "").Length > 0;
            }
        }

        /// <summary>
        /// False while the edit control is hidden behind the HTML view, so exporting a selection is
        /// disabled there.
        /// </summary>
        [DependsOn("SelectedText")]
        public bool HasSelectedText
        {
            get
            {
                return View.EditControl.Visibility == Visibility.Visible && (SelectedText ?? "").Length > 0;
            }
        }

        public string SelectedText
        {
            get { return _SelectedText; }
            set { _SelectedText = value; OnPropertyChanged("SelectedText"); }
        }


        /// <summary>
        /// Gets the file either as a copy exported from the archive to PrivateTempDir, which
        /// PreloadFileFromFileSystem reads and deletes, or as blobs from TextFileCollector. It
        /// returns Ok, Error or FileTooLarge, and the finally block raises HasText on every exit.
        /// </summary>
        public TextEditor.LoadFileResult PreloadFile()
        {
            try
            {
                _preloaded_text = "";
                _preloaded_format_html = false;

                // The using covers the inner try. Any exception in it, such as a failed lookup, is
                // caught, and the method then returns Error with cleared fields.
                using(Db db = App.Current.Sdb.OpenDb())
                try
                {
                    IFileInfo fi = Alvovio.Diag.Os.FileInfo.Lookup(db, FileId);

                    if (fi.Format.HasFlag(FormatType.Html))
                        _preloaded_format_html = true;

                    if(App.Current.IsArchivePresent && fi.AreContentsCollectedInArchive) // file is collected
                    {
                        // Archive files only set the encryption state here. The export call gets
                        // the key and decrypts the copy when the file is encrypted.
                        if(fi.IsEncrypted)
                        {
                            // A disabled EncryptedData wins over key validity. Otherwise the state
                            // is IsAccessible only when the decryption key is valid.
                            bool valid = DecryptKeys.IsDecryptionKeyValid;

                            if (EncryptedData.IsDisabled)
                                EncryptedData.State = EncryptedData.StateType.IsDisabled;
                            else
                                EncryptedData.State = valid ?  EncryptedData.StateType.IsAccessible : EncryptedData.StateType.IsNotAccessible;
                        }
                        else
                            EncryptedData.State = EncryptedData.StateType.NotEncrypted;

                        // The copy is written under PrivateTempDir with name conflicts resolved,
                        // which matches the path check in PreloadFileFromFileSystem.
                        string path = new FileDirItemModel(fi).ExportToDir(fi.GetPathInArchive(), App.Current.PrivateTempDir,  resolve_conflict:true, isEncrypted:fi.IsEncrypted, userSdbKey:Alvovio.Help.Globals.UserSdb.Current.Sdb.UserSdbKey);

                        return PreloadFileFromFileSystem(path, delete_file:true);
                    }

                    // Captured here because _preloaded_format_html must decide after the text is
                    // loaded whether to fetch the HTML rendition.
                    bool need_html = _preloaded_format_html;

                    Tables.TextFileTransform.Transform? may_be_encrypted;

                    // Asks for the Text rendition with the listed transforms. may_be_encrypted is
                    // then used below to tell a missing blob that should report a failure apart
                    // from one that simply has no data.
                    Blob blob = TextFileCollector.GetFileData(db, FileId, out may_be_encrypted, FormatType.Text, new []{Transform.MalwareSanitization, Transform.StraightCopy, Transform.ReplaceNuls});

                    // A null blob leaves the text null, which ends in Error below. If
                    // may_be_encrypted has a value, the message becomes the text instead and
                    // loading goes on.
                    if(blob == null)
                    {
                        _preloaded_text = null;

                        if(may_be_encrypted.HasValue)
                            _preloaded_text = "This file could not be decrypted";

                    }
                    else switch(blob.Encoding)
                    {
                    // Binary data keeps its raw bytes and is shown as a hex dump. The Binary
                    // encoding makes SetAvailableFormats select the hex dump format.
                    case Blob.EncodingType.Binary:
                        _preloaded_raw  = blob.data;
                        _preloaded_encoding = Blob.EncodingType.Binary;
                        _preloaded_text = CreateHexDump(blob.data);
                        break;
                    default:
                        // Encrypted text is decrypted in place before the raw bytes and text are
                        // taken. Without a valid key, the method returns Ok at once with the
                        // blob's ToString as the text, skipping the HTML fetch and the size limit.
                        if(blob.IsEncrypted)
                        {
                            if(DecryptKeys.IsDecryptionKeyValid)
                            {
                                blob.data = UserSdbEncryption.DecryptAsBytes(blob.data, Alvovio.Help.Globals.UserSdb.Current.Sdb.UserSdbKey);
                                EncryptedData.State = EncryptedData.IsDisabled ? EncryptedData.StateType.IsDisabled : EncryptedData.StateType.IsAccessible;
                            }
                            else
                            {
                                EncryptedData.State = EncryptedData.StateType.IsNotAccessible;
                                _preloaded_text = blob.ToString();
                                return TextEditor.LoadFileResult.Ok;
                            }
                        }

                        _preloaded_raw  = blob.data;
                        _preloaded_encoding = blob.Encoding;
                        _preloaded_text = blob.ToString();
                        break;
                    }

                    // The HTML rendition is requested without ReplaceNuls, unlike the text
                    // request.
                    if(need_html)
                    {
                        blob = TextFileCollector.GetFileData(db, FileId, out may_be_encrypted, FormatType.Html, new []{Transform.MalwareSanitization, Transform.StraightCopy});

                        if(blob == null)
                        {
                            // With no HTML rendition, the raw text bytes are handed to the HTML
                            // view, unless may_be_encrypted has a value, in which case a message
                            // is shown instead.
                            _preloaded_html = _preloaded_raw;
                            if(may_be_encrypted.HasValue)
                            {
                                string msg = "This file could not be converted to HTML";
                                // The message is encoded as UTF-8, the encoding the HTML view uses.
                                _preloaded_html = Encoding.UTF8.GetBytes(msg);
                            }
                        }
                        else
                        {
                            // Same decryption rule as for the text. Without a valid key, only the
                            // state changes and the bytes are stored as fetched.
                            if(blob.IsEncrypted)
                            {
                                if(DecryptKeys.IsDecryptionKeyValid)
                                {
                                    blob.data = UserSdbEncryption.DecryptAsBytes(blob.data, Alvovio.Help.Globals.UserSdb.Current.Sdb.UserSdbKey);
                                    EncryptedData.State = EncryptedData.IsDisabled ? EncryptedData.StateType.IsDisabled : EncryptedData.StateType.IsAccessible;
                                }
                                else
                                    EncryptedData.State = EncryptedData.StateType.IsNotAccessible;
                            }
                            _preloaded_html     = blob.data;
                        }
                    }

                    // Reached when the text blob was missing with no may_be_encrypted value.
                    if(_preloaded_text == null)
                    {
                        _preloaded_text = ""; 
                        return TextEditor.LoadFileResult.Error;
                    }
                    
                    // Only files without HTML are limited. More than 1,048,576 characters gives
                    // FileTooLarge and drops the raw bytes; for example, a 2,000,000-character log
                    // is refused, while an HTML file of that size passes.
                    if(!_preloaded_format_html)
                    {
                        if(_preloaded_text.Length  > 1024*1024) // 1 MB
                        {
                            _preloaded_raw = null;
                            _preloaded_text = "";
                            return TextEditor.LoadFileResult.FileTooLarge;
                        }
                    }

                    return TextEditor.LoadFileResult.Ok;
                }
                catch(Exception)
                {
                }

                // Reached only after an exception was caught.
                _preloaded_raw = null;
                _preloaded_text = "";

                return TextEditor.LoadFileResult.Error;
            }
            finally
            {
                OnPropertyChanged("HasText");
            }
            
        }

        /// <summary>
        /// Only reads files under PrivateTempDir. Any other path, or none (as when the export to the
        /// temp dir failed), gives Error. The on-disk limit is 2 MB, and the decoded text limit is
        /// 1 M characters.
        /// </summary>
        public TextEditor.LoadFileResult PreloadFileFromFileSystem(string file_path, bool delete_file = false)
        {
            try
            {
                // Starts as null so that a path outside PrivateTempDir, or no path at all, falls
                // through to Error below.
                _preloaded_text = null;
                _preloaded_format_html = false;

                try
                {
                    // The trailing backslash stops a sibling folder whose name only begins with
                    // the temp dir name from matching. Example: with C:\T as the temp dir,
                    // C:\Tx\a.txt is rejected.
                    if(file_path != null && file_path.StartsWith(App.Current.PrivateTempDir+ "\\"))
                    {
                        // An oversize file is deleted, when asked, before anything is read.
                        if(new System.IO.FileInfo(file_path).Length > 2*1024*1024) // 2 MB
                        {
                            if(delete_file)
                                System.IO.File.Delete(file_path);
                            return TextEditor.LoadFileResult.FileTooLarge;
                        }

                        _preloaded_raw = System.IO.File.ReadAllBytes(file_path);
                        // The encoding is detected from the bytes, and Transcode turns Binary into
                        // a hex dump.
                        _preloaded_encoding = Blob.DetectEncoding(_preloaded_raw);
                        _preloaded_text = Transcode(_preloaded_raw, _preloaded_encoding);

                        if(delete_file)
                            System.IO.File.Delete(file_path);
                    }           
                
                    if(_preloaded_text == null)
                    {
                        _preloaded_raw = null;
                        _preloaded_text = "";
                        return TextEditor.LoadFileResult.Error;
                    }
                
                    // A hex dump line holds 32 bytes in about 145 characters, so binary files
                    // above roughly 231,000 bytes (about 7,230 lines) exceed this limit even
                    // though they pass the 2 MB check.
                    if(_preloaded_text.Length  > 1024*1024) // 1 MB
                    {
                        _preloaded_raw = null;
                        _preloaded_text = "";
                        return TextEditor.LoadFileResult.FileTooLarge;
                    }

                    return TextEditor.LoadFileResult.Ok;
                }
                catch
                {
                }

                _preloaded_raw = null;
                _preloaded_text = "";

                return TextEditor.LoadFileResult.Error;
            }
            finally
            {
                OnPropertyChanged("HasText");
            }
        }

        /// <summary>
        /// ANSI, Locale and UTF8Lossy are decoded with Encoding.Default, UTF8 with UTF-8, and UCS2
        /// as UTF-16 little endian. Binary and any other type give a hex dump, and null or empty
        /// input gives an empty string.
        /// </summary>
        private string Transcode(byte[] b, Blob.EncodingType encoding)
        {
            if(b == null || b.Length < 1)
                return "";

            switch(encoding)
            {
            case Blob.EncodingType.Binary:
                return CreateHexDump(b);

            case Blob.EncodingType.ANSI:
            case Blob.EncodingType.Locale:
            case Blob.EncodingType.UTF8Lossy:
                return Transcode(b, Encoding.Default); 

            case Blob.EncodingType.UTF8:      
                return Transcode(b, Encoding.UTF8);
                
            case Blob.EncodingType.UCS2:      
                return Transcode(b, Encoding.Unicode);
                
            default:                        
                return CreateHexDump(b);
            }
        }

        /// <summary>
        /// Any exception from decoding yields an empty string instead of reaching the caller.
        /// </summary>
        private string Transcode(byte[] b, Encoding encoding)
        {
            if(b == null || b.Length < 1)
                return "";

            try
            {
                return encoding.GetString(b);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Each output line covers 32 bytes: a hex offset, a colon, 32 two-digit hex bytes with "
        /// -" before byte 16, then the bytes as printable ASCII. Example: bytes 41 0A give "0000:
        /// 41 0A", padding, then "A.".
        /// </summary>
        private string CreateHexDump(byte[] bytes)
        {
            // The capacity is an estimate of about five characters per byte.
            StringBuilder     hex = new StringBuilder(bytes.Length*5);
            // The offset width grows with the total length, so every offset in one dump has the
            // same number of digits.
            int         lineNoBytes = 4;

            if(bytes.Length > 64*1024)
                lineNoBytes = 5; // 5 hex digits will be 0-FFFFF

            if(bytes.Length > 1024*1024)
                lineNoBytes = 6; // 6 hex digits will be 0-FFFFFF

            for(int i = 0; i < bytes.Length; i+= 32)
            {
                // Prints the offset from its most significant digit down, shifting 4 bits per
                // digit. Example: i = 0x1A0 with 4 digits gives "01A0".
                for(int j = lineNoBytes-1; j >= 0; j--)
                    hex.Append(ToHexDigit((i >> (j*4)) & 0xF));

                hex.Append(":   ");

                for(int j = 0; j < 32; j++)
                {
                    // Past the end, spaces of the same width are written (three per byte, plus two
                    // at byte 16 to match " -"), so the ASCII column of the last line stays
                    // aligned.
                    if(i+j >= bytes.Length)
                    {
                        if(j == 16)
                            hex.Append("  ");
                        hex.Append("   ");
                    }
                    else
                    {
                        if(j == 16)
                            hex.Append(" -");
                        hex.Append(' ');
                        hex.Append(ToHexDigit(bytes[i+j]>>4));
                        hex.Append(ToHexDigit(bytes[i+j]&15));
                    }
                }

                hex.Append("    ");

                for(int j = 0; j < 32; j++)
                {
                    if(i+j < bytes.Length)
                        hex.Append(CharFor(bytes[i+j]));
                }

                hex.Append(Environment.NewLine);
            }

            return hex.ToString();
        }

        /// <summary>
        /// 48 is '0', and 55 + 10 is 'A', so digits are uppercase; values outside 0 to 15 give '?'.
        /// </summary>
        private char ToHexDigit(int i)
        {
            if(i >= 0 && i < 10)
                return (char)(48 + i);
            else if (i < 16)
                return (char)(55 + i);
            else
                return '?';
        }

        /// <summary>
        /// Only printable ASCII (0x20 to 0x7E) is shown as itself; every other byte appears as '.'.
        /// </summary>
        private char CharFor(byte b)
        {
            if(b > 0x1f && b < 0x7f)
                return (char)b;
            else
                return '.';
        }


        /// <summary>
        /// When preloading fails or the file is too large, a message replaces the text so that the
        /// editor shows it. Formats are set before encodings, because SetAvailableEncodings() reads
        /// SelectedFormat.
        /// </summary>
        void LoadFile()
        {
            if(_preloaded_text == null)
            switch(PreloadFile())
            {
                case TextEditor.LoadFileResult.FileTooLarge:
                    _preloaded_text = "The file is too big to display here.\r\nPlease use view 'All Files and Registry\\Exportable Files' to export and view this file.";  // not localized
                    break;

                case TextEditor.LoadFileResult.Error:
                    _preloaded_text = "No data Available for this file.\r\nEither the file is not collected or there was some error in collecting data.";   // not localized
                    break;  
            }
            
            // For a file with HTML, the encoding list is fixed to UTF-8 whatever format was
            // selected. Otherwise the list follows the selected format.
            if(_preloaded_format_html)
            {
                SetAvailableFormats();  
                SetAvailableEncodings(Blob.EncodingType.UTF8);
            }
            else
            {
                SetAvailableFormats();
                SetAvailableEncodings();
            }

            DisplayFile();
        }

        /// <summary>
        /// Decodes the kept raw bytes again in the chosen format and encoding. When _preloaded_raw
        /// is null (error, too large, or not decryptable), the text stays as it was and is only
        /// redisplayed.
        /// </summary>
        void ReloadFile()
        {
            if(_preloaded_raw != null)
            {
                if(SelectedFormat != null)
                {
                    // The hex dump ignores the encoding; every other format decodes with
                    // SelectedEncoding.
                    if(SelectedFormat.Type == DocFormat.DocType.Binary)
                        _preloaded_text = Transcode(_preloaded_raw, Blob.EncodingType.Binary);
                    else if (SelectedEncoding != null)
                        _preloaded_text = Transcode(_preloaded_raw, SelectedEncoding.Encoding);
                }
                else if (SelectedEncoding != null)
                    _preloaded_text = Transcode(_preloaded_raw, SelectedEncoding.Encoding);
                
            }

            DisplayFile();
        }

        void DisplayFile()
        {
            // HTML is shown in the browser with the editor hidden; every other format goes into
            // the edit control.
            if(SelectedFormat != null && SelectedFormat.Type == DocFormat.DocType.Html)
            {
                // Without HTML bytes, nothing on screen is changed.
                if(_preloaded_html!= null)
                {
                    MemoryStream html = new MemoryStream(_preloaded_html);
                            
                    View.ShowHtml(html);
                    View.EditControl.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                string txt = _preloaded_text;
                
                // Reformatted XML decodes the raw bytes with the detected encoding, which is the
                // only encoding offered for that format.
                if(SelectedFormat != null && SelectedFormat.Type == DocFormat.DocType.FormattedXml)
                    txt = XmlFormatter.FormatXml(Transcode(_preloaded_raw, _preloaded_encoding));

                View.EditControl.Text = txt;
                // Cleared because the text was replaced; through DependsOn this also updates
                // HasSelectedText.
                SelectedText = "";

                // The hex dump uses a fixed-width font so its columns line up. Choosing the family
                // is disabled, but size and colour stay available.
                if(SelectedFormat != null && SelectedFormat.Type == DocFormat.DocType.Binary)
                {
                    FontSelectionEnabled = false;
                    FontSizeColorEnabled = true;

                    View.EditControl.FontFamily   = new FontFamily("Courier New");
                }
                else
                { 
                    FontSelectionEnabled = FontSizeColorEnabled = SelectedFormat == null || SelectedFormat.Type != DocFormat.DocType.Html;
                   
                    // Without a font from the view row, the editor's FontFamily is bound to the
                    // SelectedItem of the element named "fontlst", so picking a font there
                    // restyles the text. With one, its family is applied, and its size comes from
                    // GetSize called with 10.
                    if(_DisplayFont == null)
                        View.EditControl.SetBinding(
                            System.Windows.Forms.Integration.WindowsFormsHost.FontFamilyProperty,
                            new Binding("SelectedItem") {ElementName = "fontlst"});
                    else
                    { 
                        FontSelectionEnabled = FontSizeColorEnabled = true;
                        View.EditControl.FontFamily   = new FontFamily(_DisplayFont.GetFamily());
                        View.EditControl.FontSize     = _DisplayFont.GetSize(10);
                    }
                }

                // The HTML view is hidden before the editor is shown, so only one of them is
                // visible.
                View.HideHtml();
                View.EditControl.Visibility = Visibility.Visible;
            }
            // Raised because the editor's visibility, which HasSelectedText reads, may have
            // changed.
            OnPropertyChanged("HasSelectedText");
        }

        #region EditorEncoding

        /// <summary>
        /// Only these three encodings are ever offered. SetAvailableEncodings maps every other type
        /// to ANSI.
        /// </summary>
        private static readonly Dictionary<Blob.EncodingType, CharEncoding> _EncodingsMap = new Dictionary<Blob.EncodingType, CharEncoding>
        {
            {Blob.EncodingType.ANSI, new CharEncoding{Encoding = Encoding.Default, Name = "ANSI"}},
            {Blob.EncodingType.UTF8, new CharEncoding{Encoding = Encoding.UTF8, Name = "UTF-8"}},
            {Blob.EncodingType.UCS2, new CharEncoding{Encoding = Encoding.Unicode, Name = "UCS-2"}},
        };

        ObservableCollection<CharEncoding> _Encodings = new ObservableCollection<CharEncoding>();

        /// <summary>
        /// Equality and hash use Name alone, so two instances with the same name count as the same
        /// encoding.
        /// </summary>
        public class CharEncoding
        {
            public Encoding Encoding               { get; set; }
            public string   Name                   { get; set; }
            public override string ToString()      { return Name;         }
            public override bool Equals(object obj){ var a = obj as CharEncoding;  if(a == null) return false;  return this.Name.Equals(a.Name);         }
            public override int GetHashCode()      { return Name.GetHashCode();         }
            
        }

        public CharEncoding SelectedEncoding
        {
            get
            {
                return _SelectedEncoding;
            }
            set
            {
                // Only a non-null value whose Name differs from the current one triggers
                // ReloadFile. Example: picking UCS-2 while UTF-8 is selected decodes the raw bytes
                // again as UTF-16.
                if(value != null && (_SelectedEncoding == null || value.Name != _SelectedEncoding.Name))
                {
                    _SelectedEncoding = value;
                    ReloadFile();
                }

                _SelectedEncoding = value;
            }
        }

        public  ObservableCollection<CharEncoding> AvailableEncodings   { get { return _Encodings; } }
        public  bool HasEncodingChoice  { get { return _Encodings.Count > 1; } }

        /// <summary>
        /// Binary offers only ANSI, reformatted XML only the detected encoding, HTML only UTF-8,
        /// and plain text or no format all three. ANSI is passed first, so it becomes the
        /// selection.
        /// </summary>
        void SetAvailableEncodings()
        {
            if(SelectedFormat == null)
                SetAvailableEncodings(Blob.EncodingType.ANSI, Blob.EncodingType.UTF8, Blob.EncodingType.UCS2);
            else switch(SelectedFormat.Type)
            {
            case DocFormat.DocType.Binary:
                SetAvailableEncodings(Blob.EncodingType.ANSI);
                break;
            case DocFormat.DocType.FormattedXml:
                SetAvailableEncodings( _preloaded_encoding);
                break;
            case DocFormat.DocType.Html:
                SetAvailableEncodings(Blob.EncodingType.UTF8);
                break;

            default:
                SetAvailableEncodings(Blob.EncodingType.ANSI, Blob.EncodingType.UTF8, Blob.EncodingType.UCS2);
                break;
            }
        }

        /// <summary>
        /// UTF8Lossy is offered as UTF-8; every other type is returned unchanged.
        /// </summary>
        Blob.EncodingType GetPreferredEncoding(Blob.EncodingType encoding)
        {
            if(encoding == Blob.EncodingType.UTF8Lossy)
                return Blob.EncodingType.UTF8;

            return encoding;
        }

        /// <summary>
        /// Duplicates merge in the set, and types missing from the map collapse to ANSI.
        /// encodings[0] chooses the selection, so at least one type is needed, which every call
        /// here passes.
        /// </summary>
        void SetAvailableEncodings(params Blob.EncodingType[] encodings)
        {
            // Convert a list of preferred encodings to encodings we have to offer
            HashSet<Blob.EncodingType> easy_encodings = new HashSet<Blob.EncodingType>();

            foreach(Blob.EncodingType enc in encodings)
            {
                Blob.EncodingType my_enc = GetPreferredEncoding(enc);

                if(_EncodingsMap.ContainsKey(my_enc))
                    easy_encodings.Add(my_enc);
                else
                    easy_encodings.Add(Blob.EncodingType.ANSI);
            }
            
            _Encodings.Clear();

            foreach(Blob.EncodingType enc in easy_encodings)
                _Encodings.Add(_EncodingsMap[enc]);

            // Sorted by name, so the list reads ANSI, UCS-2, UTF-8.
            _Encodings.Sort((a, b) => { return a.Name.CompareTo(b.Name); });

            CharEncoding selected;

            // Example: reformatted XML whose detected encoding is Locale is not in the map, so
            // ANSI is both the only entry and the selection.
            if(!_EncodingsMap.TryGetValue(GetPreferredEncoding(encodings[0]), out selected))
                selected = _EncodingsMap[Blob.EncodingType.ANSI];

            // The backing field is set directly so that no ReloadFile runs here; callers display
            // afterwards.
            _SelectedEncoding = selected;
            OnPropertyChanged("SelectedEncoding");
            OnPropertyChanged("HasEncodingChoice");
        }

        #endregion

        ObservableCollection<DocFormat> _Formats = new ObservableCollection<DocFormat>();

        /// <summary>
        /// Has no Equals override; the SelectedFormat setter compares formats by Name.
        /// </summary>
        public class DocFormat
        {
            public enum DocType {Binary, PlainText, FormattedXml, Html};
            public DocType Type     { get; set; }
            public string  Name     { get; set; }

            public override string ToString()      { return Name;         }
        }
        
        public ObservableCollection<DocFormat>  AvailableFormats       { get { return _Formats; } }
        public DocFormat                        SelectedFormat
        {
            get
            {
                return _SelectedFormat;
            }
            set
            {
                // On a real change, the encoding list is rebuilt first so ReloadFile decodes with
                // an encoding that fits the new format. Example: switching to the hex dump limits
                // the list to ANSI and builds the dump again.
                if(value != null && (_SelectedFormat == null || value.Name != _SelectedFormat.Name))
                {
                    _SelectedFormat = value;

                    SetAvailableEncodings();

                    ReloadFile();
                }

                _SelectedFormat = value;
            }
        }

        public  bool HasFormatChoice        { get { return _Formats.Count > 1; } }

        /// <summary>
        /// Plain text is always offered. XML is added when the text starts with "&lt;?xml ", with
        /// or without a leading U+FEFF, and then either the hex dump or HTML. The last format added
        /// is selected.
        /// </summary>
        void SetAvailableFormats()
        {
            _Formats.Clear();
            DocFormat plain = new DocFormat {Name = "Plain text", Type  = DocFormat.DocType.PlainText};
            _Formats.Add(plain);
            _SelectedFormat = plain;

            if(_preloaded_text.StartsWith("<?xml ") || _preloaded_text.StartsWith("\xfeff<?xml "))
            {
                DocFormat xml = new DocFormat{Name = "Reformatted XML", Type  = DocFormat.DocType.FormattedXml};
                _Formats.Add(xml);
                _SelectedFormat = xml;
            }

            if(_preloaded_encoding == Blob.EncodingType.Binary)
            {
                DocFormat binary = new DocFormat {Name = "Binary (hex dump)", Type  = DocFormat.DocType.Binary};
                _Formats.Add(binary);
                _SelectedFormat = binary;

            }
            else if(_preloaded_format_html)
            {
                DocFormat html = new DocFormat {Name = "HTML", Type  = DocFormat.DocType.Html};
                _Formats.Add(html);
                _SelectedFormat = html;
            }

            // The backing field was set without ReloadFile, so bound controls are notified here.
            OnPropertyChanged("SelectedFormat");
            OnPropertyChanged("HasFormatChoice");
        }
        #region Export methods

        /// <summary>
        /// Writes either the whole text or the editor's selection as UTF-8. A file with HTML gets
        /// an .html filter for the whole-text export, but _preloaded_text is still what is written.
        /// </summary>
        void ExportText(bool entire_file)
        {
            var dlg = new SaveFileDialog
            {
                Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*",
            };

            if(entire_file && _preloaded_format_html)
                dlg.Filter = "HTML files (*.html)|*.html|All files (*.*)|*.*";


            dlg.OverwritePrompt = true;
            dlg.Title = "Export text...";


            if (dlg.ShowDialog() == true)
            {
                try
                {
                    // FileMode.Create truncates an existing file, after the dialog has asked about
                    // overwriting.
                    using (var stream = new StreamWriter(new FileStream(dlg.FileName, FileMode.Create), Encoding.UTF8)) // BOM
                    {
                        string output = entire_file ? _preloaded_text : View.EditControl.SelectedText;

                        if(output == null)
                            output = "";

                        stream.Write(output);

                    }
                }
               catch (Exception ex)
               {
                   // Errors while writing are reported to the user instead of being thrown out of
                   // the menu handler.
                   ex.ReportToUser();
               }
            }
                
        }


        /// <summary>
        /// Exports the file itself, with MalwareSanitization preferred, into a chosen folder under
        /// its ItemName. It refuses when a directory of that name exists and deletes an existing
        /// file only when the user answers Yes.
        /// </summary>
        void ExportItem()
        {
            if(File == null || !File.IsExportable)
                return;
             
            var filepath = SdFolderBrowserDialog.ShowDialog("Select the folder where you wish to export the file.", null);
            // The folder dialog was cancelled.
            if (string.IsNullOrEmpty(filepath)) return;

            string tgtPath = Path.Combine(filepath, File.ItemName);

            if(Directory.Exists(tgtPath))
            {
                SdMessageBox.Show("Cannot export the file because a directory with the same name already exists.");
                return;
            }

            if (System.IO.File.Exists(tgtPath))
            {
                var result = SdMessageBox.Show("The file \"" + tgtPath + "\" already exists.\nWould you like to overwrite it?", "", System.Windows.MessageBoxButton.YesNoCancel);

                switch (result)
                {
                    case System.Windows.MessageBoxResult.Cancel:
                        {
                            return;
                        }
                    case System.Windows.MessageBoxResult.No:
                        {
                            return;
                        }
                    case System.Windows.MessageBoxResult.Yes:
                        {
                            System.IO.File.Delete(tgtPath);
                            break;
                        }
                }
            }
                
            // resolve_conflict is false because any file at the target was already deleted or the
            // export was abandoned.
            File.ExportToFile(tgtPath, resolve_conflict:false, preferred_transforms:new [] {Transform.MalwareSanitization} );
        
        }

        /// <summary>
        /// The export menu offers the entry that leads here only when File was set and exportable
        /// at initialization.
        /// </summary>
        void OpenExternal()
        {
            File.OpenExternal();
        }
        #endregion // export methods
    }
}
