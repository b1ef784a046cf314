/*
 * Fetches a JSON document with an HTTP GET sent with the signed-in user's default credentials, and
 * returns the whole response body as text; a timeout or an error status throws from GetResponse.
 */
using System.IO;
using System.Net;

namespace Alvovio.Diag.Framework.HTTP
{
    /// <summary>A GET of a JSON document, as the signed-in Windows user.</summary>
    public static class JsonWebRequest
    {
        public static string Get(string url, int timeoutMs)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Accept = "application/json";
            // Timeout, in milliseconds, covers getting the response; reading the body falls under
            // ReadWriteTimeout, which keeps its default.
            request.Timeout = timeoutMs;
            request.UseDefaultCredentials = true;
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }
    }
}
