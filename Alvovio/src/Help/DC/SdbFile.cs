using System;
using System.IO;
using System.IO.Compression;
using Alvovio.Diag.Framework;

namespace Alvovio.Help.DC
{
    /// <summary>
    /// A report file (.sdr: a zip of Report.sdb and, when files were collected whole, Files.7z)
    /// unpacked into the private temp folder; the database read is the unpacked copy.
    /// </summary>
    public class SdbFile : Sdb
    {
        public const string ReportDbName = "Report.sdb";
        public const string FilesArchiveName = "Files.7z";

        private readonly bool _DeleteOnExit;

        /// <summary>No report yet; deleteOnExit removes the unpacked copy when the process ends.</summary>
        public SdbFile(bool deleteOnExit) : base(null)
        {
            _DeleteOnExit = deleteOnExit;
        }

        /// <summary>The report file as the user named it.</summary>
        public string FileNameOriginal { get; private set; }

        /// <summary>The unpacked database, or null before Open.</summary>
        public string FileNameInTemp { get { return Path; } }

        /// <summary>The unpacked archive of collected files, or null when the report has none.</summary>
        public string Files7z { get; private set; }

        public bool IsArchivePresent { get { return Files7z != null; } }

        /// <summary>The language database that gives the texts of the report's ids (its views' names).</summary>
        public DbLang OpenDbLang()
        {
            return DbLang.Open();
        }

        public void Open(string sdrFile)
        {
            string dir = System.IO.Path.Combine(BrileRoProperties.Current.PrivateTempDir.Path, Guid.NewGuid().ToString("N"));
            using (var zip = ZipFile.OpenRead(sdrFile))
            {
                var db = zip.GetEntry(ReportDbName);
                if (db == null) throw new InvalidDataException(sdrFile + " holds no " + ReportDbName + ": it is not a report.");
                Directory.CreateDirectory(dir);
                db.ExtractToFile(System.IO.Path.Combine(dir, ReportDbName));
                var files = zip.GetEntry(FilesArchiveName);
                if (files != null)
                {
                    Files7z = System.IO.Path.Combine(dir, FilesArchiveName);
                    files.ExtractToFile(Files7z);
                }
            }
            FileNameOriginal = System.IO.Path.GetFullPath(sdrFile);
            Path = System.IO.Path.Combine(dir, ReportDbName);
            BrileRoProperties.Current.IsArchivePresent = IsArchivePresent;
            if (_DeleteOnExit)
                AppDomain.CurrentDomain.ProcessExit += (s, e) =>
                {
                    try { Directory.Delete(dir, true); }
                    catch (IOException) { }
                    catch (UnauthorizedAccessException) { }
                };
        }
    }
}
