/*
 * Presents one registry entry to the grid: either a key, or a value together with the key that
 * holds it, chosen by whether _value is null. The Columns enum declares the grid columns, and
 * GetValue maps a column index to a cell by switching on the key or the value cases, with DBNull
 * for any column the entry lacks. UID, ItemName, FullPath and TimeModified follow the same
 * key-or-value split, and GetPermissions reads a key's security descriptor from the database.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Ui.Net4
{
    public class RegKeyValueModel : FileRegItemModel
    {
        /// <summary>
        /// The entry itself in key mode, or the parent of the value in value mode.
        /// </summary>
        private StRegKey _key;
        /// <summary>
        /// Null in key mode; when it is set, the model describes this value and most members answer
        /// for it instead of the key.
        /// </summary>
        private StRegValue _value;

        /// <summary>
        /// Member values are the column indices GetValue receives: UID is 0, Icon 1, and each later
        /// member counts on by one, so Name is 2 and IsValidLink 15. The attributes give each
        /// column's type and how it is shown.
        /// </summary>
        public enum Columns
        {
            [GridColumn(typeof(long), GridColumnType.Internal)] UID = 0,
            [GridColumn(typeof(int), GridColumnType.Icon)] Icon = 1,
            [GridColumn(typeof(SortingString<string>), GridColumnType.Visible)] Name,
            [GridColumn(typeof(string), GridColumnType.Permissions)] Permissions,
            [GridColumn(GridColumnType.HiddenInExplorer)] ParentKey,
            [GridColumn(typeof(DateTime), GridColumnType.Visible)] TimeModified,
            Type,
            Value,
            [GridColumn(GridColumnType.Hidden)] ExpandedValue,
            [GridColumn(typeof(bool), GridColumnType.Hidden)] Exists,
            Error,
            [GridColumn(GridColumnType.Hidden)] Symlink,
            [GridColumn(typeof(bool), GridColumnType.Hidden)] AllSubkeysCollected,
            [GridColumn(typeof(bool), GridColumnType.Hidden)] AllValuesCollected,
            [GridColumn(typeof(bool), GridColumnType.Internal)] HasPermissions,
            [GridColumn(typeof(bool), GridColumnType.Internal)] IsValidLink
        }


        /// <summary>
        /// Values always get the value icon; a key gets KeyError if it does not exist,
        /// KeyNoPermissions if it exists without permissions, and the plain key icon otherwise.
        /// </summary>
        public override int GetItemType()
        {
            if (_value != null)
                return (int)RegistryIconHelper.RegItemTypes.Value;
            else
            {
                if (_key.Exists)
                {
                    //  Key exists
                    if (!_key.HasPermissions)
                    {
                        //  No Permissions
                        return (int)RegistryIconHelper.RegItemTypes.KeyNoPermissions;
                    }
                }
                else
                {
                    //  Key does not exist
                    return (int)RegistryIconHelper.RegItemTypes.KeyError;
                }
            }

            return (int)RegistryIconHelper.RegItemTypes.Key;
        }

        public override bool HasPermissions
        {
            get { return _key != null && _key.HasPermissions; }
        }

        /// <summary>
        /// Only keys can be links: a key is one when its UID differs from its LinkUID.
        /// </summary>
        public override bool IsLink
        {
            get { return _value == null && _key.UID != _key.LinkUID; }
        }

        public override long UID
        {
            get
            {
                if (_value != null) return _value.UID;
                return _key.UID;
            }
        }

        /// <summary>
        /// For a value this is the value's own UID, so a value never reports a separate link
        /// target.
        /// </summary>
        public long LinkUID
        {
            get
            {
                if (_value != null) return _value.UID;
                return _key.LinkUID;
            }
        }

        /// <summary>
        /// Null for values, so callers can use it to test for key mode.
        /// </summary>
        public StRegKey AsKey
        {
            get
            {
                return _value == null ? _key : null;
            }
        }


        public override Type AvailableColumnsEnum
        {
            get { return typeof(Columns); }
        }

        public RegKeyValueModel(StRegKey info)
        {
            _key = info;
        }

        public RegKeyValueModel(StRegKey parent, StRegValue info)
        {
            _key = parent;
            _value = info;
        }

        /// <summary>
        /// Values have no modification time here and report DateTime.MinValue.
        /// </summary>
        public override DateTime TimeModified
        {
            get
            {
                if (_value != null) return DateTime.MinValue;
                return _key.LastModifiedTime;
            }
        }
        /// <summary>
        /// Keys are handled by GetKeyValue and values by GetValueValue; both return DBNull.Value
        /// for a column they have no case for.
        /// </summary>
        public override object GetValue(int index, Db db = null)
        {
            if (_value == null)
            {
                return GetKeyValue(index);
            }
            return GetValueValue(index);
        }

        /// <summary>
        /// Error codes are shown as translated Windows error text. Text columns never return null:
        /// a missing name, symlink or parent becomes an empty string.
        /// </summary>
        private object GetKeyValue(int index)
        {
            switch((Columns)index)
            {
                case Columns.AllSubkeysCollected:
                    return _key.AllSubkeysCollected;
                case Columns.AllValuesCollected:
                    return _key.AllValuesCollected;
                case Columns.Error:
                    return ((WinError)_key.Error).TranslateForDisplay();
                case Columns.Exists:
                    return _key.Exists;
                case Columns.ExpandedValue:
                    return "";
                case Columns.HasPermissions:
                    return _key.HasPermissions;
                case Columns.Icon:
                    return GetItemType();
                case Columns.IsValidLink:
                    return _key.IsValidLink();
                case Columns.Name:
                {
                    string name = _key.Name ?? "";
                    // The first argument puts k before a key's name, and GetValueValue puts v
                    // before a value's name, so a key and a value both named Run carry different
                    // sort text, kRun and vRun.
                    return new SortingString<string>("k" + name, name);
                }
                case Columns.ParentKey:
                    // The parent is the directory part of the key's full path; if GetDirectory
                    // returns null, an empty string is used.
                    return LongPath.GetDirectory(_key.Path.FullPath) ?? "";
                case Columns.Permissions:
                    return GetPermissions();
                case Columns.Symlink:
                    return _key.Symlink ?? "";
                case Columns.TimeModified:
                    return _key.LastModifiedTime;
                case Columns.Type:
                    return "Key";
                case Columns.UID:
                    return _key.UID;
                case Columns.Value:
                    return "";
            }
            return DBNull.Value;
        }

        /// <summary>
        /// Value mode has no cases for TimeModified, AllSubkeysCollected, AllValuesCollected or
        /// IsValidLink, so those cells are DBNull.Value; HasPermissions is always false, and
        /// Permissions and Symlink are empty.
        /// </summary>
        private object GetValueValue(int index)
        {
            switch ((Columns) index)
            {
                case Columns.Error:
                    return ((WinError)_value.Error).TranslateForDisplay();

                case Columns.Exists:
                    return _value.IsPresent();

                case Columns.ExpandedValue:
                    return _value.ExpandedValue ?? "";

                case Columns.HasPermissions:
                    return false;

                case Columns.Icon:
                    return GetItemType();

                case Columns.Name:
                {
                    string name = _value.Name ?? "";
                    return new SortingString<string>("v" + name, name);
                }

                case Columns.ParentKey:
                    // A value's parent is the key that holds it, so the key's full path is used
                    // rather than its directory.
                    return _key.Path.FullPath ?? "";

                case Columns.Permissions:
                    return "";

                case Columns.Symlink:
                    return "";

                case Columns.Type:
                    return _value.TypeName ?? "";

                case Columns.UID:
                    return _value.UID;

                case Columns.Value:
                    return _value.Value ?? "";
            }

            return DBNull.Value;
        }

        /// <summary>
        /// Only keys can be expanded into children; values have none.
        /// </summary>
        public override bool IsDescendable
        {
            get
            {
                return _value == null;
            }
        }

        public override bool IsViewableFile
        {
            get
            {
                return false;
            }
        }

        public override bool IsExportable
        {
            get
            {
                return false;
            }
        }

        public override string ItemName
        {
            get
            {
                if (_value != null) return _value.Name;
                return _key.Name;
            }
        }

        public override string FullPath
        {
            get
            {
                // A value's path is its key's path joined with the value name.
                if (_value != null)
                    return LongPath.Combine(_key.Path.FullPath, _value.Name);
                return _key.Path.FullPath;
            }
        }

        /// <summary>
        /// Adds each permission string from the key's security descriptor without clearing the
        /// collection first. Nothing is added for values or for keys without permissions. The
        /// descriptor is looked up by the key's UID in a database opened for this call, and any
        /// exception is swallowed, so a failure keeps only the strings added before it.
        /// </summary>
        public override void GetPermissions(ICollection<string> out_permissions)
        {
            if (_value == null && _key.HasPermissions)
            {
                try
                {
                    using (var db = App.Current.Sdb.OpenDb())
                    {
                        SecurityDescriptor sd = RegKeySecurityDescriptor.Lookup(db, _key.UID);
                        if (sd != null)
                        {
                            foreach (var d in sd.GetPermissions())
                            {
                                out_permissions.Add(d);
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }
    }
}
