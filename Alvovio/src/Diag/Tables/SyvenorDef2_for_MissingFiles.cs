/*
 * Maps the SyvenorDef2_for_MissingFiles table and serves the missing-file cross-reference check,
 * reading DefType and FileId for each row whose FileId is above zero.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>A definition set of the second kind; FileId is the FsFiles UID of its file.</summary>
    public class SyvenorDef2_for_MissingFiles : Table<SyvenorDef2_for_MissingFiles>, IGetMissingFileXRef<SyvenorDef2_for_MissingFiles>
    {
        public static readonly Field DefType_LTH = F<string>("DefType_LTH");
        public static readonly Field FileId_LTH = F<long>("FileId_LTH");

        public string DefType { get; set; }
        public long FileId { get; set; }

        public List<SyvenorDef2_for_MissingFiles> LookupMissingFileXRefList(Db db)
        {
            var sql = new Sql<SyvenorDef2_for_MissingFiles>(db);
            // A FileId of 0 or below keeps the row out of the result.
            sql.Where.And(FileId_LTH, SqlWhere.Operator.Greater, 0);
            // r[0] is DefType_LTH and r[1] is FileId_LTH, in the order the fields are passed.
            return ReadRows(sql, r => new SyvenorDef2_for_MissingFiles { DefType = r[0] as string, FileId = SdConvert.ChangeType<long>(r[1]) }, DefType_LTH, FileId_LTH);
        }
    }
}
