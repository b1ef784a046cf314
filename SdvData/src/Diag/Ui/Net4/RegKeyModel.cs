/*
 * Lists the registry keys and values belonging to the groups named by a ViewRegKeyList.
 * ParseObjectFromXml fills two UID-keyed dictionaries, one for keys and one for values, in a
 * single database session. GetItem and Items then read only from those dictionaries.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Alvovio.Diag.Os;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// User interface data model for registry keys and values of the listed groups.
    /// </summary>
    class RegKeyModel : RegKeyValueListModel
    {
        private delegate string GetName<T>(T x) where T : TableRow, IGetMissingXRef<T>;
        Dictionary<long, RegKeyValueModel> _keys = new Dictionary<long, RegKeyValueModel>();
        Dictionary<long, RegKeyValueModel> _values = new Dictionary<long, RegKeyValueModel>();

        public RegKeyModel()
        {
        }
        /// <summary>
        /// Get reg key or reg value by uid and is key flag
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="is_key"></param>
        /// <returns></returns>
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

            return null;
        }

        public override ICollection<RegKeyValueModel> Items
        {
            get
            {
                // Keys come before values in the returned list, which is a fresh copy on each
                // read.
                List<RegKeyValueModel> list = new List<RegKeyValueModel>(_keys.Values);
                list.AddRange(_values.Values);
                return list;
            }
        }

        public override void ParseObjectFromXml(object objectFromXml)
        {
            // Any other object type is ignored, leaving the model empty.
            if (objectFromXml is ViewRegKeyList)
                FillFromRegKeyValueList(objectFromXml as ViewRegKeyList);
        }

        private void FillFromRegKeyValueList(ViewRegKeyList keyList)
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                foreach (StRegKey key in StRegKey.LookupItemsInGroup(db, keyList.Groups))
                {
                    // Add throws on a UID already present, for instance when the fill runs a
                    // second time.
                    _keys.Add(key.UID, new RegKeyValueModel(key));
                }

                foreach (StRegValue reg_value in StRegValue.LookupItemsInGroup(db, keyList.Groups))
                {
                    // Each value fetches its parent key by ParentUID, one lookup per value,
                    // whether or not that key is in the listed groups.
                    StRegKey reg_key = StRegKey.Lookup(db, reg_value.ParentUID);
                    _values.Add(reg_value.UID, new RegKeyValueModel(reg_key, reg_value));
                }
            }
        }
    }
}
