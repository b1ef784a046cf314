using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables.Sep
{
    /// <summary>A settings value read back from its CcValueTbl row; Name and Str may be encrypted until IsDecrypted.</summary>
    public class CcValue : TableRow
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Str { get; set; }
        public bool IsDecrypted { get; set; }

        /// <summary>The values that meet where (conditions on CcValueTbl fields).</summary>
        public static List<CcValue> LookupList(Db db, SqlWhere where)
        {
            var sql = new Sql<CcValueTbl>(db);
            sql.Where.And(where);
            return ReadRows(sql, r => new CcValue { Name = r[0] as string, Type = r[1] as string, Str = r[2] as string }, CcValueTbl.Name, CcValueTbl.Type, CcValueTbl.Str);
        }
    }
}
