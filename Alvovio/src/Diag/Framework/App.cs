using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Framework
{
    public enum AppType { Collector, Viewer }

    /// <summary>Shows a user interface element inside a host element.</summary>
    public delegate void DisplayUiElementHandler(object uiHostElement, object displayElement);

    /// <summary>The running program: what it is, its command line and the report it has open.</summary>
    public abstract class App
    {
        private Action _InitMenu;

        public static App Current { get; set; }

        public abstract string Title { get; }
        public abstract string VersionMajor { get; }
        public abstract AppType Type { get; }
        public abstract string LangDbFileName { get; }
        public abstract string Product { get; }

        /// <summary>The start's work that the user interface need not wait for.</summary>
        public abstract void InitAppInBackground();

        /// <summary>The command line the program parsed.</summary>
        public CmdLine CmdLine { get; set; }

        /// <summary>The open report, or null.</summary>
        public SdbFile Sdb { get; set; }

        /// <summary>The ISO code of the language texts are shown in.</summary>
        public string Iso { get; set; } = DbLang.DefaultIso;

        public string ExecutionDir { get { return AppDomain.CurrentDomain.BaseDirectory; } }

        public string PrivateTempDir { get { return BrileRoProperties.Current.PrivateTempDir.Path; } }

        public bool IsArchivePresent { get { return Sdb != null && Sdb.IsArchivePresent; } }

        /// <summary>The language database for the texts of context; every part's texts are in the one database.</summary>
        public DbLang OpenDbLang(TranslationContext context)
        {
            return DbLang.Open();
        }

        /// <summary>The archive of the open report's files collected whole (Files.7z); it holds nothing when the report has none.</summary>
        public IArchive OpenFiles7z()
        {
            return new Help.DC.ZipArchive(Sdb.Files7z);
        }

        public VarList VarList { get; } = new VarList();

        public DisplayUiElementHandler DisplayUiElement { get; private set; }

        /// <summary>Keeps the user interface's callbacks and runs InitAppInBackground on a worker thread.</summary>
        public void InitApp(DisplayUiElementHandler displayUiElement, Action initMenu)
        {
            DisplayUiElement = displayUiElement;
            _InitMenu = initMenu;
            Task.Run(() => InitAppInBackground()).ContinueWith(
                t => DebugLog.Current.Write(t.Exception.ToString()),
                TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>Builds the menus again through the user interface's callback, as after a change of language.</summary>
        public void InitMenu()
        {
            if (_InitMenu != null) _InitMenu();
        }

        /// <summary>
        /// Writes the files collected whole (Files.7z) of the report on the command line into the
        /// folder beside it named after it with "_Files".
        /// </summary>
        public void ExtractFiles()
        {
            string report = CmdLine.OpenFilename;
            string dest = Path.GetFullPath(Path.ChangeExtension(report, null) + "_Files");
            try
            {
                var sdb = new SdbFile(true);
                sdb.Open(report);
                if (!sdb.IsArchivePresent)
                {
                    Tell(report + " holds no collected files.");
                    return;
                }
                int count = 0;
                using (var zip = ZipFile.OpenRead(sdb.Files7z))
                {
                    foreach (var entry in zip.Entries)
                    {
                        string target = Path.GetFullPath(Path.Combine(dest, entry.FullName.TrimStart('/', '\\')));
                        if (entry.Name.Length == 0 || !target.StartsWith(dest + Path.DirectorySeparatorChar, StringComparison.Ordinal)) continue;
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        entry.ExtractToFile(target, true);
                        count++;
                    }
                }
                Tell(count + " files extracted to " + dest);
            }
            catch (Exception e)
            {
                Tell("Cannot extract the files of " + report + ": " + e.Message);
            }
        }

        /// <summary>
        /// Writes each event log of the report on the command line as an .evt file (the writer of
        /// the event-log export dialog) into the folder beside it named after it with "_EventLogs".
        /// </summary>
        public void ExtractEvtLogs()
        {
            string report = CmdLine.OpenFilename;
            string dest = Path.ChangeExtension(report, null) + "_EventLogs";
            try
            {
                var sdb = new SdbFile(true);
                sdb.Open(report);
                int count = 0;
                using (Db db = sdb.OpenDb())
                {
                    var logs = new Sql<EventLogTbl>(db);
                    logs.AddFieldKeyword(EventLogTbl.LogName_LTH, SqlInst.Keyword.DISTINCT);
                    foreach (DataRow row in logs.ExecuteRows().Rows)
                    {
                        string log = row[0].ToString();
                        Directory.CreateDirectory(dest);
                        string name = string.Join("_", log.Split(Path.GetInvalidFileNameChars())) + ".evt";
                        using (var fs = new FileStream(Path.Combine(dest, name), FileMode.Create, FileAccess.Write))
                        using (var writer = new EventLogFileWriter(fs))
                            writer.Write(db, log);
                        count++;
                    }
                }
                Tell(count + " event logs extracted to " + dest);
            }
            catch (Exception e)
            {
                Tell("Cannot extract the event logs of " + report + ": " + e.Message);
            }
        }

        /// <summary>A result of a run without a window: on the console and in the debug log.</summary>
        protected static void Tell(string message)
        {
            Console.WriteLine(message);
            DebugLog.Current.Write(message);
        }
    }
}
