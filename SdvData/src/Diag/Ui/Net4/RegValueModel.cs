/*
 * Presents a single registry value to the grid, with an optional parent key that only feeds the
 * ParentKey column and FullPath. GetValue maps a Columns index to a cell and returns DBNull.Value
 * for any index outside the enum.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Ui.Net4
{
    public class RegValueModel : FileRegItemModel
    {
        private StRegValue _item;
        private StRegKey _parent;

        /// <summary>
        /// UID is 0 and Icon 1, so Name is 2 and Error 8; these are the indices GetValue is called
        /// with.
        /// </summary>
        public enum Columns
        {
            [GridColumn(typeof(long), GridColumnType.Internal)] UID = 0,
            [GridColumn(typeof(int), GridColumnType.Icon)] Icon = 1,
            Name,
            [GridColumn(GridColumnType.HiddenInExplorer)] ParentKey,
            Type,
            Value,
            [GridColumn(GridColumnType.Hidden)] ExpandedValue,
            [GridColumn(typeof(bool), GridColumnType.Hidden)] Exists,
            Error
        }

        /// <summary>
        /// Every instance is a value, so the icon type never changes.
        /// </summary>
        public override int GetItemType()
        {
            return (int)RegistryIconHelper.RegItemTypes.Value;
        }

        public override long UID
        {
            get { return _item.UID; }
        }

        public override Type AvailableColumnsEnum
        {
            get { return typeof(Columns); }
        }

        /// <summary>
        /// No modification time is kept for values, so DateTime.MinValue is reported.
        /// </summary>
        public override DateTime TimeModified
        {
            get
            {
                return DateTime.MinValue;
            }
        }

        public RegValueModel(StRegKey parent_key, StRegValue info)
        {
            // The parent key may be null; the ParentKey column and FullPath then leave it out.
            _item = info;
            _parent = parent_key;
        }

        public override object GetValue(int index, Db db = null)
        {
            switch ((Columns)index)
            {
                case Columns.Error:
                    return ((WinError)_item.Error).TranslateForDisplay();

                case Columns.Exists:
                    return _item.IsPresent();

                // Unlike the other text columns, this is returned as it is and may be null.
                case Columns.ExpandedValue:
                    return _item.ExpandedValue;

                case Columns.Icon:
                    return GetItemType();

                case Columns.Name:
                    // A null or empty name is shown as (default), the label for a key's unnamed
                    // value; the check goes through ItemName, which returns the same name.
                    if (string.IsNullOrEmpty(ItemName))
                    {
                        return "(default)";
                    }
                    return _item.Name;

                case Columns.ParentKey:
                    if (_parent != null)
                    {
                        return _parent.Path.FullPath;
                    }
                    return "";

                case Columns.Type:
                    return _item.TypeName ?? "";

                case Columns.UID:
                    return _item.UID;

                case Columns.Value:
                    return _item.Value ?? "";
            }

            return DBNull.Value;
        }

        /// <summary>
        /// Values have no children to descend into.
        /// </summary>
        public override bool IsDescendable
        {
            get
            {
                return false;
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
                return _item.Name;
            }
        }

        public override string FullPath
        {
            get
            {
                // With no parent the name is joined to an empty string, and a null name becomes
                // empty too.
                return LongPath.Combine(_parent != null ? _parent.Path.FullPath : "", _item.Name ?? "");
            }
        }

        /// <summary>
        /// Values carry no permissions here, so nothing is added.
        /// </summary>
        public override void GetPermissions(ICollection<string> out_permissions)
        {
        }
    }
}
