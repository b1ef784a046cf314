using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.DataCollector.FileSys;
using Alvovio.Help.DC;
using Alvovio.Help.DC.LinuxFileSystem;
using Alvovio.Help.Globals;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>Every IFileInfoCollector job on a folder made here, through the collector the program registers.</summary>
    public class FileCollectorTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder and
        /// database.
        /// </summary>
        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "files-test-" + Guid.NewGuid().ToString("N"));
        private readonly Db _Db;
        private readonly IFileInfoCollector _Files;

        public FileCollectorTests()
        {
            // Sizes: a.txt is 8 bytes, b.log 6, sub/a.txt 8 and d.txt 5; big.txt is 1000 lines of
            // 10 bytes, 10000 bytes in all.
            Directory.CreateDirectory(_Dir + "/tree/sub/deep");
            File.WriteAllText(_Dir + "/tree/a.txt", "hello a\n");
            File.WriteAllText(_Dir + "/tree/b.log", "log b\n");
            File.WriteAllText(_Dir + "/tree/sub/a.txt", "other a\n");
            File.WriteAllText(_Dir + "/tree/sub/deep/d.txt", "dddd\n");
            File.WriteAllText(_Dir + "/tree/big.txt", string.Concat(Enumerable.Range(0, 1000).Select(i => "line " + i.ToString("D4") + "\n")));
            UserSdb.Current = new UserSdb(_Dir + "/report.sdb");
            BrileRoProperties.Current.PrivateTempDir = new BrileRoProperties.PrivateDir(_Dir + "/private");
            // Linux types are registered before the factory is asked for a collector.
            new RegisterLinuxTypes().Register();
            _Db = UserSdb.Current.OpenDb();
            _Files = SdFactory.CreateArgs<IFileInfoCollector>(TranslationContext.Cmd, _Db);
        }

        public void Dispose()
        {
            _Db.Dispose();
            Directory.Delete(_Dir, true);
        }

        private static string Hex(HashAlgorithm algorithm, string path)
        {
            // Gives uppercase hex without dashes; the tests compare ignoring case.
            using (algorithm) return BitConverter.ToString(algorithm.ComputeHash(File.ReadAllBytes(path))).Replace("-", "");
        }

        [Fact]
        public void FileInfoAndHashes()
        {
            Assert.IsType<LinuxFileInfoCollector>(_Files);
            string path = _Dir + "/tree/a.txt";
            // The 457 milliseconds check that the time is kept to the millisecond.
            var modified = new DateTime(2024, 5, 6, 7, 8, 9, 457, DateTimeKind.Local);
            File.SetLastWriteTime(path, modified);
            long uid = _Files.CollectFileInfo(path, SystemView.Physical);
            // Collecting the same file again gives the same row, as the count below confirms.
            Assert.Equal(uid, _Files.CollectFileInfo(path, SystemView.Physical));
            foreach (HashType hash in Enum.GetValues(typeof(HashType))) _Files.CollectFileHash(path, hash, SystemView.Physical);
            var info = FileUtils.Lookup(_Db, uid);
            Assert.Equal(8UL, info.Size);
            Assert.Equal(modified, info.TimeModified);
            Assert.Equal(Hex(MD5.Create(), path), info.MD5, StringComparer.OrdinalIgnoreCase);
            Assert.Equal(Hex(SHA1.Create(), path), info.SHA1, StringComparer.OrdinalIgnoreCase);
            Assert.Equal(Hex(SHA256.Create(), path), info.SHA256, StringComparer.OrdinalIgnoreCase);
            Assert.Equal(1L, Sql.ExecuteScalar<long>(_Db, "SELECT COUNT(*) FROM FsFiles"));
            Assert.False(info.IsEncrypted);
            info.IsEncrypted = true;
            info.UpdateIsEncrypted(_Db);
            Assert.True(Alvovio.Diag.Os.FileInfo.Lookup(_Db, uid).IsEncrypted);
        }

        [Fact]
        public void ContentsBeginningTailAndWhole()
        {
            string path = _Dir + "/tree/big.txt";
            // A 100-byte limit out of 10000 bytes, with Truncate, keeps the beginning.
            long uid = _Files.CollectFileContents(path, SystemView.Physical, FormatType.Text, 100, SizeExceededAction.Truncate);
            var info = FileUtils.Lookup(_Db, uid);
            Assert.Equal(ContentPart.Beginning, info.ContentsPart);
            Assert.StartsWith("line 0000\n", info.CollectedText);

            // The same file by another path is the same row.
            Assert.Equal(uid, _Files.CollectFileInfo(_Dir + "/tree/sub/deep/../../big.txt", SystemView.Physical));

            // A limit of 100000 covers all 10000 bytes, so the row becomes whole and its earlier
            // blob does not stay behind.
            Assert.True(_Files.CollectFileContents(uid, FormatType.Text, 100000, SizeExceededAction.Truncate));
            info = FileUtils.Lookup(_Db, uid);
            Assert.Equal(ContentPart.Entirely, info.ContentsPart);
            Assert.Equal(new FileInfo(path).Length, Blob.GetBlobSize(_Db, info.ContentsID));
            // No blob is left that no file row points to.
            Assert.Equal(0L, Sql.ExecuteScalar<long>(_Db, "SELECT COUNT(*) FROM BlobTbl WHERE RowId NOT IN (SELECT Contents_LTH FROM FsFiles)"));

            // Only files under /proc are read past the limit, not a file whose name holds "proc".
            File.WriteAllText(_Dir + "/tree/processing.log", new string('x', 1000));
            info = FileUtils.Lookup(_Db, _Files.CollectFileContents(_Dir + "/tree/processing.log", SystemView.Physical, FormatType.Text, 100, SizeExceededAction.Truncate));
            Assert.Equal(ContentPart.Beginning, info.ContentsPart);
            // The 1000-byte file keeps exactly the 100-byte limit.
            Assert.Equal(100L, Blob.GetBlobSize(_Db, info.ContentsID));

            // A file that cannot be read is stored without contents.
            info = FileUtils.Lookup(_Db, _Files.CollectFileContents("/proc/self/mem", SystemView.Physical, FormatType.Text, 100, SizeExceededAction.Truncate));
            // No blob is made, so the id is 0.
            Assert.Equal(ContentPart.None, info.ContentsPart);
            Assert.Equal(0L, info.ContentsID);
        }

        [Fact]
        public void TailOfANewFile()
        {
            long uid = _Files.CollectFileContents(_Dir + "/tree/big.txt", SystemView.Physical, FormatType.Text, 100, SizeExceededAction.Tail);
            var info = FileUtils.Lookup(_Db, uid);
            Assert.Equal(ContentPart.Tail, info.ContentsPart);
            // Tail keeps the last 100 bytes, so the text ends with the last line.
            Assert.EndsWith("line 0999\n", info.CollectedText);
        }

        [Fact]
        public void WholeFilesGoIntoTheArchiveUnderNamesThatDoNotClash()
        {
            long first, second;
            Assert.Equal(CollectionResult.Success, _Files.CollectWholeFile(out first, _Dir + "/tree/a.txt", SystemView.Physical));
            Assert.Equal(CollectionResult.Success, _Files.CollectWholeFile(out second, _Dir + "/tree/sub/a.txt", SystemView.Physical));
            var many = new Dictionary<long, string> { { _Files.CollectFileInfo(_Dir + "/tree/b.log", SystemView.Physical), "logs" } };
            Assert.Equal(1, _Files.CollectWholeFiles(many));
            string firstPath = FileUtils.Lookup(_Db, first).GetPathInArchive(), secondPath = FileUtils.Lookup(_Db, second).GetPathInArchive();
            // Two files both named a.txt get different archive paths.
            Assert.NotEqual(firstPath, secondPath);
            Assert.Equal("hello a\n", FileUtils.Lookup(_Db, first).CollectedText);
            ((IDisposable)_Files).Dispose();
            using (var zip = ZipFile.OpenRead(BrileRoProperties.Current.PrivateTempDir.Path + "/Files.7z"))
            {
                var names = zip.Entries.Select(e => e.FullName).ToList();
                // Zip entry names hold the archive path without its leading slash.
                Assert.Contains(firstPath.TrimStart('/'), names);
                Assert.Contains(secondPath.TrimStart('/'), names);
                // The "logs" value given with b.log becomes the folder its entry sits in.
                Assert.Contains(names, n => n.StartsWith("logs/"));
            }
        }

        [Fact]
        public void FoldersAndWildcards()
        {
            var uids = new List<long>();
            _Files.CollectAllFilesInDirectory(_Dir + "/tree", SystemView.Physical, uids);
            // Only the top level: a.txt, b.log and big.txt.
            Assert.Equal(3, uids.Count);
            // a.txt and big.txt.
            Assert.Equal(2, _Files.CollectFilesInfo(_Dir + "/tree/*.txt", SystemView.Physical).Count);
            // ** spans any depth, including none: a.txt, big.txt, sub/a.txt and sub/deep/d.txt.
            Assert.Equal(4, _Files.CollectFilesInfo(_Dir + "/tree/**/*.txt", SystemView.Physical, new List<string>(), null, "i", null).Count);
            // Only sub/a.txt.
            Assert.Equal(1, _Files.CollectFilesInfo(_Dir + "/tree/s*/*.txt", SystemView.Physical, new List<string>(), null, "i", null).Count);
            var map = new Dictionary<long, PathMap>();
            _Files.CollectFilesInfo(_Dir + "/tree/**/d.txt", SystemView.Physical, new List<string>(), map, "i", null);
            // The relative path is the part matched by **.
            Assert.Equal("sub/deep", map.Values.Single().RelativePath);
            Assert.Equal(1, _Files.CollectDirectoriesInfo(_Dir + "/tree/*", SystemView.Physical, new List<string>(), CollectType.Dir, false, new List<long>()).Count);
            // tree itself, sub and deep.
            Assert.Equal(3, _Files.CollectDirectoriesInfo(_Dir + "/tree", SystemView.Physical, new List<string>(), CollectType.Tree, false, new List<long>()).Count);
        }

        [Fact]
        public void FolderStatistics()
        {
            _Files.CollectDirectoryStats(_Dir + "/tree", SystemView.Physical, CollectType.Dir, new List<string>());
            var rows = _Db.Rows("SELECT Recursive_LTH, SubdirCount_LTH, FileCount_LTH, TotalFileSize_LTH FROM FsDirectoryStats ORDER BY Recursive_LTH", null).Rows;
            Assert.Equal(2, rows.Count);
            // Non-recursive: 1 folder (sub) and 3 files; recursive: 2 folders and 5 files. The
            // order puts the non-recursive row first.
            Assert.Equal(new object[] { 0L, 1L, 3L }, rows[0].ItemArray.Take(3));
            Assert.Equal(new object[] { 1L, 2L, 5L }, rows[1].ItemArray.Take(3));
            // The recursive size is big.txt's 10000 bytes plus 8 + 6 + 8 + 5 = 27 for the others.
            Assert.Equal(new FileInfo(_Dir + "/tree/big.txt").Length + 27L, rows[1][3]);

            // A wildcard in the path, and an excluded folder that the recursive count leaves out.
            _Db.Execute("DELETE FROM FsDirectoryStats");
            _Files.CollectDirectoryStats(_Dir + "/t*", SystemView.Physical, CollectType.Dir, new List<string> { "deep" });
            rows = _Db.Rows("SELECT Recursive_LTH, SubdirCount_LTH, FileCount_LTH, TotalFileSize_LTH FROM FsDirectoryStats ORDER BY Recursive_LTH", null).Rows;
            // With deep excluded, the recursive row counts 4 files, leaving out d.txt, yet still 2
            // folders.
            Assert.Equal(new object[] { 1L, 2L, 4L }, rows[1].ItemArray.Take(3));
        }

        [Fact]
        public void EncodingDetection()
        {
            Assert.Equal(Blob.EncodingType.Binary, Blob.DetectEncoding(new byte[] { 0, 1, 2, 255, 0 }));
            Assert.Equal(Blob.EncodingType.UTF8, Blob.DetectEncoding(Encoding.UTF8.GetBytes("grüße")));
            // The UTF-16 little-endian preamble marks UCS2.
            Assert.Equal(Blob.EncodingType.UCS2, Blob.DetectEncoding(Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes("hi")).ToArray()));
        }
    }
}
