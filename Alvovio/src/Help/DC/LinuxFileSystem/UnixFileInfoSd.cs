/*
 * Represents one Unix file as a record that can be built from a database row read at fixed column
 * positions, from a live path on disk, or as a placeholder for a path that could not be read,
 * carrying an error code. Store inserts the whole record into FsFiles, and AddHtml and
 * UpdateIsEncrypted later change columns of that row by UID, so Store has to run first. File
 * contents live either as a database blob referenced by ContentsID or inside a 7z archive located
 * through FsFile7zMap. CollectedText, GetPathInArchive and Version load lazily and cache what they
 * find, using the private DoDb to reuse the held Db or open a temporary one.
 */
using System;
using System.Linq;
using System.Text;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Help.DataCollector.FileSys;
using System.IO;
using System.Data;
using Mono.Unix;

namespace Alvovio.Help.DC.LinuxFileSystem
{
    /// <summary>
    /// Describes a Unix file system file, read from the disk or from a data row, and implements IFileInfo
    /// </summary>
    public class UnixFileInfoSd : UnixFs, IFileInfo
    {
        public UnixFileInfoSd()
            : base()
        {
            this.AreContentsCollected = false;
            this.AreContentsCollectedInArchive = false;
            this.AreContentsCollectedInDatabase = false;
            this.CollectedText = String.Empty;
            // long.MinValue is the not-set marker here, whereas a row-loaded record with a missing
            // value gets the 0 fallback instead.
            this.ContentsHtmlID = long.MinValue;
            this.ContentsID = long.MinValue;
            this.ContentsPart = ContentPart.Normal;
            this.ExeFileType = ExecutableFileType.NotExecutable;
            this.Extension = String.Empty;
            this.Format = FormatType.Unknown;
            this.IsHtmlContentCollectedInDatabase = false;
            this.IsProtected = false;
            this.MD5 = String.Empty;
            this.SHA1 = String.Empty;
            this.SHA256 = String.Empty;
            this.SigStatus = SigStatusType.NotChecked;
            this.Size = 0;
            this.Version = null;

            //linux specific uninitialized vairables
            this.HasPermissions = false;
        }

        /// <summary>
        /// Linux Specific Constructor
        /// Initializes a UnixFileInfo from a table row
        /// </summary>
        public UnixFileInfoSd(Db db, DataRow row, IDirectoryInfo parent = null)
            : base(db, row, parent)
        {
            // The row must follow this exact layout: columns 12 to 22 and 24 to 35 are read by
            // position, and each SdConvert call receives a second value of the target type, such
            // as 0L, false or None.
            int offset = 0;

            this.Size = (ulong)SdConvert.ChangeType(row[offset + 12], 0L);
            this.ContentsID = SdConvert.ChangeType(row[offset + 13], 0L);
            this.ContentsPart = (ContentPart)SdConvert.ChangeType(row[offset + 14], 0);
            this.MD5 = row[offset + 15].ToString();
            this.SHA1 = row[offset + 16].ToString();
            this.IsProtected = SdConvert.ChangeType(row[offset + 17], false);
            this.ExeFileType = (ExecutableFileType)SdConvert.ChangeType(row[offset + 18], 0);
            this.ContentsHtmlID = SdConvert.ChangeType(row[offset + 19], 0L);
            this.Format = (FormatType)SdConvert.ChangeType(row[offset + 20], 0);
            this.SHA256 = row[offset + 21].ToString();
            this.SigStatus = (SigStatusType)SdConvert.ChangeType(row[offset + 22], 0);

            // Unix specific piece 
            this.BlocksAllocate = SdConvert.ChangeType(row[offset + 24], 0L);
            this.BlockSize = SdConvert.ChangeType(row[offset + 25], 0L);
            this.DeviceId = SdConvert.ChangeType(row[offset + 26], 0L);
            this.DeviceType = SdConvert.ChangeType(row[offset + 27], 0L);
            this.FileAccessPermission = SdConvert.ChangeType(row[offset + 28], UnixFileAccessPermissions.None);
            // The permission flag is raised whenever the converted permission value renders as a
            // non-empty string.
            if (!String.IsNullOrEmpty(this.FileAccessPermission.ToString()))
            {
                this.m_HasPermission = true;
            }
            this.FileSpecialAttributes = SdConvert.ChangeType(row[offset + 29], UnixFileSpecialAttributes.None);
            this.FileType = SdConvert.ChangeType(row[offset + 30], UnixFileTypes.None);
            this.Inode = SdConvert.ChangeType(row[offset + 31], 0);
            this.LinkCount = (uint)SdConvert.ChangeType(row[offset + 32], 0);
            this.OwnerGroupId = SdConvert.ChangeType(row[offset + 33], 0);
            this.OwnerUserId = SdConvert.ChangeType(row[offset + 34], 0);
            this.IsEncrypted = SdConvert.ChangeType(row[offset + 35], false);
        }

