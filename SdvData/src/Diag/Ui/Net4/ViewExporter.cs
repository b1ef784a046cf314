using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.ComponentModel;
using System.Text;

using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Diag.Ui.Net4.Xlsx;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Help.UI;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// Runs one export job configured through the properties below. Set Items, ExportMethod,
    /// DestinationPath and BaseItem before calling Export; the parameterless constructor lets XAML
    /// create the exporter.
    /// </summary>
    class ViewExporter
    {
        /// <summary>
        /// Determines how the items are to be exported
        /// </summary>
        public enum ExportType
        {
            /// <summary>
            /// Exports a view to a file
            /// </summary>
            ToFile,
            /// <summary>
            /// Exports views to individual files in a folder
            /// </summary>
            ToFolder,
            /// <summary>
            /// Exports views to individual files in an archive
            /// </summary>
            ToArchive,
            /// <summary>
            /// Exports views as individual sheets of a workbook
            /// </summary>
            ToWorkbook,
        };

        /// <summary>
        /// Gets or sets the items to export 
        /// </summary>
        public List<ViewTreeItem> Items { get; set; }

        /// <summary>
        /// Gets or sets the method used to export the items
        /// </summary>
        public ExportType ExportMethod { get; set; }

        /// <summary>
        /// Gets or sets the path to which the export should write its files
        /// </summary>
        public string DestinationPath { get; set; }

        /// <summary>
        /// Gets or sets the tree item at the base of the view. It is helpfull,
        /// as it is possible to get full path and names when flattened
        /// </summary>
        public ViewTreeItem BaseItem { get; set; }

        /// <summary>
        /// Default constructor. We need one for xaml
        /// </summary>
        public ViewExporter()
        {
        }

        /// <summary>
        /// Determines the temp directory
        /// </summary>
        private string IntermediateDir
        {
            get
            {
                // Staging area for archive exports. Each view file is written here first, and the
                // folder is compressed into DestinationPath once every view has been written.
                string tempdir = Alvovio.Diag.Framework.App.Current.PrivateTempDir;
                return Path.Combine(tempdir, "ExportViews");
            }
        }

        /// <summary>
        /// Gets all the views to export and writes them
        /// </summary>
        public void Export()
        {
            // Initialize the list of column names to export
            GridControlColumn.Init();

            // If we're exporting to a directory, verify that it exsists
            if (ExportMethod == ExportType.ToFolder)
            {
                // A folder export never creates the destination, so it stops with a message when
                // the folder does not exist.
                if (!Directory.Exists(DestinationPath))
                {
                    LtMessageBox.Show(
                        LtString.Format("ExportViewsToFolderNotFoundError_LT", DestinationPath), null);
                    return;
                }

                // Only top-level files count here. A folder that holds only subfolders is treated
                // as empty and exports without asking.
                DirectoryInfo dinf = new DirectoryInfo(DestinationPath);
                FileInfo[] info = dinf.GetFiles();
                if (info.Length > 0)
                {
                    // Any answer other than Yes, including closing the box, cancels the export
                    // before any work starts.
                    string result = LtMessageBox.Show(
                        LtString.Format("ExportViewsToFolderNotEmptyWarning_LT", DestinationPath), 
                        UiNames.ThisApp, "Yes_LT", "No_LT");
                    if ("Yes_LT" != result)
                        return;
                }
            }
            else if (ExportMethod == ExportType.ToArchive)
            {
                // Create a temp folder for the export
                try
                {
                    // A failure here is ignored. If the folder cannot be created, the per-view
                    // writes later fail and are reported one view at a time.
                    Directory.CreateDirectory(IntermediateDir);
                }
                catch
                {
                }

                // Delete the destination file
                try
                {
                    // The old archive is removed up front. If it is locked, the user is told now
                    // instead of after every view has been exported.
                    if (File.Exists(DestinationPath))
                        File.Delete(DestinationPath);
                }
                catch (Exception e)
                {
                    LtMessageBox.Show(
                        LtString.Format("ExportViews_CannotOverwriteZip_LT", DestinationPath, e.Message), null);
                    return;
                }
            }

            // Do the work in the background
            QuickProgressVM<bool> cvm = new QuickProgressVM<bool>(
                "ExportViewsExporting_LT",
                (BackgroundWorker bw) =>
                {
                    return ExportItems(bw);
                }, null )
            {
                CanCancel = true,
                Width = 400.0
            };
            cvm.ShowDialog();
        }

        /// <summary>
        /// Exports all the items to temp or final locations, and compresses the resulting folder
        /// </summary>
        /// <param name="bw">An object with which to track progress</param>
        /// <returns><c>true</c> if successful</returns>
        private bool ExportItems(BackgroundWorker bw)
        {
            // Stores a list of all the files stored - necessary so we know what to put in the archive
            List<string> filenames = new List<string>();

            // The finally block runs CleanupTempDir even when a cancel or an error escapes the
            // loop, so staged archive files do not stay behind.
            try
            {
                // The workbook is created for every export method, but sheets are only added and
                // saved when ExportMethod is ToWorkbook.
                using (Xlsx.Workbook report = new Xlsx.Workbook(DestinationPath))
                {
                    // Sort
                    List<ViewTreeItem> items = new List<ViewTreeItem>(Items);
                    // The sort works on a copy so the caller's Items list keeps its order. Views
                    // are exported alphabetically by display name, which also fixes the sheet
                    // order in a workbook.
                    items.Sort((ViewTreeItem a, ViewTreeItem b) => { return a.Name.Text.CompareTo(b.Name.Text); });
                        
                    int count = items.Count;
                    int i = 0;
                    foreach (ViewTreeItem item in items)
                    {
                        // Update progress
                        bw.ReportProgress((i * 100 + count/2) / count, 
                            LtString.Format("ExportViewsExportingView_LT", item.Name));

                        // Reopen the view
                        SdvExportableTabView v = null;
                        try
                        {
                            // A null result means the item has no exportable view. It is skipped
                            // silently and still counts toward progress.
                            v = CreateViewForItem(item);
                            if (v != null)
                            {
                                // Export the view and store it
                                if (ExportMethod == ExportType.ToWorkbook)
                                {
                                    DataTable table = v.GetExportDataTable(bw);
                                    if (table != null)
                                    {
                                        // Each view becomes one sheet named after the item's
                                        // display text. Saving after each sheet keeps the memory
                                        // held by earlier tables from building up.
                                        Xlsx.Worksheet worksheet = new Worksheet(report, item.Name.Text, table);
                                        report.Sheets.Add(worksheet);
                                        report.IncrementalSave();
                                    }
                                }
                                else
                                {                                
                                    string filename = GenerateFilePath(item);
                                    // Only files that were actually written are recorded. That
                                    // list decides what goes into a 7z archive and which file
                                    // Explorer opens.
                                    if (v.ExportTo(filename, bw))
                                        filenames.Add(filename);
                                }

                                // Close the view
                                UiProperties.Current.InvokeUiThread(delegate { v.Close(this); });
                            }
                        }
                        catch (Exception e)
                        {
                            // One failing view is reported and closed, and the loop moves on to
                            // the next. The second argument to InvokeUiThread is passed as true.
                            UiProperties.Current.InvokeUiThread(delegate {
                                LtMessageBox.Show(LtString.Format("ExportViewsError_LT", item.Name, e.Message), null);
                            }, true);
                            if (v != null)
                                UiProperties.Current.InvokeUiThread(delegate { v.Close(this); });
                        }

                        ++i;     

                        // Check for cancel
                        bw.CheckForCancel();
                    }

                    // Compress the files to an archive
                    if (ExportMethod == ExportType.ToArchive)
                    {
                        MoveFilesToArchive(filenames, bw);
                    }

                    // Open Explorer to the first file created
                    if (ExportMethod == ExportType.ToFolder && filenames.Count > 0)
                    {
                        // Explorer opens at the first file in sorted order, and only when at least
                        // one file was written.
                        Alvovio.Diag.Framework.WinApi.FileSystem.ShowInExplorer(
                            filenames[0], Alvovio.Diag.Framework.SystemView.Native);
                    }

                    if (ExportMethod == ExportType.ToWorkbook)
                    {
                        // The workbook is finalized only after the loop completes. A cancel that
                        // escapes the loop skips this step.
                        report.FinishSave();
                    }

                    return true;
                }
                
            }
            finally
            {
                CleanupTempDir();
            }
        }

        /// <summary>
        /// Creates the view associated with a given ViewTreeItem
        /// The view is loaded, but not added to the UI
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private SdvExportableTabView CreateViewForItem(ViewTreeItem item)
        {
            // Create the view
            // The view's data is loaded here, on the worker thread. The view is never added to the
            // UI.
            SdvTabView v = DataViewerViewModel.CreateView(item);

            // Load and close
            if (v != null)
            {
                if (v is SdvExportableTabView)
                {
                    // The flag tells the view whether it is loading for a workbook export, which
                    // then reads the data with GetExportDataTable instead of ExportTo.
                    v.LoadData(ExportMethod == ExportType.ToWorkbook);
                }
                else
                {
                    // A view that cannot be exported is closed at once. The cast below then
                    // returns null, and the caller skips the item.
                    v.Close(this);
                }
            }

            return v as SdvExportableTabView;
        }

        /// <summary>
        /// Generates the complete file path for an item to save, creating the directory if necessary
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private string GenerateFilePath(ViewTreeItem item)
        {
            string destdir = DestinationPath;

            switch (ExportMethod)
            {
                case ExportType.ToFile:
                    // A single-file export writes to the exact path the user picked, so no name is
                    // generated.
                    return DestinationPath;
                case ExportType.ToArchive:
                    // Archive entries are staged in the temp folder. Folder exports write directly
                    // into DestinationPath.
                    destdir = IntermediateDir;
                    break;
            }

            string filenamebase = GenerateFilename(item);
            string filename = GenerateSafeSaveName(filenamebase, item.DefaultExportFormat);

            return Path.Combine(destdir, filename);
        }

        /// <summary>
        /// Generates a filename base (without extension) for the provided item,
        /// including a relative path if there are children
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private string GenerateFilename(ViewTreeItem item)
        {
            try
            {
                // The item's path is made relative to BaseItem by cutting off BaseItem's
                // translated path. For example, "Root\A\B" under base "Root" gives "\A\B", and the
                // result is "RootName\A\B". If the item's path is shorter than the base, Substring
                // throws and the base name alone is used.
                string relpath = item.TranslatedTabPath.Substring(BaseItem.TranslatedTabPath.Length)
                    .TrimStart('\\').ReplaceRecursive("\\\\", "\\");
                // The leading separator is added back only when there is a relative part, so the
                // base item itself maps to just its own name.
                if (!String.IsNullOrEmpty(relpath))
                    relpath = "\\" + relpath;

                return BaseItem.Name.Text + relpath;
            }
            catch
            {
                return BaseItem.Name.Text;
            }
        }

        /// <summary>
        /// Generate a file save name that will be save in Windows by replacing invalid
        /// chars with hyphens
        /// </summary>
        /// <param name="filenamebase">The base save name</param>
        /// <param name="save_format">Save format</param>
        /// <returns></returns>
        private static string GenerateSafeSaveName(string filenamebase, SaveFormat save_format)
        {
            StringBuilder filename = new StringBuilder();

            // Every invalid file-name character becomes '-'. Because the backslash is one of them,
            // the relative path above becomes a flat name such as "Root-A-B" rather than
            // subfolders. The first extension of the format is always the one appended.
            HashSet<char> invalid_path_chars = new HashSet<char>(
                System.IO.Path.GetInvalidFileNameChars());
            foreach (char c in filenamebase)
            {
                filename.Append(invalid_path_chars.Contains(c) ? '-' : c);
            }

            return filename.ToString() + '.' + save_format.FileExtensions[0];
        }

        /// <summary>
        /// Compresses a list of filenames both into and out of an archive
        /// </summary>
        /// <param name="filenames">The list of filenames to move</param>
        /// <param name="bw">The progress bar</param>
        private void MoveFilesToArchive(List<string> filenames, BackgroundWorker bw)
        {
            // Create the zip
            int count = filenames.Count;
            bw.ReportProgress(0, "CompressingFiles_LT");

            // The format is chosen by the extension of the destination. ".zip" in any letter case
            // gives a zip; anything else is written as 7z.
            if (DestinationPath.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
            {
                // The zip is built from everything in the staging folder. The callback index is
                // turned into a rounded percent, the same way as in the export loop.
                FileCompress.CompressFilesToZip(DestinationPath, IntermediateDir, delegate(int i) { 
                    bw.ReportProgress((i * 100 + count/2)/count); });
            }
            else
            {
                St7z archive = new St7z(DestinationPath);
                // The 7z archive is built from the list of files that were written, not by
                // scanning the folder.
                archive.AddFiles(filenames.ToArray(), null, null, Alvovio.Diag.Framework.SystemView.Imaged);
            }
        }

        /// <summary>
        /// Clean up temporary files
        /// </summary>
        private void CleanupTempDir()
        {
            // Only the top level of the staging folder is emptied. Directory.Delete without
            // recursion fails if any subfolder remains, and that failure is ignored.
            try
            {
                // Delete temp files and folder
                if (ExportMethod == ExportType.ToArchive)
                {
                    string[] files = Directory.GetFiles(IntermediateDir);
                    foreach (string f in files)
                    {
                        // Each delete is tried on its own, so one locked file does not stop the
                        // rest of the cleanup.
                        try { File.Delete(f); } catch { }
                    }
                    try { Directory.Delete(IntermediateDir); } catch { }
                }
            }
            catch
            {
            }
        }
    }
}
