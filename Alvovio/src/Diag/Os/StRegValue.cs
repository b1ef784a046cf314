/*
 * Reads collected registry values out of RegistryValueTbl and turns each row into a read-only
 * StRegValue. Every lookup builds a Sql query on that table and adds its own filter or join. It
 * then hands the shared Columns list to ReadRows, which passes each row to the private
 * constructor, so the constructor's indexes and Columns must stay in the same order.
 * LookupWithConditions also runs a second query through StRegKey for the parent keys. The group
 * lookup removes the repeated rows that its join can produce.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Os
{
    /// <summary>A collected registry value read back from its RegistryValueTbl row.</summary>
    public class StRegValue : TableRow
    {
        /// <summary>
        /// Positions here are the row indexes the constructor reads: 0 UID, 1 parent key, 2 name, 3
        /// type, 4 value, 5 expanded value, 6 exists, 7 error. Adding or moving a column means
        /// changing both places.
        /// </summary>
        private static readonly Field[] Columns =
        {
            RegistryValueTbl.UID, RegistryValueTbl.ParentKey_LTH, RegistryValueTbl.Name_LTH, RegistryValueTbl.Type_LTH, RegistryValueTbl.Value_LTH,
            RegistryValueTbl.ExpandedValue_LTH, RegistryValueTbl.Exists_LTHD, RegistryValueTbl.Error_LTHD
        };

        /// <summary>
        /// Private, so instances only come from the lookups below. Text cells use as string, so a
        /// DBNull cell becomes null instead of throwing; numbers and flags go through
        /// SdConvert.ChangeType.
        /// </summary>
        private StRegValue(DataRow r)
        {
            UID = SdConvert.ChangeType<long>(r[0]);
            ParentUID = SdConvert.ChangeType<long>(r[1]);
            Name = r[2] as string;
            TypeName = r[3] as string;
            Value = r[4] as string;
            ExpandedValue = r[5] as string;
            Exists = SdConvert.ChangeType<bool>(r[6]);
            Error = SdConvert.ChangeType<int>(r[7]);
        }

        public long UID { get; private set; }
        public long ParentUID { get; private set; }
        public string Name { get; private set; }
        public string TypeName { get; private set; }
        public string Value { get; private set; }
        public string ExpandedValue { get; private set; }
        public bool Exists { get; private set; }
        public int Error { get; private set; }

        /// <summary>True when the value was there and read without error.</summary>
        public bool IsPresent()
        {
            return Exists && Error == 0;
        }

        public static List<StRegValue> LookupAllByKey(Db db, long keyUid)
        {
            var sql = new Sql<RegistryValueTbl>(db);
            // Only the values whose parent key UID equals keyUid are returned.
            sql.Where.And(RegistryValueTbl.ParentKey_LTH, SqlWhere.Operator.Equals, keyUid);
            return ReadRows(sql, r => new StRegValue(r), Columns);
        }

        /// <summary>The values that meet where, and their keys by UID in parents.</summary>
        public static List<StRegValue> LookupWithConditions(Db db, SqlWhere where, out Dictionary<long, StRegKey> parents)
        {
            var sql = new Sql<RegistryValueTbl>(db);
            sql.Where.And(where);
            List<StRegValue> values = ReadRows(sql, r => new StRegValue(r), Columns);
            parents = new Dictionary<long, StRegKey>();
            // Parent keys are fetched in one query with an In list of the distinct ParentUID
            // values, so ten values under two keys ask for two keys; the dictionary is filled by
            // each key's own UID.
            foreach (StRegKey key in StRegKey.LookupWithConditions(db, new SqlWhere().And(RegistryKeyTbl.UID, SqlWhere.Operator.In, values.Select(v => v.ParentUID).Distinct().ToList())))
                parents[key.UID] = key;
            return values;
        }

        /// <summary>The values put in any of groups (SdGroupsTbl).</summary>
        public static List<StRegValue> LookupItemsInGroup(Db db, IEnumerable<string> groups)
        {
            var sql = new Sql<RegistryValueTbl>(db);
            sql.Join(SqlInst.JoinType.Inner, SdGroupsTbl.ItemUID_LTH, RegistryValueTbl.UID);
            sql.Where.And(SdGroupsTbl.TypeI_LTHD, SqlWhere.Operator.Equals, SdGroupsTbl.ItemType.RegValue).And(SdGroupsTbl.Group_LTH, SqlWhere.Operator.In, groups);
            // The inner join gives a value one row for each listed group it belongs to, so a value
            // in groups A and B comes back twice; grouping by UID keeps its first row, in the
            // order first seen.
            return ReadRows(sql, r => new StRegValue(r), Columns).GroupBy(v => v.UID).Select(g => g.First()).ToList();
        }
    }
}
