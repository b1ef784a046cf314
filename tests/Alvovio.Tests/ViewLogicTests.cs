using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Alvovio.Diag.DC.Nix;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui.Net4;
using Alvovio.Help.DataCollector.FileSys;
using Alvovio.Help.DC;
using Alvovio.Help.DC.LinuxFileSystem;
using Alvovio.Help.Globals;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>The viewer's plain logic: what touches no WPF type.</summary>
    public class ViewLogicTests
    {
        [Fact]
        public void EventLogExport()
        {
            // Only the last word of the log name is kept before ".evt".
            Assert.Equal("Application.evt", new ExportLog("Microsoft Windows Application").FileName);
            Assert.Equal("System.evt", new ExportLog("System").FileName);

            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sdb");
            try
            {
                using (var db = new Db(path))
                {
                    foreach (long number in new[] { 7L, 8L })
                    {
                        var sql = new Sql<EventLogTbl>(db);
                        sql.AddField(EventLogTbl.LogName_LTH, "System");
                        sql.AddField(EventLogTbl.RecordNumber_LTH, number);
                        // A fixed UTC time keeps the written bytes independent of the local zone.
                        sql.AddField(EventLogTbl.TimeGenerated_LTH, new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc));
                        sql.AddField(EventLogTbl.EventId_LTH, 1000L + number);
                        sql.AddField(EventLogTbl.Source_LTH, "test");
                        sql.Insert();
                    }
                    var stream = new MemoryStream();
                    // The writer is disposed before ToArray, so all its output has been written.
                    using (var writer = new EventLogFileWriter(stream)) writer.Write(db, "System");
                    byte[] evt = stream.ToArray();
                    Assert.Equal(0x654c664c, BitConverter.ToInt32(evt, 4));
                    // 9 is one more than the highest record number inserted (8), and the value at
                    // 28 is the lowest (7).
                    Assert.Equal(9, BitConverter.ToInt32(evt, 24));
                    Assert.Equal(7, BitConverter.ToInt32(evt, 28));
                    // The same signature at 48 + 4 as at offset 4 places the first record right
                    // after a 48-byte header.
                    Assert.Equal(0x654c664c, BitConverter.ToInt32(evt, 48 + 4));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void CsvWritesWhatItReadsBack()
        {
            var text = new StringWriter();
            // A null is written as an empty field and a number as its text. The comma and the
            // quotes force quoting.
            new CSVWriter(text, false).WriteRow(new object[] { "plain", "a, b", "say \"hi\"", null, 5 });
            // ParseRow takes a single row without its line end.
            Assert.Equal(new List<string> { "plain", "a, b", "say \"hi\"", "", "5" }, CSVReader.ParseRow(text.ToString().TrimEnd('\r', '\n'), '"'));
        }

        /// <summary>Opens as the viewer's report one that holds the contents of dir/a.txt; gives the file's uid.</summary>
        private static long OpenReportOfAFile(string dir, string contents)
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(dir + "/a.txt", contents);
            // These statics are process-wide; the tests that set them reset App.Current in
            // finally.
            UserSdb.Current = new UserSdb(dir + "/" + SdbFile.ReportDbName);
            BrileRoProperties.Current.PrivateTempDir = new BrileRoProperties.PrivateDir(dir + "/private");
            // Registration has to come before SdFactory can build the file collector.
            new RegisterLinuxTypes().Register();
            long uid;
            using (Db db = UserSdb.Current.OpenDb())
                uid = SdFactory.CreateArgs<IFileInfoCollector>(TranslationContext.Cmd, db).CollectFileContents(dir + "/a.txt", SystemView.Physical, FormatType.Text);
            // SdbFile opens report archives, so the database is wrapped in a zip under its report
            // name.
            using (var zip = System.IO.Compression.ZipFile.Open(dir + "/r.sdr", System.IO.Compression.ZipArchiveMode.Create))
                System.IO.Compression.ZipFileExtensions.CreateEntryFromFile(zip, dir + "/" + SdbFile.ReportDbName, SdbFile.ReportDbName);
            var sdb = new SdbFile(false);
            sdb.Open(dir + "/r.sdr");
            App.Current = new TestApp { Sdb = sdb };
            return uid;
        }

        [Fact]
        public void AnExportedFileReplacesALongerOneOfTheSameName()
        {
            string dir = Path.Combine(Path.GetTempPath(), "export-test-" + Guid.NewGuid().ToString("N"));
            try
            {
                long uid = OpenReportOfAFile(dir, "new\n");
                IFileInfo info;
                using (Db db = App.Current.Sdb.OpenDb()) info = FileUtils.Lookup(db, uid);
                Directory.CreateDirectory(dir + "/out");
                // The old target is 22 bytes and the export is 4. Writing without truncating would
                // leave 18 bytes of the old file behind.
                File.WriteAllText(dir + "/out/a.txt", "an older, longer file\n");
                new FileModalBase().ExportFile(info, dir + "/out");
                Assert.Equal("new\n", File.ReadAllText(dir + "/out/a.txt"));

                File.WriteAllText(dir + "/out/a.txt", "an older, longer file\n");
                // The method is private and static. Giving the exact parameter types selects this
                // overload.
                var export = typeof(FileDirItemModel).GetMethod("ExportToFile", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic, null,
                    new[] { typeof(IFileInfo), typeof(string), typeof(Diag.Tables.TextFileTransform.Transform[]) }, null);
                // An empty transform list writes the contents as stored.
                Assert.True((bool)export.Invoke(null, new object[] { info, dir + "/out/a.txt", new Diag.Tables.TextFileTransform.Transform[0] }));
                Assert.Equal("new\n", File.ReadAllText(dir + "/out/a.txt"));
            }
            finally
            {
                App.Current = null;
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ABinaryFileListLoadedAgainListsItsFilesOnce()
        {
            string dir = Path.Combine(Path.GetTempPath(), "binary-list-test-" + Guid.NewGuid().ToString("N"));
            try
            {
                long uid = OpenReportOfAFile(dir, "data");
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    var member = new Sql<SdGroupsTbl>(db);
                    member.AddField(SdGroupsTbl.Group_LTH, "bin");
                    member.AddField(SdGroupsTbl.TypeI_LTHD, (int)SdGroupsTbl.ItemType.File);
                    member.AddField(SdGroupsTbl.ItemUID_LTH, uid);
                    member.Insert();
                }
                var list = new ViewBinaryFileList { Groups = { "bin" } };
                var model = new BinaryFileModel();
                model.ParseObjectFromXml(list);
                // Parsing the same list twice must replace the items, not append a second copy.
                model.ParseObjectFromXml(list);
                Assert.Equal(uid, Assert.Single(model.Items).UID);
            }
            finally
            {
                App.Current = null;
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void FilesInFoldersWhoseNamesShareABeginningLieInTwoFolders()
        {
            // Each path is wrapped as an archive item, so only its file name matters.
            Func<string[], List<FileRegItemModel>> files = paths => paths.Select(p => (FileRegItemModel)new ArchiveItemModel(new ZipFileInfo { filename = p }, 1)).ToList();
            string parent;
            // "logs" and "logs2" share a beginning, so the common parent must be found by whole
            // folder names. Here it is C:\a, not C:\a\logs.
            Assert.True(FileDirItemModel.DoFilesSpanMultipleDirs(files(new[] { @"C:\a\logs\x.txt", @"C:\a\logs2\y.txt" }), out parent));
            Assert.Equal(@"C:\a", parent);
            // Files in one folder give false, yet the parent is still set.
            Assert.False(FileDirItemModel.DoFilesSpanMultipleDirs(files(new[] { "/var/log/x", "/var/log/y" }), out parent));
            Assert.Equal("/var/log", parent);
            // When only the root is shared, the parent is "/".
            Assert.True(FileDirItemModel.DoFilesSpanMultipleDirs(files(new[] { "/a/x", "/b/y" }), out parent));
            Assert.Equal("/", parent);
        }

        [Fact]
        public void ARegistryValueWithoutItsKeyHasItsNameForPath()
        {
            // Skipping the constructor leaves the value with a name and no parent key.
            var value = (StRegValue)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(StRegValue));
            typeof(StRegValue).GetProperty("Name").SetValue(value, "Path");
            var model = new RegValueModel(null, value);
            Assert.Equal("", model.GetValue((int)RegValueModel.Columns.ParentKey));
            Assert.Equal("Path", model.FullPath);
        }

        [Fact]
        public void XmlIsIndentedAndAnOpenTagAtTheEndIsKept()
        {
            // Each nesting level adds four spaces.
            string formatted = XmlFormatter.FormatXml("<?xml version=\"1.0\"?>\n<a><b>x</b><c><d/></c></a>");
            Assert.Contains("\n    <b>x</b>", formatted);
            Assert.Contains("\n        <d/>", formatted);
            // A trailing "<" that is never closed is kept, not dropped.
            Assert.EndsWith("<", XmlFormatter.FormatXml("<?xml version=\"1.0\"?>\n<a><b>x</b><"));
        }

        [Fact]
        public void EncryptedDataDecryptsOnlyWithAValidKey()
        {
            byte[] cipher, key, iv;
            using (var aes = Aes.Create())
            {
                key = aes.Key;
                iv = aes.IV;
                using (var encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes("secret cell");
                    cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                }
            }
            var valid = new UserSdbKey { Key = new SdSecureString(Convert.ToBase64String(key)), IV = new SdSecureString(Convert.ToBase64String(iv)) };
            Assert.Equal("secret cell", UserSdbEncryption.Decrypt(Convert.ToBase64String(cipher), valid));
            // Text that is not Base64 ciphertext comes back unchanged.
            Assert.Equal("not encrypted", UserSdbEncryption.Decrypt("not encrypted", valid));
            // An empty key throws rather than returning garbage.
            Assert.Throws<InvalidOperationException>(() => UserSdbEncryption.DecryptAsBytes(cipher, new UserSdbKey()));
        }

        [Fact]
        public void GridFilters()
        {
            // Contains ignores case unless CaseSensitive is set.
            Assert.True(new GridControlTextFilter.Contains { Value = "ABC" }.Accept("xabcx"));
            Assert.False(new GridControlTextFilter.Contains { Value = "ABC", CaseSensitive = true }.Accept("xabcx"));
            // A null cell counts as equal to an empty value.
            Assert.True(new GridControlTextFilter.Equals { Value = "" }.Accept(null));
            Assert.True(new GridControlTextFilter.EndsWith { Value = "z" }.Accept("xyz"));

            Assert.True(new GridControlNumberFilter.IsAtLeast<long> { Value = 5 }.Accept(7L));
            Assert.False(new GridControlNumberFilter.IsAtLeast<long> { Value = 5 }.Accept(3L));
            Assert.False(new GridControlNumberFilter.IsAtMost<long> { Value = 5 }.Accept(7L));
            // A number filter rejects a string even when its text matches.
            Assert.False(new GridControlNumberFilter.Equals<long> { Value = 5 }.Accept("5"));

            var day = new DateTime(2020, 5, 6, 7, 8, 9);
            // IsOnDate ignores the time of day.
            Assert.True(new GridControlDateFilter.IsOnDate { Value = day.Date }.Accept(day));
            Assert.True(new GridControlDateFilter.IsEarlierThan { Value = day }.Accept(day.AddSeconds(-1)));
            // IsLaterThan is strict: the same instant is not later.
            Assert.False(new GridControlDateFilter.IsLaterThan { Value = day }.Accept(day));

            var pick = new GridControlPickFilter();
            // DBNull among the included values is what admits a null cell.
            pick.IncludedValues.Add(DBNull.Value);
            pick.IncludedValues.Add("a");
            Assert.True(pick.Accept(null));
            Assert.False(pick.Accept("b"));
            Assert.True(new GridControlDateTimePickFilter { IncludedValues = { DBNull.Value } }.Accept(null));
        }

        /// <summary>Sends the key service's requests to the test's listener.</summary>
        private class KeyServiceRequest : System.Net.IWebRequestCreate
        {
            /// <summary>
            /// Static, because the instance registered for the prefix and the test must agree on
            /// one port.
            /// </summary>
            public static int Port;
            public System.Net.WebRequest Create(Uri uri) { return System.Net.WebRequest.CreateHttp("http://127.0.0.1:" + Port + uri.PathAndQuery); }
        }

        [Fact]
        public void TheKeyServiceAnswerIsParsed()
        {
            KeyServiceRequest.Port = new Random().Next(20000, 60000);
            // For the rest of the process, every request under this prefix goes to the local
            // listener.
            System.Net.WebRequest.RegisterPrefix("https://keys.vendor.example/", new KeyServiceRequest());
            using (var listener = new System.Net.HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + KeyServiceRequest.Port + "/");
                listener.Start();
                string asked = null;
                var serve = System.Threading.Tasks.Task.Run(() =>
                {
                    // GetContext blocks, so exactly one request is served, on another task, while
                    // GetDecryption runs here.
                    var context = listener.GetContext();
                    asked = context.Request.Url.AbsolutePath;
                    byte[] body = Encoding.UTF8.GetBytes("{\"Key\":\"a2V5\",\"IV\":\"aXY=\"}");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });
                var type = typeof(XmlFormatter).Assembly.GetType("Alvovio.Diag.Ui.Net4.InternalDecryptSource");
                object source = Activator.CreateInstance(type, true);
                object decryption = type.GetMethod("GetDecryption", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(source, new object[] { "report-1" });
                // Waiting ensures "asked" is written before it is read.
                serve.Wait();
                // The report id becomes the last path segment.
                Assert.Equal("/api/decrypt/report-1", asked);
                // Key and IV are passed on as the Base64 text received, not decoded.
                Assert.Equal("a2V5", decryption.GetType().GetProperty("Key").GetValue(decryption));
                Assert.Equal("aXY=", decryption.GetType().GetProperty("IV").GetValue(decryption));
            }
        }

        [Fact]
        public void ThePluginListSkipsBadEntries()
        {
            // The list is read from the application base folder. Each of the first three entries
            // fails for one reason: no Type, a Type other than Tool, or an assembly that cannot be
            // found.
            string list = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SymDiagViewerPlugins.xml");
            File.WriteAllText(list, @"<Plugins>
  <Plugin Name='NoType'><AssemblyName>Alvovio.Tests.dll</AssemblyName><DataType>A.B</DataType></Plugin>
  <Plugin Name='Report' Type='Report'><AssemblyName>Alvovio.Tests.dll</AssemblyName><DataType>A.B</DataType></Plugin>
  <Plugin Name='Missing' Type='Tool'><AssemblyName>NoSuch.dll</AssemblyName><DataType>A.B</DataType></Plugin>
  <Plugin Name='Good' Type='Tool'><AssemblyName>Alvovio.Tests.dll</AssemblyName><DataType>A.B</DataType></Plugin>
</Plugins>");
            App.Current = new TestApp();
            try
            {
                var flags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic;
                typeof(ViewTree).GetMethod("LoadToolPlugins", flags).Invoke(null, new object[] { new ViewTreeItem() });
                Func<string, Diag.Plugins.ToolInfo> tool = name => (Diag.Plugins.ToolInfo)typeof(ViewTree).GetMethod("GetToolInfo", flags).Invoke(null, new object[] { name });
                Assert.Null(tool("NoType"));
                Assert.Null(tool("Report"));
                Assert.Null(tool("Missing"));
                // ControlType is taken from DataType.
                Assert.Equal("A.B", tool("Good").ControlType);
            }
            finally
            {
                App.Current = null;
                File.Delete(list);
            }
        }

        [Fact]
        public void WorkbookSheetsHaveUniqueNamesAndTheirRows()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            var table = new System.Data.DataTable();
            table.Columns.Add("Name");
            table.Columns.Add("Size", typeof(long));
            table.Rows.Add("a", 5L);
            try
            {
                using (var workbook = new Diag.Ui.Net4.Xlsx.Workbook(path))
                {
                    // ":" becomes "-" in sheet names. Names are unique regardless of case, so the
                    // second sheet gets " (2)".
                    workbook.Sheets.Add(new Diag.Ui.Net4.Xlsx.Worksheet(workbook, "Os:Files", table));
                    workbook.Sheets.Add(new Diag.Ui.Net4.Xlsx.Worksheet(workbook, "os:files", table.Copy()));
                    workbook.FinishSave();
                }
                using (var document = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open(path, false))
                {
                    var book = document.WorkbookPart;
                    var sheets = new List<string>();
                    foreach (DocumentFormat.OpenXml.Spreadsheet.Sheet sheet in book.Workbook.Sheets) sheets.Add(sheet.Name);
                    Assert.Equal(new[] { "Os-Files", "os-files (2)" }, sheets);
                    var part = (DocumentFormat.OpenXml.Packaging.WorksheetPart)book.GetPartById(((DocumentFormat.OpenXml.Spreadsheet.Sheet)book.Workbook.Sheets.FirstChild).Id);
                    // InnerText runs the header cells and the data cells together.
                    Assert.Equal("NameSizea5", part.Worksheet.InnerText);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void CompareCommandsPassTheBinderAndOtherTypesDoNot()
        {
            var pipe = ComparisonPipe.Current;
            var formatter = (System.Runtime.Serialization.Formatters.Binary.BinaryFormatter)typeof(ComparisonPipe)
                .GetField("_Formatter", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(pipe);
            var stream = new MemoryStream();
            // SortColumnCmdData is a type the binder lets through.
            formatter.Serialize(stream, new CompareCmd(CompareCmdAction.Selectview, new SortColumnCmdData { ColumnName = "Name_LTH", bIsAscending = true }));
            stream.Position = 0;
            var cmd = (CompareCmd)formatter.Deserialize(stream);
            Assert.Equal(CompareCmdAction.Selectview, cmd.action);
            Assert.Equal("Name_LTH", ((SortColumnCmdData)cmd.data).ColumnName);

            stream = new MemoryStream();
            formatter.Serialize(stream, new CompareCmd(CompareCmdAction.Selectview, new System.Collections.ArrayList { "x" }));
            stream.Position = 0;
            // The binder refuses ArrayList on the way in, even though it serialized fine.
            Assert.Throws<System.Runtime.Serialization.SerializationException>(() => formatter.Deserialize(stream));
        }

        private static void ListenAs(string name)
        {
            // ComparisonPipe.Current is shared, so each test listens under its own GUID name.
            typeof(ComparisonPipe).GetProperty("_PipeName", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(ComparisonPipe.Current, name);
        }

        [Fact]
        public void APipeServerThatCannotBeMadeFailsAndTheNextStartListens()
        {
            var pipe = ComparisonPipe.Current;
            string name = "SDV_0_" + Guid.NewGuid().ToString("N");
            ListenAs(name);
            try
            {
                // With one allowed instance, this server holds the name, so StartListening cannot
                // make its own and reports Failed.
                using (new System.IO.Pipes.NamedPipeServerStream(name, System.IO.Pipes.PipeDirection.In, 1))
                {
                    pipe.StartListening();
                    Assert.Equal(ComparisonPipe.ConnectionState.Failed, pipe.State);
                }
                // Once the blocking server is gone, the next start succeeds.
                pipe.StartListening();
                Assert.Equal(ComparisonPipe.ConnectionState.Listening, pipe.State);
            }
            finally
            {
                // Stopping in finally keeps the shared pipe from holding a server after the test.
                pipe.StopListening();
            }
        }

        [Fact]
        public void AWaitLeftByAStoppedServerLeavesTheListeningOneAlone()
        {
            var pipe = ComparisonPipe.Current;
            var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
            var server = typeof(ComparisonPipe).GetField("_Server", flags);
            ListenAs("SDV_0_" + Guid.NewGuid().ToString("N"));
            try
            {
                pipe.StartListening();
                object listening = server.GetValue(pipe);
                // The wait of a server that was stopped before this one started ends now.
                var stale = new System.Threading.Tasks.TaskCompletionSource<int>(new object());
                stale.SetException(new ObjectDisposedException("server"));
                // The callback for a stale wait must neither change the state nor replace the
                // current server.
                typeof(ComparisonPipe).GetMethod("WaitForConnectionAsyncCallback", flags).Invoke(pipe, new object[] { stale.Task });
                Assert.Equal(ComparisonPipe.ConnectionState.Listening, pipe.State);
                Assert.Same(listening, server.GetValue(pipe));
            }
            finally
            {
                pipe.StopListening();
            }
        }

        [Fact]
        public void TheViewTreeSplitsPathsAndLiftsTheChildrenOfNamelessNodes()
        {
            // The constructor is skipped; only helpers that touch no built UI are called.
            var tree = (ViewTree)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(ViewTree));
            var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
            Func<string, object[]> split = path =>
            {
                var args = new object[] { path, null };
                // The leaf comes back through the out parameter, read from args after Invoke.
                return new[] { typeof(ViewTree).GetMethod("SplitPath", flags).Invoke(tree, args), args[1] };
            };
            // The split is at the last backslash: parent path, then leaf.
            Assert.Equal(new object[] { @"Os_LT\Network_LT", "KernelRoute_LT" }, split(@"Os_LT\Network_LT\KernelRoute_LT"));
            // With no backslash, the parent is null and the whole path is the leaf.
            Assert.Equal(new object[] { null, "Os_LT" }, split("Os_LT"));

            var nameless = new ViewTreeItem { Name = "" };
            nameless.Children.Add(new ViewTreeItem { Name = "B" });
            var level = new System.Collections.ObjectModel.ObservableCollection<ViewTreeItem> { new ViewTreeItem { Name = "A" }, nameless };
            // A nameless node is replaced by its children, which get priority 1.
            typeof(ViewTree).GetMethod("CollapseEmptyNodes", flags).Invoke(tree, new object[] { level });
            Assert.Equal(new[] { "A", "B" }, level.Select(i => i.Name.Id));
            Assert.Equal(1, level[1].Priority);
            typeof(ViewTree).GetMethod("AddSeparators", flags).Invoke(tree, new object[] { level });
            // A separator is appended after the two items.
            Assert.IsType<ViewTreeSeparator>(level[2]);
            var sorted = level.ToList();
            sorted.Sort((a, b) => (int)typeof(ViewTreeItem).GetMethod("SortFn", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, new object[] { a, b }));
            // B sorts before A despite its name, so priority ranks ahead of name.
            Assert.Equal("B", sorted[0].Name.Id);
        }

        private static IComparable Cell(string type, object value)
        {
            // The cell types are not public, hence nonPublic creation by name.
            var cell = Activator.CreateInstance(typeof(XmlFormatter).Assembly.GetType("Alvovio.Diag.Ui.Net4." + type), true);
            cell.GetType().GetProperty("Value").SetValue(cell, value);
            return (IComparable)cell;
        }

        [Fact]
        public void CellsSortEmptyFirstThenByValue()
        {
            Assert.True(Cell("GridControlIntCell", 5L).CompareTo(Cell("GridControlIntCell", 7L)) < 0);
            // An empty cell sorts before any value, and two empty cells are equal.
            Assert.True(Cell("GridControlIntCell", null).CompareTo(Cell("GridControlIntCell", 7L)) < 0);
            Assert.Equal(0, Cell("GridControlIntCell", null).CompareTo(Cell("GridControlIntCell", null)));
            Assert.True(Cell("GridControlStringCell", "b").CompareTo(Cell("GridControlStringCell", "a")) > 0);
            // Any value is greater than null.
            Assert.True(Cell("GridControlStringCell", "a").CompareTo(null) > 0);
            var time = Cell("GridControlDateTimeCell", new DateTime(2020, 1, 2, 3, 4, 5, 678));
            // FilterValue drops the 678 milliseconds, so filters work to the second.
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), time.GetType().GetProperty("FilterValue").GetValue(time));
        }
    }
}
