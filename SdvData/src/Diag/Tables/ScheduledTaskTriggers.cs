using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>A trigger of a scheduled task (ScheduledTasks.Path_LTH).</summary>
    public class ScheduledTaskTriggers : Table<ScheduledTaskTriggers>
    {
        public static readonly Field TaskPath_LTH = F<string>("TaskPath_LTH");
        /// <summary>A TaskSchedulerApi.TaskTriggerType.</summary>
        public static readonly Field TriggerType_LTHD = F<int>("TriggerType_LTHD");
    }
}
