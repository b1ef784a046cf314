using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>A scheduled task of Windows' Task Scheduler.</summary>
    public class ScheduledTasks : Table<ScheduledTasks>
    {
        public static readonly Field Path_LTH = F<string>("Path_LTH");
        public static readonly Field Description_LTH = F<string>("Description_LTH");
        /// <summary>An StTaskStatus.</summary>
        public static readonly Field Status_LTHD = F<int>("Status_LTHD");
        public static readonly Field LastRunTime_LTH = F<DateTime>("LastRunTime_LTH");
        /// <summary>
        /// Stored as int, so a result code with the high bit set reads as negative. For example,
        /// 0x80070005 reads as -2147024891.
        /// </summary>
        public static readonly Field LastTaskResult_LTH = F<int>("LastTaskResult_LTH");
        public static readonly Field NextRunTime_LTH = F<DateTime>("NextRunTime_LTH");
        /// <summary>StTaskFlags.</summary>
        public static readonly Field Flags_LTH = F<int>("Flags_LTH");
    }
}
