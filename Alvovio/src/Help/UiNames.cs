namespace Alvovio.Help
{
    /// <summary>Names the user sees.</summary>
    public static class UiNames
    {
        /// <summary>The program's name, as in message box captions.</summary>
        public static string ThisApp { get; set; }
    }
}
