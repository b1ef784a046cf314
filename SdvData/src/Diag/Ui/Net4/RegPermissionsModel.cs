/*
 * Lists the registry keys that carry permissions. Initialize loads them from the database into a
 * map keyed by UID and replaces the whole set on each call. GetItem answers only for keys, so
 * is_key false or an unknown UID returns null. Items returns a copy of the values.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Ui.Net4
{
    class RegPermissionsModel : RegKeyValueListModel
    {
        private Dictionary<long, RegKeyValueModel> _items = new Dictionary<long, RegKeyValueModel>();

        public RegPermissionsModel()
        {
        }

        public override RegKeyValueModel GetItem(long uid, bool is_key)
        {
            RegKeyValueModel item;
            if (is_key && _items.TryGetValue(uid, out item))
            {
                return item;
            }
            return null;
        }

        public override ICollection<RegKeyValueModel> Items
        {
            get { return new List<RegKeyValueModel>(_items.Values); }
        }

        public override void Initialize()
        {
            _items.Clear();
            using (Db db = App.Current.Sdb.OpenDb())
            {
                foreach (StRegKey reg in StRegKey.LookupAllWithPermissions(db))
                {
                    _items[reg.UID] = new RegKeyValueModel(reg);
                }
            }
        }
    }
}
