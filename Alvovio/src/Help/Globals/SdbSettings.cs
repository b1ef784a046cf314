using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Help.Globals
{
    /// <summary>What a report says of the system it was collected on (its SdSystem row).</summary>
    public class SdbSettings
    {
        public SdbSettings(Db db)
        {
            var sql = new Sql<SdSystem>(db);
            sql.AddField(SdSystem.Platform_LTH);
            string platform = sql.ExecuteScalar<string>() ?? "";
            PlatformId = platform.StartsWith("Win") ? PlatformId.Windows : PlatformId.Unix;
        }

        public PlatformId PlatformId { get; private set; }

        public bool IsWindows { get { return PlatformId == PlatformId.Windows; } }
    }
}
