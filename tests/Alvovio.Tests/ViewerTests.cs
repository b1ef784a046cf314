/*
 * Exercises viewer-side helpers. TestApp fixes the App members the code under test reads. The
 * tests cover run-mode detection and quoting round trips on the command line, and text lookup with
 * fallbacks from a temporary language database. They also check version comparison and an update
 * check that reads its version file from a web request answered from memory. The language test
 * resets DbLang and App.Current in finally. The https prefix registration stays in effect for the
 * rest of the process.
 */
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
            // A .sdr argument selects the mode, -extract and -extractevtlogs refine it in either
            // order, and -extract without a report gives None.
            Assert.Equal(RunMode.None, StartupManager.RunModeOf(new CmdLine(new string[0])));
            Assert.Equal(RunMode.DisplaySdr, StartupManager.RunModeOf(new CmdLine(new[] { "r.sdr" })));
            Assert.Equal(RunMode.ExtractFiles, StartupManager.RunModeOf(new CmdLine(new[] { "r.sdr", "-extract" })));
            Assert.Equal(RunMode.ExtractEvts, StartupManager.RunModeOf(new CmdLine(new[] { "-extractevtlogs", "r.sdr" })));
            Assert.Equal(RunMode.None, StartupManager.RunModeOf(new CmdLine(new[] { "-extract" })));

            var cmdLine = new CmdLine(new string[0]);
            // A space, embedded quotes and a trailing backslash are the cases quoting must
            // survive; the round trip has to return the same array.
            string[] words = { @"C:\My Reports\a.sdr", "say \"hi\"", @"end\" };
            Assert.Equal(words, cmdLine.UnquoteCommandLine(cmdLine.QuoteForCommandLine(words)));
        }

        [Fact]
        public void TextsComeInTheLanguageElseInEnglishElseAsTheirId()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".SdDb");
            using (var db = new Db(path))
            {
                // Each entry is language, text id and text. "No_LT" exists only in English, and
                // "Maybe_LT" exists nowhere.
                foreach (var text in new[] { new[] { "en", "Yes_LT", "Yes" }, new[] { "de", "Yes_LT", "Ja" }, new[] { "en", "No_LT", "No" }, new[] { "de", "PermissionsFor_LT", "Rechte für {1}" } })
                {
                    var sql = new Sql<LtTextTbl>(db);
                    sql.AddField(LtTextTbl.Iso, text[0]);
                    sql.AddField(LtTextTbl.LtId, text[1]);
                    sql.AddField(LtTextTbl.Text, text[2]);
                    sql.Insert();
                }
                // Only one language row is added, so DbLang.Languages must hold exactly the "de"
                // entry.
                var lang = new Sql<LanguageTbl>(db);
                lang.AddField(LanguageTbl.Iso, "de");
                lang.AddField(LanguageTbl.Name, "Deutsch");
                lang.Insert();
            }
            try
            {
                DbLang.Load(path);
                // Iso is set to "de" after loading, so lookups prefer German.
                App.Current = new TestApp { Iso = "de" };
                Assert.Equal("Ja", new LtString("Yes_LT").Text);
                Assert.Equal("No", new LtString("No_LT").Text);
                // An id with no text in any language comes back as the id itself.
                Assert.Equal("Maybe_LT", new LtString("Maybe_LT").Text);
                // "{1}" is filled by the single Format argument, giving "Rechte für /etc".
                Assert.Equal("Rechte für /etc", "PermissionsFor_LT".Format("/etc").Translate());
                Assert.Equal("Ja", "Yes_LT".Translate());
                Assert.Equal("de", Assert.Single(DbLang.Languages).Key);
            }
            finally
            {
                // Global language state and the current app are cleared so later tests start
                // without them, and the database file is removed.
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
            // MajorMinor compares only the first two parts, so 3.0 against 3.0 is Same despite 5.1
            // versus 9.9.
            Assert.Equal(SdVersion.Result.Same, new SdVersion(SdVersion.Type.MajorMinor, "3.0.5.1").CompareTo("3.0.9.9"));
        }

        /// <summary>A web request answered from memory: the version file the update check reads.</summary>
        private class VersionFileRequest : System.Net.WebRequest, System.Net.IWebRequestCreate
        {
            /// <summary>
            /// Static so every request created for the registered prefix serves the same text; null
            /// makes GetResponse throw WebException.
            /// </summary>
            public static string Body;
            private System.Net.WebHeaderCollection _Headers = new System.Net.WebHeaderCollection();

            public System.Net.WebRequest Create(Uri uri) { return new VersionFileRequest(); }
            public override System.Net.WebHeaderCollection Headers { get { return _Headers; } set { _Headers = value; } }
            public override System.Net.WebResponse GetResponse()
            {
                if (Body == null) throw new System.Net.WebException("unreachable");
                return new Response();
            }

            private class Response : System.Net.WebResponse
            {
                /// <summary>
                /// Each call builds a new stream over the UTF-8 bytes of Body, so the text can be
                /// read more than once.
                /// </summary>
                public override Stream GetResponseStream() { return new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Body)); }
            }
        }

        [Fact]
        public void TheUpdateCheckReadsTheVersionFile()
        {
            // From here on, WebRequest.Create for any https URI in this process returns a
            // VersionFileRequest.
            System.Net.WebRequest.RegisterPrefix("https:", new VersionFileRequest());
            var web = new Diag.Ui.Net4.WebVersion { DLFileDir = "/tmp" };
            // The comma-separated fields are the offered version, the setup file name and a
            // checksum.
            VersionFileRequest.Body = "3.0.5.1,Setup_New.msi,MD5:0123abcd";
            web.CheckWebVersion("2.1.0.0");
            Assert.Equal(Diag.Ui.Net4.WebVersion.WebVersionStatus.Newer, web.Status);
            Assert.Equal("3.0.5.1", web.Version.ToString());
            Assert.Equal("/tmp/Setup_New.msi", web.DLFileFullName);
            // An installed version equal to the offered one reports Older.
            web.CheckWebVersion("3.0.5.1");
            Assert.Equal(Diag.Ui.Net4.WebVersion.WebVersionStatus.Older, web.Status);
            // A file name that climbs out of DLFileDir with "../" must end in Error.
            VersionFileRequest.Body = "3.0.5.1,../evil.msi,MD5:0123abcd";
            web.CheckWebVersion("2.1.0.0");
            Assert.Equal(Diag.Ui.Net4.WebVersion.WebVersionStatus.Error, web.Status);
            // Null Body makes the request throw, which the check must turn into Error.
            VersionFileRequest.Body = null;
            web.CheckWebVersion("2.1.0.0");
            Assert.Equal(Diag.Ui.Net4.WebVersion.WebVersionStatus.Error, web.Status);
        }
    }
}
