/*
 * Maps the SyvenorDefDir table and serves the missing-folder cross-reference check, reading
 * DefType and DirId for each row whose DirId is above zero.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>A definition folder; DirId is its FsDirectories UID.</summary>
    public class SyvenorDefDir : Table<SyvenorDefDir>, IGetMissingDirXRef<SyvenorDefDir>
    {
        public static readonly Field DefType_LTH = F<string>("DefType_LTH");
        public static readonly Field DirId_LTH = F<long>("DirId_LTH");

        public string DefType { get; set; }
        public long DirId { get; set; }

        public List<SyvenorDefDir> LookupMissingDirXRefList(Db db)
        {
            var sql = new Sql<SyvenorDefDir>(db);
            // Rows with DirId 0 or below are not returned.
            sql.Where.And(DirId_LTH, SqlWhere.Operator.Greater, 0);
            // r[0] is DefType_LTH and r[1] is DirId_LTH, following the field order given last.
            return ReadRows(sql, r => new SyvenorDefDir { DefType = r[0] as string, DirId = SdConvert.ChangeType<long>(r[1]) }, DefType_LTH, DirId_LTH);
        }
    }
}
