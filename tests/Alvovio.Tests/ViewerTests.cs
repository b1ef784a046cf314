using System;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using CmdLine = Alvovio.Diag.Framework.CmdLine;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>The viewer's App, as far as the tests need it.</summary>
    public class TestApp : App
    {
        public override string Title { get { return "Test"; } }
        public override string VersionMajor { get { return "1"; } }
        public override AppType Type { get { return AppType.Viewer; } }
        public override string LangDbFileName { get { return "SdVLang.SdDb"; } }
        public override string Product { get { return "Test"; } }
        public override void InitAppInBackground() { }
    }

    public class ViewerTests
    {
        [Fact]
        public void CommandLineRunModes()
        {
            Assert.Equal(RunMode.None, StartupManager.RunModeOf(new CmdLine(new string[0])));
            Assert.Equal(RunMode.DisplaySdr, StartupManager.RunModeOf(new CmdLine(new[] { "r.sdr" })));
            Assert.Equal(RunMode.ExtractFiles, StartupManager.RunModeOf(new CmdLine(new[] { "r.sdr", "-extract" })));
            Assert.Equal(RunMode.ExtractEvts, StartupManager.RunModeOf(new CmdLine(new[] { "-extractevtlogs", "r.sdr" })));
            Assert.Equal(RunMode.None, StartupManager.RunModeOf(new CmdLine(new[] { "-extract" })));

            var cmdLine = new CmdLine(new string[0]);
            string[] words = { @"C:\My Reports\a.sdr", "say \"hi\"", @"end\" };
            Assert.Equal(words, cmdLine.UnquoteCommandLine(cmdLine.QuoteForCommandLine(words)));
        }

        [Fact]
        public void TextsComeInTheLanguageElseInEnglishElseAsTheirId()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".SdDb");
            using (var db = new Db(path))
            {
                foreach (var text in new[] { new[] { "en", "Yes_LT", "Yes" }, new[] { "de", "Yes_LT", "Ja" }, new[] { "en", "No_LT", "No" } })
                {
                    var sql = new Sql<LtTextTbl>(db);
                    sql.AddField(LtTextTbl.Iso, text[0]);
                    sql.AddField(LtTextTbl.LtId, text[1]);
                    sql.AddField(LtTextTbl.Text, text[2]);
                    sql.Insert();
                }
                var lang = new Sql<LanguageTbl>(db);
                lang.AddField(LanguageTbl.Iso, "de");
                lang.AddField(LanguageTbl.Name, "Deutsch");
                lang.Insert();
            }
            try
            {
                DbLang.Load(path);
                App.Current = new TestApp { Iso = "de" };
                Assert.Equal("Ja", new LtString("Yes_LT").Text);
                Assert.Equal("No", new LtString("No_LT").Text);
                Assert.Equal("Maybe_LT", new LtString("Maybe_LT").Text);
                Assert.Equal("de", Assert.Single(DbLang.Languages).Key);
            }
            finally
            {
                DbLang.Load(null);
                App.Current = null;
                File.Delete(path);
            }
        }

        [Fact]
        public void VersionComparison()
        {
            var version = new SdVersion(SdVersion.Type.Full, "3.0.5.1");
            Assert.Equal(SdVersion.Result.Higher, version.CompareTo("3.0.5.0"));
            Assert.Equal(SdVersion.Result.Lower, version.CompareTo("3.0.10.0"));
            Assert.Equal(SdVersion.Result.Same, version.CompareTo("3.0.5.1"));
            Assert.Equal(SdVersion.Result.Same, new SdVersion(SdVersion.Type.MajorMinor, "3.0.5.1").CompareTo("3.0.9.9"));
        }
    }
}
