namespace Alvovio.Diag.Framework.Views
{
    /// <summary>A view of the entries of one log (Tables.LogType).</summary>
    public static class ScLogView
    {
        public class Data
        {
            public string LogType { get; set; }
        }
    }
}
