/*
 * Builds a registry explorer tree that loads subkeys only when a key is opened, mirroring the
 * directory model. Initialize collects the uids of keys that are parents, and root and child items
 * check that set to decide whether they get an expander. FillNode queries the subkeys of an opened
 * key, and GetDefaultPathFromViewTbl supplies the key path that SetDefaultSelection walks to.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Ui.Net4
{
    public class RegExpModel : ExpModelBase
    {
        private IItemsFromExpModel _ItemsModel;
        public override IItemsFromExpModel ItemsModel { get { return _ItemsModel; } }

        /// <summary>
        /// Key uids seen as a parent key in RegistryKeyTbl. Items are looked up here by their link
        /// uid.
        /// </summary>
        public Set<long> KeysWithChildren = new Set<long>();

        public RegExpModel()
        {
            _ItemsModel = new RegValuesFromExpModel();
        }

        public override void Initialize()
        {
            FillKeysWithChildren();
        }

        public void FillKeysWithChildren()
        {
            // Database errors are shown to the user; keys are then left without expanders.
            try
            {
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    using (Sql<RegistryKeyTbl> sql = new Sql<RegistryKeyTbl>(db))
                    {
                        // Distinct parent uids mean each key with at least one subkey is listed
                        // once.
                        sql.AddFieldKeyword(RegistryKeyTbl.ParentKey_LTH, SqlInst.Keyword.DISTINCT);
                        foreach (DataRow row in sql.ExecuteRows().Rows)
                        {
                            long parentKeyUid = SdConvert.ChangeType<long>(row[0]);
                            KeysWithChildren.Add(parentKeyUid);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ReportToUser();
            }
        }

        public RegExpModel(ViewTreeItem viewerTreeItem) : this()
        {
            ViewerTreeItem = viewerTreeItem;
        }

        /// <summary>
        /// Fill the registry tree with the initial list of root keys
        /// </summary>
        public override void GetTreeRoots(ObservableCollection<object> selectedFilters = null)
        {
            ExpTreeRootItem root = new ExpTreeRootItem("Computer");
            root.IsExpanded = true;

            List<ExpTreeItem> items = new List<ExpTreeItem>();
            
            using (Db db = App.Current.Sdb.OpenDb())
            {
                foreach (StRegKey key in StRegKey.LookupRootKeys(db))
                {
                    // The expander flag is looked up with the key's LinkUID, the same uid FillNode
                    // later uses to fetch the key's subkeys.
                    items.Add(new ExpTreeItem(new RegKeyValueModel(key), root, KeysWithChildren.Contains(key.LinkUID), false));
                }

                items.Sort();
                foreach (ExpTreeItem node in items)
                {
                    root.Items.Add(node);
                }
                UpdateTreeFilterCounts(db);
            }

            SetRoot(root);
        }

        /// <summary>
        /// Update the tree with children of "node"
        /// </summary>
        /// <param name="node"></param>
        internal override void FillNode(ExpTreeItem node)
        {
            if (node.IsLoadOnDemand)
            {
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    // Subkeys are fetched by the node's link uid, and KeysWithChildren decides
                    // which of them get expanders.
                    node.Fill(StRegKey.LookupSubkeys(db, node.ItemLinkUid, false), KeysWithChildren);
                }
                node.IsExpanded = true;
            }
        }


        private void UpdateTreeFilterCounts(Db db)
        {
        }

        private void UpdateGridFilterCounts(ExpTreeItem Parent)
        {
        }

        public override string GetDefaultPathFromViewTbl()
        {
            // If the view object is not a ViewRegKey, this throws. SetDefaultSelection catches
            // that and selects the first node instead.
            RegPath p = new RegPath((ViewerTreeItem.GetViewObject() as ViewRegKey).RegPath);
            return p.FullPath;
        }
    }
}
