/*
 * Records facts about files and directories on a Unix file system into a database: metadata,
 * contents, MD5/SHA hashes and whole-file copies packed into a Files.7z archive in the private
 * temp directory. Every path is canonicalized first. Its record id starts from a value derived
 * from that path and steps upward past ids already held by other paths, and parent directories are
 * stored up to the root before the child. Wildcard expressions are split into a fixed base
 * directory plus name parts, where "**" matches any depth. Whole-file collection reserves archive
 * paths in a lower-cased in-memory set loaded from the archive map table, and archive writes from
 * every instance are serialized on one static lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.Data;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Mono.Unix;
using Mono.Unix.Native;
using Alvovio.Help;
using Alvovio.Help.ScriptEngine;
using Alvovio.Help.Controls;
using Alvovio.Help.DataCollector.FileSys;
using Path = System.IO.Path;
using Alvovio.Help.Globals;
using System.Security.Permissions;

namespace Alvovio.Help.DC.LinuxFileSystem
{
    public class LinuxFileInfoCollector : IFileInfoCollector, IDisposable
    {
        /// <summary>
        /// Characters that mark a path part as a pattern; any part without them is joined to the
        /// base path as a literal directory name.
        /// </summary>
        static char[] _Wildcards = new char[] { '?', '*' };

        static bool _is_64bit_os = BrileRoProperties.Current.Architecture == SdOs.OsArchitecture.x64;
        /// <summary>
        /// The database every record and blob is written to; the constructor refuses to create an
        /// instance without one.
        /// </summary>
        Db _db;
        CacheTable<string, string> _dir_cache = new CacheTable<string, string>(50);
        /// <summary>
        /// Maps a directory uid to the path it was last confirmed to hold. LookupDirectoryUID reads
        /// it on each probe step before going to the database and writes to it only when the path
        /// matches.
        /// </summary>
        CacheTable<long, string> _dir_uid_cache = new CacheTable<long, string>(50);
        /// <summary>
        /// Cache for directories in 7z archive
        /// The whole map doesn't fit in memory, but a large part will and writing to the db
        /// for every update is too slow, so we cache the known map here.
        /// </summary>
        Set<string> _Fs7zMap = null;

        // For statistics
        int _count_lookup_file_uid = 0;
        int _count_lookup_file_uid_hit = 0;
        /// <summary>
        /// Statistics counters: incremented once per LookupDirectoryUID call, once per matching
        /// path, and once per cache hit or miss on each probe step.
        /// </summary>
        int _count_lookup_directory_uid = 0;
        int _count_lookup_directory_uid_hit = 0;
        int _count_lookup_directory_uid_cache_hit = 0;
        int _count_lookup_directory_uid_cache_miss = 0;
        int _count_get_canonical_directory_path = 0;
        int _count_get_canonical_directory_path_cache_hit = 0;
        int _count_get_canonical_directory_path_hit = 0;


        /// <summary>
        /// Static, so every collector instance in the process shares it and only one of them opens
        /// and writes Files.7z at a time.
        /// </summary>
        static object files_zip_lock = new object();

        /// <summary>
        /// The defaults are set before the database check, so a null database throws from the
        /// constructor and no instance is returned.
        /// </summary>
        public LinuxFileInfoCollector(Db db)
        {
            _db = db;
            CollectOnlyExecutables = false;
            DisplayProgress = false;
            BackgroundWorker = null;
            if (_db == null) throw new ArgumentNullException("cmd.Db");
        }

        /// <summary>
        /// Builds a collector for the command context through the factory and forwards to its
        /// instance CollectFileInfo, so callers without an instance still get the platform's
        /// collector.
        /// </summary>
        public static long CollectFileInfo(Db db, string file_path, SystemView view)
        {
            return SdFactory.CreateArgs<IFileInfoCollector>(TranslationContext.Cmd, db).CollectFileInfo(file_path, view);
        }

        /// <summary>
        /// When true, CollectWholeFiles builds a fresh archive path for every file, even one that
        /// is already mapped, and skips any file whose path collides with one already reserved.
        /// </summary>
        public bool AllowMultipleArchivePaths
        {
            get;
            set;
        }
        
        public bool CollectOnlyExecutables
        {
            private get;
            set;
        }
        /// <summary>
        /// Per-file progress in CollectWholeFile is reported only when this is true and a
        /// ProgressController is also set.
        /// </summary>
        public bool DisplayProgress { private get; set; }
        public ProgressController ProgressController { private get; set; }
        /// <summary>
        /// Only CollectAllFilesInDirectory polls this; a pending cancellation stops the file loop,
        /// but the directory record is still stored and marked complete.
        /// </summary>
        public ScriptBackgroundWorker BackgroundWorker { get; set; }
        /// <summary>
        /// Used by CheckForCancel; when it is null the cancellation checkpoints in the recursive
        /// collectors do nothing.
        /// </summary>
        public IScriptCmd ScriptCmd { get; set; }

		/// <summary>
		/// Cache a single file between processes and computers.
		/// Only the file information is collected, not its contents.
		/// </summary>
		/// <param name="file_path">File path to collect.</param>
		/// <param name="view"></param>
        /// <returns></returns>
        public long CollectFileInfo(string file_path, SystemView view)
        {
            // An empty path gives 0, the value every caller treats as "not collected". Otherwise
            // the private overload runs with a size limit of 0, so only metadata is stored and no
            // contents are read.
            if (String.IsNullOrEmpty(file_path)) return 0;
            return CollectFileInfo(file_path, false);
        }

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public long CollectFileHash(string path, HashType hash_type, SystemView view)
        {
            // Collects the metadata first so a uid exists to attach the hash to; a 0 uid means the
            // file could not be recorded and the hash step is skipped.
            long uid = CollectFileInfo(path, view);
            if (uid == 0) return 0;
            // A hash already stored for this uid is kept and the file is not read again. A null
            // result from ComputeFileHash leaves the record untouched.
            if (!WasHashCollected(uid, hash_type))
            {
                byte[] hash = ComputeFileHash(path, hash_type, false);
                if (hash != null) UpdateFileHash(uid, hash_type, hash);
            }
            return uid;
        }

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void CollectFileHash(IFileInfo file, HashType hash_type)
        {
            // Same as the path overload but for a file that is already recorded: the stored uid
            // and native path are used directly and metadata collection is skipped.
            if (!WasHashCollected(file.UID, hash_type))
            {
                byte[] hash = ComputeFileHash(file.NativePath, hash_type, false);
                if (hash != null) UpdateFileHash(file.UID, hash_type, hash);
            }
        }

        /// <summary>
        /// Reads back the column for the requested hash type. A non-empty value counts as
        /// collected, and a database error counts as not collected so the hash gets computed again.
        /// </summary>
        private bool WasHashCollected(long uid, HashType hash_type)
        {
            Sql<FsFiles> sql = new Sql<FsFiles>(_db);
            switch (hash_type)
            {
                case HashType.Md5: sql.AddField(FsFiles.MD5_LTH); break;
                case HashType.Sha1: sql.AddField(FsFiles.SHA1_LTH); break;
                case HashType.Sha256: sql.AddField(FsFiles.SHA256_LTH); break;
            }
            sql.Where.And(FsFiles.UID, SqlWhere.Operator.Equals, uid);
            try
            {
                // The column value comes back as a string; both null and "" mean no hash is stored
                // yet.
                return !String.IsNullOrEmpty(sql.ExecuteScalar<string>());
            }
            catch (DbException) { }
            return false;
        }

        public SigStatusType CollectFileValidSig(IFileInfo file)
        {
            return SigStatusType.Unknown;
        }

        /// <summary>
        /// Fills in the MD5 and SHA-256 fields of the file object and, by default, writes them with
        /// the signature status to its record. When hash_if_sig_valid is false, a file whose
        /// signature is already Valid skips hashing but is still written.
        /// </summary>
        public void CollectSigAndHash(IFileInfo file, bool hash_if_sig_valid = true, bool write_to_db = true)
        {
            // Only hashes that are empty on the object are computed, so values already loaded from
            // the database are never overwritten.
            if (hash_if_sig_valid || file.SigStatus != SigStatusType.Valid)
            {
                bool missing_md5 = String.IsNullOrEmpty(file.MD5);
                bool missing_sha256 = String.IsNullOrEmpty(file.SHA256);

                try
                {
                    // Prefer simultaneous hash computation
                    if (missing_md5 && missing_sha256)
                    {
                        byte[] md5, sha256;
                        ComputeFileHashes(file.NativePath, out md5, out sha256, false);
                        file.MD5 = BitConverter.ToString(md5).Replace("-", "");
                        file.SHA256 = BitConverter.ToString(sha256).Replace("-", "");
                        // The flags are cleared only after both hex strings are assigned. If the
                        // combined pass throws, both stay set and each hash is retried on its own
                        // below.
                        missing_md5 = missing_sha256 = false;
                    }
                }
                catch { }

                // A null result from ComputeFileHash makes BitConverter.ToString throw. The empty
                // catch then leaves the hash field empty instead of failing the whole call.
                if (missing_md5)
                {
                    try
                    {
                        byte[] md5 = ComputeFileHash(file.NativePath, HashType.Md5, false);
                        file.MD5 = BitConverter.ToString(md5).Replace("-", "");
                    }
                    catch { }
                }

                if (missing_sha256)
                {
                    try
                    {
                        byte[] sha256 = ComputeFileHash(file.NativePath, HashType.Sha256, false);
                        file.SHA256 = BitConverter.ToString(sha256).Replace("-", "");
                    }
                    catch { }
                }
            }

            // The write happens even when hashing was skipped or failed, storing whatever values
            // the object holds at this point.
            if (write_to_db)
            {
                UpdateCollectFile(file.UID, file.MD5, file.SHA256, file.SigStatus);
            }
        }

        /// <summary>
        /// Writes both hashes and the signature status in one update by uid. The status is stored
        /// twice, as its integer value and as its enum name; database errors are swallowed.
        /// </summary>
        public void UpdateCollectFile(long uid, string md5, string sha256, SigStatusType sigStatus)
        {
            try
            {
                Sql<FsFiles> sql = new Sql<FsFiles>(_db);
                sql.Where.And(FsFiles.UID, SqlWhere.Operator.Equals, uid);
                sql.AddField(FsFiles.MD5_LTH, md5);
                sql.AddField(FsFiles.SHA256_LTH, sha256);
                sql.AddField(FsFiles.SigStatusI, (int)sigStatus);
                sql.AddField(FsFiles.SigStatus_LTH, sigStatus.ToString());
                sql.Update(DbException.Throw.Yes);
            }
            catch (DbException) { }
        }

        /// <summary>
        /// Returns the same uid as CollectFileInfo; no separate permission-collection step runs
        /// here.
        /// </summary>
        public long CollectFilePermissions(string file_path, SystemView view)
        {
            return CollectFileInfo(file_path, view);
        }

        /// <summary>
        /// Collect the file information and, up to <paramref name="size_limit"/>, its contents.
        /// </summary>
        /// <param name="file_path"></param>
        /// <param name="view"></param>
        /// <param name="format"></param>
        /// <param name="size_limit"></param>
        /// <param name="action_if_exceeded"></param>
        /// <returns></returns>
        public long CollectFileContents(string file_path, SystemView view, FormatType format = FormatType.None, uint size_limit = Int32.MaxValue, SizeExceededAction action_if_exceeded = SizeExceededAction.Truncate)
        {
            // The default limit of Int32.MaxValue makes the private CollectFileInfo read contents.
            // New files get them stored with their first record, and files already recorded go
            // through CollectFileContents by uid.
            if (String.IsNullOrEmpty(file_path)) return 0;
            return CollectFileInfo(file_path, false, format, size_limit, action_if_exceeded);
        }

        /// <summary>
        /// To be used only if you have already collected permissions.
        /// </summary>
        /// <param name="file_uid">Pre-collected uid</param>
        /// <param name="format"></param>
        /// <param name="size_limit"></param>
        /// <param name="action_if_exceeded"></param>
        /// <returns></returns>
        public bool CollectFileContents(long file_uid, FormatType format = FormatType.None, uint size_limit = Int32.MaxValue, SizeExceededAction action_if_exceeded = SizeExceededAction.Truncate)
        {
            // Returns true when the stored contents are new, improved or already as good as the
            // fresh read. It returns false for an unknown uid, a DoNothing action, a failed blob
            // update, an unhandled comparison result or any exception.
            Blob.EncodingType blob_encoding;
            IFileInfo info = FileUtils.Lookup(_db, file_uid);
            if (info == null) return false;
            // DoNothing means the caller does not want contents when the file is over the limit,
            // so nothing is read at all.
            if (action_if_exceeded != SizeExceededAction.DoNothing)
            {
                ContentPart part;
                try
                {
                    byte[] contents = ReadFileContents(info.NativePath, size_limit, action_if_exceeded, out part);
                    // A ContentsID of 0 means no blob exists yet, so the fresh read is inserted
                    // and linked to the record without comparing.
                    if (info.ContentsID == 0)
                    {
						long new_id = Blob.InsertBlob(_db, contents, out blob_encoding);
						UpdateFileInfo(file_uid, new_id, part);
						AddMBCSUnicode(new_id, blob_encoding);
                        return true;
                    }
                    else
                    {
						// The live file length is passed to the comparison so it can decide
						// whether the old and new partial reads together span the whole file.
						UnixFileInfo ufi = new UnixFileInfo(info.NativePath);
						switch (CompareContentParts(info, part, (uint)contents.Length,
							(ulong)ufi.Length))
						{
							// Hopeless (identical coverage) and Smaller (stored copy already
							// larger) both leave the stored blob as it is and still report
							// success.
							case ContentPartComparison.Hopeless:
							case ContentPartComparison.Smaller:
								return true;
							// Bigger replaces the blob in place, keeping its id, and then
							// refreshes the record's part marker and the text transform.
							case ContentPartComparison.Bigger:
								if (Blob.UpdateBlob(_db, info.ContentsID, contents, out blob_encoding))
								{
									UpdateFileInfo(file_uid, info.ContentsID, part);
									AddMBCSUnicode(info.ContentsID, blob_encoding);
									return true;
								}
								else
									return false;
							// Complete means the stored part and the new part of the other end
							// together nearly cover the file. The whole file is then read again
							// with no effective limit and replaces the blob.
							case ContentPartComparison.Complete:
								contents = ReadFileContents(info.NativePath, Int32.MaxValue,
									SizeExceededAction.Truncate, out part);
								if (Blob.UpdateBlob(_db, info.ContentsID, contents, out blob_encoding))
								{
									UpdateFileInfo(file_uid, info.ContentsID, part);
									AddMBCSUnicode(info.ContentsID, blob_encoding);
									return true;
								}
								else
									return false;
						}
					}
                }
                catch (Exception) { }
            }
            // Also reached when CompareContentParts returns NoMatch, which none of the cases above
            // handle.
            return false;
        }

        #region Whole File Collection

		/// <summary>
		/// Cache the entire file and its metadata in the db, not just a summary as CollectFileInfo()
		/// caches.
		/// The collected file will be added to Files.7z in the private temp directory and
		/// the archive path will be built from the canonical path.
		/// </summary>
		/// <param name="uid"></param>
		/// <param name="file_path"></param>
		/// <param name="view"></param>
		/// <param name="initial_data"></param>
		/// <returns></returns>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public CollectionResult CollectWholeFile(out long uid, string file_path, SystemView view, byte[] initial_data)
        {
            // Every path-based overload funnels into the one that takes a directory and a filter;
            // a byte prefix is turned into a filter by CreateInitialDataExaminer, and null data
            // gives a null filter.
            return CollectWholeFile(out uid, file_path, view, null, CreateInitialDataExaminer(initial_data));
        }

		/// <summary>
		/// Cache the entire file and its metadata in the db, not just a summary as CollectFileInfo()
		/// caches.
		/// The collected file will be added to Files.7z in the private temp directory and
		/// the archive path will be specified by <paramref name="directory_in_archive"/> concatenated
		/// with the file name.
		/// </summary>
		/// <param name="uid"></param>
		/// <param name="file_path"></param>
		/// <param name="view"></param>
		/// <param name="directory_in_archive">The custom archive path for the collected file.</param>
		/// <param name="initial_data"></param>
		/// <returns></returns>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public CollectionResult CollectWholeFile(out long uid, string file_path, SystemView view, string directory_in_archive, byte[] initial_data)
        {
            return CollectWholeFile(out uid, file_path, view, directory_in_archive, CreateInitialDataExaminer(initial_data));
        }

		/// <summary>
		/// Cache the entire file and its metadata in the db, not just a summary as CollectFileInfo()
		/// caches.
		/// The collected file will be added to Files.7z in the private temp directory and
		/// the archive path will be built from the canonical path.
		/// </summary>
		/// <param name="uid"></param>
		/// <param name="file_path"></param>
		/// <param name="view"></param>
		/// <param name="filter"></param>
		/// <returns></returns>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public CollectionResult CollectWholeFile(out long uid, string file_path, SystemView view, FileExaminerFn filter)
        {
            return CollectWholeFile(out uid, file_path, view, null, filter);
        }

		/// <summary>
		/// Cache the entire file and its metadata in the db, not just a summary as CollectFileInfo()
		/// caches.
		/// The collected file will be added to Files.7z in the private temp directory and
		/// the archive path will be specified by <paramref name="directory_in_archive"/> concatenated
		/// with the file name.
		/// </summary>
		/// <param name="uid"></param>
		/// <param name="file_path"></param>
		/// <param name="view"></param>
		/// <param name="directory_in_archive">The custom archive path for the collected file.</param>
		/// <param name="filter"></param>
		/// <returns></returns>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public CollectionResult CollectWholeFile(out long uid, string file_path, SystemView view, string directory_in_archive = null, FileExaminerFn filter = null)
        {
            // An empty path reports FileNotFound and sets uid to 0 without touching the database.
            if (String.IsNullOrEmpty(file_path))
            {
                uid = 0;
                return CollectionResult.FileNotFound;
            }
            // Metadata is collected first because the whole-file step works only from a stored
            // uid, looking the record up again to get the native path.
            uid = CollectFileInfo(file_path, view);
            if (uid != 0)
                return CollectWholeFile(uid, directory_in_archive, filter);
            else
                return CollectionResult.FileNotFound;
        }

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public CollectionResult CollectWholeFile(long uid, byte[] initial_data)
        {
            // The uid-based overloads skip metadata collection and expect the uid to belong to a
            // record that is already stored.
            return CollectWholeFile(uid, null, CreateInitialDataExaminer(initial_data));
        }

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public CollectionResult CollectWholeFile(long uid, string directory_in_archive, byte[] initial_data)
        {
            return CollectWholeFile(uid, directory_in_archive, CreateInitialDataExaminer(initial_data));
        }

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public CollectionResult CollectWholeFile(long uid, FileExaminerFn filter = null)
        {
            return CollectWholeFile(uid, null, filter);
        }

		/// <summary>
		/// Collect a file from the filesystem by uid instead of by file_path calling CollectFileInfo()
		/// </summary>
		/// <param name="uid"></param>
		/// <param name="directory_in_archive"></param>
		/// <param name="filter"></param>
		/// <returns></returns>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public CollectionResult CollectWholeFile(long uid, string directory_in_archive, FileExaminerFn filter)
        {
	        // Returns Success only when the archive reports the file added. An archive exception
	        // gives FileNotFound, and an unknown uid or a failed add without an exception gives
	        // NotFiltered.
	        IFileInfo file = FileUtils.Lookup(_db, uid);

	        // If file exists and it is accepted by the filter, we collect it
	        if (file != null && FileIsAccepted(file, filter))
	        {
                // The progress step is labelled with the file's native path and happens before any
                // archive work, so it counts attempts, not successes.
                if (DisplayProgress && ProgressController != null)
                {
                    ProgressController.Increment(file.NativePath, false);
                }
                bool succeed = false;
                // A file already mapped into the archive keeps its stored archive path and skips
                // collision resolution. Only unmapped files get a new path built and
                // de-duplicated.
                string archive_path = file.GetPathInArchive();
                if (String.IsNullOrEmpty(archive_path))
                {
                    archive_path = BuildPathInZip(directory_in_archive, file.NativePath);
                    bool collisionDetected;
                    archive_path = ResolveZipCollision(archive_path, out collisionDetected);
                }
                // The map is loaded lazily from the database on first use; ResolveZipCollision
                // also loads it, so this call matters only for files that already have an archive
                // path.
                if (_Fs7zMap == null)
                {
                    _BuildFs7zMap();
                }
		        // The path is reserved in lower case before the archive write, so a later call
		        // that builds the same path, in any letter case, picks a numbered variant instead.
		        _Fs7zMap.Add(archive_path.ToLowerInvariant());
		        // A new archive object is opened on each call inside the lock, so concurrent
		        // collectors never write Files.7z at the same time.
		        lock (files_zip_lock)
                {
		            try
		            {
		            	IArchive fzip = new ZipArchive(UnixPath.Combine(BrileRoProperties.Current.PrivateTempDir.Path, "Files.7z"));
                        if (fzip.AddFile(file.NativePath, archive_path, null, SystemView.Physical))
                        {
                            succeed = true;
                            BrileRoProperties.Current.IsArchivePresent = true;
                        }
		            }
		            catch (Exception)
		            {
		            	// The lock is released by leaving the block. The path reserved above stays
		            	// in the in-memory set, but no database mapping row is written.
		            	return CollectionResult.FileNotFound;
		            }
		        }
		        // The uid-to-archive-path row is written only after a successful add, so the map
		        // table lists only files the archive accepted.
		        if (succeed)
		        {
		            AddFileMap(uid, archive_path);
		            return CollectionResult.Success;
		        }
	        }
	        // Also reached when the uid is unknown, not only when a filter rejects the file.
	        return CollectionResult.NotFiltered;
		}

        // Filesystem map should really be in the database
        private void _BuildFs7zMap()
        {
            // If it already has a map, we don't need to build it
            if (_Fs7zMap != null) return;
            // Loads every archive path already recorded in the map table, in lower case. On
            // failure the set is reset to null and the stack trace logged, so the next call tries
            // the load again.
            try
            {
                _Fs7zMap = new Set<string>();
				Sql<FsFile7zMap> sql = new Sql<FsFile7zMap>(_db);
				sql.AddField(FsFile7zMap.PathIn7z_LTH);
				foreach (DataRow row in sql.ExecuteRows(0).Rows)
                {
                    _Fs7zMap.Add(row[0].ToString().ToLowerInvariant());
                }
            }
			catch (Exception e)
			{
			    // Leaving the set null rather than partly filled keeps callers from resolving
			    // collisions against an incomplete list.
			    _Fs7zMap = null;
			    ConsoleExtensions.Log(DebugLog.Current, e.StackTrace);
			}
        }

        /// <summary>
        /// Returns the first free variant of path, comparing case-insensitively against the
        /// reserved set. For example, if "Files/_etc/hosts.conf" is taken the next try is
        /// "Files/_etc/hosts (2).conf", then " (3)". The out flag reports whether any renaming
        /// happened.
        /// </summary>
        private string ResolveZipCollision(string path, out bool collisionDetected)
        {
            collisionDetected = false;
            _BuildFs7zMap();
            string t = path;
            int i = 1;
            while (_Fs7zMap.Contains(t.ToLowerInvariant()))
            {
                t = ResolveCollision(path, ++i);
                collisionDetected = true;
            }
            return t;
        }

        /// <summary>
        /// Inserts " (number)" before the last extension of the final path segment.
        /// "Files/_var/a.tar.gz" with 2 gives "Files/_var/a.tar (2).gz", and a name with no dot,
        /// such as "Files/_etc/hosts", gives "Files/_etc/hosts (2)".
        /// </summary>
        private static string ResolveCollision(string path, int number)
        {
            int last_slash = path.LastIndexOf(UnixPath.DirectorySeparatorChar);
            string filename = last_slash < 0 ? path : path.Substring(last_slash + 1);
            int last_ext = filename.LastIndexOf('.');
            string ext = last_ext < 0 ? "" : filename.Substring(last_ext);
            return path.Substring(0, path.Length - ext.Length) + " (" + number + ")" + ext;
        }

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public int CollectWholeFiles(Dictionary<long, string> files, ProgressCallbackFn fn=null)
        {
            // Works in three phases: resolve an archive path for each existing file, add all of
            // them to Files.7z under the lock in batches, then write map rows only for entries the
            // archive lists as packed. The dictionary value is the archive directory for that uid
            // and may be empty.
            List<IZipFileInfo> packedFiles = null;

            List<long> uids = new List<long>();
            List<string> source_paths = new List<string>();
            List<string> dest_paths = new List<string>();

            int files_added = 0;

            foreach (KeyValuePair<long, string> kv in files)
            {
                IFileInfo file = FileUtils.Lookup(_db, kv.Key);

                // Per-file progress ticks only when a callback is supplied, and they count
                // lookups, including files that are skipped.
                if (fn != null && ProgressController != null)
                {
                    ProgressController.Increment();
                }

                if (file != null && file.Exists)
                {
                    try
                    {
                        string source_path = file.NativePath;
                        string archive_path = file.GetPathInArchive();
                        bool collisionDetected = false;
                        // Without AllowMultipleArchivePaths an already mapped file keeps its old
                        // archive path and is queued again under it; with the flag a new path is
                        // always built.
                        if (String.IsNullOrEmpty(archive_path) || AllowMultipleArchivePaths)
                        {
                            archive_path = BuildPathInZip(kv.Value, file.NativePath);
                            archive_path = ResolveZipCollision(archive_path, out collisionDetected);
                        }
                        // With multiple archive paths allowed, a file whose built path is already
                        // reserved is dropped instead of being added under a numbered name.
                        if (AllowMultipleArchivePaths && collisionDetected) continue;

                        if (_Fs7zMap == null)
                        {
                            _BuildFs7zMap();
                        }
                        // Reserving the path before the next file is processed makes two files in
                        // the same batch that map to the same name get distinct numbered paths.
                        _Fs7zMap.Add(archive_path.ToLowerInvariant());
                        uids.Add(kv.Key);
                        source_paths.Add(source_path);
                        dest_paths.Add(archive_path);
                    }
                    catch (Exception e)
                    {
                        e.ReportTo(ReportException.To.UserDebugViewer);
                    }
                }
            }

            var packed = new Dictionary<string, IZipFileInfo>();
            // Errors anywhere inside the lock are swallowed; packed then stays empty or partial
            // and only the files it lists get map rows.
            lock (files_zip_lock)
            {
	            try
	            {
	                string archiveFile = UnixPath.Combine(BrileRoProperties.Current.PrivateTempDir.Path, "Files.7z");
	            	IArchive fzip = new ZipArchive(archiveFile);
	                /* Add the specified files to the support archive. */
	                List<KeyValuePair<string[], string[]>> segments = SplitLists(source_paths, dest_paths, 2500);
	                // The segments come from SplitLists with 2500 files per batch, so a large
	                // request becomes several AddFiles calls with a progress reset between them.
	                int segment_number = 0;
	         		foreach (var segment in segments)
	            	{
	            		segment_number++;
		                if (fn != null)
		                {
		                    // A single batch shows the plain compressing message, and several
		                    // batches show "group n of m" text so the indefinite progress bar
		                    // still tells the user where it is.
		                    if (segments.Count == 1)
		                    {
		                        if (ProgressController != null) ProgressController.Reset(ProgressModeType.INDEFINITE, "CompressingFiles_LT", 0, 1);
		                    }
		                    else
		                    {
		                        if (ProgressController != null) ProgressController.Reset(ProgressModeType.INDEFINITE, LtString.Format("CompressingFilesGroups_LT", segment_number, segments.Count), 0, 1);
		                    }
		                }

		                // The returned count from each batch is summed and becomes the method's
		                // result, whatever the map writes later do.
		                files_added += (int)fzip.AddFiles(segment.Key, segment.Value, fileAddedCallbackIn: fn);
		                // Report to UI the progress of each group here
		                if (ProgressController != null) ProgressController.Increment("Add files to Zip", true);
	            	}

	                if (files_added > 0)
	                {
		                BrileRoProperties.Current.IsArchivePresent = true;
	                }

	                // The archive's own listing, not the per-batch counts, decides which files get
	                // mapped, so files that were already in the archive also match.
	                fzip.ListPackedFiles(ref packedFiles);

	                foreach (IZipFileInfo packedFile in packedFiles)
	                {
		               	packed[packedFile.filename] = packedFile;
	                }
	            }
	            catch (Exception)
	            {
	            }
            }

            // Map only the files that made it into the archive
            for (int i = 0; i < source_paths.Count; i++)
            {
                // The lookup is an exact, case-sensitive match between the queued archive path and
                // the packed file name.
                if (packed.ContainsKey(dest_paths[i]))
                {
                    AddFileMap(uids[i], dest_paths[i]);
                }
            }
            return files_added;
        }

		// Split segments into manageable chunks, to be added
		// segment_size is the number of elements in each chunk.
		List<KeyValuePair<string[], string[]>> SplitLists(List<string> a, List<string> b, int segment_size)
		{
			// Cuts two parallel lists into aligned chunks of at most segment_size items; 6000
			// items with a size of 2500 give chunks of 2500, 2500 and 1000. Unequal list lengths
			// throw, because pairs would otherwise be split apart.
			if (a.Count != b.Count)
			{
				throw new ArgumentException("Input lists must be the same size");
			}

			var ret = new List<KeyValuePair<string[], string[]>>();
			// The last chunk is shorter when the count is not a multiple of segment_size; an empty
			// input yields an empty list.
			for (int i = 0; i < a.Count; i += segment_size)
			{
				int size = Math.Min(segment_size, a.Count - i);
				var outA = new string[size];
				var outB = new string[size];
				for (int j = 0; j < size; ++j)
				{
					outA[j] = a[i + j];
					outB[j] = b[i + j];
				}
				ret.Add(new KeyValuePair<string[], string[]>(outA, outB));
			}
			return ret;
		}

        #endregion

        #region Collect Every File Under the Directory Collections

		/// <summary>
		/// Cache every file in a directory. (But not subdirs) (no wildcards though)
		/// </summary>
		/// <param name="directory_path"></param>
		/// <param name="view"></param>
		/// <param name="out_uids"></param>
		/// <returns></returns>
		public long CollectAllFilesInDirectory(string directory_path, SystemView view, List<long> out_uids = null)
		{
    		// Collects only the regular files directly in the directory, not subdirectories. It
    		// returns the directory's uid after flagging the record complete, or 0 when that flag
    		// cannot be written.
    		if (String.IsNullOrEmpty(directory_path)) return 0;

			string canonical_dir_path = UnixPath.GetCanonicalPath(directory_path);

			foreach (string file_path in Directory.GetFiles(canonical_dir_path, "*"))
			{
                // Cancellation ends the file loop early, but the directory is still recorded and
                // marked complete below.
                if (BackgroundWorker != null && BackgroundWorker.CommandCancellationPending) break;
				long uid = CollectFileInfo(file_path, view);
				if (uid != 0 && out_uids != null)
					out_uids.Add(uid);
			}

			// The directory is recorded after its files, and the record is then flagged as fully
			// enumerated.
			return MarkDirectoryEnumerated(CollectDirectoryInfo(directory_path, view));
		}

		/// <summary>
		/// Collect the files of a directory on the disk.
		/// </summary>
		/// <param name="directory_path">Directory to start at. NOT a wildcard expression</param>
		/// <param name="view"></param>
		/// <param name="out_uids"></param>
		/// <returns>The directory UID of the directory argument,
		/// invalid if store failing</returns>
		public long CollectDirectoryTree(string directory_path, SystemView view, List<long> out_uids = null)
		{
    		// Despite its name this is not recursive: it collects the same direct files as
    		// CollectAllFilesInDirectory, without the cancellation check.
    		if (String.IsNullOrEmpty(directory_path)) return 0;

			string canonical_dir_path = UnixPath.GetCanonicalPath(directory_path);

			foreach (string file_path in Directory.GetFiles(canonical_dir_path, "*"))
			{
				long uid = CollectFileInfo(file_path, view);
				if (uid != 0 && out_uids != null)
					out_uids.Add(uid);
			}

			return MarkDirectoryEnumerated(CollectDirectoryInfo(directory_path, view));
		}

		/// <summary>
		/// Given a (probably) wildcarded expression, collect the matching directories.
		/// </summary>
		/// <param name="wildcard_expr"></param>
		/// <param name="view"></param>
		/// <param name="exclude_subdirs"></param>
		/// <param name="collect"></param>
		/// <param name="collect_file_info"></param>
		/// <param name="root_uids"></param>
		public List<long> CollectDirectoriesInfo(string wildcard_expr, SystemView view, List<string> exclude_subdirs, CollectType collect, bool collect_file_info, List<long> root_uids)
		{
		    // Returns the uids of every matched directory in the order they were stored. root_uids
		    // receives the uid of each directory the expression matched directly, without its
		    // descendants.
		    List<long> outList = new List<long>();
			int first_wildcard_index = wildcard_expr.IndexOfAny(_Wildcards);
			// Even a plain path goes through the wildcard route when collect is not Dir, because
			// that route walks subdirectories. With no wildcard the split yields the whole path as
			// base and no parts.
			if (first_wildcard_index >= 0 || collect != CollectType.Dir)
			{
				string[] parts;
				string basepath = SplitForWildcardMatch(wildcard_expr, first_wildcard_index, out parts);
				if (!String.IsNullOrEmpty(basepath))
				{
					CollectDirectoriesInfoRecursive(basepath, parts, 0, view,
				        exclude_subdirs, collect, collect_file_info, outList, root_uids);
				}
			}
			else
			{
				long uid = CollectDirectoryInfo(wildcard_expr, view);
				if (uid != 0) outList.Add(uid);
				// In the plain Dir case the single directory is its own root, so it goes to both
				// lists; a failed collection adds to neither.
				root_uids.AddRange(outList);
			}
			return outList;
		}

		void CollectDirectoriesInfoRecursive(string basepath, string[] parts, int start_at, SystemView view,
            List<string> exclude, CollectType collect, bool collect_file_info, List<long> uids, List<long> root_uids)
		{
			if (start_at > parts.Length) return;
			// Runs of literal parts are joined onto the base path without listing the disk, so a
			// missing literal directory only shows up when it is enumerated later.
			while (start_at < parts.Length && parts[start_at].IndexOfAny(_Wildcards) < 0)
			{
				basepath = UnixPath.Combine(basepath, parts[start_at]);
				start_at++;
			}
			// All parts consumed: the base path is a match, and its subtree is collected according
			// to collect.
			if (start_at == parts.Length)
			{
				root_uids.Add(CollectDirectoriesInfoRecursive(basepath, view, exclude, collect, collect_file_info, uids));
				CheckForCancel();
			}
			else if (parts[start_at] == RecursiveWildcard)
			{
				// "**" matches zero or more levels: first the rest of the pattern is tried at this
				// level, then each non-excluded subdirectory is tried with "**" still pending.
				CollectDirectoriesInfoRecursive(basepath, parts, start_at + 1, view, exclude, collect, collect_file_info, uids, root_uids);
				foreach (string subdir in Directory.GetDirectories(basepath))
				{
					if (!IsExcluded(subdir, exclude))
						CollectDirectoriesInfoRecursive(subdir, parts, start_at, view, exclude, collect, collect_file_info, uids, root_uids);
				}
			}
			else foreach (string subdir in Directory.GetDirectories(basepath, parts[start_at]))
			{
				if (!IsExcluded(subdir, exclude))
					CollectDirectoriesInfoRecursive(subdir, parts, start_at+1, view, exclude, collect, collect_file_info, uids, root_uids);
			}
		}

		/// <summary>
		/// Collects one matched directory and, depending on collect, its subdirectories, returning
		/// the directory's uid or 0 on failure. Children are stored before their parent, so the
		/// uids list holds deeper directories first.
		/// </summary>
		long CollectDirectoriesInfoRecursive(string basepath, SystemView view, List<string> exclude, CollectType collect,
            bool collect_file_info, List<long> uids)
		{
			long uid = 0;
			try
			{
                CheckForCancel();
				if (collect_file_info)
					CollectFilesInfo(basepath + "/*", view);

				if (collect != CollectType.Dir)
				{
	                // Tree stays Tree all the way down; Branch and BranchOnly pass Dir to the
	                // children, so only one level below the match is walked.
	                CollectType recursive = collect == CollectType.Tree ? collect : CollectType.Dir;
				
					foreach (string subdir in GetSubdirectoryList(basepath, "*", false))
					{
						if (!IsExcluded(subdir, exclude))
							CollectDirectoriesInfoRecursive(subdir, view, exclude, recursive, collect_file_info, uids);
					}
				}

				// This runs after the children, but CollectDirectoryInfo stores the parent chain
				// itself, so the record exists before its children's records are linked to it.
				uid = CollectDirectoryInfo(basepath, view);
				// BranchOnly stores the directory but leaves it out of uids; the caller still
				// receives the uid through the return value.
				if (collect != CollectType.BranchOnly) uids.Add(uid);
			}
			catch (DirectoryNotFoundException ex)
			{
				// A directory that vanished mid-walk is logged as a dropped command, and other
				// errors are reported; either way 0 is returned and the walk continues with
				// siblings.
				new SdCmdLog(new ObjectName(this), SdCmdLogTbl.EntryType.CmdDrop, ex.Message).Write(_db);
			}
			catch (Exception ex)
			{
                ex.ReportTo(ReportException.To.UserDebugViewer, _db);
			}
			return uid;
		}

		/// <summary>
		/// Cache file information using a standard Wildcard Express: /directory1/*
		/// Won't find subfiles though. (This isn't recursive)
		/// </summary>
		/// <param name="wildcard_expr"></param>
		/// <param name="view"></param>
		/// <returns>List files as direct children of the canonical directory</returns>
		public List<long> CollectFilesInfo(string wildcard_expr, SystemView view)
		{
			List<long> uids = new List<long>();
			string path = null;
			string wildcardExpr = null;
			try
			{
				if (!String.IsNullOrEmpty(wildcard_expr))
				{
					wildcardExpr = System.IO.Path.GetFileName(wildcard_expr);
					// An expression with no '/' makes Remove throw, which is caught below and
					// reported, returning an empty list.
					path = wildcard_expr.Remove(wildcard_expr.LastIndexOf('/'));
					if (Directory.Exists(path))
					{
						foreach (string file_path in Directory.GetFiles(path, wildcardExpr))
							uids.Add(CollectFileInfo(file_path, view));
					}
					else
					{
						new SdCmdLog(new ObjectName(this), SdCmdLogTbl.EntryType.CmdDrop, "CollectFilesInfo() path not found: " + path).Write(_db);
					}
				}
			}
			catch (Exception ex)
			{
				ex.ReportTo(ReportException.To.UserDebugViewer, _db,
				String.Format("wildcard_expr: {0}, path: {1}, wildcardExpr: {2}", wildcard_expr, path, wildcardExpr));
			}
			return uids;
		}

		/// <summary>
		/// Split the wildcard expression into a stationary directory path, and a list of remaining paths with wildcards.
		/// </summary>
		/// <param name="wildcard_expr"></param>
		/// <param name="first_wildcard_index">The first index into the path that a '*' or '?' appears</param>
		/// <param name="parts">Directory names that remain to be subject to wildcard replacement, may include the '**' recursive wildcard.</param>
		/// <returns>The stationary directory path prefix of the full wildcard expression</returns>
		string SplitForWildcardMatch(string wildcard_expr, int first_wildcard_index, out string[] parts)
			{
			parts = null;
			if (first_wildcard_index > 0)
			{
				// The search starts just before the wildcard, so the slash found ends the last
				// complete literal directory.
				int last_slash = wildcard_expr.LastIndexOf(UnixPath.DirectorySeparatorChar, first_wildcard_index - 1);
				if (last_slash < 0)
				{
					return null;
				}
				parts = wildcard_expr.Substring(last_slash + 1).Split(UnixPath.DirectorySeparatorChar);
				return wildcard_expr.Substring(0, last_slash);
			}
			else
			{
				// An index of -1 (no wildcard) or 0 (wildcard at the very start) both come here
				// and return the whole expression as the base with no parts.
				parts = new string[0];
				return wildcard_expr;
			}
		}
		/// <summary>
		/// Cache all files using a standard Wildcard Express: /**/*
		/// Will get all files under the tree.
		/// </summary>
		/// <param name="wildcard_expr"></param>
		/// <param name="view"></param>
		/// <param name="exclude_directories"></param>
		/// <returns>List of all children files of the given directory</returns>
		public List<long> CollectFilesInfo(string wildcard_expr, SystemView view, List<string> exclude_directories, Dictionary<long, PathMap> outRelativePathMap, string instancename, Set<string> file_extensions)
		{
		    // A plain path with no wildcard is collected as a single file. A wildcard expression
		    // is walked recursively, and each file found is recorded in outRelativePathMap with
		    // the subpath below the base and the instance name.
		    List<long> outList = new List<long>();
			int first_wildcard_index = wildcard_expr.IndexOfAny(_Wildcards);
			if (first_wildcard_index >= 0)
			{
				string[] parts;
				string basepath = SplitForWildcardMatch(wildcard_expr, first_wildcard_index, out parts);
				if (!String.IsNullOrEmpty(basepath))
				{
					CollectFilesInfoRecursive(basepath, parts, 0, view, exclude_directories, outList, "", outRelativePathMap, instancename, file_extensions);
				}
			}
			else
			{
				long uid = this.CollectFileInfo(wildcard_expr, view);
				if (uid != 0) outList.Add(uid);
			}
			return outList;
		}

		void CollectFilesInfoRecursive(string basepath, string[] parts, int start_at, SystemView view, List<string> exclude_directories, List<long> uids, string relativepath, Dictionary<long, PathMap> outRelativePathMap, string instancename, Set<string> file_extensions)
		{
			if (start_at >= parts.Length) return;
			// Stops one short of the last part, which must stay separate so it is matched against
			// file names, not directory names.
			while (start_at < parts.Length - 1 && parts[start_at].IndexOfAny(_Wildcards) < 0)
			{
				basepath = UnixPath.Combine(basepath, parts[start_at]);
				start_at++;
			}
			// Only the file-name pattern is left: files are matched directly in basepath, and each
			// new uid is mapped to the relative path reached so far.
			if (start_at == parts.Length-1)
			{
				List<long> moreFiles = CollectFilesInfo(UnixPath.Combine(basepath, parts[start_at]), view);
				uids.AddRange(moreFiles);
				if (outRelativePathMap != null)
				{
					foreach (long uid in moreFiles)
					{
						// A file reached through several "**" routes is written again under the
						// same uid, with the relative path from the last route.
						outRelativePathMap[uid] = new PathMap(relativepath, instancename);
					}
				}
				CheckForCancel();
				return;
     		}

			// The relative path grows by one directory name per level, so it always mirrors the
			// route from the fixed base down to the matched files.
			if (parts[start_at] == RecursiveWildcard)
			{
				//Include next subdirectory
				CollectFilesInfoRecursive(basepath, parts, start_at+1, view, exclude_directories, uids, relativepath, outRelativePathMap, instancename, file_extensions);
				//Collect additional subdirectories
				foreach (string subdir in Directory.GetDirectories(basepath))
				{
					if (!IsExcluded(subdir, exclude_directories))
						CollectFilesInfoRecursive(subdir, parts, start_at, view, exclude_directories, uids, UnixPath.Combine(relativepath, UnixPath.GetFileName(subdir)), outRelativePathMap, instancename, file_extensions);
				}
			}
			else
			{
				foreach (string subdir in Directory.GetDirectories(basepath, parts[start_at]))
				{
					if (!IsExcluded(subdir, exclude_directories))
						CollectFilesInfoRecursive(subdir, parts, start_at + 1, view, exclude_directories, uids, UnixPath.Combine(relativepath, UnixPath.GetFileName(subdir)), outRelativePathMap, instancename, file_extensions);
				}
			}
		}

		bool IsExcluded(string dir, List<string> excluded_dirs)
		{
			// An empty exclude list never excludes; a null list throws.
			if (excluded_dirs.Count > 0)
			{
				foreach (string x in excluded_dirs)
				{
					// Rooted entries must equal the whole directory path, ignoring case under the
					// current culture, so "/var/cache" excludes only that exact directory.
					if (UnixPath.IsPathRooted(x))
					{
						if (dir.Equals(x, StringComparison.CurrentCultureIgnoreCase))
							return true;
						else
							continue;
					}

                    // Relative entries match the trailing path segments: "cache" excludes
                    // "/var/cache" but not "/var/mycache", and "lib/cache" excludes
                    // "/var/lib/cache".
                    if (dir.EndsWith(UnixPath.DirectorySeparatorChar + x, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return true;
                    }
				}
			}
			return false;
		}

		/// <summary>
		/// Cache all files matching the wildcard expression in a directory
		/// and its subdirectories.
		/// </summary>
		/// <param name="directory"></param>
		/// <param name="wildcard_expr"></param>
		/// <param name="view"></param>
		/// <returns></returns>
		public List<long> CollectFilesInfo(string directory, string wildcard_expr, SystemView view)
		{
		    // Recursive: the files of every subdirectory are collected, depth first, before the
		    // directory's own matching files, so deeper uids come first. An empty pattern returns
		    // an empty list without touching the disk.
		    List<long> files = new List<long>();

			if (!String.IsNullOrEmpty(wildcard_expr))
			{
				foreach (string d in Directory.GetDirectories(directory))
				{
				    foreach (long uid in CollectFilesInfo(d, wildcard_expr, view))
				    {
                        files.Add(uid);
				    }
				}

				// A file whose collection fails without an exception still contributes its
				// returned uid, which may be 0.
				foreach(string f in Directory.GetFiles(directory, wildcard_expr))
				{
				    files.Add(CollectFileInfo(f, view));
				}
			}

			return files;
		}

		public List<long> CollectFilesInfo(string directory, string wildcard_expr, string exclude_subdir, SystemView view)
		{
			// Same walk as the three-argument overload, but it skips any subdirectory whose full
			// path equals exclude_subdir, ignoring case, at every depth, and lists files from the
			// canonical form of the directory.
			var uids = new List<long>();

			if (!String.IsNullOrEmpty(wildcard_expr))
			{
				foreach (string d in Directory.GetDirectories(directory))
				{
					// The comparison is against the whole path, so the exclude value must be given
					// in the same absolute form that Directory.GetDirectories returns.
					if (!d.Equals(exclude_subdir, StringComparison.InvariantCultureIgnoreCase))
					{
						foreach (long uid in CollectFilesInfo(d, wildcard_expr, exclude_subdir, view))
						{
							uids.Add(uid);
						}
					}
				}

				foreach(string f in Directory.GetFiles(UnixPath.GetCanonicalPath(directory), wildcard_expr))
				{
					uids.Add(CollectFileInfo(f, view));
				}
			}

			return uids;
		}
        #endregion

        #region Interface Implementation

        #region Required by Collector<SdFile>

        public long CollectFileInfo(string path, out long uid_wow64)
        {
            // The out value is always -1 because there is no separate 32-bit view here; the single
            // uid is the return value.
            uid_wow64 = -1;
            return CollectFileInfo(path, SystemView.Wow);
        }

        public void CollectFileInfo(string path)
        {
            long uid_wow64;
            CollectFileInfo(path, out uid_wow64);
        }

        public void CollectFilesInfo(string wildcard_expr)
        {
            CollectFilesInfo(wildcard_expr, SystemView.Physical);
        }

        #endregion

        #region Required by Collector<SdDirectory>

        public void CollectAllFilesInDirectory(string path)
        {
            CollectAllFilesInDirectory(path, SystemView.Physical, null);
        }

        public void CollectDirectoryTree(string path)
		{
            CollectDirectoryTree(path, SystemView.Physical);
        }

         /// <summary>
         /// An empty path returns 0; otherwise the path is canonicalized and the directory stored
         /// with its parent chain.
         /// </summary>
         public long CollectDirectoryInfo(string directory_path, SystemView view)
        {
            if (String.IsNullOrEmpty(directory_path)) return 0;
            return CollectDirectoryInfo(directory_path, false);
        }

        /// <summary>
        /// Only the Dir collection type is supported; Branch, BranchOnly and Tree throw
        /// NotImplementedException from the private overload.
        /// </summary>
        public void CollectDirectoryStats(string directory_path, SystemView view, CollectType collect, List<string> exclude)
        {
            if (String.IsNullOrEmpty(directory_path)) return;
            CollectDirectoryStats(directory_path, false, collect, exclude);
        }

        public long CollectDirectoryInfo(string path, out long uid_wow64)
        {
            uid_wow64 = -1;
            return CollectDirectoryInfo(path, SystemView.Physical);
        }

        public void CollectDirectoryInfo(string path)
        {
            long uid_wow64;
            CollectDirectoryInfo(path, out uid_wow64);
        }

        #endregion

       	/// <summary>
		/// Put the finishing touch on a collected directory
		/// </summary>
		/// <param name="uid"></param>
		/// <returns></returns>
        long MarkDirectoryEnumerated(long uid)
        {
            // Returns uid on success and 0 on a database error, so callers that return this value
            // report 0 when the directory could not be marked complete.
            try
            {
    	        Sql<FsDirectories> sql = new Sql<FsDirectories>(_db);
	            sql.AddField(FsDirectories.IsComplete_LTHD, true);
	            sql.Where.And(FsDirectories.UID, SqlWhere.Operator.Equals, uid);
	            sql.Update(DbException.Throw.Yes);
                return uid;
            }
            catch (DbException) { return 0; }
        }
        
		/// <summary>
		/// Store a file hash in the db
		/// </summary>
		/// <param name="uid"></param>
		/// <param name="hash_type"></param>
		/// <param name="hash"></param>
		void UpdateFileHash(long uid, HashType hash_type, byte[] hash)
        {
            // A null hash is ignored. Bytes become upper-case hex without separators, so 0xAB,
            // 0x01 is stored as "AB01".
            if (hash != null)
            {
                string str_hash = BitConverter.ToString(hash).Replace("-", "");
				try
				{
	    	        Sql<FsFiles> sql = new Sql<FsFiles>(_db);
    		        sql.Where.And(FsFiles.UID, SqlWhere.Operator.Equals, uid);
    		        switch (hash_type)
    		        {
    		            case HashType.Md5: sql.AddField(FsFiles.MD5_LTH, str_hash); break;
    		            case HashType.Sha1: sql.AddField(FsFiles.SHA1_LTH, str_hash); break;
    		            case HashType.Sha256: sql.AddField(FsFiles.SHA256_LTH, str_hash); break;
    		            // An unknown hash type throws out of the method, since only database
    		            // errors are caught.
    		            default: throw new ArgumentException("Invalid hash type", "hash_type");
    		        }
    		        sql.Update(DbException.Throw.Yes);
	            }
                catch (DbException) { }
            }
        }

		void StoreFileInfo(long uid, long parent_uid, string path, long blob_id, FormatType format,
			ContentPart part, long error_code)
		{
			// Writes the file record and a version record for an existing path. If the path no
			// longer exists nothing is written. If building or storing throws, an error record
			// carrying error_code is stored instead.
			try
			{
				UnixFileVersion ufv = null;
				// The version record is built before the file record is stored but written after
				// it, so it always follows a successful file store.
				if (new UnixFileInfo(path).Exists)
				{
					UnixFileInfoSd newFile = new UnixFileInfoSd(path, uid, parent_uid) { ContentsID = blob_id, ContentsPart = part, Format = format };
					ufv = new UnixFileVersion(uid);
					newFile.Store(_db);
					ufv.Store(_db);
				}
			}
			catch (Exception)
			{
                // The exception is dropped; the file is stored with the given error code
                // instead.
                UnixFileInfoSd newFile = new UnixFileInfoSd(path, uid, parent_uid, error_code);
				newFile.Store(_db);
			}
		}

		/// <summary>
		/// Update the canonical file table just stored to include the given contents data
		/// </summary>
		/// <param name="uid"></param>
		/// <param name="blob_id"></param>
		/// <param name="part"></param>
		void UpdateFileInfo(long uid, long blob_id, ContentPart part)
		{
			// Update just the Contents field for the existing file record
			try
			{
	    	    // Only the contents blob id and the part marker are updated; the other fields of
	    	    // the stored record are left as they are. Database errors are swallowed.
	    	    Sql<FsFiles> sql = new Sql<FsFiles>(_db);
	            sql.AddField(FsFiles.Contents_LTH, blob_id);
                sql.AddField(FsFiles.ContentsPart_LTHD, (int)part);
				sql.Where.And(FsFiles.UID, SqlWhere.Operator.Equals, uid);
				sql.Update(DbException.Throw.Yes);
			}
            catch (DbException) { }
		}

		void AddMBCSUnicode(long blob_id, Blob.EncodingType encoding)
		{
		    // A blob id of 0 means no contents were stored, so there is nothing to transform.
		    if (blob_id == 0) return;

		    if (encoding == Blob.EncodingType.ANSI)
			{
				Blob blob = Blob.GetBlob(_db, blob_id);
				// Decodes with the process default encoding. Pure ASCII text of 10 characters
				// gives 10 UTF-8 bytes against 20 UTF-16 bytes, so UTF-8 is chosen; mostly CJK
				// text costs 3 bytes per character in UTF-8 against 2, so UTF-16 wins.
				string s = System.Text.Encoding.Default.GetString(blob.data);
				Blob.EncodingType new_encoding;
				Encoding new_encoder;
				// ANSI blobs are re-encoded into whichever of UTF-8 or UTF-16LE takes fewer
				// bytes, and that copy is stored as the ReplaceNuls transform.
				if(Encoding.UTF8.GetByteCount(s) < Encoding.Unicode.GetByteCount(s))
				{
					new_encoding = Blob.EncodingType.UTF8;
					new_encoder = Encoding.UTF8;
				}
				else
				{
					new_encoding = Blob.EncodingType.UCS2;
					new_encoder = Encoding.Unicode;
				}
				byte[] new_data = new_encoder.GetBytes(s);
				AddTextFileTransform(_db, blob_id,
					TextFileTransform.Transform.ReplaceNuls, new_data, new_encoding);
			}
			else
			{
				// For contents in any other encoding, any older transform is removed and its blob emptied so a
				// stale copy is not shown.
				TextFileTransform tft = TextFileTransform.Lookup(_db, blob_id,
					TextFileTransform.Transform.ReplaceNuls);
				if (tft != null)
				{
					tft.Remove(_db);
					Blob.UpdateBlob(_db, tft.TransformedBlobId, new byte[0]);
				}
			}
		}

		/// <summary>
		/// Creates or refreshes the transform row that links an original blob to its transformed
		/// copy, and returns the transformed blob id. Without an encoding the blob is inserted or
		/// updated with the Blob defaults.
		/// </summary>
		public static long AddTextFileTransform(Db _db, long blob_id, TextFileTransform.Transform type,
			byte[] new_data, Blob.EncodingType? encoding=null)
		{
			TextFileTransform tft = TextFileTransform.Lookup(_db, blob_id, type);
			// First time: empty data gives a transform row whose transformed blob id is 0, which
			// callers read as an empty result.
			if (tft == null)
			{
				long new_blob_id = 0;
				// Some transforms may result in empty data
				if (new_data != null && new_data.Length > 0)
				{
					if (!encoding.HasValue)
						new_blob_id = Blob.InsertBlob(_db, new_data);
					else
						new_blob_id = Blob.InsertBlob(_db, new_data, encoding.Value,
							false);
				}
				tft = new TextFileTransform();
				tft.OriginalBlobId = blob_id;
				tft.Type = type;
				tft.TransformedBlobId = new_blob_id;
				tft.Write(_db);
				return new_blob_id;
			}
			else
			{
				// An existing row keeps its transformed blob id and only the blob's bytes, and its
				// encoding when given, are replaced.
				if (!encoding.HasValue)
					Blob.UpdateBlob(_db, tft.TransformedBlobId, new_data);
				else
					Blob.UpdateBlob(_db, tft.TransformedBlobId, new_data, encoding.Value);
				return tft.TransformedBlobId;
			}
		}

        /// <summary>
        /// Stores a directory record and returns true on every path through it. A missing directory
        /// is logged and stored with error code -1; an existing path that is not a directory stores
        /// nothing.
        /// </summary>
        bool StoreDirectoryInfo(long uid, long parent_uid, string canonical_path)
        {
            if (Directory.Exists(canonical_path))
            {
            	try
            	{
                    UnixDirectoryInfo ud_info = new UnixDirectoryInfo(canonical_path);
                    // The type check uses the Unix file type, so a path Directory.Exists accepts
                    // but that is not reported as a directory gets no record.
                    if (ud_info.FileType == FileTypes.Directory)
                    {
                        UnixDirecoryInfoSd newDir = new UnixDirecoryInfoSd(uid, parent_uid, canonical_path);
                        newDir.Store(_db);
                    }
            	}
            	catch (Exception exBadDir)
            	{
                    exBadDir.ReportTo(ReportException.To.UserDebugViewer, _db, "canonical_path :" + canonical_path);
					// When reading the directory fails, the error is reported and a record with
					// error code -1 is still stored, so children can link to this uid.
					UnixDirecoryInfoSd newDir = new UnixDirecoryInfoSd(canonical_path, uid, parent_uid, -1);
					newDir.Store(_db);
            	}
            }
            else
            {
                new SdCmdLog(new ObjectName(this), SdCmdLogTbl.EntryType.CmdDrop, "Directory does not exist: " + canonical_path).Write(_db);
                UnixDirecoryInfoSd newDir = new UnixDirecoryInfoSd(canonical_path, uid, parent_uid, -1);
                newDir.Store(_db);
            }
            return true;
        }

        /// <summary>
        /// Probes upward from the starting uid. It returns true with uid at the record holding
        /// expectedPath, or false with uid at the first slot with no record. For example, if the
        /// start is 1000 and 1000 holds another path, 1001 is tried next; if 1001 is empty the new
        /// file is stored there.
        /// </summary>
        private bool LookupFileUID(ref long uid, string expectedPath)
		{
		    _count_lookup_file_uid++;
		    while (true)
		    {
		        string path = LookupFilePath(_db, uid);
		        if (String.IsNullOrEmpty(path)) return false;
                if (path == expectedPath)
		        {
		            _count_lookup_file_uid_hit++;
		            return true;
		        }
		        // Path comparison is exact and case-sensitive, so paths differing only in case
		        // occupy separate, consecutive uids.
		        uid++;
		    }
		}

		/// <summary>
		/// Rebuilds a file's full path by joining its record with its parent directory's record. An
		/// unknown uid or uid 0 gives an empty string, which LookupFileUID treats as a free slot.
		/// </summary>
		string LookupFilePath(Db db, long uid)
		{
            if (db == null) throw new ArgumentNullException("db");
            if (uid == 0) return String.Empty;

            Sql<FsFiles> sql = new Sql<FsFiles>(db);
            sql.AddField(FsDirectories.Path_LTH);
            sql.AddField(FsFiles.Filename_LTH);
            // An inner join drops files whose parent directory row is missing, and such a uid also
            // reads as free.
            sql.Join(SqlInst.JoinType.Inner, FsDirectories.UID, FsFiles.ParentDirectory_LTH);
            sql.Where.And(FsFiles.UID, SqlWhere.Operator.Equals, uid);
            foreach (DataRow row in sql.ExecuteRows(1).Rows)
            {
                return UnixPath.Combine(row.ItemArray[0].ToString(), row.ItemArray[1].ToString());
            }
            return String.Empty;
		}

        // Allow for multiple directories with the same key due to case insensitivity
        private bool LookupDirectoryUID(ref long uid, string expected_path)
        {
            // Same upward probe as LookupFileUID, but for directories and with the uid cache in
            // front. A null path means the slot is free and uid is left pointing at it.
            _count_lookup_directory_uid++;
            while (true)
            {
                // Each probe step checks the cache first, so a recently confirmed parent directory
                // is found without a query.
                string path = _dir_uid_cache[uid];
                if (path == null)
                {
                    _count_lookup_directory_uid_cache_miss++;
                    path = DirUtils.LookupPath(_db, uid);
                }
                else
                {
                    _count_lookup_directory_uid_cache_hit++;
                }
                // Only a null path ends the search as not found.
                if (path == null) return false;
                if (path == expected_path)
                {
                    _count_lookup_directory_uid_hit++;
                    // Update the last-hit cache
                    _dir_uid_cache[uid] = path;
                    return true;
                }
                uid++;
            }
        }

        /// <summary>
        /// Adds the path to the in-memory set only when that set is loaded, then inserts the
        /// uid-to-path row. Any exception, duplicate rows included, makes it return false.
        /// </summary>
        bool AddFileMap(long uid, string path_in_archive)
        {
            if (_Fs7zMap != null)
            {
                _Fs7zMap.Add(path_in_archive.ToLowerInvariant());
            }
            try
            {
    			Sql<FsFile7zMap> sql = new Sql<FsFile7zMap>(_db);
    			sql.AddField(FsFile7zMap.FileUID_LTH, uid);
    			sql.AddField(FsFile7zMap.PathIn7z_LTH, path_in_archive);
    			// The path is stored with its original case; only the in-memory set is
    			// lower-cased.
    			sql.Insert(DbException.Throw.Yes);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion


		/// <summary>
		/// This is THE function for collecting a single file, we need to collect its
		/// contents directory, its parent directories to the root, and its own
		/// fileinfo view and then the contents.
		/// 
		/// Optionally, instead of setting size_limit to nonzero, you may use CollectFileContents
		/// later on when you are ready to take the content hit.
		/// </summary>
		/// <param name="path"></param>
		/// <param name="disable_wow64"></param>
		/// <param name="format"></param>
		/// <param name="size_limit"></param>
		/// <param name="action_if_exceeded"></param>
		/// <returns></returns>
		long CollectFileInfo(string path, bool disable_wow64, FormatType format = FormatType.None,
			uint size_limit = 0, SizeExceededAction action_if_exceeded = SizeExceededAction.Truncate)
		{
			try
			{
				// Returns the file's uid whether it was found or newly stored. Exceptions from
				// canonicalization or the store propagate to the caller; a failed contents read is
				// recorded as an error code instead.
				long error_code = 0;

				// Collect the file
				path = UnixPath.GetCanonicalPath(path);
                new UnixSymbolicLinkInfo(path);
                // Starting probe value; LookupFileUID may move it to the first free or matching
                // slot.
                long uid = SdGuid.Id(path);

				// Check to see if uid exists in FsFiles, and for the correct path
				if (!LookupFileUID(ref uid, path))
				{
				    // Doesn't yet exist, store the parent dir.
                    long parent_uid = CollectCanonicalDirectoryInfo(UnixPath.GetDirectoryName(path));

				    // A contents id of 0 with part None stored on the record means no contents
				    // were captured.
				    long contents_id = 0;
				    ContentPart contents_part = ContentPart.None;
					// Read file contents if requested
					if (size_limit > 0 && action_if_exceeded != SizeExceededAction.DoNothing)
					{
						try
						{
							Blob.EncodingType blob_encoding;
							byte[] contents = ReadFileContents(path, size_limit,
								action_if_exceeded, out contents_part);
							// The blob's detected encoding decides whether a re-encoded text copy
							// is also stored by AddMBCSUnicode.
							contents_id = Blob.InsertBlob(_db, contents, out blob_encoding);
							AddMBCSUnicode(contents_id, blob_encoding);
						}
						catch (Exception exReadFile)
						{
							// Remove contents if exception occurred
							contents_id = 0;
							contents_part = ContentPart.None;
							// The read failure's HResult is stored on the record, so a file that
							// could not be read is still recorded.
							error_code = exReadFile.HResult;
						}
					}
					
					// The parent chain was stored first, so parent_uid already refers to an
					// existing directory record.
					StoreFileInfo(uid, parent_uid, path, contents_id, format,
						contents_part, error_code);
				}
				else
				{
				    // Make sure contents are now there if requested
				    if (size_limit > 0)
						CollectFileContents(uid, format, size_limit, action_if_exceeded);
				}

				// For a file already stored, the uid found by the probe is returned unchanged and
				// its record is not rewritten.
				return uid;
			}
			catch (Exception exGeneral)
			{
			    throw exGeneral;
			}
		}

		/// <summary>
		/// Canonicalizes, then stores the directory and any missing ancestors, returning the
		/// directory's uid.
		/// </summary>
		long CollectDirectoryInfo(string path, bool disable_wow64)
		{
			path = UnixPath.GetCanonicalPath(path);
			return CollectCanonicalDirectoryInfo(path);
		}

        void CollectDirectoryStats(string orig_path, bool disable_wow64, CollectType collect, List<string> exclude)
        {
            // Only Dir passes this switch; the other three types throw before any disk access.
            switch (collect)
            {
            case CollectType.BranchOnly:
            case CollectType.Branch:
            case CollectType.Tree:
            	throw new NotImplementedException("Only Collect=\"Dir\" supported by ScDirStats at this time.");
            }
            // With a wildcard the matched directories are found by the same part-by-part walk as
            // CollectDirectoriesInfo; without one the single path gets its statistics directly.
            int first_wildcard_index = orig_path.IndexOfAny(_Wildcards);
            if (first_wildcard_index >= 0)
            {
                string[] parts;
                string basepath = SplitForWildcardMatch(orig_path, first_wildcard_index, out parts);
                if (!String.IsNullOrEmpty(basepath))
                {
                    CollectDirectoryStatsRecursive(basepath, parts, 0, disable_wow64, exclude);
                }
            }
            else
            {
                CollectDirectoryTreeStats(orig_path, disable_wow64, exclude);
            }
        }


        /// <summary>
        /// Same walk rules as the directory collector: literal parts are joined, "**" tries zero
        /// levels and then each subdirectory, and any other pattern lists matching subdirectories;
        /// each final match gets tree statistics.
        /// </summary>
        void CollectDirectoryStatsRecursive(string basepath, string[] parts, int start_at, bool disable_wow64, List<string> exclude_directories)
        {
            if (start_at > parts.Length) return;
            while (start_at < parts.Length && parts[start_at].IndexOfAny(_Wildcards) < 0)
            {
                basepath = UnixPath.Combine(basepath, parts[start_at]);
                start_at++;
            }
            if (start_at == parts.Length)
            {
                CollectDirectoryTreeStats(basepath, disable_wow64, exclude_directories);
                CheckForCancel();
            }
            else if (parts[start_at] == RecursiveWildcard)
            {
                CollectDirectoryStatsRecursive(basepath, parts, start_at + 1, disable_wow64, exclude_directories);
                foreach (string subdir in Directory.GetDirectories(basepath))
                {
                    if (!IsExcluded(subdir, exclude_directories))
                        CollectDirectoryStatsRecursive(subdir, parts, start_at, disable_wow64, exclude_directories);
                }
            }
            else foreach (string subdir in Directory.GetDirectories(basepath, parts[start_at]))
            {
                if (!IsExcluded(subdir, exclude_directories))
                    CollectDirectoryStatsRecursive(subdir, parts, start_at + 1, disable_wow64, exclude_directories);
            }
        }


        /// <summary>
        /// Records statistics for a directory and, separately, for its whole subtree. The directory
        /// itself is stored first so the statistics can reference its uid.
        /// </summary>
        void CollectDirectoryTreeStats(string orig_path, bool disable_wow64, List<string> exclude)
        {
            string path = UnixPath.GetCanonicalPath(orig_path);
            long uid = CollectCanonicalDirectoryInfo(path);

            // One statistics object accumulates both results: first only the immediate contents,
            // then, after being written, the deeper levels are added on top.
            FsDirectoryStats stats = new FsDirectoryStats();
            stats.DirectoryUID = uid;
            stats.Recursive = false;
            List<string> subdirs = AddDirStats(orig_path, disable_wow64, stats);
            stats.Write(_db);
            // The recursive totals start from the immediate counts already in the object, so the
            // subtree figures include the top directory's own files.
            stats.Recursive = true;
            AddRecursiveDirStats(subdirs, disable_wow64, exclude, stats);
            stats.Write(_db);
        }

        /// <summary>
		/// Recursively gets or stores the directory information for the given canonical path
		/// </summary>
		/// <param name="canonical_path"></param>
		/// <returns></returns>
		long CollectCanonicalDirectoryInfo(string canonical_path)
		{
            // Stores a directory and every missing ancestor, returning its uid. For "/var/log" it
            // first ensures "/var" and then "/", and the recursion stops early at the first
            // ancestor already stored.
            long uid = SdGuid.Id(canonical_path);

            // Check to see if uid exists in FsDirectories, and for the correct path
            if (!LookupDirectoryUID(ref uid, canonical_path))
            {
                string parentDir = UnixPath.GetDirectoryName(canonical_path);

                long parent_uid = 0;
                // The root has no parent, so its record gets parent uid 0 and the recursion ends
                // there.
                if (canonical_path != "/")
                    parent_uid = CollectCanonicalDirectoryInfo(parentDir);

				if (!StoreDirectoryInfo(uid, parent_uid, canonical_path))
                    return 0;
            }
            // else return the known directory info as-is

            return uid;
		}

        List<string> AddDirStats(string path, bool disable_wow64, FsDirectoryStats stats)
        {
            // The statistics walk runs only on concrete paths; a wildcard still present means the
            // expression was not split correctly, so the call throws.
            if (path.Contains("*") || path.Contains("?"))
            {
                throw new ArgumentException("Wildcards appear too early in expression", "wildcard_expr");
            }

            List<string> subdirs = new List<string>(Directory.GetDirectories(path, "*"));
            subdirs.RemoveAll(delegate(string s)
            {
                return s == "." || s == "..";
            });
            // Counts are added, not assigned, so calling this for every directory of a subtree
            // sums into one object.
            stats.SubdirCount += subdirs.Count;
            stats.FileCount += Directory.GetFiles(path, "*").Length;
            // Only regular files count toward the size totals; symbolic links and other entries
            // are skipped.
            foreach (UnixFileSystemInfo fsobj in new UnixDirectoryInfo(path).GetFileSystemEntries())
            {
                if (fsobj.IsRegularFile)
                {
                    stats.LargestFileSize = Math.Max(fsobj.Length, stats.LargestFileSize);
                    stats.TotalFileSize += fsobj.Length;
                    stats.TotalSizeOnDisk += -1;
                }
            }

            return subdirs;
        }

        void AddRecursiveDirStats(List<string> dirs, bool disable_wow64, List<string> exclude, FsDirectoryStats stats, int level = 0)
        {
            // Excluded directories are skipped along with their whole subtrees, since the
            // recursion only continues through directories that pass.
            foreach (string subdir in dirs)
            {
                if (!IsExcluded(subdir, exclude))
                    AddRecursiveDirStats(AddDirStats(subdir, disable_wow64, stats), disable_wow64, exclude, stats, level + 1);
            }
        }

        List<string> GetSubdirectoryList(string directory, bool disable_wow64)
        {
            return GetSubdirectoryList(directory, "*", disable_wow64);
        }

        /// <summary>
        /// Lists the immediate subdirectories of the canonical form of the directory whose names
        /// match the pattern, returned as full paths.
        /// </summary>
        List<string> GetSubdirectoryList(string directory, string wildcard_name, bool disable_wow64)
        {
            // The listing is taken from the canonicalized path, so the returned paths start with
            // the canonical prefix, not the one passed in.
            string[] tmp = Directory.GetDirectories(UnixPath.GetCanonicalPath(directory), wildcard_name);
            List<string> names = new List<string>();
            foreach (string name in tmp)
            {
                names.Add(name);
            }

            return names;
        }

        /// <summary>Linux has no WOW64 view: both are the canonical path.</summary>
        public void GetNativePathsFromViews(string path, out string native_path_for_wow64, out string native_path)
        {
            // Both out values get the same canonical path.
            native_path_for_wow64 = native_path = UnixPath.GetCanonicalPath(path);
        }

        public static void GetNativePathsFromViews(Db db, string path, out string native_path_for_wow64, out string native_path)
        {
            // Resolves the platform collector through the factory for callers that have only a
            // database.
            SdFactory.CreateArgs<IFileInfoCollector>(TranslationContext.Cmd, db).GetNativePathsFromViews(path, out native_path_for_wow64, out native_path);
        }

        #region File IO

        // Exceptions must be handled by the caller
		/// <summary>
		/// Reads the contents of the file, up to <paramref name="size_limit"/> bytes.
		/// Files under /proc are read whole, as their reported length is not reliable.
		/// </summary>
		/// <param name="native_path"></param>
		/// <param name="size_limit"></param>
		/// <param name="action_if_exceeded"></param>
		/// <param name="part"></param>
		/// <returns></returns>
        byte[] ReadFileContents(string native_path, uint size_limit, SizeExceededAction action_if_exceeded, out ContentPart part)
        {
            // Part is set to Entirely, Beginning or Tail to say which slice was read; for /proc
            // paths it stays None even though the whole stream is read. File errors propagate to
            // the caller.
            part = ContentPart.None;
            UnixFileInfo fi = new UnixFileInfo(UnixPath.GetCanonicalPath(native_path));

            // Paths under /proc are read whole without a size limit, because the reported length
            // of such files cannot be trusted.
            if (!native_path.StartsWith("/proc/"))
            {

                long file_length = fi.Length;

                uint bytes_to_read = size_limit;
                // A limit at or above the length reads the whole file, so a 500-byte file with a
                // 4096 limit reads 500 bytes marked Entirely.
                if (size_limit >= file_length)
                {
                    part = ContentPart.Entirely;
                    bytes_to_read = (uint)file_length;
                }
                else
                {
                    // Over the limit, Tail keeps the last bytes and any other action keeps the
                    // first ones.
                    part = action_if_exceeded == SizeExceededAction.Tail
                        ? ContentPart.Tail : ContentPart.Beginning;
                }
                byte[] contents = null;
                // For a 10000-byte file with limit 4096 and Tail, the stream is moved to 4096
                // bytes before the end and those 4096 bytes are read.
                bool fwd_seek = action_if_exceeded == SizeExceededAction.Tail &&
                    bytes_to_read < file_length;

                using (FileStream fs = File.OpenRead(native_path))
                {
                    contents = new byte[bytes_to_read];
                    if (fs.CanSeek && fwd_seek)
                    {
                        // On a stream that cannot seek the read starts at offset 0, but the part
                        // is still marked Tail.
                        fs.Seek(-1 * bytes_to_read, SeekOrigin.End);
                    }

                    fs.Read(contents, 0, (int)bytes_to_read);
                }
                return contents;
            }
            else
            {
                // Reads 1024 bytes at a time until a read returns 0, so the result is as long as
                // the stream actually delivers.
                byte[] cont = new byte[1024];
                using (MemoryStream ms = new MemoryStream())
                {
                    using (FileStream fs1 = File.OpenRead(native_path))
                    {
                        int count = 0;
                        while ((count = fs1.Read(cont, 0, cont.Length)) > 0)
                        {
                            ms.Write(cont, 0, count);
                        }
                    }
                    return ms.ToArray();
                }
            }
		}

        /// <summary>
        /// Open a file for reading, be sure to close it asap, i.e. immediately
        /// after computing the hash.
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
		[SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
		FileStream OpenFileForReading(IFileInfo info)
		{
			if (!String.IsNullOrEmpty(info.NativePath))
				return new FileStream(info.NativePath, FileMode.Open, FileAccess.Read);
			else
				return null;
		}

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        byte[] ComputeFileHash(string path, HashType hash_type, bool disable_wow64)
        {
            // Returns the raw hash bytes, or null when the file cannot be opened or read. An
            // invalid hash type rethrows ArgumentException; every other error becomes null.
            try
            {
                string cp = UnixPath.GetCanonicalPath(path);
                UnixFileInfo fi = new UnixFileInfo(cp);

                if(!fi.Exists && fi.FileAccessPermissions != FileAccessPermissions.AllPermissions)
                {
                    return null;
                }

                // The stream is opened on the canonical path, the same path that was checked
                // above.
                FileStream fs = new FileStream(cp, FileMode.Open, FileAccess.Read);

                System.Security.Cryptography.HashAlgorithm algo;
                switch (hash_type)
                {
                    case HashType.Md5:
                        algo = new System.Security.Cryptography.MD5CryptoServiceProvider();
                        break;
                    case HashType.Sha1:
                        algo = new System.Security.Cryptography.SHA1CryptoServiceProvider();
                        break;
                    case HashType.Sha256:
                        algo = new System.Security.Cryptography.SHA256Managed();
                        break;
                    default:
                        throw new ArgumentException("Invalid hash algorithm", "hash_type");
                }
                byte[] hash = algo.ComputeHash(fs);
                fs.Close();

                return hash;
            }
            catch (ArgumentException exFilePath)
            {
                // Rethrown so an invalid hash type reaches the caller instead of looking like an
                // unreadable file.
                throw exFilePath;
            }
            catch (Exception)
            {
                //no file to be found to be hashed or maybe it has issues. not important for us.
                return null;
            }
        }

        /// <summary>
        /// Hex form of both hashes from a single read of the file, upper case without separators.
        /// Errors opening or reading the file propagate from the byte-array overload.
        /// </summary>
        public static void ComputeFileHashes(string native_path, out string md5, out string sha256)
        {
            byte[] md5_hash, sha256_hash;
            ComputeFileHashes(native_path, out md5_hash, out sha256_hash, false);
            md5 = null;
            if (md5_hash != null)
                md5 = BitConverter.ToString(md5_hash).Replace("-", "");
            sha256 = null;
            if (sha256_hash != null)
                sha256 = BitConverter.ToString(sha256_hash).Replace("-", "");
        }

		[SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
		static void ComputeFileHashes(string path, out byte[] md5, out byte[] sha256, bool disable_wow64)
		{
			// Reads the file once and feeds every block to both algorithms, so a large file is
			// read from disk only once for two hashes.
			FileStream fs = new FileStream(UnixPath.GetCanonicalPath(path), FileMode.Open, FileAccess.Read);
			System.Security.Cryptography.HashAlgorithm algoMd5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
			System.Security.Cryptography.HashAlgorithm algoSha256 = new System.Security.Cryptography.SHA256Managed();
			// Blocks are 1 MiB, so a 3 MiB file is fed as three blocks to each algorithm.
			byte[] pBuffer = new byte[1048576];
			int bytesRead = fs.Read(pBuffer, 0, pBuffer.Length);
			while (bytesRead > 0)
			{
				algoMd5.TransformBlock(pBuffer, 0, bytesRead, null, 0);
				algoSha256.TransformBlock(pBuffer, 0, bytesRead, null, 0);
				bytesRead = fs.Read(pBuffer, 0, pBuffer.Length);
			}
			// Per docs http://msdn.microsoft.com/en-us/library/system.security.cryptography.hashalgorithm.transformfinalblock(v=VS.90).aspx for an empty file
			algoMd5.TransformFinalBlock(pBuffer, 0, 0);
			algoSha256.TransformFinalBlock(pBuffer, 0, 0);
			fs.Close();
			// The Hash properties are read only after both final blocks, when the values are
			// complete.
			md5 = algoMd5.Hash;
			sha256 = algoSha256.Hash;
		}
        #endregion

        bool IsFileCollectable(string path)
        {
            if (CollectOnlyExecutables)
            {
                UnixFileInfo fi = new UnixFileInfo(path);
                FileAccessPermissions permissions = fi.FileAccessPermissions;
                return true;
            }

            return true;
        }

	    public static ExecutableFileType GetExecutableFileType(String path, bool native = false)
	    {
            return ExecutableFileType.NotExecutable;
        }

        static ExecutableFileType IsPeExt(String path)
        {
            string ext = Path.GetExtension(path).ToLower();
            if (String.IsNullOrEmpty(ext))
                return ExecutableFileType.NotExecutable;

            if (_ExtList.Contains(ext))
                return ExecutableFileType.MaybeExecutable;

            return ExecutableFileType.NotExecutable;
        }

		/// <summary>
		/// Equal references, including both null, compare equal. Only a's length is iterated, and
		/// the one caller passes arrays of the same length.
		/// </summary>
		bool DataEquals(byte[] a, byte[] b)
		{
			if (a == b) return true;
			if (a == null || b == null) return false;
			for (int i = 0; i < a.Length; i++)
			{
				if (a[i] != b[i])
					return false;
			}
			return true;
		}

		FileExaminerFn CreateInitialDataExaminer(byte[] initial_data)
		{
			// No prefix means no filter, which the whole-file methods receive as null.
			if (initial_data == null) return null;

			return delegate(IFileInfo info, FileStream contents_stream)
			{
				try
				{
					// The delegate reads exactly as many leading bytes as the prefix has and
					// accepts the file only when all were read and match; a short file or a read
					// error is rejected.
					byte[] beginning_of_file = new byte[initial_data.Length];
					if (contents_stream.Read(beginning_of_file, 0,
						beginning_of_file.Length) == beginning_of_file.Length)
					{
						return DataEquals(beginning_of_file, initial_data);
					}
				}
				catch { }
				return false;
			};
		}

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        bool FileIsAccepted(IFileInfo info, FileExaminerFn filter)
        {
			return true;
        }

        // Requested is task_requested, combined with the original path it will create the archive path
        string BuildPathInZip(string requested_dir, string original_file_path)
        {
            // With a requested directory the archive path is that directory plus the file name.
            // Otherwise "/foo/bar/file.txt" becomes "Files/_foo_bar/file.txt", so files with the
            // same name in different directories get different archive paths.
            if (!String.IsNullOrEmpty(requested_dir)) return requested_dir + UnixPath.DirectorySeparatorChar + UnixPath.GetFileName(original_file_path);
            // Transform /foo/bar/file.txt to Files/_foo_bar/file.txt
            string src_dir = Path.GetDirectoryName(UnixPath.GetCanonicalPath(original_file_path));
            // Colons and slashes both become underscores, flattening the source directory into a
            // single archive folder name.
            src_dir = src_dir.Replace(':', '_');
            src_dir = src_dir.Replace('/', '_');
            return String.Format("Files/{0}/{1}", src_dir, Path.GetFileName(original_file_path));
        }

        ContentPartComparison CompareContentParts(IFileInfo old_info, ContentPart new_part,
            uint new_size, ulong total_size)
        {
            // Decides whether a fresh partial read should replace the stored one by comparing the
            // stored blob's size and part with the new read's size and part. The total file size
            // is used only when the parts are opposite ends.
            ulong old_size = (ulong)Blob.GetBlobSize(_db, old_info.ContentsID);

            switch (old_info.ContentsPart)
            {
                case ContentPart.Entirely:
                    // A stored whole copy is replaced only by a larger read. At equal size, a new
                    // whole read changes nothing (Hopeless), and a partial read counts as Smaller.
                    if (old_size < new_size)
                        return ContentPartComparison.Bigger;
                    if (old_size > new_size)
                        return ContentPartComparison.Smaller;
                    // Same size
                    if (new_part == ContentPart.Entirely)
                        return ContentPartComparison.Hopeless;
                    return ContentPartComparison.Smaller;
                case ContentPart.Tail:
                    // Opposite ends: with stored tail 400, new head 600 and a file of 1000, (400 +
                    // 3 × 600) / 2 = 1100 exceeds 1000, so the result is Complete and the caller
                    // rereads the whole file; a file of 1200 gives NoMatch.
                    if (new_part == ContentPart.Beginning)
                    {
                        // The arithmetic is unsigned and 64-bit, so the sum cannot go negative.
                        if (total_size < (old_size + 3ul * new_size) / 2ul)
                            return ContentPartComparison.Complete;
                        return ContentPartComparison.NoMatch;
                    }
                    if (old_size < new_size)
                        return ContentPartComparison.Bigger;
                    if (old_size > new_size)
                        return ContentPartComparison.Smaller;
                    return ContentPartComparison.Hopeless;
                case ContentPart.Beginning:
                    if (new_part == ContentPart.Tail)
                    {
                        if (total_size < (old_size + 3ul * new_size) / 2ul)
                            return ContentPartComparison.Complete;
                        return ContentPartComparison.NoMatch;
                    }
                    if (old_size < new_size)
                        return ContentPartComparison.Bigger;
                    if (old_size > new_size)
                        return ContentPartComparison.Smaller;
                    return ContentPartComparison.Hopeless;
                // Any other stored part, such as None, counts as Bigger, so a stored record
                // without real contents is always replaced.
                default:
                    return ContentPartComparison.Bigger;
            }
        }

		/// <summary>
		/// Diagnostics can specify their internal need to interrupt the collection
		/// process. Subclasses of this class should try to call this generically
		/// in their long-running methods so the interruption can be shorter.
		/// </summary>
		void CheckForCancel()
		{
		    // Delegates to the script command, which decides how cancellation is signalled;
		    // without a command this never interrupts the walk.
		    if (ScriptCmd != null) ScriptCmd.CheckForCancel();
		}

        #region Stat

        internal void ShowStats()
        {
            string ss = "Statistics:\n";
            ss += "  Lookup file by UID: " + _count_lookup_file_uid_hit + " of " + _count_lookup_file_uid + "\n";
            ss += "  Lookup directory by UID: " + _count_lookup_directory_uid_hit + " of " + _count_lookup_directory_uid + " (Cache: " + _count_lookup_directory_uid_cache_hit + " hits, " + _count_lookup_directory_uid_cache_miss + " misses)\n";
            ss += "  Get canonical directory: " + _count_get_canonical_directory_path_hit + " of " + _count_get_canonical_directory_path + " (" + _count_get_canonical_directory_path_cache_hit + " cached)\n";
        }

        #endregion

        /// <summary>
        /// The pattern part that matches any number of directory levels, including none.
        /// </summary>
        const string RecursiveWildcard = "**";

        private static List<string> _ExtList = new List<string> { ".exe", ".bat", ".com", ".pif", ".scr", ".dll", ".vbs", ".sys" };

        public void Dispose()
        {
        }
    }
}
