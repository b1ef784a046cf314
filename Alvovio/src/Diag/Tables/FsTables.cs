/*
 * Declares the column schemas of the file-system tables, each Field made by F with its CLR type
 * and column name. Three of the tables also get small row classes. FsDirectoryStats and
 * TextFileTransform carry properties that their methods copy into insert statements.
 * TextFileTransform can also be looked up and removed by its original blob id and transform kind.
 * No method keeps state between calls; each builds a fresh Sql on the Db it is given.
 */
using System;
using System.Data;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>The collected files: one row per file, keyed by UID (a stable id of its path).</summary>
    public class FsFiles : Table<FsFiles>
    {
        public static readonly Field UID = F<long>("UID");
        public static readonly Field ParentDirectory_LTH = F<long>("ParentDirectory_LTH");
        public static readonly Field Wow64ParentDirectory_LTH = F<long>("Wow64ParentDirectory_LTH");
        public static readonly Field Filename_LTH = F<string>("Filename_LTH");
        public static readonly Field ShortName_LTH = F<string>("ShortName_LTH");
        public static readonly Field Attributes_LTH = F<int>("Attributes_LTH");
        public static readonly Field ReparseTag_LTH = F<int>("ReparseTag_LTH");
        /// <summary>
        /// A file's read outcome is kept as two columns, an exists flag and an int error code.
        /// </summary>
        public static readonly Field Exists_LTHD = F<bool>("Exists_LTHD");
        public static readonly Field Error_LTHD = F<int>("Error_LTHD");
        public static readonly Field TimeCreated_LTH = F<DateTime>("TimeCreated_LTH");
        public static readonly Field TimeAccessed_LTH = F<DateTime>("TimeAccessed_LTH");
        public static readonly Field TimeModified_LTH = F<DateTime>("TimeModified_LTH");
        public static readonly Field Size_LTH = F<long>("Size_LTH");
        public static readonly Field Contents_LTH = F<long>("Contents_LTH");
        public static readonly Field ContentsPart_LTHD = F<int>("ContentsPart_LTHD");
        public static readonly Field MD5_LTH = F<string>("MD5_LTH");
        public static readonly Field SHA1_LTH = F<string>("SHA1_LTH");
        public static readonly Field IsProtected_LTH = F<bool>("IsProtected_LTH");
        public static readonly Field ExecutableFileType_LTHD = F<int>("ExecutableFileType_LTHD");
        public static readonly Field ContentsHtml = F<long>("ContentsHtml");
        public static readonly Field FormatTypeI = F<int>("FormatTypeI");
        public static readonly Field SHA256_LTH = F<string>("SHA256_LTH");
        public static readonly Field SigStatusI = F<int>("SigStatusI");
        public static readonly Field SigStatus_LTH = F<string>("SigStatus_LTH");
        public static readonly Field BlockAllocated_LTH = F<long>("BlockAllocated_LTH");
        public static readonly Field BlockSize_LTH = F<long>("BlockSize_LTH");
        public static readonly Field DeviceId_LTH = F<long>("DeviceId_LTH");
        public static readonly Field DeviceType_LTH = F<long>("DeviceType_LTH");
        public static readonly Field FileAccessPermission_LTH = F<int>("FileAccessPermission_LTH");
        public static readonly Field FileSpecialAttributes_LTH = F<int>("FileSpecialAttributes_LTH");
        public static readonly Field FileType_LTH = F<int>("FileType_LTH");
        public static readonly Field Inode_LTH = F<long>("Inode_LTH");
        public static readonly Field LinkCount_LTH = F<long>("LinkCount_LTH");
        public static readonly Field OwnerGroupId_LTH = F<long>("OwnerGroupId_LTH");
        public static readonly Field OwnerUserId_LTH = F<long>("OwnerUserId_LTH");
        public static readonly Field Extension_LTH = F<string>("Extension_LTH");
        /// <summary>
        /// IsEncrypted_LTH is a bool column; sizes, block counts, device numbers, inode, link count
        /// and owner ids above are all long.
        /// </summary>
        public static readonly Field IsEncrypted_LTH = F<bool>("IsEncrypted_LTH");
    }

    /// <summary>The collected folders; IsComplete_LTHD marks a folder whose files were all collected.</summary>
    public class FsDirectories : Table<FsDirectories>
    {
        public static readonly Field UID = F<long>("UID");
        public static readonly Field ParentDirectory_LTH = F<long>("ParentDirectory_LTH");
        public static readonly Field Wow64ParentDirectory_LTH = F<long>("Wow64ParentDirectory_LTH");
        public static readonly Field Name_LTH = F<string>("Name_LTH");
        public static readonly Field ShortName_LTH = F<string>("ShortName_LTH");
        public static readonly Field Attributes_LTH = F<int>("Attributes_LTH");
        public static readonly Field ReparseTag_LTH = F<int>("ReparseTag_LTH");
        public static readonly Field Exists_LTHD = F<bool>("Exists_LTHD");
        public static readonly Field Error_LTHD = F<int>("Error_LTHD");
        public static readonly Field TimeCreated_LTH = F<DateTime>("TimeCreated_LTH");
        public static readonly Field TimeAccessed_LTH = F<DateTime>("TimeAccessed_LTH");
        public static readonly Field TimeModified_LTH = F<DateTime>("TimeModified_LTH");
        public static readonly Field Path_LTH = F<string>("Path_LTH");
        /// <summary>
        /// A bool column that sits beside the path and times of the folder.
        /// </summary>
        public static readonly Field IsComplete_LTHD = F<bool>("IsComplete_LTHD");
        public static readonly Field FileAccessPermission_LTH = F<int>("FileAccessPermission_LTH");
        public static readonly Field OwnerUserId_LTH = F<long>("OwnerUserId_LTH");
        public static readonly Field OwnerGroupId_LTH = F<long>("OwnerGroupId_LTH");
    }

    /// <summary>Where a file collected whole is in Files.7z.</summary>
    public class FsFile7zMap : Table<FsFile7zMap>
    {
        public static readonly Field FileUID_LTH = F<long>("FileUID_LTH");
        public static readonly Field PathIn7z_LTH = F<string>("PathIn7z_LTH");
    }

    /// <summary>
    /// Version-resource strings of a file, tied to it through FileUIDFK. All the columns but the
    /// key are text, versions included, so they compare as strings and not as numbers.
    /// </summary>
    public class FsFileVersion : Table<FsFileVersion>
    {
        public static readonly Field FileUIDFK = F<long>("FileUIDFK");
        public static readonly Field FileVersion_LTH = F<string>("FileVersion_LTH");
        public static readonly Field FileDescription_LTH = F<string>("FileDescription_LTH");
        public static readonly Field Comments_LTH = F<string>("Comments_LTH");
        public static readonly Field CompanyName_LTH = F<string>("CompanyName_LTH");
        public static readonly Field ProductName_LTH = F<string>("ProductName_LTH");
        public static readonly Field ProductVersion_LTH = F<string>("ProductVersion_LTH");
    }

    /// <summary>A drive of the machine.</summary>
    public class FsDrive : Table<FsDrive>
    {
    }

    /// <summary>Counts and sizes of a folder: of its own files, or Recursive of its whole tree.</summary>
    public class FsDirectoryStats : Table<FsDirectoryStats>
    {
        public static readonly Field DirectoryUID_LTH = F<long>("DirectoryUID_LTH");
        /// <summary>
        /// A folder can have one row with Recursive false and another with true, so readers must
        /// filter on this column to avoid mixing the two counts.
        /// </summary>
        public static readonly Field Recursive_LTH = F<bool>("Recursive_LTH");
        public static readonly Field SubdirCount_LTH = F<long>("SubdirCount_LTH");
        public static readonly Field FileCount_LTH = F<long>("FileCount_LTH");
        public static readonly Field LargestFileSize_LTH = F<long>("LargestFileSize_LTH");
        public static readonly Field TotalFileSize_LTH = F<long>("TotalFileSize_LTH");
        public static readonly Field TotalSizeOnDisk_LTH = F<long>("TotalSizeOnDisk_LTH");

        /// <summary>
        /// Properties mirror the columns one to one. Write copies each into the insert, so a new
        /// column needs a Field, a property and an AddField.
        /// </summary>
        public long DirectoryUID { get; set; }
        public bool Recursive { get; set; }
        public long SubdirCount { get; set; }
        public long FileCount { get; set; }
        public long LargestFileSize { get; set; }
        public long TotalFileSize { get; set; }
        public long TotalSizeOnDisk { get; set; }

        /// <summary>
        /// Always inserts a new row; it does not look for an existing row of the same folder and
        /// Recursive flag first.
        /// </summary>
        public void Write(Db db)
        {
            var sql = new Sql<FsDirectoryStats>(db);
            sql.AddField(DirectoryUID_LTH, DirectoryUID);
            sql.AddField(Recursive_LTH, Recursive);
            sql.AddField(SubdirCount_LTH, SubdirCount);
            sql.AddField(FileCount_LTH, FileCount);
            sql.AddField(LargestFileSize_LTH, LargestFileSize);
            sql.AddField(TotalFileSize_LTH, TotalFileSize);
            sql.AddField(TotalSizeOnDisk_LTH, TotalSizeOnDisk);
            sql.Insert();
        }
    }

    /// <summary>A changed copy of a contents blob, such as its text re-encoded or as HTML.</summary>
    public class TextFileTransform : Table<TextFileTransform>
    {
        /// <summary>
        /// Stored as its int value through Transform_LTH, so Original is 0 and Xrei is 5.
        /// Reordering or inserting members would change what existing rows mean.
        /// </summary>
        public enum Transform { Original, StraightCopy, ReplaceNuls, XmlToHtml, MalwareSanitization, Xrei }

        public static readonly Field OriginalBlobId_LTH = F<long>("OriginalBlobId_LTH");
        public static readonly Field Transform_LTH = F<int>("Transform_LTH");
        public static readonly Field TransformedBlobId_LTH = F<long>("TransformedBlobId_LTH");

        public long OriginalBlobId { get; set; }
        public Transform Type { get; set; }
        public long TransformedBlobId { get; set; }

        /// <summary>
        /// Finds the transformed blob for one original and kind, reading only TransformedBlobId.
        /// With no match it returns null; with several it uses the first row returned.
        /// </summary>
        public static TextFileTransform Lookup(Db db, long original_blob_id, Transform type)
        {
            var sql = new Sql<TextFileTransform>(db);
            sql.AddField(TransformedBlobId_LTH);
            sql.Where.And(OriginalBlobId_LTH, SqlWhere.Operator.Equals, original_blob_id).And(Transform_LTH, SqlWhere.Operator.Equals, (int)type);
            DataRowCollection rows = sql.ExecuteRows(1).Rows;
            if (rows.Count == 0) return null;
            // The result is built from the arguments plus the one column read, so Remove on it
            // deletes by the same pair that found it.
            return new TextFileTransform { OriginalBlobId = original_blob_id, Type = type, TransformedBlobId = SdConvert.ChangeType<long>(rows[0][0]) };
        }

        /// <summary>
        /// Type is cast to int to match the int column that Lookup and Remove compare against.
        /// </summary>
        public void Write(Db db)
        {
            var sql = new Sql<TextFileTransform>(db);
            sql.AddField(OriginalBlobId_LTH, OriginalBlobId);
            sql.AddField(Transform_LTH, (int)Type);
            sql.AddField(TransformedBlobId_LTH, TransformedBlobId);
            sql.Insert();
        }

        /// <summary>
        /// Deletes by original blob id and kind only, so every row with that pair goes, whatever
        /// TransformedBlobId it holds.
        /// </summary>
        public void Remove(Db db)
        {
            var sql = new Sql<TextFileTransform>(db);
            sql.Where.And(OriginalBlobId_LTH, SqlWhere.Operator.Equals, OriginalBlobId).And(Transform_LTH, SqlWhere.Operator.Equals, (int)Type);
            sql.Delete();
        }
    }
}
