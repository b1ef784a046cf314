/*
 * Maps the Process table to row objects and serves the missing-file cross-reference check, reading
 * the ProcessId and FileId of each process row whose FileId is above zero.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>A process that ran; FileId is the FsFiles UID of its image.</summary>
    public class Process : Table<Process>, IGetMissingFileXRef<Process>
    {
        public static readonly Field ProcessId_LTH = F<long>("ProcessId_LTH");
        public static readonly Field FileId_LTH = F<long>("FileId_LTH");

        public long ProcessId { get; set; }
        public long FileId { get; set; }

        public List<Process> LookupMissingFileXRefList(Db db)
        {
            var sql = new Sql<Process>(db);
            // Rows with FileId 0 or below are left out, so only positive ids are handed to the
            // cross-reference check.
            sql.Where.And(FileId_LTH, SqlWhere.Operator.Greater, 0);
            // r[0] and r[1] follow the order of the fields passed last: ProcessId_LTH, then
            // FileId_LTH.
            return ReadRows(sql, r => new Process { ProcessId = SdConvert.ChangeType<long>(r[0]), FileId = SdConvert.ChangeType<long>(r[1]) }, ProcessId_LTH, FileId_LTH);
        }
    }
}
