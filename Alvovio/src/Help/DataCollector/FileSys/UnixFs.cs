/*
 * Holds what a Unix file or folder has beyond the common fields, read either from a Mono.Unix
 * object on the disk or from a report row. FileUtils and DirUtils fetch one row by UID with their
 * column lists and pass it to the row constructors of UnixFileInfoSd and UnixDirecoryInfoSd. Each
 * list's order must therefore match the row indexes those constructors and this base read. PathMap
 * and ContentPartComparison are plain data for the collectors.
 */
using System;
using System.Data;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.DC;
using Alvovio.Help.DC.LinuxFileSystem;
using Mono.Unix;
using Mono.Unix.Native;

namespace Alvovio.Help.DataCollector.FileSys
{
    /// <summary>
    /// A Unix file or folder, read from the disk (a Mono.Unix.UnixFileSystemInfo) or from a report
    /// row whose first twelve columns are those of FileUtils.Columns.
    /// </summary>
    public abstract class UnixFs : BaseFs, IUnixFs
    {
        /// <summary>
        /// Set only by the disk constructor; it stays null for objects built from a row or as an
        /// error entry.
        /// </summary>
        protected UnixFileSystemInfo m_Fso;

        /// <summary>
        /// Used by UnixDirecoryInfoSd's error constructor, which takes no stat.
        /// </summary>
        protected UnixFs()
        {
        }

        protected UnixFs(UnixFileSystemInfo fso)
        {
            m_Fso = fso;
            m_Name = fso.Name;
            m_NativePath = fso.FullName;
            m_Error = 0;
            // This means the current process may read the object (R_OK); it does not mean
            // permission bits were found.
            m_HasPermission = fso.CanAccess(AccessModes.R_OK);
            // A single stat call supplies all three times.
            Stat stat = fso.ToStat();
            // On Unix, st_ctime is the time the inode last changed, not a creation time; it is
            // stored as TimeCreated.
            m_TimeCreated = ToDateTime(stat.st_ctime, stat.st_ctime_nsec);
            m_TimeAccessed = ToDateTime(stat.st_atime, stat.st_atime_nsec);
            m_TimeModified = ToDateTime(stat.st_mtime, stat.st_mtime_nsec);
            // Unix has no Windows attributes, so the code derives them: a folder gets Directory,
            // anything else Normal, and a dot name adds Hidden, so ".bashrc" becomes Normal |
            // Hidden.
            m_Attrib = fso.IsDirectory ? FileAttributes.Directory : FileAttributes.Normal;
            if (m_Name.StartsWith(".")) m_Attrib |= FileAttributes.Hidden;
            BlocksAllocate = fso.BlocksAllocated;
            BlockSize = fso.BlockSize;
            DeviceId = fso.Device;
            DeviceType = fso.DeviceType;
            // The Mono values are cast across unchanged, since these enums use the st_mode bits.
            // Mode 0644 is 420, which is UserRead | UserWrite | GroupRead | OtherRead (256 + 128 +
            // 32 + 4). Likewise, RegularFile is 0x8000 and SetUserId is 2048.
            FileAccessPermission = (UnixFileAccessPermissions)(int)fso.FileAccessPermissions;
            FileSpecialAttributes = (UnixFileSpecialAttributes)(int)fso.FileSpecialAttributes;
            FileType = (UnixFileTypes)(int)fso.FileType;
            Inode = fso.Inode;
            LinkCount = (uint)fso.LinkCount;
            OwnerGroupId = fso.OwnerGroupId;
            OwnerUserId = fso.OwnerUserId;
        }

        /// <summary>A stat time (seconds and nanoseconds) at tick precision, in local time.</summary>
        private static DateTime ToDateTime(long seconds, long nanoseconds)
        {
            // Each 100 nanoseconds make one tick and the rest is dropped: 123456789 ns adds
            // 1234567 ticks.
            return NativeConvert.ToDateTime(seconds).AddTicks(nanoseconds / 100);
        }

        /// <summary>
        /// Reads columns 0 to 11 only; the derived constructors read the columns after them.
        /// </summary>
        protected UnixFs(Db db, DataRow row, IDirectoryInfo parent) : base(db)
        {
            m_UID = SdConvert.ChangeType(row[0], 0L);
            m_ParentUID = SdConvert.ChangeType(row[1], 0L);
            // A null Wow64 parent becomes -1, the value Store writes for a folder.
            m_Wow64ParentUID = SdConvert.ChangeType(row[2], -1L);
            m_Name = row[3].ToString();
            m_shortName = row[4].ToString();
            m_Attrib = SdConvert.ChangeType(row[5], FileAttributes.Normal);
            m_ReparseTag = SdConvert.ChangeType(row[6], 0u);
            m_Exist = SdConvert.ChangeType(row[7], false);
            // A null error column reads as -1, which counts as an error; only a stored 0 counts as
            // none.
            m_Error = SdConvert.ChangeType(row[8], -1L);
            m_IsError = m_Error != 0;
            // Null times become DateTime.MinValue.
            m_TimeCreated = SdConvert.ChangeType(row[9], DateTime.MinValue);
            m_TimeAccessed = SdConvert.ChangeType(row[10], DateTime.MinValue);
            m_TimeModified = SdConvert.ChangeType(row[11], DateTime.MinValue);
            // UnixDirecoryInfoSd's row constructor passes null here.
            m_ParentDirInfo = parent;
        }

