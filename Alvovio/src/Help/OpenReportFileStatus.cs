using System;

namespace Alvovio.Help
{
    /// <summary>What the viewer has open: nothing, or a report file (.sdr, a zip holding the report database).</summary>
    [Flags]
    public enum OpenReportFileStatus
    {
        NotOpen = 1,
        Open_BaseZip = 2
    }
}