        /// <summary>
        /// Creates and Initializes a UnixFileInfoSd instance using a file path and uid & parent_uid
        /// </summary>
        public UnixFileInfoSd(String path, Int64 uid, Int64 parent_uid)
            : base(new UnixFileInfo(path))
        {
            // This constructor chains to base(...) rather than this(), so properties not set here
            // keep their type defaults, for example null hashes and a ContentsID of 0.
            this.m_UID = uid;
            this.m_ParentUID = parent_uid;
            this.Size = (ulong) this.m_Fso.Length;

            // Any one execute bit is enough: mode 0755 or 0700 marks the file ELF, while 0644
            // leaves ExeFileType at its default.
            if ((this.m_Fso.FileAccessPermissions & (FileAccessPermissions.GroupExecute | FileAccessPermissions.OtherExecute |
                    FileAccessPermissions.UserExecute)) != 0)
                this.ExeFileType = ExecutableFileType.ELF;
            
            this.m_Exist = true;
        }

        /// <summary>
        /// Creates an instance of the file info for a non existing file
        /// </summary>
        public UnixFileInfoSd(String path, Int64 uid, Int64 parent_uid, Int64 errorCode)
        {
            // Records a path that could not be read: only the identity, name, path and error code
            // are kept, and Exists is false, so every AreContentsCollected check returns false.
            this.m_UID = uid;
            this.m_ParentUID = parent_uid;
            this.m_Error = errorCode;
            this.m_Name = UnixPath.GetFileName(path);
            this.m_NativePath = path;
            this.m_Exist = false;
        }



        /// <summary>
        /// Adds the HTML text of the file contents to the database
        /// </summary>
        /// <param name="db"></param>
        /// <param name="htmlStream"></param>
        /// <param name="streamEncoding"></param>
        /// <param name="isEncrypted"></param>
        public void AddHtml(Db db, Stream htmlStream, Blob.EncodingType streamEncoding, bool isEncrypted)
        {
            // Reads the stream from its current position to the end into memory; the stream must
            // support Length.
            byte[] blob = ReadStream(htmlStream);
            // The HTML is stored as a transform of the contents blob, so ContentsID must already
            // be set; a second call replaces the same transformed blob instead of adding a new
            // one.
            this.ContentsHtmlID = AddTextFileTransform(db, this.ContentsID, Alvovio.Diag.Tables.TextFileTransform.Transform.XmlToHtml, blob, streamEncoding, isEncrypted);
            // OR keeps any format bits already set and adds Html.
            this.Format |= FormatType.Html;
            // Writes only Format and ContentsHtmlID to the FsFiles row whose UID matches, so that
            // row must already exist.
            UpdateHtml(db);
        }

