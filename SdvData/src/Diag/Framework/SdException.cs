using Alvovio.Help;

namespace Alvovio.Diag.Framework
{
    public static class SdException
    {
        /// <summary>Marks an exception that is dropped on purpose; it is noted in the debug log.</summary>
        public static void DoNothing()
        {
            DebugLog.Current.Write("An exception was dropped on purpose.");
        }
    }
}
