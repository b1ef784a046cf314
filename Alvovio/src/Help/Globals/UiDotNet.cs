namespace Alvovio.Help.Globals
{
    /// <summary>The user interface a program runs with.</summary>
    public enum UiDotNet { Console, Wpf }
}
