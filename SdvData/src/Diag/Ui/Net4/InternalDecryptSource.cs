/*
 * Gets decryption keys from the internal source with a direct JSON web request and no user
 * interface.
 */
using Newtonsoft.Json;
using Alvovio.Help;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.HTTP;

namespace Alvovio.Diag.Ui.Net4
{
    internal class InternalDecryptSource : DecryptSource
    {
        private const string KeyDecryptServer = "https://keys.vendor.example";

        internal override string Url
        {
            get { return KeyDecryptServer; }
        }

        internal override SourceType UrlType
        {
            get { return SourceType.Internal; }
        }

        internal override DecryptKeys.Decryption GetDecryption(string urlParameters)
        {
            // The address comes from the inherited CreateUrl with Url and urlParameters, and the
            // response text is deserialized into Decryption as it is.
            var json = JsonWebRequest.Get(CreateUrl(Url, urlParameters), 60000);
            return JsonConvert.DeserializeObject<DecryptKeys.Decryption>(json);
        }
    }
}
