namespace Alvovio.Diag.Framework.WinApi
{
    /// <summary>Values of Windows' Task Scheduler.</summary>
    public static class TaskSchedulerApi
    {
        /// <summary>What starts a task (TASK_TRIGGER_TYPE2).</summary>
        public enum TaskTriggerType
        {
            Event = 0,
            Time = 1,
            Daily = 2,
            Weekly = 3,
            Monthly = 4,
            MonthlyDow = 5,
            Idle = 6,
            Registration = 7,
            Boot = 8,
            Logon = 9,
            /// <summary>
            /// These numbers are TASK_TRIGGER_TYPE2 values, with no entry for 10. Don't renumber
            /// them, because raw values are cast to this enum.
            /// </summary>
            SessionStateChange = 11,
            CustomTrigger01 = 12,
        }
    }
}
