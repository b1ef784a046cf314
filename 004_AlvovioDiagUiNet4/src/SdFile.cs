using System;
using System.IO;
using Alvovio.Diag.Ui;
using Alvovio.Help;

namespace Alvovio.Diag.Framework
{
    public static class SdFile
    {
        /// <summary>True when the folder exists or could be made; else false, with the error in exc.</summary>
        public static bool IsFolderPresent(string folder, ref Exception exc)
        {
            try
            {
                Directory.CreateDirectory(folder);
                return true;
            }
            catch (Exception e)
            {
                exc = e;
                return false;
            }
        }
    }

    public static class SdException
    {
        /// <summary>Marks an exception that is dropped on purpose; it is noted in the debug log.</summary>
        public static void DoNothing()
        {
            DebugLog.Current.Write("An exception was dropped on purpose.");
        }
    }
}

namespace Alvovio.Help
{
    public static class ReportToAlvovioExtensions
    {
        /// <summary>Logs the exception with where it happened, and shows it to the user.</summary>
        public static void ReportToAlvovio(this Exception e, string message, string where = "")
        {
            DebugLog.Current.Write(message + (string.IsNullOrEmpty(where) ? "" : " (" + where + ")") + ": " + e);
            e.ReportToUser(message);
        }
    }
}
