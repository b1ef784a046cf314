/*
 * Maps the SyvenorDefFile table and serves both the missing-file and the missing-folder
 * cross-reference checks. Both public lookups call one helper that filters on the id column they
 * pass and reads Source, FileId and DirId for each matching row.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>A definition file and where it came from (Source); it refers to the file (FileId) and its folder (DirId).</summary>
    public class SyvenorDefFile : Table<SyvenorDefFile>, IGetMissingFileXRef<SyvenorDefFile>, IGetMissingDirXRef<SyvenorDefFile>
    {
        public static readonly Field Source_LTH = F<string>("Source_LTH");
        public static readonly Field FileId_LTH = F<long>("FileId_LTH");
        public static readonly Field DirId_LTH = F<long>("DirId_LTH");

        public string Source { get; set; }
        public long FileId { get; set; }
        public long DirId { get; set; }

        public List<SyvenorDefFile> LookupMissingFileXRefList(Db db)
        {
            return Lookup(db, FileId_LTH);
        }

        public List<SyvenorDefFile> LookupMissingDirXRefList(Db db)
        {
            return Lookup(db, DirId_LTH);
        }

        /// <summary>
        /// id is the column that must be above zero, FileId_LTH or DirId_LTH. The other id is read
        /// as stored and may be 0 in the result.
        /// </summary>
        private static List<SyvenorDefFile> Lookup(Db db, Field id)
        {
            var sql = new Sql<SyvenorDefFile>(db);
            sql.Where.And(id, SqlWhere.Operator.Greater, 0);
            // r[0] to r[2] follow Source_LTH, FileId_LTH, DirId_LTH, in the order the fields are
            // passed.
            return ReadRows(sql, r => new SyvenorDefFile { Source = r[0] as string, FileId = SdConvert.ChangeType<long>(r[1]), DirId = SdConvert.ChangeType<long>(r[2]) }, Source_LTH, FileId_LTH, DirId_LTH);
        }
    }
}
