/*
 * Registry variant of the list model, where keys and values share the item type RegKeyValueModel,
 * its column enum and a Name default sort. It borrows the file FileType names for its icons. A row
 * holds its id in column 0 and its type in column 1, and IsExpandable on that type decides whether
 * the id is looked up as a key.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Alvovio.Diag.Ui.Net4
{
    public abstract class RegKeyValueListModel : FileRegListModel<RegKeyValueModel>
    {
        public override Type AvailableColumnsEnum
        {
            get { return typeof(RegKeyValueModel.Columns); }
        }
        public override int DefaultSortColumnIndex
        {
            get { return (int)RegKeyValueModel.Columns.Name; }
        }
        protected override ICollection<string> IconResourceNames
        {
            get { return typeof(FileDirListModel.FileType).GetEnumNames(); }
        }

        public abstract RegKeyValueModel GetItem(long uid, bool is_key);

        /// <summary>
        /// Any bad or missing cell yields null, as in the grid-row overload.
        /// </summary>
        public override FileRegItemModel GetItem(DataRow row)
        {
            try
            {
                long UniqueId = (long)row[0];
                int ItemTypeInt = (int)row[1];
                // Types below File, or from UnknownDrive upward, count as keys.
                bool IsKey = ((FileDirListModel.FileType)ItemTypeInt).IsExpandable();

                return GetItem(UniqueId, IsKey);
            }
            catch { return null; }
        }

        public override FileRegItemModel GetItem(GridControlRow row)
        {
            try
            {
                long UniqueId = (long)row[0];
                int ItemTypeInt = (int)row[1];
                bool IsKey = ((FileDirListModel.FileType)ItemTypeInt).IsExpandable();

                return GetItem(UniqueId, IsKey);
            }
            catch { return null; }
        }
    };
}
