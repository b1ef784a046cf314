using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables.Sep
{
    /// <summary>A settings path read back from its CcPathTbl row; Name and Path may be encrypted until IsDecrypted.</summary>
    public class CcPath : TableRow
    {
        public long RowId { get; private set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public bool IsDecrypted { get; set; }

        /// <summary>The paths that meet where (conditions on CcPathTbl fields).</summary>
        public static List<CcPath> LookupList(Db db, SqlWhere where)
        {
            var sql = new Sql<CcPathTbl>(db);
            sql.Where.And(where);
            return ReadRows(sql, r => new CcPath { RowId = SdConvert.ChangeType<long>(r[0]), Name = r[1] as string, Path = r[2] as string }, CcPathTbl.RowId, CcPathTbl.Name, CcPathTbl.Path);
        }
    }
}
