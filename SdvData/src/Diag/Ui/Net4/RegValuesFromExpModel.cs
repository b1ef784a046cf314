/*
 * Supplies the grid beside the registry explorer tree with the subkeys and values of the selected
 * key. FillFrom clears both maps and reloads them from the database using the tree item's link
 * UID, so a link key shows its target's content. Items lists keys first, then values.
 * OpenDirectory expands the current tree selection and selects the child whose UID matches the
 * grid row; it needs Initialize to have stored the Explorer first.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Ui.Net4
{
    class RegValuesFromExpModel : RegKeyValueListModel, IItemsFromExpModel
    {
        #region ModelLogic
        /// <summary>
        /// Create List of all Values of the Selected KEY
        /// </summary>
        /// <param name="item">SELECTED EXP KEY</param>
        public void FillFrom(ExpTreeItem item)
        {
            // Cleared before the try, so a failed load never mixes in entries from the previously
            // selected key.
            this._values.Clear();
            this._keys.Clear();
            try
            {
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    // Get the keys
                    foreach (StRegKey key in StRegKey.LookupSubkeys(db, item.ItemLinkUid, false))
                    {
                        // Indexer assignment means a repeated UID overwrites the earlier entry
                        // rather than throwing.
                        _keys[key.UID] = new RegKeyValueModel(key);
                    }

                    // get the values
                    foreach (StRegValue value in StRegValue.LookupAllByKey(db, item.ItemLinkUid))
                    {
                        // Every value model gets the selected item's key, which is null when the
                        // item is not a registry key.
                        _values[value.UID] = new RegKeyValueModel(item.ItemAsKey, value);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Errors are reported, not rethrown; the maps keep whatever was added before the
                // failure.
                ex.ReportToUser();
            }
        }

        public void Clear()
        {
            this._values.Clear();
            this._keys.Clear();
        }
        #endregion

        #region Explorer
        /// <summary>
        /// Open the Directory from the selected item of Exp
        /// </summary>
        public override bool CanOpenDirectory
        {
            get { return true; }
        }

        /// <summary>
        /// Open the Directory from the selected item of Exp
        /// </summary>
        public override void OpenDirectory(FileRegItemModel item)
        {
            //1. Expand the TempItem TreeParent
            if (this._explorer.Tree.SelectedItem as ExpTreeItem != null)
                (this._explorer.Tree.SelectedItem as ExpTreeItem).IsExpanded = true;

            //2. Select the item that we want to intiialize
            this._explorer.SelectItem(delegate(ExpTreeItem exptreeitem)
                                        {
                                            // Compares each tree item's own UID with the UID of
                                            // the grid row being opened.
                                            return exptreeitem.ItemUid == (item as RegKeyValueModel).UID;
                                        });
        }

        /// <summary>
        /// Explorer attached to this model
        /// </summary>
        public override bool IsExplorerView
        {
            get {return true;}
        }

        /// <summary>
        /// Set only by Initialize and used by OpenDirectory.
        /// </summary>
        private Explorer _explorer;
        
        /// <summary>
        /// INIt
        /// </summary>
        public void Initialize(Explorer explorer)
        {
            this._explorer = explorer;
        }
        #endregion

        #region Implement IItemsFromExpModel
        public override ICollection<RegKeyValueModel> Items
        {
            get
            {
                // A new list is built on each call, keys before values; order within each group is
                // the dictionary's enumeration order.
                List<RegKeyValueModel> items = new List<RegKeyValueModel>(this._keys.Values);

                items.AddRange(this._values.Values);

                return items;
            }
        }

        public override RegKeyValueModel GetItem(long uid, bool is_key)
        {
            RegKeyValueModel result;

            // Keys and values live in separate maps, so is_key picks which map the UID is looked
            // up in; an unknown UID yields null.
            if (is_key)
            {
                return !this._keys.TryGetValue(uid, out result) ? null : result;
            }
            else
            {
                return !this._values.TryGetValue(uid, out result) ? null : result;
            }
        }
        #endregion
        #region Data

        Dictionary<long, RegKeyValueModel> _keys   = new Dictionary<long, RegKeyValueModel>();
        Dictionary<long, RegKeyValueModel> _values = new Dictionary<long, RegKeyValueModel>();
        #endregion
    }
}
