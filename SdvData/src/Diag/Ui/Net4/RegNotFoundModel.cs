/*
 * Loads the registry keys and values that the database marks as missing or failed into two maps
 * keyed by UID. Each value's model is built together with its parent key. Initialize fills both
 * maps, GetItem searches keys or values according to its flag, and Items returns keys before
 * values in a new list.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using System.Collections.Generic;

namespace Alvovio.Diag.Ui.Net4
{
    class RegNotFoundModel : RegKeyValueListModel
    {
        private delegate string GetName<T>(T x) where T : TableRow, IGetMissingXRef<T>;
        /// <summary>
        /// Keys and values use separate maps, so a key and a value may share a UID.
        /// </summary>
        Dictionary<long, RegKeyValueModel> _keys = new Dictionary<long, RegKeyValueModel>();
        Dictionary<long, RegKeyValueModel> _values = new Dictionary<long, RegKeyValueModel>();

        public override RegKeyValueModel GetItem(long uid, bool is_key)
        {
            RegKeyValueModel item;

            if (is_key)
            {
                if (_keys.TryGetValue(uid, out item))
                    return item;
            }
            else
            {
                if (_values.TryGetValue(uid, out item))
                    return item;
            }

            // A UID missing from the chosen map gives null.
            return null;
        }

        public override ICollection<RegKeyValueModel> Items
        {
            get
            {
                List<RegKeyValueModel> list = new List<RegKeyValueModel>(_keys.Values);
                list.AddRange(_values.Values);
                return list;
            }
        }

        /// <summary>
        /// A key or value counts as not found when it is marked as not existing or has a nonzero
        /// error.
        /// </summary>
        public override void Initialize()
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {

                SqlWhere sql = new SqlWhere();
                sql.Or(RegistryKeyTbl.Exists_LTHD, SqlWhere.Operator.Equals, false);
                sql.Or(RegistryKeyTbl.Error_LTHD, SqlWhere.Operator.NotEquals, 0);
                foreach (StRegKey item in StRegKey.LookupWithConditions(db, sql))
                {
                    // The indexer assigns rather than adds, so a repeated UID overwrites the
                    // earlier model instead of throwing.
                    _keys[item.UID] = new RegKeyValueModel(item);
                }
                // A fresh SqlWhere targets the value table's columns.
                sql = new SqlWhere();
                sql.Or(RegistryValueTbl.Exists_LTHD, SqlWhere.Operator.Equals, false);
                sql.Or(RegistryValueTbl.Error_LTHD, SqlWhere.Operator.NotEquals, 0);
                Dictionary<long, StRegKey> parentKeys;
                // The lookup also returns the parent keys by UID. Indexing that map throws if a
                // parent is absent.
                foreach (StRegValue reg_value in StRegValue.LookupWithConditions(db, sql, out parentKeys))
                {
                    // The parent key comes from the map filled by the same query, so no separate
                    // lookup is made for each value.
                    _values[reg_value.UID] = new RegKeyValueModel(parentKeys[reg_value.ParentUID], reg_value);
                }
            }
        }
    }
}
