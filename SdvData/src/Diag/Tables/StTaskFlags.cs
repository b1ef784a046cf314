using System;

namespace Alvovio.Diag.Tables
{
    /// <summary>The flags of a scheduled task (the Task Scheduler's TASK_FLAG_ values).</summary>
    [Flags]
    public enum StTaskFlags
    {
        /// <summary>
        /// These are bit masks to combine; 0x8 has no name. For example, 0x204 reads as Hidden |
        /// Disabled.
        /// </summary>
        None = 0,
        Interactive = 0x1,
        DeleteWhenDone = 0x2,
        Disabled = 0x4,
        StartOnlyIfIdle = 0x10,
        KillOnIdleEnd = 0x20,
        DontStartIfOnBatteries = 0x40,
        KillIfGoingOnBatteries = 0x80,
        RunOnlyIfDocked = 0x100,
        Hidden = 0x200,
        RunIfConnectedToInternet = 0x400,
        RestartOnIdleResume = 0x800,
        SystemRequired = 0x1000,
        RunOnlyIfLoggedOn = 0x2000,
    }
}
