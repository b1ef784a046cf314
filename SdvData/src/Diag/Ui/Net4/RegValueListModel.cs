/*
 * Registry-value variant of the list model. It looks items up by the unique id in row column 0
 * alone, and uses the value column enum, a Name default sort and the FileType icon names.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Alvovio.Diag.Ui.Net4
{
    public abstract class RegValueListModel : FileRegListModel<RegValueModel>
    {
        public abstract RegValueModel GetItem(long uid);

        public override Type AvailableColumnsEnum
        {
            get { return typeof(RegValueModel.Columns); }
        }
        public override int DefaultSortColumnIndex
        {
            get { return (int)RegValueModel.Columns.Name; }
        }
        protected override ICollection<string> IconResourceNames
        {
            get { return typeof(FileDirListModel.FileType).GetEnumNames(); }
        }

        /// <summary>
        /// Unlike the key-and-value model, it reads no type column; a missing id, or one not boxed
        /// as long, gives null.
        /// </summary>
        public override FileRegItemModel GetItem(DataRow row)
        {
            try
            {
                long UniqueId = (long)row[0];
                return GetItem(UniqueId);
            }
            catch { return null; }
        }
    };
}
