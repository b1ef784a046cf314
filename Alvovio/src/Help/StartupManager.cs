using System;
using System.IO;
using System.Threading.Tasks;
using Alvovio.Diag.Framework;
using Alvovio.Help.DC;
using Alvovio.Help.Globals;
using Alvovio.Help.UI;

namespace Alvovio.Help
{
    /// <summary>What a run of the viewer does.</summary>
    public enum RunMode { None, DisplaySdr, ExtractFiles, ExtractEvts }

    /// <summary>The start of a program with a user interface.</summary>
    public abstract class StartupManager
    {
        public enum EditionType { Collector, Viewer }

        private static readonly object _Lock = new object();
        private static Task<SdbFile> _Opening;
        private static string _OpeningFile;

        protected StartupManager(CmdLine cmdline)
        {
            CommandLine = cmdline;
        }

        protected CmdLine CommandLine { get; private set; }

        protected abstract string TelemetryProductName { get; }
        protected abstract string UiDbFileName { get; }
        protected abstract EditionType Edition { get; }

        /// <summary>Registers the product's plugins; Initialize calls it.</summary>
        protected abstract void RegisterProductPlugins();

        public RunMode RunMode { get; private set; }

        /// <summary>
        /// Sets UiProperties.Current and App.Current.CmdLine, loads the language database, registers
        /// the product's plugins and sets RunMode from the command line.
        /// </summary>
        public void Initialize(UiProperties properties)
        {
            UiProperties.Current = properties;
            App.Current.CmdLine = properties.CmdLine;
            if (UserSdb.Current == null) UserSdb.Current = new UserSdb();
            Ping.Product = TelemetryProductName;
            DbLang.Load(Path.Combine(App.Current.ExecutionDir, UiDbFileName));
            RegisterProductPlugins();
            RunMode = Edition == EditionType.Viewer ? RunModeOf(properties.CmdLine) : RunMode.None;
            DebugLog.Current.Write(Edition + " run mode: " + RunMode);
        }

        /// <summary>A report with -extractevtlogs or -extract extracts; a report alone is displayed.</summary>
        public static RunMode RunModeOf(Alvovio.Diag.Framework.CmdLine cmdLine)
        {
            if (cmdLine.OpenFilename == null) return RunMode.None;
            if (cmdLine.IsCmdLineOption(CmdLineOption.ExtractEvtLog)) return RunMode.ExtractEvts;
            if (cmdLine.IsCmdLineOption(CmdLineOption.ExtractFiles)) return RunMode.ExtractFiles;
            return RunMode.DisplaySdr;
        }

        /// <summary>Starts unpacking the report on the command line while the window is made.</summary>
        public void BeginOpenSdb()
        {
            string report = App.Current.CmdLine.OpenFilename;
            if (report == null) return;
            lock (_Lock)
            {
                _OpeningFile = report;
                _Opening = Task.Run(() =>
                {
                    var sdb = new SdbFile(true);
                    sdb.Open(report);
                    return sdb;
                });
            }
        }

        /// <summary>The report unpacked: the one BeginOpenSdb started when it is this file, else unpacked now.</summary>
        public static SdbFile EndOpenSdb(string report)
        {
            report = Path.GetFullPath(report);
            Task<SdbFile> opening = null;
            lock (_Lock)
            {
                if (_Opening != null && string.Equals(_OpeningFile, report, StringComparison.OrdinalIgnoreCase)) opening = _Opening;
                _Opening = null;
            }
            if (opening != null) return opening.GetAwaiter().GetResult();
            var sdb = new SdbFile(true);
            sdb.Open(report);
            return sdb;
        }
    }
}
