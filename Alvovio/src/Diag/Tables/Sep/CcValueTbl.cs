using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables.Sep
{
    /// <summary>The stored settings values: CcPathId is the RowId of the CcPathTbl path that holds the value.</summary>
    public class CcValueTbl : Table<CcValueTbl>
    {
        public static readonly Field CcPathId = F<long>("CcPathId");
        public static readonly Field Name = F<string>("Name");
        public static readonly Field Type = F<string>("Type");
        public static readonly Field Str = F<string>("Str");
    }
}
