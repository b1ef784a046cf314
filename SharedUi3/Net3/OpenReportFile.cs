using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using Alvovio.Diag.Framework;
using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Help.Globals;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>Opens a report file (.sdr) in the viewer.</summary>
    public class OpenReportFile
    {
        public enum ReportFileVersion { Unknown, Sdr10, Sdr20, Sdr21, Sdr30Beta, Sdr30, Sdr32 }

        /// <summary>
        /// Unpacks the report into the private temp folder, makes it App.Current.Sdb (and the
        /// user's report) and tells the user interface; quiet logs a failure without showing it.
        /// </summary>
        public void OpenFile(string fileName, bool quiet)
        {
            DebugLog.Current.Write("Open report " + fileName);
            try
            {
                SdbFile sdb = StartupManager.EndOpenSdb(fileName);
                App.Current.Sdb = sdb;
                UserSdb.Current.Sdb = sdb;
                AppUi3.Current.OnReportOpened();
            }
            catch (Exception e)
            {
                DebugLog.Current.Write(e.ToString());
                if (!quiet) e.ReportToUser(LtString.Format("CannotOpenReport_LT", fileName));
            }
        }

        /// <summary>Sdr32 for a zip holding the report database, as the collector writes; Unknown otherwise.</summary>
        public static ReportFileVersion DetectReportVersion(string fileName, out string version)
        {
            version = string.Empty;
            try
            {
                using (var zip = ZipFile.OpenRead(fileName))
                {
                    if (zip.GetEntry(SdbFile.ReportDbName) == null) return ReportFileVersion.Unknown;
                    version = "3.2";
                    return ReportFileVersion.Sdr32;
                }
            }
            catch (InvalidDataException)
            {
                return ReportFileVersion.Unknown;
            }
        }

        /// <summary>Starts the viewer installed for that version (Viewers\&lt;version&gt;\Viewer.exe) on the report; false when there is none.</summary>
        public static bool LaunchCompatibleViewer(ReportFileVersion version, string versionString, string fileName)
        {
            string exe = Path.Combine(App.Current.ExecutionDir, "Viewers", version.ToString(), "Viewer.exe");
            if (!File.Exists(exe)) return false;
            DebugLog.Current.Write(exe + " opens " + fileName + " (version " + versionString + ")");
            Process.Start(exe, App.Current.CmdLine.QuoteForCommandLine(fileName));
            return true;
        }
    }
}
