/*
 * A Windows Forms dialog that writes one file's contents to disk and, in Application mode, opens
 * the written copy in a chosen editor. The constructor stores the mode, editor host, file id and
 * name, builds the controls, then Init adjusts them by mode: File mode needs a directory picked
 * before Export is enabled, while Application mode fixes the directory to the temp folder. On
 * Export the target path is built from the two text boxes, WriteFile writes either the stored
 * original contents or the editor's text, and any failure is reported and keeps the dialog open.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Transform = Alvovio.Diag.Tables.TextFileTransform.Transform;
using Alvovio.Help;
using FileInfo = Alvovio.Diag.Os.FileInfo;

namespace Alvovio.Diag.Ui.Net4
{
    public partial class TextEditorExport : Form
    {
        public enum ExportDestinationTypes
        {
            File,
            Application
        }
        /// <summary>
        /// Set once by the constructor and read by Init and the export handlers.
        /// </summary>
        ExportDestinationTypes _ExportType;
        TextEditorHost _EditControl;
        string _Filename;
        /// <summary>
        /// Id looked up through FileInfo.Lookup when the original-data format is chosen.
        /// </summary>
        long _FileID;

        public TextEditorExport(ExportDestinationTypes exportType, TextEditorHost editControl, long fileid, string filename)
        {
            _ExportType = exportType;
            _EditControl = editControl;
            _FileID = fileid;
            _Filename = filename;
            // Init must run after InitializeComponent because it changes controls that
            // InitializeComponent creates.
            InitializeComponent();
            Init();
        }

        void Init()
        {
            if (_ExportType == ExportDestinationTypes.File)
            {
                // The designer title is "Export to ", so this yields "Export to file"; Export
                // stays disabled until btnDirPick_Click gets a directory.
                Text += "file";
                ToAppGroupBox.Visible = false;
                btnExport.Enabled = false;
            }
            else if (_ExportType == ExportDestinationTypes.Application)
            {
                Text += "application";
                txtFilename.ReadOnly = true;
                txtDir.ReadOnly = true;
                // The temp folder becomes the target directory and both path boxes are read-only,
                // leaving only the format and editor to choose.
                txtDir.Text = Path.GetTempPath();
                btnDirPick.Visible = false;
            }

            txtFilename.Text = _Filename;

            // Only the original data and the editor's text can be written; the original data and
            // Notepad are chosen until the user picks others.
            btnFormat3.Visible = btnFormat4.Visible = btnFormat5.Visible = false;
            btnFormat1.Checked = true;
            btnApp1.Checked = true;
        }

        private void btnDirPick_Click(object sender, EventArgs e)
        {
            var val = SdFolderBrowserDialog.ShowDialog();
            // A null or empty result keeps the old directory and leaves Export as it was.
            if (string.IsNullOrEmpty(val) == false)
            {
                txtDir.Text = val;
                btnExport.Enabled = true;
            }
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            // Directory and name are joined, for example a temp folder plus "log.txt" gives that
            // folder's log.txt, and this one path goes to WriteFile and to the editor.
            var fn = Path.Combine(txtDir.Text, txtFilename.Text);
            try
            {
                WriteFile(fn);
            }
            catch (Exception ex)
            {
                ex.ReportToUser();
                return;
            }

            // The editor starts only after WriteFile returns. If WriteFile fails, its error is
            // shown, no application is launched and the form stays open.
            if (_ExportType == ExportDestinationTypes.Application)
            {
                OpenFileInApp(fn);
            }


            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void WriteFile(string file)
        {
            // Only the two visible formats are handled; with neither checked nothing is written
            // and no error is raised.
            if (btnFormat1.Checked)
            {
                WriteFileFromBlob(_FileID);
            }
            else if (btnFormat2.Checked)
            {
                WriteFileFromEditText(file);
            }
        }

        private void OpenFileInApp(string file)
        {
            // app stays empty if no editor is checked.
            string app = "";
            if (btnApp1.Checked)
                app = "notepad.exe";
            else if (btnApp2.Checked)
                app = "wordpad.exe";
            else if (btnApp3.Checked)
                app = "winword.exe";
            else if (btnApp4.Checked)
                app = "TextPad.exe";

            try
            {
                // The path is quoted so a name with spaces reaches the editor as one argument;
                // errors here are reported, but btnExport_Click still closes the dialog
                // afterwards.
                System.Diagnostics.Process.Start(app, "\"" + file + "\"");
            }
            catch (InvalidOperationException ioex)
            {
                ioex.ReportToUser("Invalid Operation error:", showCallStack: true);
            }
            catch (System.ComponentModel.Win32Exception wex)
            {
                wex.ReportToUser("Win32Exception error:", showCallStack: true);
            }
        }

        void WriteFileFromBlob(long fileid)
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                bool bReturn = false;
                // Rebuilt from the text boxes the same way btnExport_Click builds it.
                var file = Path.Combine(txtDir.Text, txtFilename.Text);

                Help.DC.IFileInfo fileInfo = FileInfo.Lookup(db, fileid);
                // Contents held in the database are used first; archived contents are used only
                // when the archive is present, passing the encryption flag and the user key.
                if (fileInfo.AreContentsCollectedInDatabase == true)
                {
                    bReturn = FileDirItemModel.ExportToFile(fileInfo, file, Transform.Original);
                }
                else if (fileInfo.AreContentsCollectedInArchive && App.Current.IsArchivePresent)
                {
                    bReturn = FileDirItemModel.ExportToFile(fileInfo.GetPathInArchive(), file, fileInfo.IsEncrypted, Help.Globals.UserSdb.Current.Sdb.UserSdbKey);
                }
                else
                {
                    // Both throws here reach btnExport_Click's catch, so the user sees the message
                    // and the dialog stays open.
                    throw new FileInfo.FileException("Invalid content");
                }

                if (bReturn == false)
                {
                    throw new FileInfo.FileException("Export failed");
                }
            }
        }

        void WriteFileFromEditText(string file)
        {
            // File.Create replaces any existing file at the path; the editor text is written as
            // UTF-8 bytes without a byte order mark.
            using (Stream outstream = System.IO.File.Create(file))
            {
                byte [] data = System.Text.Encoding.UTF8.GetBytes(_EditControl.Text);
                outstream.Write(data, 0, data.Length);
                outstream.Flush();
                outstream.Close();
            }
        }
    }
}
