using System.Collections.Generic;
using System.Data;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.DataCollector.FileSys;
using Alvovio.Help.DC;
using Alvovio.Help.DC.LinuxFileSystem;

namespace Alvovio.Diag.Os
{
    /// <summary>A collected folder read back from its FsDirectories row (the columns of DirUtils.Columns).</summary>
    public class DirectoryInfo : UnixDirecoryInfoSd
    {
        public DirectoryInfo(Db db, DataRow row) : base(db, row)
        {
        }

        /// <summary>The folders that meet where (conditions on FsDirectories fields).</summary>
        public static List<IDirectoryInfo> LookupWithConditions(Db db, SqlWhere where)
        {
            var sql = new Sql<FsDirectories>(db);
            sql.AddFields(DirUtils.Columns);
            sql.Where.And(where);
            return Read(db, sql);
        }

        /// <summary>The folders put in any of groups (SdGroupsTbl) that also meet where.</summary>
        public static List<IDirectoryInfo> LookupDirsInGroups(Db db, IEnumerable<string> groups, SqlWhere where)
        {
            var sql = new Sql<FsDirectories>(db);
            sql.AddFields(DirUtils.Columns);
            sql.Join(SqlInst.JoinType.Inner, SdGroupsTbl.ItemUID_LTH, FsDirectories.UID);
            sql.Where.And(SdGroupsTbl.TypeI_LTHD, SqlWhere.Operator.Equals, SdGroupsTbl.ItemType.Directory)
                .And(SdGroupsTbl.Group_LTH, SqlWhere.Operator.In, groups).And(where);
            return Read(db, sql);
        }

        /// <summary>The folders whose permissions were collected.</summary>
        public static List<IDirectoryInfo> LookupAllWithPermissions(Db db)
        {
            return LookupWithConditions(db, new SqlWhere().And(FsDirectories.FileAccessPermission_LTH, SqlWhere.Operator.GreaterOrEqual, 0));
        }

        private static List<IDirectoryInfo> Read(Db db, Sql sql)
        {
            var dirs = new List<IDirectoryInfo>();
            foreach (DataRow row in sql.ExecuteRows().Rows)
                dirs.Add(new DirectoryInfo(db, row));
            return dirs;
        }
    }
}
