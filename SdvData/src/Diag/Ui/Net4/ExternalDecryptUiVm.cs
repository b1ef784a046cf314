/*
 * Supplies the decrypt dialog's address, localized texts and connecting-status flag, and receives
 * the Decryption the view parses. The browser library license is registered once per process, on
 * the first construction.
 */
using EO.WebBrowser;
using EO.WebBrowser.DOM;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Ui.Net4
{
    [Localize]
    public class ExternalDecryptUiVm : WindowViewModel<ExternalDecryptUi>
    {
        /// <summary>
        /// Static, so registration happens only for the first instance in the process.
        /// </summary>
        private static bool _isLicensed = false;
        public string Url { get; }
        internal DecryptKeys.Decryption Decryption { get; set; }

        /// <summary>
        /// Starts true so the connecting status shows until the view hides it on the login page or
        /// on a load failure.
        /// </summary>
        private bool _isStatusStrDisplayed = true;
        public bool IsStatusStrDisplayed
        {
            set
            {
                _isStatusStrDisplayed = value;
                OnPropertyChanged("IsStatusStrDisplayed");
            }
            get { return _isStatusStrDisplayed; }
        }

        public LtString WindowTitleStr { get; set; } = new LtString("ExternalDecryptUiTitle_LT");
        public LtString StatusStr { get; set; } = new LtString("ConnectingToService_LT");
        public LtString CancelStr { get; set; } = new LtString("Cancel_LT");

        public ExternalDecryptUiVm(string url)
        {
            Url = url;
            if (!_isLicensed)
            {
                Runtime.AddLicense("YOUR_EO_LICENSE_KEY");
                _isLicensed = true;
            }
        }

        protected override void OnLoaded()
        {
            // Navigation starts on load, when the view's web control exists.
            View.WebControl.WebView.Url = Url;
        }

    }
}
