using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables.Sep
{
    /// <summary>The stored settings paths (a tree): ParentId is the RowId of the parent path, 0 for a root path.</summary>
    public class CcPathTbl : Table<CcPathTbl>
    {
        public static readonly Field ParentId = F<long>("ParentId");
        public static readonly Field Name = F<string>("Name");
        public static readonly Field Path = F<string>("Path");
    }
}
