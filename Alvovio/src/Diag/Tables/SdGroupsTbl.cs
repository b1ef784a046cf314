using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>Named groups of collected items (a view lists the items of its groups).</summary>
    public class SdGroupsTbl : Table<SdGroupsTbl>
    {
        public enum ItemType { Directory, File, RegKey, RegValue }

        public static readonly Field Group_LTH = F<string>("Group_LTH");
        public static readonly Field TypeI_LTHD = F<int>("TypeI_LTHD");
        public static readonly Field ItemUID_LTH = F<long>("ItemUID_LTH");
    }
}
