/*
 * A progress view model and its window. The window binds its title, width, message, bar and Cancel
 * button to the view model, and the view model starts the background worker once the window is
 * loaded. Progress reports set Percent and Message, whose change notices the bindings follow. On
 * completion the window is closed first, then an error is shown or the result is handed on. Cancel
 * only asks the worker to stop; the work has to check CancellationPending itself.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// Runs work on a background worker behind a modal progress window, which closes when the work
    /// ends; completed then gets the result, unless the work failed or was cancelled. The work
    /// reports progress as a percent and a text (or a text id).
    /// </summary>
    public class QuickProgressVM<T> : WindowViewModel<QuickProgress>
    {
        /// <summary>
        /// Cancellation has to be enabled here, or CancelAsync throws InvalidOperationException.
        /// </summary>
        private readonly BackgroundWorker _Worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
        private string _Message = string.Empty;
        private int _Percent;

        public QuickProgressVM(string titleId, Func<BackgroundWorker, T> work, Action<T> completed)
        {
            Title = LtString.Format(titleId);
            // The work gets the worker so it can call ReportProgress and check
            // CancellationPending; its return value becomes the result passed to completed.
            _Worker.DoWork += (s, e) => e.Result = work(_Worker);
            _Worker.ProgressChanged += (s, e) =>
            {
                Percent = e.ProgressPercentage;
                // A null UserState keeps the previous text; any other state is turned to text and
                // passed through LtString.Format.
                if (e.UserState != null) Message = LtString.Format(e.UserState.ToString());
            };
            _Worker.RunWorkerCompleted += (s, e) =>
            {
                View.Close();
                // An error raised after a cancel request is not shown. completed runs only when
                // there is no error, so a run that was cancelled but returned normally still
                // passes its result on.
                if (e.Error != null && !_Worker.CancellationPending)
                    MessageBox.Show(e.Error.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                else if (e.Error == null && completed != null)
                    completed((T)e.Result);
            };
            Width = 300.0;
        }

        public string Title { get; private set; }
        public bool CanCancel { get; set; }
        public double Width { get; set; }

        public string Message
        {
            get { return _Message; }
            set { _Message = value; OnPropertyChanged("Message"); }
        }

        public int Percent
        {
            get { return _Percent; }
            set { _Percent = value; OnPropertyChanged("Percent"); }
        }

        public void Cancel()
        {
            _Worker.CancelAsync();
        }

        protected override void OnLoaded()
        {
            View.Cancel.Click += (s, e) => Cancel();
            _Worker.RunWorkerAsync();
        }
    }

    /// <summary>The window of QuickProgressVM: a text, a progress bar and a Cancel button.</summary>
    public class QuickProgress : Window
    {
        public QuickProgress()
        {
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            SetBinding(TitleProperty, "Title");
            SetBinding(WidthProperty, "Width");
            var message = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) };
            message.SetBinding(TextBlock.TextProperty, "Message");
            var bar = new ProgressBar { Height = 18, Maximum = 100 };
            bar.SetBinding(ProgressBar.ValueProperty, "Percent");
            Cancel = new Button { Content = LtString.Format("Cancel_LT"), MinWidth = 75, Margin = new Thickness(0, 8, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            Cancel.SetBinding(IsEnabledProperty, "CanCancel");
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(message);
            panel.Children.Add(bar);
            panel.Children.Add(Cancel);
            Content = panel;
        }

        public Button Cancel { get; private set; }
    }
}
