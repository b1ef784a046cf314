using System.Windows;

namespace Alvovio.Diag.Ui.Net4
{
    public static class SdClipboard
    {
        /// <summary>Puts text on the clipboard; null puts the empty text.</summary>
        public static void SetText(string text)
        {
            Clipboard.SetText(text ?? string.Empty);
        }
    }
}
