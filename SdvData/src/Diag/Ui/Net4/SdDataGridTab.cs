/*
 * Tab view that builds an SdDataGridView and hands it data read from the tab's stored view object.
 * An item displayed by the var-class grid takes its rows from a named property of a database
 * object, decrypting the object first when it supports encryption and access is granted. Any
 * failure ends as null data rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net4
{
    public class SdDataGridTab : SdvTabView
    {
        SdDataGridViewVm _gridViewVm;

        public SdDataGridTab(ViewTreeItem item)
            : base(item)
        { }

        protected override FrameworkElement OnCreateUI()
        {
            // _gridViewVm must be set before CreateData runs, since FromVarClass writes
            // EncryptedData through it.
            _gridViewVm = new SdDataGridView(this).ViewModel;

            _gridViewVm.Data = CreateData();

            return _gridViewVm.View;
        }

        private IDataGridData CreateData()
        {
            // An exact, case-sensitive match on this one name selects the var-class path.
            if (this.ViewTreeItem.DisplayedBy == "SdvData.VarClassGrid")
                return FromVarClass();
            else
                return FromSqlSelectSerialize();
        }
        
        private IDataGridData FromVarClass()
        {
            try
            {
                long view_id = this.ViewTreeItem.ViewRowId;

                using (var db = App.Current.Sdb.OpenDb())
                {
                    var sdview = SdView.Lookup(db, view_id);
                    // The cast throws if the stored object is of another type, and the catch below
                    // turns that into null.
                    ScVarClassGridView.Data info = (ScVarClassGridView.Data)sdview.GetObject(App.Current.ExecutionDir);

                    // A missing var-class object yields null data, and EncryptedData is then left
                    // as it was.
                    object vcobj = DbVarClass<object>.Lookup(db, App.Current.ExecutionDir, info.VarClassSource);
                    if (vcobj == null)
                        return null;


                    // Objects that do not implement IEncrypt are reported as not encrypted.
                    EncryptedData.StateType state = EncryptedData.StateType.NotEncrypted;
                    IEncrypt iencrypt = vcobj as IEncrypt;
                    if (iencrypt != null)
                    {
                        bool isDecryptionKeyValid = DecryptKeys.IsDecryptionKeyValid;
                        // Disabled takes precedence over the key check; e.g. a valid key with
                        // encryption disabled still gives IsDisabled and no decryption.
                        state = EncryptedData.IsDisabled ?
                            EncryptedData.StateType.IsDisabled :
                            isDecryptionKeyValid ?
                                EncryptedData.StateType.IsAccessible :
                                EncryptedData.StateType.IsNotAccessible;
                        if (state == EncryptedData.StateType.IsAccessible)
                            iencrypt.Decrypt(Help.Globals.UserSdb.Current.Sdb.UserSdbKey);
                    }
                    // Set before the property read, so the state is recorded even when later steps
                    // return null.
                    _gridViewVm.EncryptedData = new EncryptedData() { State = state };

                    // The property is found by name at run time; a missing name gives null data.
                    PropertyInfo pi = vcobj.GetType().GetProperty(info.DataProperty);
                    if (pi == null)
                        return null;

                    // A value that is not a sequence of reference objects also yields null; for
                    // instance a List<int> fails the as cast, because covariance does not apply to
                    // value types.
                    var data = pi.GetValue(vcobj, null) as IEnumerable<object>;
                    return data == null ? null : new DataGridData(info.Headers, data);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private IDataGridData FromSqlSelectSerialize()
        {
            try
            {
                long view_id = this.ViewTreeItem.ViewRowId;

                using (var db = App.Current.Sdb.OpenDb())
                {
                    var sdview = SdView.Lookup(db, view_id);
                    SqlSelectSerialize serialized = (SqlSelectSerialize)sdview.GetObject(App.Current.ExecutionDir);

                    serialized.GetSql(db);
                }
            }
            catch
            {
                return null;
            }
            return null;
        }
    }
}
