/*
 * Maps the SyvenorDef table and serves both the missing-file and the missing-folder
 * cross-reference checks. Both checks go through one helper that differs only in which id column
 * must be above zero.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>A definition set; it refers to its file (FileId) or its folder (DirId).</summary>
    public class SyvenorDef : Table<SyvenorDef>, IGetMissingFileXRef<SyvenorDef>, IGetMissingDirXRef<SyvenorDef>
    {
        public static readonly Field DefType_LTH = F<string>("DefType_LTH");
        public static readonly Field FileId_LTH = F<long>("FileId_LTH");
        public static readonly Field DirId_LTH = F<long>("DirId_LTH");

        public string DefType { get; set; }
        public long FileId { get; set; }
        public long DirId { get; set; }

        public List<SyvenorDef> LookupMissingFileXRefList(Db db)
        {
            return Lookup(db, FileId_LTH);
        }

        public List<SyvenorDef> LookupMissingDirXRefList(Db db)
        {
            return Lookup(db, DirId_LTH);
        }

        /// <summary>
        /// id is FileId_LTH or DirId_LTH. Only rows where that column is above zero are read, but
        /// each row still gets all three values, so a file-check row may carry DirId 0.
        /// </summary>
        private static List<SyvenorDef> Lookup(Db db, Field id)
        {
            var sql = new Sql<SyvenorDef>(db);
            sql.Where.And(id, SqlWhere.Operator.Greater, 0);
            // r[0] to r[2] follow the field order given last: DefType_LTH, FileId_LTH, DirId_LTH.
            return ReadRows(sql, r => new SyvenorDef { DefType = r[0] as string, FileId = SdConvert.ChangeType<long>(r[1]), DirId = SdConvert.ChangeType<long>(r[2]) }, DefType_LTH, FileId_LTH, DirId_LTH);
        }
    }
}
