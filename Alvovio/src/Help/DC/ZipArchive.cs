/*
 * Packs, extracts and lists files in the zip at Path, opening it afresh inside each call so no
 * handle stays open between calls. AddFiles creates the zip on first use. In update mode it
 * deletes any entry of the same name before adding, so the newest copy wins. AddFile is AddFiles
 * with one file. ZipFileInfo turns each entry into the listing record IArchive returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Alvovio.Diag.Framework;

namespace Alvovio.Help.DC
{
    /// <summary>
    /// The archive of files collected whole: a zip (System.IO.Compression), though the report
    /// calls it Files.7z. A file added under a name already packed replaces it.
    /// </summary>
    public class ZipArchive : IArchive
    {
        public ZipArchive(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public bool AddFile(string source_path, string path_in_archive, ProgressCallbackFn fn, SystemView view)
        {
            return AddFiles(new[] { source_path }, new[] { path_in_archive }, fn) == 1;
        }

        /// <summary>Packs each source under its path in the archive; returns how many were packed.</summary>
        public long AddFiles(string[] source_paths, string[] paths_in_archive, ProgressCallbackFn fileAddedCallbackIn = null)
        {
            int added = 0;
            // Create mode needs a file that does not exist yet; an existing zip is opened in
            // Update mode so its entries are kept.
            using (var zip = ZipFile.Open(Path, File.Exists(Path) ? ZipArchiveMode.Update : ZipArchiveMode.Create))
            {
                for (int i = 0; i < source_paths.Length; i++)
                {
                    try
                    {
                        // With no target names, the source path without its leading slashes
                        // becomes the entry name: "/etc/hosts" is packed as "etc/hosts".
                        string name = paths_in_archive == null ? source_paths[i].TrimStart('/') : paths_in_archive[i];
                        // A zip opened in Create mode cannot look up entries, so the lookup runs
                        // only in Update mode.
                        var old = zip.Mode == ZipArchiveMode.Update ? zip.GetEntry(name) : null;
                        if (old != null) old.Delete();
                        zip.CreateEntryFromFile(source_paths[i], name);
                        // The callback gets the running count of files packed. A file that cannot
                        // be read is skipped by the catches and not counted, so the result can be
                        // less than source_paths.Length. AddFile is true only when its one file
                        // was packed.
                        added++;
                        if (fileAddedCallbackIn != null) fileAddedCallbackIn(added);
                    }
                    catch (IOException) { }
                    catch (UnauthorizedAccessException) { }
                }
            }
            return added;
        }

        public bool ExtractFile(string path_in_archive, string destination_path, ProgressCallbackFn fn = null)
        {
            if (!File.Exists(Path)) return false;
            using (var zip = ZipFile.OpenRead(Path))
            {
                var entry = zip.GetEntry(path_in_archive);
                if (entry == null) return false;
                string dir = System.IO.Path.GetDirectoryName(destination_path);
                // A bare file name has no folder part to create; an existing destination file is
                // overwritten.
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                entry.ExtractToFile(destination_path, true);
                if (fn != null) fn(1);
                return true;
            }
        }

        public void ListPackedFiles(ref List<IZipFileInfo> files)
        {
            // Entries are appended to whatever the list already holds; with no archive on disk the
            // list stays as it was, or is empty when it was null.
            if (files == null) files = new List<IZipFileInfo>();
            if (!File.Exists(Path)) return;
            using (var zip = ZipFile.OpenRead(Path))
                foreach (var entry in zip.Entries)
                    files.Add(new ZipFileInfo(entry));
        }
    }

    public class ZipFileInfo : IZipFileInfo
    {
        public ZipFileInfo()
        {
        }

        public ZipFileInfo(ZipArchiveEntry entry)
        {
            filename = entry.FullName;
            fileSize = (ulong)entry.Length;
            attrib = FileAttributes.Archive;
            // A zip entry keeps only its last write time, so all three times take it in local
            // time; the attributes are always Archive.
            aTime = cTime = mTime = entry.LastWriteTime.LocalDateTime;
        }

        public string filename { get; set; }
        public ulong fileSize { get; set; }
        public FileAttributes attrib { get; set; }
        public DateTime aTime { get; set; }
        public DateTime cTime { get; set; }
        public DateTime mTime { get; set; }
    }
}
