namespace Alvovio.Diag.Tables
{
    /// <summary>The state of a scheduled task (the Task Scheduler's TASK_STATE).</summary>
    public enum StTaskStatus
    {
        Unknown = 0,
        Disabled = 1,
        Queued = 2,
        Ready = 3,
        Running = 4,
    }
}
