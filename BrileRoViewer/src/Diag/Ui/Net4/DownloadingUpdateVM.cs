using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// Downloads the newer version in the background with progress and cancel; once its MD5 is
    /// verified the installer starts and IsDownloadVerified is true.
    /// </summary>
    class DownloadingUpdateVM
    {
        readonly WebVersion _WebVersion;
        readonly Window _Window;
        readonly ProgressBar _Progress = new ProgressBar { Height = 18, Width = 360, Maximum = 100 };
        readonly TextBlock _Status = new TextBlock { Margin = new Thickness(0, 6, 0, 12) };
        /// <summary>
        /// This stays null until the window has loaded, which is why the cancel and closing
        /// handlers test it.
        /// </summary>
        BackgroundWorker _Worker;

        public DownloadingUpdateVM(WebVersion webVersion)
        {
            _WebVersion = webVersion;
            var cancel = new Button { Content = new LtString("Cancel_LT").Text, MinWidth = 80, IsCancel = true, HorizontalAlignment = HorizontalAlignment.Right };
            cancel.Click += (s, e) => { if (_Worker != null) _Worker.CancelAsync(); };
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(_Progress);
            panel.Children.Add(_Status);
            panel.Children.Add(cancel);
            _Window = new Window
            {
                Title = LtString.Format("DownloadingUpdate_LT", UiNames.ThisApp),
                Content = panel,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current.MainWindow
            };
            // The download starts only once the dialog is on screen.
            _Window.Loaded += (s, e) => Start();
            // While the worker runs, closing is refused and turned into a cancel. The window
            // closes later, when RunWorkerCompleted sets DialogResult.
            _Window.Closing += (s, e) => { if (_Worker != null && _Worker.IsBusy) { _Worker.CancelAsync(); e.Cancel = true; } };
        }

        public bool IsDownloadVerified { get; private set; }

        public bool? ShowDialog()
        {
            return _Window.ShowDialog();
        }

        void Start()
        {
            // A fixed temp subfolder is used. CreateDirectory does nothing if it already exists.
            _WebVersion.DLFileDir = Path.Combine(Path.GetTempPath(), "AlvovioUpdate");
            Directory.CreateDirectory(_WebVersion.DLFileDir);
            _Worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            // DownLoad runs on the worker thread. Its status becomes e.Result, and anything it
            // throws arrives as e.Error.
            _Worker.DoWork += (s, e) => e.Result = _WebVersion.DownLoad(_Worker);
            _Worker.ProgressChanged += (s, e) =>
            {
                _Progress.Value = e.ProgressPercentage;
                // A string in UserState, such as "Verifying", is shown instead of the byte count.
                _Status.Text = e.UserState as string ?? SdConvert.FormatSize(_WebVersion.BytesDownLoaded);
            };
            _Worker.RunWorkerCompleted += (s, e) =>
            {
                // A cancel arrives as OperationCanceledException and is not shown as an error.
                if (e.Error != null && !(e.Error is OperationCanceledException)) Ui.SdMessageBox.Show(e.Error.Message);
                // Reading e.Result throws when Error is set or the work was cancelled. The
                // short-circuit order here must stay.
                IsDownloadVerified = e.Error == null && !e.Cancelled && (WebVersion.WebDownloadStatus)e.Result == WebVersion.WebDownloadStatus.Ok;
                if (IsDownloadVerified) Process.Start(_WebVersion.DLFileFullName);
                // Setting DialogResult closes the dialog. IsBusy is already false here, so the
                // Closing handler lets it through.
                _Window.DialogResult = IsDownloadVerified;
            };
            _Worker.RunWorkerAsync();
        }
    }
}
