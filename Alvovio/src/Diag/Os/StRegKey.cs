/*
 * Reads collected registry keys from RegistryKeyTbl into objects that cannot be changed. Each
 * lookup builds a RegistryKeyTbl query, adds its conditions, and hands the query to ReadRows with
 * Columns; the private constructor then reads each row by position. Lookups are by UID, by
 * condition, for root keys, for the subkeys of a parent, for keys with permissions, and for keys
 * in groups.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Os
{
    /// <summary>A collected registry key read back from its RegistryKeyTbl row.</summary>
    public class StRegKey : TableRow
    {
        /// <summary>
        /// The constructor reads r[0] to r[11] in exactly this order. If you add, remove or reorder
        /// a field here, the constructor's indexes must change with it.
        /// </summary>
        private static readonly Field[] Columns =
        {
            RegistryKeyTbl.UID, RegistryKeyTbl.ParentKey_LTH, RegistryKeyTbl.LinkUID_LTH, RegistryKeyTbl.Name_LTH, RegistryKeyTbl.Path_LTH,
            RegistryKeyTbl.Symlink_LTH, RegistryKeyTbl.LastModified_LTH, RegistryKeyTbl.Exists_LTHD, RegistryKeyTbl.Error_LTHD,
            RegistryKeyTbl.HasPermissions_LTHD, RegistryKeyTbl.AllSubkeysCollected_LTHD, RegistryKeyTbl.AllValuesCollected_LTHD
        };

        private StRegKey(DataRow r)
        {
            UID = SdConvert.ChangeType<long>(r[0]);
            ParentUID = SdConvert.ChangeType<long>(r[1]);
            LinkUID = SdConvert.ChangeType<long>(r[2]);
            Name = r[3] as string;
            // A null or non-string path becomes "" so that RegPath always gets text. A short root
            // is expanded, so "HKLM\SOFTWARE" becomes HKEY_LOCAL_MACHINE\SOFTWARE.
            Path = new RegPath(r[4] as string ?? "");
            Symlink = r[5] as string;
            LastModifiedTime = SdConvert.ChangeType<DateTime>(r[6]);
            Exists = SdConvert.ChangeType<bool>(r[7]);
            Error = SdConvert.ChangeType<int>(r[8]);
            HasPermissions = SdConvert.ChangeType<bool>(r[9]);
            AllSubkeysCollected = SdConvert.ChangeType<bool>(r[10]);
            AllValuesCollected = SdConvert.ChangeType<bool>(r[11]);
        }

        public long UID { get; private set; }
        public long ParentUID { get; private set; }
        public long LinkUID { get; private set; }
        public string Name { get; private set; }
        public RegPath Path { get; private set; }
        public string Symlink { get; private set; }
        public DateTime LastModifiedTime { get; private set; }
        public bool Exists { get; private set; }
        public int Error { get; private set; }
        public bool HasPermissions { get; private set; }
        public bool AllSubkeysCollected { get; private set; }
        public bool AllValuesCollected { get; private set; }

        /// <summary>False for a link whose target key is unknown.</summary>
        public bool IsValidLink()
        {
            // A LinkUID of zero counts as having no known target. Symlink is not consulted, so a
            // key that is not a link also returns false.
            return LinkUID != 0;
        }

        public static StRegKey Lookup(Db db, long uid)
        {
            List<StRegKey> found = LookupWithConditions(db, new SqlWhere().And(RegistryKeyTbl.UID, SqlWhere.Operator.Equals, uid));
            // Returns null when no row has that UID, and the first row when the query returns
            // several.
            return found.Count == 0 ? null : found[0];
        }

        /// <summary>The keys that meet where (conditions on RegistryKeyTbl fields).</summary>
        public static List<StRegKey> LookupWithConditions(Db db, SqlWhere where)
        {
            var sql = new Sql<RegistryKeyTbl>(db);
            sql.Where.And(where);
            return ReadRows(sql, r => new StRegKey(r), Columns);
        }

        public static List<StRegKey> LookupRootKeys(Db db)
        {
            // A root key is one whose parent UID is 0.
            return LookupWithConditions(db, new SqlWhere().And(RegistryKeyTbl.ParentKey_LTH, SqlWhere.Operator.Equals, 0));
        }

        /// <summary>The subkeys of the key parentUid; by name when sorted.</summary>
        public static List<StRegKey> LookupSubkeys(Db db, long parentUid, bool sorted)
        {
            var sql = new Sql<RegistryKeyTbl>(db);
            sql.Where.And(RegistryKeyTbl.ParentKey_LTH, SqlWhere.Operator.Equals, parentUid);
            // Sorted means ascending by name, ignoring case. Unsorted leaves the row order to the
            // database.
            if (sorted) sql.AddOrderBy(RegistryKeyTbl.Name_LTH, SqlInst.OrderBy.AscendCaseIns);
            return ReadRows(sql, r => new StRegKey(r), Columns);
        }

        public static List<StRegKey> LookupAllWithPermissions(Db db)
        {
            return LookupWithConditions(db, new SqlWhere().And(RegistryKeyTbl.HasPermissions_LTHD, SqlWhere.Operator.Equals, true));
        }

        /// <summary>The keys put in any of groups (SdGroupsTbl).</summary>
        public static List<StRegKey> LookupItemsInGroup(Db db, IEnumerable<string> groups)
        {
            var sql = new Sql<RegistryKeyTbl>(db);
            sql.Join(SqlInst.JoinType.Inner, SdGroupsTbl.ItemUID_LTH, RegistryKeyTbl.UID);
            sql.Where.And(SdGroupsTbl.TypeI_LTHD, SqlWhere.Operator.Equals, SdGroupsTbl.ItemType.RegKey).And(SdGroupsTbl.Group_LTH, SqlWhere.Operator.In, groups);
            // The inner join yields one row for each group membership. A key in both "a" and "b",
            // with groups {a, b}, comes back twice; grouping by UID keeps the first object of each
            // key, in the order the keys first appear.
            return ReadRows(sql, r => new StRegKey(r), Columns).GroupBy(k => k.UID).Select(g => g.First()).ToList();
        }
    }
}
