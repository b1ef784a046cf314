using System.Data;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>A kind of log collected as entries (LogEntry): its field names and their types, as CSV rows.</summary>
    public class LogType : Table<LogType>
    {
        public static readonly Field Type_LTH = F<string>("Type_LTH");
        public static readonly Field FieldNames_LTH = F<string>("FieldNames_LTH");
        public static readonly Field FieldTypes_LTH = F<string>("FieldTypes_LTH");

        public string Type { get; set; }
        public string FieldNames { get; set; }
        /// <summary>Null in reports older than the field types (every field is text then).</summary>
        public string FieldTypes { get; set; }

        public static LogType Lookup(Db db, string type)
        {
            var sql = new Sql<LogType>(db);
            sql.AddFields(Type_LTH, FieldNames_LTH, FieldTypes_LTH);
            sql.Where.And(Type_LTH, SqlWhere.Operator.Equals, type);
            DataRowCollection rows = sql.ExecuteRows(1).Rows;
            if (rows.Count == 0) return null;
            return new LogType { Type = rows[0][0] as string, FieldNames = rows[0][1] as string, FieldTypes = rows[0][2] as string };
        }
    }
}
