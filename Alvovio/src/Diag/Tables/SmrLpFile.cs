using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>A file the Insight grid lists: its name and the folder it is in.</summary>
    public class SmrLpFile : Table<SmrLpFile>
    {
        public static readonly Field FileName_LTH = F<string>("FileName_LTH");
        public static readonly Field Path_LTH = F<string>("Path_LTH");

        public string FileName { get; private set; }
        public string Path { get; private set; }

        /// <summary>The file of that row, or null when there is none.</summary>
        public static SmrLpFile Lookup(Db db, long rowId)
        {
            var sql = new Sql<SmrLpFile>(db);
            sql.Where.And(RowId, SqlWhere.Operator.Equals, rowId);
            var found = ReadRows(sql, r => new SmrLpFile { FileName = r[0] as string, Path = r[1] as string }, FileName_LTH, Path_LTH);
            return found.Count == 0 ? null : found[0];
        }
    }
}
