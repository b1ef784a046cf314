namespace Alvovio.Diag.Framework.Win
{
    public static class WinErrorExtensions
    {
        /// <summary>The error's system message; no error gives an empty string.</summary>
        public static string TranslateForDisplay(this WinError error)
        {
            return error == WinError.SUCCESS ? "" : new System.ComponentModel.Win32Exception((int)error).Message;
        }
    }
}
