/*
 * Gets decryption keys from the external source by showing a web dialog that the user works
 * through until the decrypt address returns JSON.
 */
using EO.WebBrowser;
using EO.WebBrowser.DOM;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui.Net3;
using Newtonsoft.Json;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net4
{
    internal class ExternalDecryptSource : DecryptSource
    {
        private const string KeyDecryptServer = "https://portal.vendor.example/decryption";
        internal override string Url
        {
            get { return KeyDecryptServer; }
        }

        internal override SourceType UrlType
        {
            get { return SourceType.External; }
        }

        internal override DecryptKeys.Decryption GetDecryption(string urlParameters)
        {
            var vm = new ExternalDecryptUiVm("https://portal.vendor.example/decryption/api/decrypt/" + urlParameters);
            // Returns the keys only when the dialog closes with a true result; any other close
            // gives null.
            return vm.ShowDialog() == true ? vm.Decryption : null;
        }

    }
}