        /// <summary>
        /// Helper Method used to read the HTML Stream
        /// </summary>
        private byte[] ReadStream(Stream stream)
        {
            // Sizes the buffer from stream.Length, but keeps reading until Read returns 0, so a
            // stream longer or shorter than its reported length is still read in full. A
            // zero-length stream yields an empty array at once.
            byte[] result = new byte[stream.Length];
            Int32 totalbytesread = 0;
            Int32 bytesread;
            while ((bytesread = stream.Read(result, totalbytesread, result.Length - totalbytesread)) > 0)
            {
                totalbytesread += bytesread;
                if (totalbytesread == result.Length)
                {
                    // The buffer is exactly full, so one extra byte is probed: -1 means the
                    // reported length was exact and the buffer is returned without a copy.
                    int nextbyte = stream.ReadByte();
                    if (nextbyte == -1)
                    {
                        return result;
                    }

                    // More data exists, so the buffer doubles and the probed byte is kept. For
                    // example, Length 4 with 6 real bytes: 4 are read, the probe gets byte 5, the
                    // buffer grows to 8 and the total becomes 5. The next Read adds 1 and the
                    // following one returns 0.
                    byte[] temp = new byte[result.Length * 2];
                    Array.Copy(result, temp, result.Length);
                    temp[totalbytesread] = (byte)nextbyte;
                    result = temp;
                    totalbytesread++;
                }
            }

            // Trims the spare capacity, so the 6-byte example above returns exactly 6 bytes.
            byte[] toReturn = new byte[totalbytesread];
            Array.Copy(result, toReturn, totalbytesread);
            return toReturn;
        }

