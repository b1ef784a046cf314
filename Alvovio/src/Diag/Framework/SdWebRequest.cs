/*
 * Sends one request and wraps its answer. GetResponse creates a WebRequest for the url, sets
 * credentials, and applies each header action in the given order. It then blocks on the server's
 * reply. SdWebResponse exposes the length and body stream, and closes the response when disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace Alvovio.Diag.Framework
{
    /// <summary>One request to a web server.</summary>
    public static class SdWebRequest
    {
        public static SdWebResponse GetResponse(string url, ICredentials credentials, bool useDefaultCredentials, IEnumerable<SdWebHeader> headers)
        {
            WebRequest request = WebRequest.Create(url);
            // Explicit credentials take precedence; default credentials are used only when none
            // are given and useDefaultCredentials is true.
            if (credentials != null) request.Credentials = credentials;
            else if (useDefaultCredentials) request.UseDefaultCredentials = true;
            if (headers != null)
                foreach (var header in headers) header.Apply(request);
            // For HTTP, WebRequest.GetResponse throws WebException on an error status, so no
            // wrapper is made then.
            return new SdWebResponse(request.GetResponse());
        }
    }

    public sealed class SdWebResponse : IDisposable
    {
        private readonly WebResponse _Response;

        public SdWebResponse(WebResponse response)
        {
            _Response = response;
        }

        public long ContentLength { get { return _Response.ContentLength; } }

        public Stream GetResponseStream()
        {
            return _Response.GetResponseStream();
        }

        public void Dispose()
        {
            // Closing the response also closes the stream GetResponseStream handed out.
            _Response.Close();
        }
    }

    /// <summary>A header a request sets, adds or removes.</summary>
    public class SdWebHeader
    {
        public enum SdWebHeaderActionType { Set, Add, Remove }

        public SdWebHeader(SdWebHeaderActionType action, HttpRequestHeader header, string value)
        {
            Action = action;
            Header = header;
            Value = value;
        }

        public SdWebHeaderActionType Action { get; private set; }
        public HttpRequestHeader Header { get; private set; }
        public string Value { get; private set; }

        public void Apply(WebRequest request)
        {
            // Actions run in list order, so a Remove after a Set of the same header leaves it
            // unset; Set replaces any earlier value, while Add appends to it.
            switch (Action)
            {
                case SdWebHeaderActionType.Set: request.Headers[Header] = Value; break;
                case SdWebHeaderActionType.Add: request.Headers.Add(Header, Value); break;
                case SdWebHeaderActionType.Remove: request.Headers.Remove(Header); break;
            }
        }
    }
}
