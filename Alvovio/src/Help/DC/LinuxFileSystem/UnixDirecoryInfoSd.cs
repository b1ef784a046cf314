/*
 * Builds a Unix folder in one of three ways and writes it out as a new FsDirectories row. The
 * first reads the folder from the disk through the UnixFs base. The second makes an error entry
 * with no stat data. The third reads an FsDirectories row laid out in DirUtils.Columns order.
 */
using System.Data;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.DataCollector.FileSys;
using Mono.Unix;

namespace Alvovio.Help.DC.LinuxFileSystem
{
    /// <summary>A Unix folder, read from the disk or from an FsDirectories row (DirUtils.Columns).</summary>
    public class UnixDirecoryInfoSd : UnixFs, IDirectoryInfo
    {
        /// <summary>
        /// The base constructor stats the folder and fills its name, times, permissions and owners;
        /// the caller supplies the UIDs.
        /// </summary>
        public UnixDirecoryInfoSd(long uid, long parent_uid, string canonical_path)
            : base(new UnixDirectoryInfo(canonical_path))
        {
            m_UID = uid;
            m_ParentUID = parent_uid;
            m_NativePath = canonical_path;
            m_Exist = true;
        }

        /// <summary>A folder that is missing or could not be read.</summary>
        public UnixDirecoryInfoSd(string canonical_path, long uid, long parent_uid, long errorCode)
        {
            // The parameterless base runs, so no stat is taken: times, permissions and owners keep
            // their defaults, and m_Exist is not set here.
            m_UID = uid;
            m_ParentUID = parent_uid;
            m_Error = errorCode;
            m_IsError = true;
            m_Name = UnixPath.GetFileName(canonical_path);
            m_NativePath = canonical_path;
        }

        public UnixDirecoryInfoSd(Db db, DataRow row) : base(db, row, null)
        {
            // Indexes 12 to 16 follow the twelve columns the base reads, matching
            // DirUtils.Columns: Path, IsComplete, FileAccessPermission, OwnerUserId, OwnerGroupId.
            m_NativePath = row[12].ToString();
            IsComplete = SdConvert.ChangeType(row[13], false);
            FileAccessPermission = SdConvert.ChangeType(row[14], UnixFileAccessPermissions.None);
            // A null permission column gives FileAccessPermission None and marks the folder as
            // having no permission data.
            m_HasPermission = !(row[14] is System.DBNull);
            OwnerUserId = SdConvert.ChangeType(row[15], 0L);
            OwnerGroupId = SdConvert.ChangeType(row[16], 0L);
        }

        /// <summary>True when every file of the folder was collected.</summary>
        public bool IsComplete { get; private set; }

        /// <summary>The folder's own canonical path, as stored.</summary>
        public override string NativePath
        {
            get { return m_NativePath; }
        }

        public new void Store(Db db)
        {
            // Each call inserts a new row; it never updates one.
            var sql = new Sql<FsDirectories>(db);
            sql.AddField(FsDirectories.UID, m_UID);
            sql.AddField(FsDirectories.ParentDirectory_LTH, m_ParentUID);
            // -1 is also the value the row constructor reads back for a null Wow64 parent column.
            sql.AddField(FsDirectories.Wow64ParentDirectory_LTH, -1);
            sql.AddField(FsDirectories.Name_LTH, m_Name);
            sql.AddField(FsDirectories.ShortName_LTH, "");
            sql.AddField(FsDirectories.Attributes_LTH, (int)m_Attrib);
            sql.AddField(FsDirectories.ReparseTag_LTH, (int)m_ReparseTag);
            sql.AddField(FsDirectories.Exists_LTHD, m_Exist);
            sql.AddField(FsDirectories.Error_LTHD, (int)m_Error);
            sql.AddField(FsDirectories.TimeCreated_LTH, m_TimeCreated);
            sql.AddField(FsDirectories.TimeAccessed_LTH, m_TimeAccessed);
            sql.AddField(FsDirectories.TimeModified_LTH, m_TimeModified);
            sql.AddField(FsDirectories.Path_LTH, m_NativePath);
            // The IsComplete property is not consulted; the column is written as false.
            sql.AddField(FsDirectories.IsComplete_LTHD, false);
            sql.AddField(FsDirectories.FileAccessPermission_LTH, (int)FileAccessPermission);
            sql.AddField(FsDirectories.OwnerUserId_LTH, OwnerUserId);
            sql.AddField(FsDirectories.OwnerGroupId_LTH, OwnerGroupId);
            sql.Insert();
        }
    }
}
