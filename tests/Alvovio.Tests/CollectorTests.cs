using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Help;
using CmdLine = Alvovio.Diag.Framework.CmdLine;
using Xunit;

// The tests share the process' report, temp folder and App.Current: they must not overlap.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Alvovio.Tests
{
    /// <summary>Runs the Linux collector's start once and keeps its report's database for the tests.</summary>
    public class CollectorReport : IDisposable
    {
        /// <summary>
        /// A fresh folder per fixture, so runs never share files; Dispose deletes it.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "collector-test-" + Guid.NewGuid().ToString("N"));
        public string Sdr { get { return Path.Combine(Dir, "report.sdr"); } }
        public readonly Db Db;
        public readonly int ExitCode;

        public CollectorReport()
        {
            Directory.CreateDirectory(Dir);
            // The exit code is kept for a test to assert rather than checked here.
            ExitCode = RunCollector(Sdr);
            // The .sdr is a zip; its Report.sdb is read from a copy extracted under x.
            ZipFile.ExtractToDirectory(Sdr, Path.Combine(Dir, "x"));
            Db = new Db(Path.Combine(Dir, "x", "Report.sdb"));
        }

        /// <summary>
        /// Runs the collector's start as its own process, as it is run on a machine (Mono's XAML
        /// reader fails in a process that has loaded WindowsBase, as the viewer's tests do).
        /// </summary>
        public static int RunCollector(params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LinuxCollector.exe");
            // Each argument is wrapped in double quotes so that a path with spaces stays one
            // argument.
            var info = new System.Diagnostics.ProcessStartInfo("mono", "\"" + exe + "\" \"" + string.Join("\" \"", args) + "\"") { UseShellExecute = false };
            using (var process = System.Diagnostics.Process.Start(info))
            {
                // ExitCode can only be read once the process has exited.
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        public DataRowCollection Rows(string statement)
        {
            return Db.Rows(statement, null).Rows;
        }

        public string ViewOf(string path)
        {
            // The path goes into the statement as a literal, so it must hold no single quote.
            var rows = Rows("SELECT v.DisplayedBy FROM SdViewPathTbl p JOIN SdViewTbl v ON v.RowId = p.ViewRowIdFK WHERE p.Path = '" + path + "'");
            // Null when no view has that path.
            return rows.Count == 0 ? null : (string)rows[0][0];
        }

        public void Dispose()
        {
            // The database is closed first, since its file lies inside the folder being deleted.
            Db.Dispose();
            Directory.Delete(Dir, true);
        }
    }

    public class CollectorTests : IClassFixture<CollectorReport>
    {
        private readonly CollectorReport _Report;

        public CollectorTests(CollectorReport report)
        {
            _Report = report;
        }

        private object One(string statement)
        {
            var rows = _Report.Rows(statement);
            // Fails with a clear message instead of an index error when the query gives no row.
            Assert.NotEmpty(rows.Cast<DataRow>());
            return rows[0][0];
        }

        /// <summary>
        /// Runs one OS collector in this process into a report made here, each named command
        /// replaced by a shell script first on the PATH, and gives what the statement reads.
        /// </summary>
        private static DataRowCollection CollectWith(string collector, string statement, params string[] commandsAndScripts)
        {
            string dir = Path.Combine(Path.GetTempPath(), "os-test-" + Guid.NewGuid().ToString("N"));
            string path = Environment.GetEnvironmentVariable("PATH");
            Directory.CreateDirectory(dir + "/bin");
            try
            {
                // The arguments come in pairs: a command name, then its script body.
                for (int i = 0; i < commandsAndScripts.Length; i += 2)
                {
                    File.WriteAllText(dir + "/bin/" + commandsAndScripts[i], "#!/bin/sh\n" + commandsAndScripts[i + 1] + "\n");
                    // Without the execute bit the shell would not run the script in place of the
                    // real command.
                    Assert.True(new NixExe("chmod", "+x " + dir + "/bin/" + commandsAndScripts[i]).Execute());
                }
                // The script folder goes first on PATH so that its scripts shadow the real
                // commands.
                Environment.SetEnvironmentVariable("PATH", dir + "/bin:" + path);
                Help.Globals.UserSdb.Current = new Help.Globals.UserSdb(dir + "/report.sdb");
                BrileRoProperties.Current.PrivateTempDir = new BrileRoProperties.PrivateDir(dir + "/private");
                // The report, the private temp folder and the Linux types are set up before the
                // collector runs against them.
                new Help.DC.RegisterLinuxTypes().Register();
                using (Db db = Help.Globals.UserSdb.Current.OpenDb())
                {
                    new Diag.Os.Linux.MinimalOsCollectors().MultiThreadCollectors.Single(c => c.GetType().Name == collector).Collect(db);
                    return db.Rows(statement, null).Rows;
                }
            }
            finally
            {
                // PATH is restored even on failure, so later tests run the real commands.
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void WritesAReportWithAPathForEveryView()
        {
            Assert.Equal(0, _Report.ExitCode);
            long views = (long)One("SELECT COUNT(*) FROM SdViewTbl");
            Assert.True(views > 5);
            // Every view has a path: the views referenced by paths are as many as the views.
            Assert.Equal(views, (long)One("SELECT COUNT(DISTINCT ViewRowIdFK) FROM SdViewPathTbl"));
            Assert.Equal(0L, One("SELECT COUNT(*) FROM SdCmdTbl WHERE Status_LTH = 'Fail'"));
        }

        [Fact]
        public void Memory()
        {
            var row = _Report.Rows("SELECT TotalPhys_LTH, MemoryLoad_LTH, MemoryLoadStr_LTH FROM Memory")[0];
            Assert.True((long)row[0] > 0);
            // The load string is the load followed by " %"; for example, 42 gives "42 %".
            Assert.Equal(row[1] + " %", row[2]);
        }

        [Fact]
        public void MemoryWhenFreeFails()
        {
            // The free script exits with 1, so the load string falls back to "0 %" and the run is
            // recorded as Failed.
            var row = CollectWith("ScMemory", "SELECT m.MemoryLoadStr_LTH, e.Status_LTH FROM Memory m, NixExeTbl e WHERE e.Exe_LTH = 'free'", "free", "exit 1")[0];
            Assert.Equal("0 %", row[0]);
            Assert.Equal("Failed", row[1]);
        }

        [Fact]
        public void EnvironmentVariables()
        {
            Assert.Equal(Environment.GetEnvironmentVariable("PATH"), One("SELECT Value_LTH FROM OsVarTbl WHERE Name_LTH = 'PATH' AND VarType_LTH = 'Process'"));
        }

        [Fact]
        public void SystemAndSystemInformation()
        {
            Assert.False(string.IsNullOrEmpty((string)One("SELECT Name_LTH FROM SdSystem")));
            Assert.Equal(Environment.MachineName, One("SELECT Value_LTH FROM DbVarTbl WHERE Name_LTH = 'ComputerName'"));
            Assert.Equal("SdvData.Grid", _Report.ViewOf(@"Os_LT\SystemInformation_LT"));
        }

        [Fact]
        public void Cpu()
        {
            Assert.Equal(Environment.ProcessorCount.ToString(), One("SELECT CpuCounts_LTH FROM NixCpuInfo"));
            Assert.Equal((long)Environment.ProcessorCount, One("SELECT Count_LTH FROM CpuModelInfo"));
        }

        [Fact]
        public void CpuFromLscpuWithHeaderLines()
        {
            // Newer lscpu prints headers with nothing after the colon, their values indented below.
            var row = CollectWith("ScCpu", "SELECT Architecture_LTH, Virtulization_LTH FROM NixCpuInfo", "lscpu",
                "echo 'Architecture:          x86_64'; echo 'Virtualization features:'; echo '  Virtualization type: full'")[0];
            Assert.Equal("x86_64", row[0]);
            Assert.Equal("full", row[1]);
        }

        [Fact]
        public void KernelRoutes()
        {
            // Only that a route row exists is checked, not its status.
            One("SELECT Status_LTH FROM NixExeTbl WHERE Exe_LTH = 'route'");
            Assert.Equal("SdvData.Grid", _Report.ViewOf(@"Os_LT\Network_LT\KernelRoute_LT"));
        }

        [Fact]
        public void Network()
        {
            Assert.Equal("127.0.0.1", One("SELECT Address_LTH FROM NicIpTbl WHERE Address_LTH = '127.0.0.1'"));
            Assert.Equal("SdvData.Grid", _Report.ViewOf(@"Os_LT\Network_LT\Ips_LT"));
            Assert.Equal("SdvData.TextFile", _Report.ViewOf(@"Os_LT\Network_LT\IpAddress_LT"));
            Assert.Equal("SdvData.TextFile", _Report.ViewOf(@"Os_LT\Network_LT\NameServer1_LT"));
        }

        [Fact]
        public void NetworkAddressesFromCurrentIfconfig()
        {
            var rows = CollectWith("ScNetworkInfo", "SELECT Address_LTH, AddressFamily_LTH FROM NicIpTbl", "ifconfig",
                "echo 'lo: flags=73<UP,LOOPBACK,RUNNING>  mtu 65536'; echo '        inet 127.0.0.1  netmask 255.0.0.0'; echo '        inet6 ::1  prefixlen 128  scopeid 0x10<host>'");
            // There is one row per inet line, in the order ifconfig prints them, with the family
            // named as in AddressFamily.
            Assert.Equal(new[] { "127.0.0.1 InterNetwork", "::1 InterNetworkV6" }, rows.Cast<DataRow>().Select(r => r[0] + " " + r[1]));
        }

        [Fact]
        public void InstalledPackagesFromDpkgWhenRpmIsAbsent()
        {
            // Holds on a machine with dpkg and no rpm.
            Assert.Equal("dpkg", One("SELECT PkgName_LTH FROM NixInstalledPkg WHERE PkgName_LTH = 'dpkg'"));
            Assert.Equal("SdvData.Grid", _Report.ViewOf(@"Os_LT\Packages_LT\Installed_LT"));
        }

        [Fact]
        public void Processes()
        {
            // ps gives sizes in KiB: the init process' resident size is far more than 1 KB.
            string rss = (string)One("SELECT RSS_LTH FROM NixProcesses WHERE PID_LTH = 1");
            Assert.DoesNotContain(" B", rss);
            Assert.Equal("SdvData.Grid", _Report.ViewOf(@"Os_LT\Processes_LT\Processes_LT"));
        }

        [Fact]
        public void ServicesOrTheReasonThereAreNone()
        {
            // This machine has `service` (and no running systemd): its services are listed.
            string view = _Report.ViewOf(@"Os_LT\Services_LT");
            // Either the services grid or an error view explaining why there are none.
            Assert.Contains(view, new[] { "SdvData.Grid", "SdvData.ExceptionError" });
            if (view == "SdvData.Grid")
                Assert.NotEmpty(_Report.Rows("SELECT ServiceName_LTH FROM NixServiceTbl WHERE ServiceName_LTH <> ''").Cast<DataRow>());
        }

        [Fact]
        public void ServicesFromSystemctlWithAFailedUnit()
        {
            // systemctl marks a failed unit with a dot before its name.
            var rows = CollectWith("ScServices", "SELECT ServiceName_LTH, Status_LTHD FROM NixServiceTbl ORDER BY ServiceName_LTH", "systemctl",
                "echo '  UNIT           LOAD   ACTIVE SUB    DESCRIPTION'; echo '\u25cf bad.service  loaded failed failed Bad'; echo '  ok.service   loaded active exited Ok'; echo 'LOAD   = Reflects whether the unit definition was properly loaded.'");
            // The dot and ".service" are stripped, "failed" reads as Failed and "active exited" as
            // Stopped, and the legend line gives no row.
            Assert.Equal(new[] { "bad Failed", "ok Stopped" }, rows.Cast<DataRow>().Select(r => r[0] + " " + r[1]));
        }

        [Fact]
        public void OsSummary()
        {
            Assert.Contains("FlowDocument", (string)One("SELECT Doc_LTH FROM FlowDoc WHERE Name_LTH = 'OsSummary'"));
            Assert.Equal("SdvData.FlowDoc", _Report.ViewOf("Os"));
        }

        [Fact]
        public void DefaultScriptWritesEveryFamilyAndTheFileViews()
        {
            // Each query only asserts that at least one row exists.
            One("SELECT Value_LTH FROM SdProdVarTbl WHERE Name_LTH = 'OsReleaseVersion.0'");
            One("SELECT Value_LTH FROM SdProdVarTbl WHERE LookupName_LTH = 'nixhosts'");
            One("SELECT DataLine_LTH FROM NixParsed WHERE CmdName_LTH = 'Uptime'");
            One("SELECT Filename_LTH FROM FsFiles WHERE Filename_LTH = 'lsblk'");
            One("SELECT MountPoint_LTH FROM NixFilesystemTbl");
            Assert.Equal("SdvData.FileExp", _Report.ViewOf(@"Files_LT\FileExplorer_LT"));
            Assert.Equal("SdvData.CollectedFiles", _Report.ViewOf(@"Files_LT\CollectedFiles_LT"));
            Assert.Equal("SdvData.NoDisplay", _Report.ViewOf("CustomTools_LT"));
        }

        private object ViewObject(string path)
        {
            long id = (long)One("SELECT ViewRowIdFK FROM SdViewPathTbl WHERE Path = '" + path + "'");
            // The view's object is built with the test folder as its base directory.
            return Diag.Tables.SdView.Lookup(_Report.Db, id).GetObject(AppDomain.CurrentDomain.BaseDirectory);
        }

        [Fact]
        public void AGridViewGivesItsRows()
        {
            var select = (SqlSelectSerialize)ViewObject(@"Os_LT\Processes_LT\Processes_LT");
            var rows = select.GetSql(_Report.Db).ExecuteRows();
            Assert.Equal("Command_LTH", rows.Columns[0].ColumnName);
            Assert.Contains(rows.Rows.Cast<DataRow>(), r => (long)r["PID_LTH"] == 1);
        }

        [Fact]
        public void ATextFileViewGivesItsText()
        {
            var file = (TextFileSerialize)ViewObject(@"Os_LT\Network_LT\NameServer1_LT");
            Diag.Tables.TextFileTransform.Transform? transform;
            var blob = Help.DC.TextFileCollector.GetFileData(_Report.Db, file.FileUID, out transform, Help.DC.FormatType.Text, new Diag.Tables.TextFileTransform.Transform[0]);
            // The NameServer1 view holds this machine's /etc/resolv.conf unchanged.
            Assert.Equal(File.ReadAllText("/etc/resolv.conf"), blob.ToString());
        }

        [Fact]
        public void TheFileExplorerAndTheCollectedFilesListReadTheCollectedFiles()
        {
            var roots = Diag.Os.DirectoryInfo.LookupWithConditions(_Report.Db, new SqlWhere().And(Diag.Tables.FsDirectories.ParentDirectory_LTH, SqlWhere.Operator.Equals, 0));
            // The only top-level folder is "/", the one whose parent is 0.
            Assert.Equal("/", Assert.Single(roots).NativePath);
            var collected = Diag.Os.FileInfo.LookupAllWithCollectedContents(_Report.Db);
            var lsblk = Assert.Single(collected, f => f.Name == "lsblk");
            Assert.False(string.IsNullOrEmpty(lsblk.GetPathInArchive()));
            var item = new Diag.Ui.Net4.FileDirItemModel(lsblk);
            // The model's size column equals the recorded size in bytes.
            Assert.Equal((long)lsblk.Size, item.GetValue((int)Diag.Ui.Net4.FileDirItemModel.Columns.FileSizeInBytes, _Report.Db));
        }

        [Fact]
        public void LinkTargets()
        {
            string dir = Path.Combine(Path.GetTempPath(), "links-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(dir + "/target.txt", "t");
                Assert.True(new NixExe("ln", "-s target.txt " + dir + "/relative").Execute());
                Assert.True(new NixExe("ln", "-s " + dir + "/target.txt " + dir + "/absolute").Execute());
                // A relative link's target comes back as written, not resolved against its folder.
                Assert.Equal("target.txt", Help.DC.Nix.FileSystem.LinuxFileSystemUtils.Link(dir + "/relative"));
                Assert.Equal(dir + "/target.txt", Help.DC.Nix.FileSystem.LinuxFileSystemUtils.Link(dir + "/absolute"));
                // A path with no link gives null.
                Assert.Null(Help.DC.Nix.FileSystem.LinuxFileSystemUtils.Link(dir + "/missing"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void TheViewerOpensTheReportAndExtractsItsFiles()
        {
            // The tests share App.Current, so it is reset to null in finally.
            App.Current = new TestApp { CmdLine = new CmdLine(new[] { _Report.Sdr, "-extract" }) };
            try
            {
                App.Current.Sdb = StartupManager.EndOpenSdb(_Report.Sdr);
                Assert.True(App.Current.IsArchivePresent);
                using (Db sdb = App.Current.Sdb.OpenDb())
                {
                    var sql = new Sql<Diag.Tables.SdViewPathTbl>(sdb);
                    sql.AddFields(Diag.Tables.SdViewPathTbl.Path, Diag.Tables.SdViewTbl.DisplayedBy);
                    sql.Join(SqlInst.JoinType.Inner, Diag.Tables.SdViewTbl.RowId, Diag.Tables.SdViewPathTbl.ViewRowIdFK);
                    Assert.Contains(sql.ExecuteRows().Rows.Cast<DataRow>(), r => (string)r[1] == "SdvData.FlowDoc");
                }
                App.Current.ExtractFiles();
                // Extraction writes the files to report_Files beside the .sdr.
                Assert.NotEmpty(Directory.GetFiles(Path.Combine(_Report.Dir, "report_Files"), "*", SearchOption.AllDirectories));
            }
            finally
            {
                App.Current = null;
            }
        }
    }
}
