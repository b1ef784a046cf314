using System;
using System.Collections.Generic;
using System.Data;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>One entry of a log (LogType): its time and its fields as a CSV row.</summary>
    public class LogEntry : Table<LogEntry>
    {
        public static readonly Field LogType_LTH = F<string>("LogType_LTH");
        public static readonly Field Timestamp_LTH = F<DateTime>("Timestamp_LTH");
        public static readonly Field Fields_LTH = F<string>("Fields_LTH");

        public DateTime Timestamp { get; set; }
        public string Fields { get; set; }

        /// <summary>
        /// Returns every entry of logType, holding only the time and the fields; LogType is not set
        /// on the results. An unknown type gives an empty list.
        /// </summary>
        public static List<LogEntry> LookupList(Db db, string logType)
        {
            var sql = new Sql<LogEntry>(db);
            sql.AddFields(Timestamp_LTH, Fields_LTH);
            sql.Where.And(LogType_LTH, SqlWhere.Operator.Equals, logType);
            var entries = new List<LogEntry>();
            foreach (DataRow row in sql.ExecuteRows().Rows)
                entries.Add(new LogEntry { Timestamp = SdConvert.ChangeType<DateTime>(row[0]), Fields = row[1] as string });
            return entries;
        }
    }
}
