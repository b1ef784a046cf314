using System;
using Alvovio.Diag.Ui;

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
