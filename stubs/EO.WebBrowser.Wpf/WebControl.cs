// Stand-in for the third-party EO.WebBrowser.Wpf web control (no registry here serves it). Written
// from its caller (004 ExternalDecryptUi.xaml(.cs)): an empty WPF element holding its WebView;
// it renders nothing.
using System.Windows;
using EO.WebBrowser;

namespace EO.Wpf
{
    public class WebControl : FrameworkElement
    {
        public WebView WebView { get; set; }
    }
}
