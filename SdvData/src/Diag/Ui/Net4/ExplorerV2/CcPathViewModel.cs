/*
 * Shows a CcPath table row as a node in a lazily loaded tree and, when the node is selected, fills
 * a shared data grid with that path's CcValue rows. Child nodes come from CcPath rows whose
 * ParentId equals the parent's RowId, and the root level uses 0. When the store is decryptable,
 * names, paths and values are decrypted in memory before they are shown. Binary values are shown
 * as spaced lowercase hex. Each node takes the grid view model from its parent, so the caller must
 * set it on the roots before any node is selected.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.ObjectModel;
using Alvovio.Diag.Ui.Net4;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using Alvovio.Help;
using Alvovio.Help.Globals;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace Alvovio.Diag.Ui.Net4.ExplorerV2
{
    public class CcPathViewModel : TreeItemViewModel
    {
        private Tables.Sep.CcPath _ccPath;
        public CcPathViewModel(TreeItemViewModel parent, Alvovio.Diag.Tables.Sep.CcPath ccPath, bool hasChildren, bool isDecryptable) : base(parent, hasChildren, isDecryptable)
        {
            _ccPath = ccPath;
            // The IsDecrypted flag keeps a record that has already been decrypted from being
            // decrypted a second time.
            if (isDecryptable && !_ccPath.IsDecrypted)
            {
                _ccPath.Name = UserSdbEncryption.Decrypt(_ccPath.Name, UserSdb.Current.Sdb.UserSdbKey);
                _ccPath.Path = UserSdbEncryption.Decrypt(_ccPath.Path, UserSdb.Current.Sdb.UserSdbKey);
                _ccPath.IsDecrypted = true;
            }
            // Only a CcPathViewModel parent passes on its grid view model; roots start with null
            // until the caller assigns one.
            var parentViewModel = parent as CcPathViewModel;
            SdDataGridVm = parentViewModel?.SdDataGridVm;
        }
        public long RowId => _ccPath.RowId;
        public override string Name => _ccPath.Name;

        public override ImageSource ImageSource => ImageSourceLib.FolderImage(this);
        public SdDataGridVm SdDataGridVm { get; set; }

        protected override void OnIsSelected()
        {
            // Needs SdDataGridVm to be set, either inherited or assigned; each selection runs a
            // fresh query and replaces the grid data.
            SdDataGridVm.Data = CreateData();
        }

        private DataGridData CreateData()
        {
            // The three columns are bound to the Name, Type and Str fields of CcValue, and each is
            // paired with a title key.
            List<SdDataGridHeader> headers = new List<SdDataGridHeader>
            {
                new SdDataGridHeader(Tables.Sep.CcValueTbl.Name.ToString(), "Name_LT"),
                new SdDataGridHeader(Tables.Sep.CcValueTbl.Type.ToString(), "Type_LT"),
                new SdDataGridHeader(Tables.Sep.CcValueTbl.Str.ToString(), "Value_LT")
            };
            using (Db db = UserSdb.Current.OpenDb())
            {
                // A null _ccPath matches CcPathId 0.
                SqlWhere where = new SqlWhere().And(Tables.Sep.CcValueTbl.CcPathId, SqlWhere.Operator.Equals, (_ccPath?.RowId ?? 0));
                ICollection<Tables.Sep.CcValue> list = Tables.Sep.CcValue.LookupList(db, where);
                foreach (Tables.Sep.CcValue v in list)
                {
                    // An exception from decryption or base64 decoding is swallowed, and the row
                    // keeps whatever values it had reached; the loop then moves on to the next
                    // row.
                    try
                    {
                        // Decryption changes the fetched objects in place, so the grid shows the
                        // plaintext.
                        if (IsDecryptable)
                        {
                            v.Name = UserSdbEncryption.Decrypt(v.Name, UserSdb.Current.Sdb.UserSdbKey);
                            v.Str = UserSdbEncryption.Decrypt(v.Str, UserSdb.Current.Sdb.UserSdbKey);
                            v.IsDecrypted = true;
                        }
                        // Only a Type of exactly "Binary" is reformatted; every other row keeps
                        // its text as it is.
                        if (v.Type != "Binary")
                        {
                            continue;
                        }

                        byte[] bin = Convert.FromBase64String(v.Str); //when type is binary, 'v.Str' holds the bytes. 
                        // Example: Str "AQL/" decodes to the bytes 01 02 FF, BitConverter gives
                        // "01-02-FF", and the cell shows "01 02 ff".
                        v.Str = BitConverter.ToString(bin).Replace("-", " ").ToLowerInvariant();
                    }
                    catch
                    {
                    }
                }

                DataGridData dataGridData = new DataGridData(headers, list);
                // The grid starts out sorted by Name in ascending order.
                dataGridData.SortDescriptions = new Collection<SortDescription>
                {
                    new SortDescription(Tables.Sep.CcValueTbl.Name.ToString(), ListSortDirection.Ascending)
                };
                return dataGridData;
            }
        }

        protected override void LoadChildren()
        {
            // The IsExpanded setter calls this once, after it has cleared the placeholder child.
            foreach (CcPathViewModel cc in GetChildren(this, IsDecryptable))
            {
                Children.Add(cc);
            }
        }

        public static List<CcPathViewModel> GetChildren(CcPathViewModel parent, bool isDecryptable)
        {
            var children = new List<CcPathViewModel>();
            using (Db db = UserSdb.Current.OpenDb())
            {
                // A null parent gives ParentId 0, which selects the root rows.
                SqlWhere where = new SqlWhere().And(Tables.Sep.CcPathTbl.ParentId, SqlWhere.Operator.Equals, (parent?.RowId ?? 0));
                IEnumerable<Tables.Sep.CcPath> cpList = Tables.Sep.CcPath.LookupList(db, where);
                foreach (Tables.Sep.CcPath cp in cpList)
                {
                    // HasChildren runs one more query per child on the same open Db to decide
                    // whether to add the expander placeholder.
                    children.Add(new CcPathViewModel(parent, cp, HasChildren(db, cp.RowId), isDecryptable));
                }
            }
            // Sorted by the names shown, which are the decrypted ones.
            return children.OrderBy(c => c.Name).ToList();
        }

        /// <summary>
        /// Returns true when at least one CcPath row has the given id as its ParentId.
        /// </summary>
        private static bool HasChildren(Db db, long parentId)
        {
            using (Sql<Tables.Sep.CcPathTbl> sql = new Sql<Tables.Sep.CcPathTbl>(db))
            {
                sql.Where.And(Tables.Sep.CcPathTbl.ParentId, SqlWhere.Operator.Equals, parentId);
                return sql.IsRowsReturned;
            }
        }
    }
}
