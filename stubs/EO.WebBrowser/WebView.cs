// Stand-in for the third-party EO.WebBrowser web view (no registry here serves it). Written from its
// callers (004 ExternalDecryptUi.xaml(.cs), ExternalDecryptUiVm.cs). There is no browser engine:
// nothing is fetched or rendered, and every navigation ends in LoadFailed.
using System;
using EO.WebBrowser.DOM;

namespace EO.WebBrowser
{
    /// <summary>Licence call: accepted and ignored; it grants nothing and checks no key.</summary>
    public static class Runtime
    {
        public static void AddLicense(string license)
        {
        }
    }

    public class WebView
    {
        private string _url;

        public WebView()
        {
            Engine = new Engine();
        }

        public Engine Engine { get; }

        /// <summary>
        /// Setting it navigates: BeforeNavigate, BeforeRequestLoad (which may rewrite the address),
        /// then LoadFailed, as this stand-in cannot load anything.
        /// </summary>
        public string Url
        {
            get { return _url; }
            set
            {
                _url = value;
                BeforeNavigate?.Invoke(this, new BeforeNavigateEventArgs());
                var request = new Request { Url = value };
                BeforeRequestLoad?.Invoke(this, new BeforeRequestLoadEventArgs(request));
                _url = request.Url;
                LoadFailed?.Invoke(this, new LoadFailedEventArgs());
            }
        }

        /// <summary>The window of an empty page: nothing is ever loaded.</summary>
        public DomWindow GetDOMWindow()
        {
            return new DomWindow();
        }

        public event LoadCompletedEventHandler LoadCompleted;
        public event LoadFailedEventHandler LoadFailed;
        public event NewWindowEventHandler NewWindow;
        public event BeforeNavigateEventHandler BeforeNavigate;
        public event BeforeRequestLoadEventHandler BeforeRequestLoad;
    }

    public class Engine
    {
        public void Stop(bool force)
        {
        }
    }

    public class Request
    {
        public string Url { get; set; }
    }

    public delegate void LoadCompletedEventHandler(object sender, LoadCompletedEventArgs e);
    public delegate void LoadFailedEventHandler(object sender, LoadFailedEventArgs e);
    public delegate void NewWindowEventHandler(object sender, NewWindowEventArgs e);
    public delegate void BeforeNavigateEventHandler(object sender, BeforeNavigateEventArgs e);
    public delegate void BeforeRequestLoadEventHandler(object sender, BeforeRequestLoadEventArgs e);

    /// <summary>Never raised by this stand-in (nothing loads).</summary>
    public class LoadCompletedEventArgs : EventArgs
    {
        public string Url { get; }
    }

    public class LoadFailedEventArgs : EventArgs
    {
        /// <summary>No message is shown: the stand-in renders nothing.</summary>
        public void UseDefaultMessage()
        {
        }
    }

    /// <summary>Never raised by this stand-in (no page opens windows).</summary>
    public class NewWindowEventArgs : EventArgs
    {
        public string TargetUrl { get; }
    }

    public class BeforeNavigateEventArgs : EventArgs
    {
    }

    public class BeforeRequestLoadEventArgs : EventArgs
    {
        public BeforeRequestLoadEventArgs(Request request)
        {
            Request = request;
        }

        public Request Request { get; }
    }
}

namespace EO.WebBrowser.DOM
{
    // Names of these classes are the stand-in's own; callers reach them only through
    // GetDOMWindow().document.body.innerText.
    public class DomWindow
    {
        public DomDocument document { get; } = new DomDocument();
    }

    public class DomDocument
    {
        public DomElement body { get; } = new DomElement();
    }

    public class DomElement
    {
        public string innerText { get; } = "";
    }
}