        /// <summary>
        /// Updates the format and the HTML contents id of the file in the database
        /// </summary>
        private void UpdateHtml(Db db)
        {
            Sql<Alvovio.Diag.Tables.FsFiles> sql = new Sql<Alvovio.Diag.Tables.FsFiles>(db);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.FormatTypeI, (int)Format);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.ContentsHtml, ContentsHtmlID);
            sql.Where.And(Alvovio.Diag.Tables.FsFiles.UID, SqlWhere.Operator.Equals, UID);
            sql.Update();
        }


        /// <summary>
        /// Adds the transformed text to the database
        /// </summary>
        private long AddTextFileTransform(Db _db, long blob_id, Alvovio.Diag.Tables.TextFileTransform.Transform type, byte[] new_data, Blob.EncodingType? encoding = null, bool isEncrypted = false)
        {
            // At most one transformed blob is kept for each original blob and transform type: an
            // existing mapping is overwritten in place and keeps its id, and only a new mapping
            // inserts a blob and a TextFileTransform row.
            Alvovio.Diag.Tables.TextFileTransform tft = Alvovio.Diag.Tables.TextFileTransform.Lookup(_db, blob_id, type);
            if (tft == null)
            {
                // Without an encoding the blob is inserted with the plain overload, and
                // isEncrypted is not passed.
                long transfromed_blob_id = encoding == null ? Blob.InsertBlob(_db, new_data) : Blob.InsertBlob(_db, new_data, encoding.Value, isEncrypted);
                tft = new Alvovio.Diag.Tables.TextFileTransform()
                {
                    OriginalBlobId = blob_id,
                    Type = type,
                    TransformedBlobId = transfromed_blob_id
                };
                tft.Write(_db);
                return transfromed_blob_id;
            }
            else
            {
                if (encoding == null)
                {
                    Blob.UpdateBlob(_db, tft.TransformedBlobId, new_data);
                }
                else
                {
                    Blob.UpdateBlob(_db, tft.TransformedBlobId, new_data, encoding.Value);
                }

                return tft.TransformedBlobId;
            }

        }

        #region IFileInfo Members

        public bool AreContentsCollected
        {
            get
            {
                // A missing file never counts as collected, even if an archive path or ContentsID
                // is present.
                if (!this.Exists)
                    return false;

                return this.AreContentsCollectedInDatabase || this.AreContentsCollectedInArchive;
            }
            set { } //Intentional NOOP
        }

        public bool AreContentsCollectedInArchive
        {
            get
            {
                // This may query FsFile7zMap on first use; after that, GetPathInArchive answers
                // from its cache.
                if (string.IsNullOrEmpty(this.GetPathInArchive()))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            set { }
        }

        public bool AreContentsCollectedInDatabase
        {
            get
            {
                // All three must hold: the file exists, was read with error 0, and has a positive
                // blob id. The MinValue and 0 not-set markers both fail the last test.
                return this.Exists && this.Error == 0 && ContentsID > 0;
            }
            set { }
        }

        /// <summary>
        /// null means either not loaded yet or failed to load, so a failed load is attempted again
        /// on the next read.
        /// </summary>
        private string _collected_text = null;
        public string CollectedText
        {
            get
            {
                if (_collected_text == null)
                {
                    try
                    {
                        // The archive copy is preferred when both the archive and the database
                        // hold the contents.
                        if (this.AreContentsCollectedInArchive)
                        {
                            string path_to_unpack = GetPathInArchive();
                            IArchive archive_7z = SdFactory.CreateArgs<IArchive>(TranslationContext.Cmd, UnixPath.Combine(BrileRoProperties.Current.PrivateTempDir.Path, "Files.7z"));

                            String tempfilename;
                            int i = 0;
                            // Tries __temp1.txt, __temp2.txt and so on in the private temp
                            // directory until it finds a name that does not exist yet.
                            do
                            {
                                tempfilename = UnixPath.Combine(BrileRoProperties.Current.PrivateTempDir.Path, "__temp" + (++i) + ".txt");
                            } while (File.Exists(tempfilename));

                            // If extraction fails, nothing is cached and the text stays null.
                            if (archive_7z.ExtractFile(path_to_unpack, tempfilename, null))
                            {
                                this._collected_text = ReadTextFromFile(tempfilename);
                                File.Delete(tempfilename);
                            }

                        }
                        else if (this.AreContentsCollectedInDatabase)
                        {
                            Blob blob = null;
                            DoDb((db) =>
                                {
                                    blob = Blob.GetBlob(db, this.ContentsID);
                                });
                            // Binary blobs give no text, so CollectedText stays null for them.
                            if (blob.Encoding != Blob.EncodingType.Binary)
                            {
                                this._collected_text = blob.ToString();
                            }
                        }

                    }
                    catch
                    {
                        // Any error during archive extraction or blob reading is swallowed and
                        // reported as null text.
                        _collected_text = null;
                    }
                }
                return _collected_text;
            }
            set { } //Intentional NOOP
        }
        private string ReadTextFromFile(string file_path)
        {
            byte[] contents = File.ReadAllBytes(file_path);
            if (contents == null)
            {
                return null;
            }
            else if (contents.Length == 0)
            {
                // An empty file gives an empty string, not null, which tells it apart from
                // unreadable or binary content.
                return "";
            }
            else
            {
                // The detected encoding picks the decoder; ANSI and Locale both use the platform
                // default encoding, and binary or unrecognised content gives null.
                switch (Blob.DetectEncoding(contents))
                {
                    case Blob.EncodingType.ANSI: return System.Text.Encoding.Default.GetString(contents);
                    case Blob.EncodingType.UTF8: return System.Text.Encoding.UTF8.GetString(contents);
                    case Blob.EncodingType.UCS2: return System.Text.Encoding.Unicode.GetString(contents);
                    case Blob.EncodingType.Locale: return System.Text.Encoding.Default.GetString(contents);
                    case Blob.EncodingType.Binary:
                    default:
                        return null;
                }
            }
        }

        public long ContentsHtmlID
        {
            get;
            set;
        }

        public long ContentsID
        {
            get;
            set;
        }

        public ContentPart ContentsPart
        {
            get;
            set;
        }

        public ExecutableFileType ExeFileType
        {
            get;
            set;
        }

        public string Extension
        {
            get
            {
                // Everything after the first dot is the extension, so "archive.tar.gz" gives
                // "tar.gz". A leading dot at index 0 does not count, so ".bashrc" has no
                // extension.
                if (m_Name.IndexOf('.') > 0)
                {
                    return m_Name.Substring(Name.IndexOf('.') + 1);
                }
                else
                {
                    //No file name extension was detected.
                    return "";
                }
            }
            set { } //Intentional NOOP, this value is calculated
        }

        public FormatType Format
        {
            get;
            set;
        }

        public DateTime GetDate(FileDateType which)
        {
            switch (which)
            {
                case FileDateType.Accessed:
                    return this.TimeAccessed;
                case FileDateType.Created:
                    return this.TimeCreated;
                case FileDateType.Modified:
                    return this.TimeModified;
                case FileDateType.CreatedOrModified:
                    // Returns the later of the two times; on a tie the modified time is returned.
                    if (this.TimeCreated > this.TimeModified)
                    {
                        return this.TimeCreated;
                    }
                    return this.TimeModified;
                case FileDateType.NotSet:
                default:
                    return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Get the file's relative path in the archive
        /// </summary>
        /// <returns>the relative path on success or null on failure</returns>
        public string GetPathInArchive()
        {
            // Once a value is cached here or through SetPathInArchive, it is returned without
            // touching the database, even when that value is null.
            if (_path_in_archive_set)
            {
                return _path_in_archive;
            }
            // UID 0 returns null without caching, so a later call with the same UID queries again.
            if (this.UID == 0)
            {
                return null;
            }
            string retval = null;

            this.DoDb((db) =>
            {
                try
                {
                    Sql<Alvovio.Diag.Tables.FsFile7zMap> sql = new Sql<Alvovio.Diag.Tables.FsFile7zMap>(db);
                    sql.AddField(Alvovio.Diag.Tables.FsFile7zMap.PathIn7z_LTH);
                    sql.Where.And(Alvovio.Diag.Tables.FsFile7zMap.FileUID_LTH, SqlWhere.Operator.Equals, UID);
                    // A null scalar, meaning no mapping row, is cached as well, so a file with no
                    // archive entry is looked up only once.
                    retval = _path_in_archive = sql.ExecuteScalar<string>();
                    _path_in_archive_set = true;
                }
                catch (DbException)
                {
                    // A DbException leaves the cache unset, so the next call retries the query.
                    retval = null;
                }
            });
            return retval;
        }
        string _path_in_archive;
        bool _path_in_archive_set;

        private void DoDb(Action<Db> action)
        {
            // When no open Db is held, one is opened from the current user database for just this
            // action and disposed afterward; otherwise m_Db is reused and left open.
            if (this.m_Db == null || this.m_Db.IsDisposed)
            {
                using (Db db = Alvovio.Help.Globals.UserSdb.Current.OpenDb())
                {
                    action(db);
                }
            }
            else
            {
                action(this.m_Db);
            }
        }

        public bool IsHtmlContentCollectedInDatabase
        {
            get;
            set;
        }

        public bool IsProtected
        {
            get;
            set;
        }

        public bool IsEncrypted
        {
            get;
            set;
        }

        public string MD5
        {
            get;
            set;
        }

        public string SHA1
        {
            get;
            set;
        }

        public string SHA256
        {
            get;
            set;
        }

        public void SetPathInArchive(string path)
        {
            // An empty path is stored as null and marks the cache as set, so GetPathInArchive will
            // not query and AreContentsCollectedInArchive reads false.
            this._path_in_archive = string.IsNullOrEmpty(path) ? null : path;
            this._path_in_archive_set = true;
        }

        public SigStatusType SigStatus
        {
            get;
            set;
        }

        public ulong Size
        {
            get;
            set;
        }

        /// <summary>
        /// adds this information into the database.
        /// </summary>
        /// <param name="db">The database to insert to.</param>
        public void Store(Db db)
        {
            // Inserts a new FsFiles row with every column, including the Unix-specific ones; a
            // second call for the same UID tries a second insert, not an update.
            Sql<Alvovio.Diag.Tables.FsFiles> sql = new Sql<Alvovio.Diag.Tables.FsFiles>(db);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.UID, m_UID);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.ParentDirectory_LTH, m_ParentUID);
            // Unix records have no Wow64 parent or short name, so fixed placeholders are written.
            sql.AddField(Alvovio.Diag.Tables.FsFiles.Wow64ParentDirectory_LTH, -1);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.Filename_LTH, m_Name);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.Extension_LTH, this.Extension);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.ShortName_LTH, "");
            sql.AddField(Alvovio.Diag.Tables.FsFiles.TimeCreated_LTH, m_TimeCreated);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.TimeAccessed_LTH, m_TimeAccessed);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.TimeModified_LTH, m_TimeModified);
            // Size is cast from ulong to Int64; in an unchecked context, a value above
            // Int64.MaxValue would be stored as negative.
            sql.AddField(Alvovio.Diag.Tables.FsFiles.Size_LTH, (Int64)Size);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.Attributes_LTH, (int)this.Attributes);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.ReparseTag_LTH, (int)this.ReparseTag);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.Exists_LTHD, this.Exists);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.Error_LTHD, (Int32)this.Error);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.Contents_LTH, this.ContentsID);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.ContentsHtml, this.ContentsHtmlID);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.FormatTypeI, (Int32)this.Format);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.ContentsPart_LTHD, (int)this.ContentsPart);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.MD5_LTH, this.MD5);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.SHA1_LTH, this.SHA1);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.SHA256_LTH, this.SHA256);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.IsProtected_LTH, this.IsProtected);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.IsEncrypted_LTH, this.IsEncrypted);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.ExecutableFileType_LTHD, (int)this.ExeFileType);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.SigStatusI, (int)SigStatus);
            // SigStatus is written twice, as its numeric value and as its enum name.
            sql.AddField(Alvovio.Diag.Tables.FsFiles.SigStatus_LTH, SigStatus.ToString());

            // Unix Specific insert columns 
            sql.AddField(Alvovio.Diag.Tables.FsFiles.BlockAllocated_LTH, this.BlocksAllocate);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.BlockSize_LTH, this.BlockSize);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.DeviceId_LTH, this.DeviceId);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.DeviceType_LTH, this.DeviceType);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.FileSpecialAttributes_LTH, (int)this.FileSpecialAttributes);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.FileType_LTH, (int)this.FileType);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.FileAccessPermission_LTH, (int)this.FileAccessPermission);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.Inode_LTH, (int)this.Inode);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.LinkCount_LTH, (Int64)this.LinkCount);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.OwnerGroupId_LTH, this.OwnerGroupId);
            sql.AddField(Alvovio.Diag.Tables.FsFiles.OwnerUserId_LTH, this.OwnerUserId);

            // The insert is asked to throw a DbException on failure rather than fail silently.
            sql.Insert(DbException.Throw.WhenFailure);
        }
        public void UpdateIsEncrypted(Alvovio.Diag.Framework.Db db)
        {
            // Updates only the IsEncrypted column of the row with this UID, and the Sql object is
            // disposed when done.
            using (Sql<Alvovio.Diag.Tables.FsFiles> sql = new Sql<Alvovio.Diag.Tables.FsFiles>(db))
            {
                sql.AddField(Alvovio.Diag.Tables.FsFiles.IsEncrypted_LTH, IsEncrypted);
                sql.Where.And(Alvovio.Diag.Tables.FsFiles.UID, SqlWhere.Operator.Equals, UID);
                sql.Update(DbException.Throw.WhenFailure);
            }
        }

        private IFileVersion m_version;
        public IFileVersion Version
        {
            get
            {
                // Looked up by UID on first read and cached; when no version row exists, the
                // lookup returns null and is repeated on each read.
                if (m_version == null)
                {
                    this.DoDb((db) =>
                    {
                        m_version = UnixFileVersion.Lookup(db, this.UID);
                    });
                }
                return m_version;
            }
            set { m_version = value; }
        }

        #endregion
    }
}
