/*
 * Drives an export of tree items to CSV, optionally packing the results into a 7Zip archive in a
 * folder the user picks. The constructor runs the whole flow: it asks for a destination and, if
 * one was chosen, starts a BackgroundWorker. The worker runs each item through GetGridData and
 * WriteGridViewToCSV and stores a message that the completion handler shows. Directory, FileName
 * and _toZipFolder are instance state shared between the UI thread and the worker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Ui;

using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net4
{
    [Localize]
    public class GridBaseToFolder
    {
        public string Directory { get; set; }
        public String FileName { get; set; }
        public bool CanShowMenu { get; set; }

        private bool _toZipFolder;
        private BackgroundWorker _BackgroundWorker = new BackgroundWorker();    //Using SdWorker doesn't show BusyOverlay2 correctly.

        /// <summary>
        /// Starts the export inside the constructor, so creating an instance is the whole call; it
        /// returns while the worker may still be running.
        /// </summary>
        public GridBaseToFolder(List<ViewTreeItem> treeViewItems, bool toZip)
        {

            CanShowMenu = true;

            _toZipFolder = toZip;
            if(toZip)
                CallExportToZip(treeViewItems);
            else
                CallExportToFolder(treeViewItems);
        }

        private void CallExportToZip(List<ViewTreeItem> treeViewItems)
        {   
            // If the user cancels the folder browser, nothing is exported.
            BrowseClicked();
            if (string.IsNullOrEmpty(this.Directory))
                return;
            // Recreating the temp folder empties it, so the archive, which takes every file found
            // there, holds only this run's files.
            var dir = System.IO.Path.Combine(App.Current.PrivateTempDir, "ExtractedFiles");
            if (!System.IO.Directory.Exists(dir))
            {
                System.IO.Directory.CreateDirectory(dir);
            }
            else
            {
                System.IO.Directory.Delete(dir, true);
                System.IO.Directory.CreateDirectory(dir);
            }

            // Each instance calls only one of the two Call methods, once, so each handler is
            // attached once.
            _BackgroundWorker.DoWork += new DoWorkEventHandler(_BackgroundWorker_DoWork);
            _BackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_BackgroundWorker_RunWorkerCompleted);
            _BackgroundWorker.RunWorkerAsync(treeViewItems);
        }

        private void CallExportToFolder(List<ViewTreeItem> treeViewItems)
        {    
            BrowseClicked();
            if (string.IsNullOrEmpty(this.Directory))
                return;
            _BackgroundWorker.DoWork += new DoWorkEventHandler(_BackgroundWorker_DoWork);
            _BackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_BackgroundWorker_RunWorkerCompleted);
            _BackgroundWorker.RunWorkerAsync(treeViewItems);
        }

        private void _BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Result is null when the argument was not a list, because DoWork then leaves it
            // unset, and empty after an exception; both cases show the not-exported message.
            string result = e.Result as string;
            if (!string.IsNullOrEmpty(result))
                LtMessageBox.Show(result);
            else
                LtMessageBox.Show("Not Exported");
                
        }

        private void _BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            List<ViewTreeItem> treeViewItems = e.Argument as List<ViewTreeItem>;           
            if (treeViewItems != null)
            {
                try
                {
                    // One exception stops the remaining items and the archive step, and the whole
                    // run is reported as not exported.
                    foreach (var selectedItem in treeViewItems)
                    {
                        ExportToFolder(selectedItem);
                    }
                    if (_toZipFolder)
                    {
                        ExportToZipFile();
                    }
                    e.Result = "EXPORTNOTIFICATION_LT " + this.Directory; 
                }
                catch
                {
                    e.Result ="";                   
                }
            }
        }

        internal void ExportToFolder(ViewTreeItem treeViewItem)
        {
            // WriteGridViewToCSV reads FileName, so it must be set first; two items with the same
            // Name map to one file, and the later one overwrites it.
            this.FileName = treeViewItem.Name.ToString();
            WriteGridViewToCSV(GetGridData(treeViewItem));
        }

        private DataTable GetGridData(ViewTreeItem viewTreeItem)
        {
            try
            {
              return null;
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// A null table writes nothing and creates no file.
        /// </summary>
        private void WriteGridViewToCSV(DataTable _gridViewDataTable)
        {
            if (_gridViewDataTable != null)
            {
                string filePath = string.Empty;
                
                if (_toZipFolder)
                {
                    // For FileName Errors this gives PrivateTempDir\ExtractedFiles\Errors.csv in
                    // zip mode and Directory\Errors.csv otherwise.
                    filePath = System.IO.Path.Combine(App.Current.PrivateTempDir, "ExtractedFiles") + "\\" + FileName + ".csv";
                }
                else
                    filePath = this.Directory + "\\" + FileName + ".csv";

                // Append is false, so an existing file of the same name is truncated and rewritten
                // as UTF-8.
                using (StreamWriter writer = new StreamWriter(filePath, false, Encoding.UTF8))
                {
                    CSVWriter csvWriter = new CSVWriter(writer, true);

                    ICollection<string> gridRows = new List<string>();
                    ICollection<string> columnNames = new List<string>();
                    columnNames.Clear();

                    foreach (DataColumn item in _gridViewDataTable.Columns)
                    {
                        columnNames.Add(item.ColumnName);
                    }
                    csvWriter.WriteRow(columnNames.ToArray());
                    foreach (DataRow row in _gridViewDataTable.Rows)
                    {
                        // The list is reused across rows and cleared so each written row holds
                        // only that row's fields.
                        gridRows.Clear();
                        foreach (var item in row.ItemArray)
                        {
                            // DBNull cells turn into empty fields because DBNull.ToString returns
                            // an empty string.
                            gridRows.Add(item.ToString());
                        }
                        csvWriter.WriteRow(gridRows.ToArray());
                    }
                }
            }
        }

        private void ExportToZipFile()
        {
            var dir = System.IO.Path.Combine(App.Current.PrivateTempDir, "ExtractedFiles");
            var path = this.Directory + "\\ExtractedFiles.7Zip";
            St7z zipped = new St7z(path);
            var folderDir = new DirectoryInfo(dir);
            // Only top-level files of the temp folder are added; subfolders are not searched.
            var files = folderDir.EnumerateFiles().ToList();
            files.ForEach(f => zipped.AddFile(f.FullName));
        }

        internal void BrowseClicked()
        {
            // If no path comes back, Directory keeps its value, null for a new instance, so the
            // callers stop before starting the worker.
            string dir = SdFolderBrowserDialog.ShowDialog();

            if (!String.IsNullOrEmpty(dir))
            {
                this.Directory = dir;
                LtMessageBox.Show("ExportNotifyUser_LT");
            }
        }
    }
}
