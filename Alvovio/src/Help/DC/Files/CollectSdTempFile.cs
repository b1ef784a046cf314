namespace Alvovio.Help.DC.Files
{
    /// <summary>The registered type of the platform's collection of the collector's own temp files.</summary>
    public interface ICollectSdTempFile
    {
    }

    public class CollectSdTempFile : ICollectSdTempFile
    {
    }
}
