/*
 * Builds one report by running the collector on a script written here, then lets every test read
 * the report's database. The constructor creates a temp directory holding a two-line text file and
 * a script. The script lists filesystems, runs parse commands, sends command output to each data
 * destination, runs one command that cannot exist, and collects one output as a file with a view.
 * It then runs the collector, requires exit code 0, unzips the report and opens Report.sdb.
 * ScriptTests receives this single instance through IClassFixture and queries it with Values.
 */
using System;
using System.IO;
using System.IO.Compression;
using Alvovio.Diag.Framework;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>Runs the collector's start with a script made here, and keeps the report's database.</summary>
    public class ScriptReport : IDisposable
    {
        /// <summary>
        /// A fresh GUID per fixture keeps concurrent runs from sharing or deleting each other's
        /// files.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "script-test-" + Guid.NewGuid().ToString("N"));
        public readonly Db Db;

        public ScriptReport()
        {
            Directory.CreateDirectory(Dir);
            // With "\n" endings, cat yields exactly two lines, "first" and "second", which the row
            // counts and row numbers below depend on.
            File.WriteAllText(Path.Combine(Dir, "lines.txt"), "first\nsecond\n");
            string script = Path.Combine(Dir, "script.xaml");
            // Dir is spliced into the single-quoted CmdArgs attributes so that every command reads
            // the same lines.txt.
            File.WriteAllText(script, @"<Script xmlns='urn:Alvovio.Script'>
  <ScNixFilesystem Name='Filesystems' />
  <ScNixParse Name='Parse'>
    <ScNixCommand Name='Release' LookupName='Kernel' CmdLine='uname' CmdArgs='-r' ToSdProdVar='True' />
    <ScNixCommand Name='Lines' CmdLine='/bin/cat' CmdArgs='" + Dir + @"/lines.txt' />
  </ScNixParse>
  <ScNixCommands Name='Commands'>
    <ScNixCommand2 Name='Vars' LookupName='lines' CmdLine='cat' CmdArgs='" + Dir + @"/lines.txt' DataDestination='ToSdProdVarTbl' />
    <ScNixCommand2 Name='Parsed' CmdLine='cat' CmdArgs='" + Dir + @"/lines.txt' DataDestination='ToNixParsedTbl' />
    <ScNixCommand2 Name='ToFile' CmdLine='cat' CmdArgs='" + Dir + @"/lines.txt' DataDestination='ToFile' FileName='linesfile' />
    <ScNixCommand2 Name='Missing' CmdLine='no-such-command-here' DataDestination='ToNixParsedTbl' />
  </ScNixCommands>
  <ScNixCmds Name='Cmds'>
    <ScNixCmdToFile Name='CmdFile' CmdLine='cat' CmdArgs='" + Dir + @"/lines.txt' FileName='cmdfile'>
      <ScNixCmdToFile.Views><ViewTextFile Path='Test_LT\CmdFile_LT' /></ScNixCmdToFile.Views>
    </ScNixCmdToFile>
  </ScNixCmds>
</Script>");
            string sdr = Path.Combine(Dir, "report.sdr");
            // The exit code must be 0 even though the 'Missing' command fails.
            Assert.Equal(0, CollectorReport.RunCollector(sdr, script));
            // The .sdr is a zip archive; it is extracted into "x", where Report.sdb is the
            // database the tests query.
            ZipFile.ExtractToDirectory(sdr, Path.Combine(Dir, "x"));
            Db = new Db(Path.Combine(Dir, "x", "Report.sdb"));
        }

        /// <summary>
        /// Returns column 0 of every row, in row order; a query with no rows gives an empty array.
        /// </summary>
        public object[] Values(string statement)
        {
            var rows = Db.Rows(statement, null).Rows;
            var values = new object[rows.Count];
            for (int i = 0; i < rows.Count; i++) values[i] = rows[i][0];
            return values;
        }

        public void Dispose()
        {
            // The database is closed before the whole tree is removed, including the script,
            // report and extracted files.
            Db.Dispose();
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// xUnit builds one ScriptReport for all tests in this class and disposes it after the last
    /// one, so the collector runs once.
    /// </summary>
    public class ScriptTests : IClassFixture<ScriptReport>
    {
        private readonly ScriptReport _Report;

        public ScriptTests(ScriptReport report)
        {
            _Report = report;
        }

        [Fact]
        public void ParseCommandsWriteProductVariablesAndParsedRows()
        {
            var release = _Report.Values("SELECT Value_LTH FROM SdProdVarTbl WHERE Name_LTH = 'Release.0' AND LookupName_LTH = 'Kernel'");
            // The variable is named after the command plus a zero-based line index ('Release.0').
            // It must equal uname's recorded output with newline characters (char(10)) trimmed.
            Assert.Equal(_Report.Values("SELECT trim(Output_LTH, char(10)) FROM NixExeTbl WHERE Exe_LTH = 'uname' AND Args_LTH = '-r'"), release);
            Assert.Equal(new object[] { "first", "second" }, _Report.Values("SELECT DataLine_LTH FROM NixParsed WHERE CmdName_LTH = 'Lines' ORDER BY RowNumber_LTH"));
        }

        [Fact]
        public void CommandsWriteToEachDestination()
        {
            // Two output lines produce one variable each, named "Vars.0" and "Vars.1".
            Assert.Equal(new object[] { "Vars.0", "Vars.1" }, _Report.Values("SELECT Name_LTH FROM SdProdVarTbl WHERE LookupName_LTH = 'lines' ORDER BY Name_LTH"));
            // RowNumber_LTH 1 selects "second", so parsed rows are numbered from zero.
            Assert.Equal(new object[] { "second" }, _Report.Values("SELECT DataLine_LTH FROM NixParsed WHERE CmdName_LTH = 'Parsed' AND RowNumber_LTH = 1"));
            Assert.Equal(new object[] { "linesfile" }, _Report.Values("SELECT Filename_LTH FROM FsFiles WHERE Filename_LTH = 'linesfile'"));
        }

        [Fact]
        public void AMissingCommandIsRecordedAndTheScriptGoesOn()
        {
            // The unknown command still gets a NixExeTbl row with status "Nostrings", and it adds
            // no parsed rows.
            Assert.Equal(new object[] { "Nostrings" }, _Report.Values("SELECT Status_LTH FROM NixExeTbl WHERE Exe_LTH = 'no-such-command-here'"));
            Assert.Empty(_Report.Values("SELECT * FROM NixParsed WHERE CmdName_LTH = 'Missing'"));
        }

        [Fact]
        public void CmdToFileCollectsTheOutputWithItsView()
        {
            Assert.Equal(new object[] { "cmdfile" }, _Report.Values("SELECT Filename_LTH FROM FsFiles WHERE Filename_LTH = 'cmdfile'"));
            // Collected file contents travel in a Files.7z entry beside the database inside the
            // report zip.
            using (var zip = ZipFile.OpenRead(Path.Combine(_Report.Dir, "report.sdr")))
                Assert.NotNull(zip.GetEntry("Files.7z"));
            // The view path given in the script's Views element must join to a view displayed by
            // SdvData.TextFile.
            Assert.Equal(new object[] { "SdvData.TextFile" }, _Report.Values(@"SELECT v.DisplayedBy FROM SdViewPathTbl p JOIN SdViewTbl v ON v.RowId = p.ViewRowIdFK WHERE p.Path = 'Test_LT\CmdFile_LT'"));
        }

        [Fact]
        public void FilesystemsFromMount()
        {
            // Contains rather than Equal, since the host may have many mounts and only "/" is
            // certain.
            Assert.Contains("/", _Report.Values("SELECT MountPoint_LTH FROM NixFilesystemTbl"));
        }
    }
}
