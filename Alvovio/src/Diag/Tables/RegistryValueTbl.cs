/*
 * Declares the columns of the collected registry values table as static Field objects, each made
 * by F from the column's name and the .NET type it is read as.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>The collected registry values; ParentKey_LTH is the UID of the key that holds the value.</summary>
    public class RegistryValueTbl : Table<RegistryValueTbl>
    {
        public static readonly Field UID = F<long>("UID");
        public static readonly Field ParentKey_LTH = F<long>("ParentKey_LTH");
        public static readonly Field Name_LTH = F<string>("Name_LTH");
        public static readonly Field Type_LTH = F<string>("Type_LTH");
        /// <summary>
        /// Value_LTH and ExpandedValue_LTH are both typed as strings, whatever registry type
        /// Type_LTH records.
        /// </summary>
        public static readonly Field Value_LTH = F<string>("Value_LTH");
        public static readonly Field ExpandedValue_LTH = F<string>("ExpandedValue_LTH");
        public static readonly Field Exists_LTHD = F<bool>("Exists_LTHD");
        public static readonly Field Error_LTHD = F<int>("Error_LTHD");
    }
}
