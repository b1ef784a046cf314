using System;
using System.Collections.Generic;
using System.Data;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.DataCollector.FileSys;
using Alvovio.Help.DC;
using Alvovio.Help.DC.LinuxFileSystem;

namespace Alvovio.Diag.Os
{
    /// <summary>A collected file read back from its FsFiles row (the columns of FileUtils.Columns).</summary>
    public class FileInfo : UnixFileInfoSd
    {
        public FileInfo(Db db, DataRow row) : base(db, row)
        {
        }

        /// <summary>The file of that UID, or null when the report has none.</summary>
        public static IFileInfo Lookup(Db db, long uid)
        {
            var found = LookupWithConditions(db, new SqlWhere().And(FsFiles.UID, SqlWhere.Operator.Equals, uid));
            return found.Count == 0 ? null : found[0];
        }

        /// <summary>The files that meet where (conditions on FsFiles fields).</summary>
        public static List<IFileInfo> LookupWithConditions(Db db, SqlWhere where)
        {
            var sql = new Sql<FsFiles>(db);
            sql.AddFields(FileUtils.Columns);
            sql.Where.And(where);
            return Read(db, sql);
        }

        /// <summary>The files whose contents are in the report: in a blob or in Files.7z.</summary>
        public static List<IFileInfo> LookupAllWithCollectedContents(Db db)
        {
            var sql = new Sql<FsFiles>(db);
            sql.AddFields(FileUtils.Columns);
            sql.Join(SqlInst.JoinType.Left, FsFile7zMap.FileUID_LTH, FsFiles.UID);
            sql.Where.Or(FsFiles.Contents_LTH, SqlWhere.Operator.Greater, 0).Or(FsFile7zMap.PathIn7z_LTH, SqlWhere.Operator.NotEquals, "");
            return Read(db, sql);
        }

        /// <summary>The files whose permissions were collected.</summary>
        public static List<IFileInfo> LookupAllWithPermissions(Db db)
        {
            return LookupWithConditions(db, new SqlWhere().And(FsFiles.FileAccessPermission_LTH, SqlWhere.Operator.GreaterOrEqual, 0));
        }

        private static List<IFileInfo> Read(Db db, Sql sql)
        {
            var files = new List<IFileInfo>();
            foreach (DataRow row in sql.ExecuteRows().Rows)
                files.Add(new FileInfo(db, row));
            return files;
        }

        /// <summary>A collected file that cannot be read or written as asked.</summary>
        public class FileException : Exception
        {
            public FileException(string message) : base(message)
            {
            }
        }
    }
}
