/*
 * Lists the distinct event log names stored in the diagnostic database. It lets the user tick logs
 * and pick a folder, then writes each ticked log to its own .evt file on a background worker.
 * AddLogs fills Logs once in the constructor, and the window's click handlers call ExportClicked,
 * BrowseClicked and CheckBoxClicked. ExportClicked hands a copy of Logs to the worker, which
 * reports each log before writing it so the Exporting status updates on the UI thread. The
 * completion handler then reports the outcome and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Alvovio.Help;
using System.Windows;
using System.Collections.ObjectModel;
using System.Data;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;
using System.ComponentModel;

namespace Alvovio.Diag.Ui.Net4
{
    [Localize]
    public class ExportEvtVM : WindowViewModel<ExportEvt>
    {

        /// <summary>
        /// Wired in the constructor. Only one run can be active at a time, because RunWorkerAsync
        /// throws while the worker is busy.
        /// </summary>
        private BackgroundWorker _BackgroundWorker = new BackgroundWorker();
        private string _Directory = string.Empty;
        private string _Exporting = string.Empty;

        public ObservableCollection<ExportLog> Logs { get; set; }

        /// <summary>
        /// The setter raises only IsExportButtonEnabled, so BrowseClicked raises Directory itself
        /// after assigning.
        /// </summary>
        public string Directory
        {
            get { return this._Directory; }
            set
            {
                this._Directory = value;
                this.OnPropertyChanged("IsExportButtonEnabled");
            }
        }

        public bool IsExportButtonEnabled
        {
            // True only when at least one log is ticked and a folder has been chosen, and false
            // when no logs were loaded. ExportLog raises no change events, so ticks reach this
            // value only through CheckBoxClicked.
            get { return this.Logs.Any(p => p.IsChecked) && this.Directory.Length > 0; }
        }

        /// <summary>
        /// A plain property, so each place that changes it raises the notification itself.
        /// </summary>
        public bool IsExporting { get; set; }

        public LtString WindowTitleStr { get; set; }
        public LtString BrowseStr { get; set; }
        public LtString ChkEvtLogStr { get; set; }
        public LtString DirStr { get; set; }
        public LtString LogStr { get; set; }
        public LtString FilenameStr { get; set; }
        public LtString ExportStr { get; set; }
        public LtString CancelStr { get; set; }

        public bool IsNamePrepended { get; set; }
        public LtString PrependNameStr { get; set; }

        public ExportEvtVM()
        {
            // Each text is assigned as a resource key name converted to LtString.
            this.WindowTitleStr = "ExportEvtTitle_LT";
            this.BrowseStr = "Browse_LT";
            this.ChkEvtLogStr = "ChkEvtLog_LT";
            this.DirStr = "Directory_LT";
            this.LogStr = "Log_LT";
            this.FilenameStr = "Filename_LT";
            this.ExportStr = "Export_LT";
            this.CancelStr = "Cancel_LT";
            this.PrependNameStr = "PrependComputerName_LT";
            this.IsExporting = false;
            this.IsNamePrepended = false;

            // Progress reporting must be enabled, otherwise ReportProgress in DoWork throws.
            _BackgroundWorker.WorkerReportsProgress = true;
            _BackgroundWorker.DoWork += new DoWorkEventHandler(this.BackgroundWorker_DoWork);
            _BackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(this.BackgroundWorker_ProgressChanged);
            _BackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this._BackgroundWorker_RunWorkerCompleted);

            this.Logs = new ObservableCollection<ExportLog>();

            // Runs synchronously in the constructor, so the list is filled as soon as the view
            // model exists.
            this.AddLogs();
        }

        public string Exporting
        {
            get { return this._Exporting; }
            set
            {
                this._Exporting = value;
                this.OnPropertyChanged("Exporting");
            }
        }

        /// <summary>
        /// Loads list in ListView with logs
        /// </summary>        
        private void AddLogs()
        {
            DataTable logs = null;
            using (Db db = App.Current.Sdb.OpenDb())
            using (Sql<EventLogTbl> getEvtLogs = new Sql<EventLogTbl>(db))
            {
                // Selects only distinct log names, giving one entry per log however many events it
                // holds.
                getEvtLogs.AddFieldKeyword(EventLogTbl.LogName_LTH, Sql<EventLogTbl>.Keyword.DISTINCT);
                logs = getEvtLogs.ExecuteRows(0);
            }

            // The DataTable keeps its rows after the database is closed. Each entry takes its name
            // from the first column and starts unticked.
            foreach (DataRow row in logs.Rows)
            {
                this.Logs.Add(new ExportLog(row.ItemArray[0].ToString()));

            }
        }


        /// <summary>
        /// Called when the export button is clicked. Starts the backgroundworker to export
        /// logs.
        /// </summary>
        internal void ExportClicked()
        {
            // Set before the folder check and cleared again when the folder cannot be created.
            this.IsExporting = true;
            this.OnPropertyChanged("IsExporting");

            Exception exc = null;
            if (SdFile.IsFolderPresent(this.Directory, ref exc))
            {
                // A List copy is passed so the worker iterates a snapshot rather than the bound
                // observable collection, but the ExportLog objects themselves are shared.
                this._BackgroundWorker.RunWorkerAsync(this.Logs.ToList());
            }
            else
            {
                SdMessageBox.Show("Unable to create the directory.");
                this.IsExporting = false;
                this.OnPropertyChanged("IsExporting");
            }
        }

        /// <summary>
        /// Called when the browse button is clicked. Opens a folder browser dialog
        /// for the user to select a directory where they'd like to save the logs.
        /// </summary>
        internal void BrowseClicked()
        {
            string currDir = Ui.SdFolderBrowserDialog.ShowDialog();
            // A null or empty result leaves the current folder unchanged.
            if(!string.IsNullOrEmpty(currDir))
            {
                this.Directory = currDir;
                this.OnPropertyChanged("Directory");
            }
        }

        /// <summary>
        /// Called when the checkbox in the list view is clicked. Updates the export button enabled/disabled
        /// state.
        /// </summary>
        internal void CheckBoxClicked()
        {
            // Needed because ExportLog has no change notification of its own.
            this.OnPropertyChanged("IsExportButtonEnabled");
        }


        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread and opens its own database connection, separate from the one
            // AddLogs used.
            List<ExportLog> logs = (List<ExportLog>)e.Argument;

            using (Db db = App.Current.Sdb.OpenDb())
            {
                StringBuilder computerName = new StringBuilder();
                // Builds an optional file name prefix from the stored computer name. A missing
                // record gives an empty name, and characters invalid in file names are stripped.
                // An underscore is added only when something remains, so the name PC-01 turns
                // Application.evt into PC-01_Application.evt.
                if (this.IsNamePrepended)
                {
                    computerName.Append(DbVarClass<SystemInformation>.Lookup(db, App.Current.ExecutionDir)?.ComputerName);
                    foreach (char c in System.IO.Path.GetInvalidFileNameChars())
                    {
                        computerName.Replace(c.ToString(), "");
                    }
                    if (computerName.Length > 0)
                    {
                        computerName.Append("_");
                    }
                }

                foreach (ExportLog log in logs)
                {
                    if (log.IsChecked)
                    {
                        // Reported before the write so the status names the log being written; the
                        // percentage value is unused.
                        this._BackgroundWorker.ReportProgress(0, log);
                        // FileMode.Create replaces any existing file of that name. Any exception
                        // here ends the loop and reaches the completion handler as e.Error.
                        using (System.IO.FileStream fs = new System.IO.FileStream(System.IO.Path.Combine(this.Directory, computerName.ToString() + log.FileName), System.IO.FileMode.Create, System.IO.FileAccess.Write))
                        using (EventLogFileWriter elfWrite = new EventLogFileWriter(fs))
                        {
                            elfWrite.Write(db, log.LogName);
                        }
                    }
                }
            }
        }

        private void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread because the worker was started there, so setting Exporting can
            // update the bound status text.
            ExportLog log = e.UserState as ExportLog;
            this.Exporting = "Exporting log '" + log.LogName + "' to file '" + log.FileName + "'";
        }

        /// <summary>
        /// Runs on the UI thread after the worker finishes; the worker's error, if any, is shown
        /// in place of the success message, and the dialog is closed.
        /// </summary>
        private void _BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Exporting = string.Empty;
            if (e.Error != null)
                e.Error.ReportToUser();
            else
                SdMessageBox.Show(LtString.GetText("LogsExported_LT"), "Alvovio Diagnostic Tool Viewer", MessageBoxButton.OK);
            base.View.Close();
        }

    }
}
