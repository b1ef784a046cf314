using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>The collected registry keys: one row per key, keyed by UID; ParentKey_LTH is the parent's UID (0 for a root key) and LinkUID_LTH the UID of the key a link points to (its own UID when it is no link, 0 when the target is unknown).</summary>
    public class RegistryKeyTbl : Table<RegistryKeyTbl>
    {
        public static readonly Field UID = F<long>("UID");
        public static readonly Field ParentKey_LTH = F<long>("ParentKey_LTH");
        public static readonly Field LinkUID_LTH = F<long>("LinkUID_LTH");
        public static readonly Field Name_LTH = F<string>("Name_LTH");
        public static readonly Field Path_LTH = F<string>("Path_LTH");
        public static readonly Field Symlink_LTH = F<string>("Symlink_LTH");
        public static readonly Field LastModified_LTH = F<DateTime>("LastModified_LTH");
        public static readonly Field Exists_LTHD = F<bool>("Exists_LTHD");
        public static readonly Field Error_LTHD = F<int>("Error_LTHD");
        public static readonly Field HasPermissions_LTHD = F<bool>("HasPermissions_LTHD");
        public static readonly Field AllSubkeysCollected_LTHD = F<bool>("AllSubkeysCollected_LTHD");
        public static readonly Field AllValuesCollected_LTHD = F<bool>("AllValuesCollected_LTHD");
    }
}
