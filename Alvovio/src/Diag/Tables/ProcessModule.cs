/*
 * Maps the ProcessModule table to row objects and serves the missing-file cross-reference check,
 * reading the ProcessID and FileId of each module row whose FileId is above zero.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>A module loaded by a process; FileId is the FsFiles UID of the module file.</summary>
    public class ProcessModule : Table<ProcessModule>, IGetMissingFileXRef<ProcessModule>
    {
        public static readonly Field ProcessID_LTH = F<long>("ProcessID_LTH");
        public static readonly Field FileId_LTH = F<long>("FileId_LTH");

        public long ProcessID { get; set; }
        public long FileId { get; set; }

        public List<ProcessModule> LookupMissingFileXRefList(Db db)
        {
            var sql = new Sql<ProcessModule>(db);
            // Rows with FileId 0 or below are skipped, so the check sees only modules that name a
            // positive file id.
            sql.Where.And(FileId_LTH, SqlWhere.Operator.Greater, 0);
            // r[0] and r[1] follow the field order given last: ProcessID_LTH, then FileId_LTH.
            return ReadRows(sql, r => new ProcessModule { ProcessID = SdConvert.ChangeType<long>(r[0]), FileId = SdConvert.ChangeType<long>(r[1]) }, ProcessID_LTH, FileId_LTH);
        }
    }
}
