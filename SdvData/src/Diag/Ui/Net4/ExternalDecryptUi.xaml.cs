/*
 * Code-behind for the web dialog that fetches decryption keys. The view model sets the browser's
 * start address, and the load events decide what follows. A login page hides the connecting
 * status, while a load of exactly the view model's Url reads the page body as JSON into the view
 * model and closes with a true result. Load failures hide the status and show the browser's own
 * error page. Requests starting with OldUrl are sent to another host, and pop-ups open in the
 * system browser.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using EO.WebBrowser;
using EO.WebBrowser.DOM;
using EO.Wpf;
using Newtonsoft.Json;
using Alvovio.Diag.Framework;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// Interaction logic for ExternalDecryptUi.xaml
    /// </summary>
    public partial class ExternalDecryptUi
    {
        private ExternalDecryptUiVm ViewModel
        {
            get { return DataContext as ExternalDecryptUiVm; }
        }

        public ExternalDecryptUi()
        {
            // Set before InitializeComponent so the dialog is owned by the main window.
            Owner = Application.Current.MainWindow;
            InitializeComponent();
            BottomBorder.MouseEnter += BottomBorder_MouseEnter;
        }

        private void BottomBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            // Sets the application-wide override cursor, not only this element's cursor.
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void WebView_OnLoadCompleted(object sender, LoadCompletedEventArgs e)
        {
            if (e.Url.Contains("login.htm"))
            {
                ViewModel.IsStatusStrDisplayed = false;
                return;
            }

            // Exact match only; any other page stays displayed.
            if (e.Url == ViewModel.Url)
            {
                WebControl.Visibility = Visibility.Hidden;
                var result = WebControl.WebView.GetDOMWindow().document.body.innerText;
                ViewModel.Decryption = JsonConvert.DeserializeObject<DecryptKeys.Decryption>(result);
                // A true DialogResult is what makes ExternalDecryptSource.GetDecryption accept the
                // parsed keys.
                DialogResult = true;
                Close();
            }
        }

        private void WebView_OnLoadFailed(object sender, LoadFailedEventArgs e)
        {
            ViewModel.IsStatusStrDisplayed = false;
            e.UseDefaultMessage();
        }

        private void WebView_OnNewWindow(object sender, NewWindowEventArgs e)
        {
            Uri target;
            // Only absolute http or https addresses are handed to the system's default handler;
            // other targets are ignored.
            if (Uri.TryCreate(e.TargetUrl, UriKind.Absolute, out target)
                && (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(target.AbsoluteUri);
            }
        }

        private void ExternalDecryptUi_OnClosed(object sender, EventArgs e)
        {
            // A dialog closed without success clears the user key's HasTriedConnection flag before
            // the handler is detached and the browser engine is stopped.
            if (DialogResult == false)
            {
                Alvovio.Help.Globals.UserSdb.Current.Sdb.UserSdbKey.HasTriedConnection = false;
            }
            BottomBorder.MouseEnter -= BottomBorder_MouseEnter;
            WebControl.WebView.Engine.Stop(true);
        }

        private const string OldUrl = "https://portal.vendor.example/app/decryptionservice_1/";

        private void WebView_OnBeforeNavigate(object sender, BeforeNavigateEventArgs e)
        {
        }

        private void WebView_OnBeforeRequestLoad(object sender, BeforeRequestLoadEventArgs e)
        {
            // The prefix match ignores case, and a matching request has its host part swapped
            // before it loads.
            if (e.Request.Url.StartsWith(OldUrl, StringComparison.OrdinalIgnoreCase))
            {
                e.Request.Url = e.Request.Url.Replace("https://portal.vendor.example/", "https://sso.vendor.example/");
            }
        }
    }
}
