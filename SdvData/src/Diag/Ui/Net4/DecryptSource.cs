/*
 * Base for the sources decryption keys come from: subclasses supply the fetch, the address and its
 * type. CreateUrl joins a server, "/api/decrypt/" and the parameters. Create picks the internal
 * source when AppUi3's network check is true, and the external one otherwise.
 */
using System.IO.Pipes;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Ui.Net4
{
    internal abstract class DecryptSource
    {
        internal enum SourceType
        {
            Internal,
            External
        }

        internal abstract DecryptKeys.Decryption GetDecryption(string urls);
        internal abstract string Url { get; }
        internal abstract SourceType UrlType { get; }

        protected string CreateUrl(string server, string urlParameters)
        {
            return server + "/api/decrypt/" + urlParameters;
        }

        internal static DecryptSource Create()
        {
            if (AppUi3.Current.IsOnAlvovioNetwork())
            {
                return new InternalDecryptSource();
            }

            return new ExternalDecryptSource();
        }
    }
}