        /// <summary>
        /// The disk constructor fills all of these. The row constructor here reads none of them, so
        /// they keep their defaults unless a derived class sets them, as UnixDirecoryInfoSd does
        /// for permissions and owners.
        /// </summary>
        public long BlocksAllocate { get; set; }
        public long BlockSize { get; set; }
        public long DeviceId { get; set; }
        public long DeviceType { get; set; }
        public UnixFileAccessPermissions FileAccessPermission { get; set; }
        public UnixFileSpecialAttributes FileSpecialAttributes { get; set; }
        public UnixFileTypes FileType { get; set; }
        public long Inode { get; set; }
        public uint LinkCount { get; set; }
        public long OwnerGroupId { get; set; }
        public long OwnerUserId { get; set; }
    }

    /// <summary>The files of the report read back by UID.</summary>
    public static class FileUtils
    {
        /// <summary>The FsFiles columns in the order the row constructors read them.</summary>
        public static readonly Field[] Columns =
        {
            FsFiles.UID, FsFiles.ParentDirectory_LTH, FsFiles.Wow64ParentDirectory_LTH, FsFiles.Filename_LTH,
            FsFiles.ShortName_LTH, FsFiles.Attributes_LTH, FsFiles.ReparseTag_LTH, FsFiles.Exists_LTHD,
            FsFiles.Error_LTHD, FsFiles.TimeCreated_LTH, FsFiles.TimeAccessed_LTH, FsFiles.TimeModified_LTH,
            FsFiles.Size_LTH, FsFiles.Contents_LTH, FsFiles.ContentsPart_LTHD, FsFiles.MD5_LTH, FsFiles.SHA1_LTH,
            FsFiles.IsProtected_LTH, FsFiles.ExecutableFileType_LTHD, FsFiles.ContentsHtml, FsFiles.FormatTypeI,
            FsFiles.SHA256_LTH, FsFiles.SigStatusI, FsFiles.SigStatus_LTH, FsFiles.BlockAllocated_LTH,
            FsFiles.BlockSize_LTH, FsFiles.DeviceId_LTH, FsFiles.DeviceType_LTH, FsFiles.FileAccessPermission_LTH,
            FsFiles.FileSpecialAttributes_LTH, FsFiles.FileType_LTH, FsFiles.Inode_LTH, FsFiles.LinkCount_LTH,
            FsFiles.OwnerGroupId_LTH, FsFiles.OwnerUserId_LTH, FsFiles.IsEncrypted_LTH
        };

        /// <summary>The file of that UID, or null when the report has none.</summary>
        public static IFileInfo Lookup(Db db, long uid)
        {
            // At most one row is fetched; UnixFileInfoSd's row constructor reads it by index in
            // Columns order.
            var sql = new Sql<FsFiles>(db);
            sql.AddFields(Columns);
            sql.Where.And(FsFiles.UID, SqlWhere.Operator.Equals, uid);
            DataRowCollection rows = sql.ExecuteRows(1).Rows;
            return rows.Count == 0 ? null : new UnixFileInfoSd(db, rows[0]);
        }
    }

    /// <summary>The folders of the report read back by UID.</summary>
    public static class DirUtils
    {
        /// <summary>The FsDirectories columns: the twelve UnixFs reads, then those of UnixDirecoryInfoSd.</summary>
        public static readonly Field[] Columns =
        {
            FsDirectories.UID, FsDirectories.ParentDirectory_LTH, FsDirectories.Wow64ParentDirectory_LTH,
            FsDirectories.Name_LTH, FsDirectories.ShortName_LTH, FsDirectories.Attributes_LTH,
            FsDirectories.ReparseTag_LTH, FsDirectories.Exists_LTHD, FsDirectories.Error_LTHD,
            FsDirectories.TimeCreated_LTH, FsDirectories.TimeAccessed_LTH, FsDirectories.TimeModified_LTH,
            FsDirectories.Path_LTH, FsDirectories.IsComplete_LTHD, FsDirectories.FileAccessPermission_LTH,
            FsDirectories.OwnerUserId_LTH, FsDirectories.OwnerGroupId_LTH
        };

        public static IDirectoryInfo Lookup(Db db, long uid)
        {
            // Same as FileUtils.Lookup for folders; the result is null when no row has that UID.
            var sql = new Sql<FsDirectories>(db);
            sql.AddFields(Columns);
            sql.Where.And(FsDirectories.UID, SqlWhere.Operator.Equals, uid);
            DataRowCollection rows = sql.ExecuteRows(1).Rows;
            return rows.Count == 0 ? null : new UnixDirecoryInfoSd(db, rows[0]);
        }

        /// <summary>The path of the folder of that UID, or null when the report has none.</summary>
        public static string LookupPath(Db db, long uid)
        {
            // Only the path column is fetched, which is cheaper than a full Lookup. A null path
            // gives "", since DBNull's ToString is empty, so null means only that no row was
            // found.
            var sql = new Sql<FsDirectories>(db);
            sql.AddField(FsDirectories.Path_LTH);
            sql.Where.And(FsDirectories.UID, SqlWhere.Operator.Equals, uid);
            DataRowCollection rows = sql.ExecuteRows(1).Rows;
            return rows.Count == 0 ? null : rows[0][0].ToString();
        }
    }

    /// <summary>Where a file found by a wildcard collection was, relative to the collection's start.</summary>
    public class PathMap
    {
        /// <summary>
        /// Both values are kept as given; null is not checked.
        /// </summary>
        public PathMap(string relativePath, string instanceName)
        {
            RelativePath = relativePath;
            InstanceName = instanceName;
        }

        public string RelativePath { get; private set; }
        public string InstanceName { get; private set; }
    }

    /// <summary>How newly read contents compare with those stored.</summary>
    public enum ContentPartComparison { NoMatch, Hopeless, Smaller, Bigger, Complete }
}
