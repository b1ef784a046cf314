namespace Alvovio.Help.Globals
{
    /// <summary>The kind of system a report was collected on.</summary>
    public enum PlatformId { Windows, Unix }
}
