using System;
using System.IO;
using System.IO.Compression;
using Alvovio.Diag.Framework;
using Alvovio.Help.DC;
using Alvovio.Help.Globals;
using Alvovio.Help.ScriptEngine;
using Alvovio.Help.Startup;

namespace Alvovio.Help.DC.Nix
{
    /// <summary>
    /// The Linux collector: LinuxCollector.exe report.sdr [script.xaml] collects this machine into
    /// report.sdr, a zip of the report database (Report.sdb) and of the collected files
    /// (Files.7z): the OS collectors first, then the collection script (DefaultScript.xaml beside
    /// the program when none is named).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var cmdLine = new CmdLine(args);
            if (cmdLine.Arguments.Count < 1)
            {
                Console.Error.WriteLine("usage: LinuxCollector.exe <report.sdr> [<script.xaml>]");
                return 2;
            }
            new RegisterLinuxTypes().Register();
            var startup = SdFactory.Create<IStartupForOs>();
            startup.RegisterBrileRoProperties();
            startup.BackgroundInit();

            string dir = BrileRoProperties.Current.PrivateTempDir.Path;
            UserSdb.Current = new UserSdb(Path.Combine(dir, "Report.sdb"));
            SdFactory.Create<IMinimalOsCollectors>().RunCollectors();
            string script = cmdLine.Arguments.Count > 1 ? cmdLine.Arguments[1]
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DefaultScript.xaml");
            using (Db db = UserSdb.Current.OpenDb())
                Script.Load(script).RunRecorded(db);

            string report = Path.GetFullPath(cmdLine.Arguments[0]);
            File.Delete(report);
            using (var zip = ZipFile.Open(report, ZipArchiveMode.Create))
                foreach (string name in new[] { "Report.sdb", "Files.7z" })
                    if (File.Exists(Path.Combine(dir, name))) zip.CreateEntryFromFile(Path.Combine(dir, name), name);
            Directory.Delete(dir, true);
            Console.WriteLine("Report written: " + report);
            return 0;
        }
    }
}
