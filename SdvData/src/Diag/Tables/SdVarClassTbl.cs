using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>An object of the report kept as XML under the name of what wrote it (Source).</summary>
    public class SdVarClassTbl : Table<SdVarClassTbl>
    {
        public static readonly Field Source = F<string>("Source");
        /// <summary>The type as "full name, assembly".</summary>
        public static readonly Field ObjectType = F<string>("ObjectType");
        public static readonly Field Object = F<string>("Object");
    }
}
