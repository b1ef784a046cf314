/*
 * Supplies the file-and-directory variant of the list model. It names the column enum and the
 * default sort column, builds the icon list from the FileType names, and maps a table or grid row
 * back to an item. Rows carry a unique id in column 0 and a FileType value in column 1.
 * IsExpandable turns that type into the directory flag that is passed to the abstract lookup.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net4
{
    public abstract class FileDirListModel : FileRegListModel<FileDirItemModel>
    {
        /// <summary>
        /// Values run without gaps from 0 to 28. Each kind has an even plain value followed by its
        /// odd _With_Permissions variant, and Computer stands alone at the end. Both the icon order
        /// and IsExpandable depend on these numbers.
        /// </summary>
        public enum FileType
        {
            Directory = 0,
            Directory_With_Permissions = 1,

            MissingDirectory = 2,
            MissingDirectory_With_Permissions = 3,

            File = 4,
            File_With_Permissions = 5,

            BinaryFile = 6,
            BinaryFile_With_Permissions = 7,

            TextFile = 8,
            TextFile_With_Permissions = 9,

            XmlFile = 10,
            XmlFile_With_Permissions = 11,

            HtmlFile = 12,
            HtmlFile_With_Permissions = 13,

            ExeFile = 14,
            ExeFile_With_Permissions = 15,
            
            UnknownDrive = 16,
            UnknownDrive_With_Permissions = 17,

            RemovableDrive = 18,
            RemovableDrive_With_Permissions = 19,

            HardDrive = 20,
            HardDrive_With_Permissions = 21,

            NetworkDrive = 22,
            NetworkDrive_With_Permissions = 23,

            CDRomDrive = 24,
            CDRomDrive_With_Permissions = 25,

            NetworkShare = 26,
            NetworkShare_With_Permissions = 27,

            Computer = 28,
        }

        public override Type AvailableColumnsEnum
        {
            get { return typeof(FileDirItemModel.Columns); }
        }
        public override int DefaultSortColumnIndex
        {
            get { return (int)FileDirItemModel.Columns.Filename; }
        }
        /// <summary>
        /// GetEnumNames returns the names sorted by value, and the values have no gaps. So the icon
        /// at IconList position i is the one for FileType i; for example, position 20 holds
        /// HardDrive.
        /// </summary>
        protected override ICollection<string> IconResourceNames
        {
            get { return typeof(FileType).GetEnumNames(); }
        }

        /// <summary>
        /// Resolves an item from the id stored in the row's first column. is_directory tells the
        /// implementation which kind of item to look for.
        /// </summary>
        public abstract FileDirItemModel GetItem(long uid, bool is_directory);

        /// <summary>
        /// Any failure yields null instead of an exception, so callers must allow a null item.
        /// Failures include a null cell or a cell not boxed as exactly long or int.
        /// </summary>
        public override FileRegItemModel GetItem(DataRow row)
        {
            try
            {
                long UniqueId = (long)row[0];
                int FileTypeInt = (int)row[1];
                bool IsDirectory = ((FileType)FileTypeInt).IsExpandable();

                return GetItem(UniqueId, IsDirectory);
            }
            catch { return null; }
        }

        /// <summary>
        /// Uses the same mapping as the DataRow overload, reading the grid row's cells at the same
        /// positions.
        /// </summary>
        public override FileRegItemModel GetItem(GridControlRow row)
        {
            try
            {
                long UniqueId = (long)row[0];
                int FileTypeInt = (int)row[1];
                bool IsDirectory = ((FileType)FileTypeInt).IsExpandable();

                return GetItem(UniqueId, IsDirectory);
            }
            catch { return null; }
        }

        public override bool CanExportFiles
        {
            get { return true; }
        }
    };

    public static class ExtensionMethods
    {
        /// <summary>
        /// True for types below File, which are directories and missing directories (0 to 3). Also
        /// true for drives, shares and Computer (16 and up). Every file type from 4 to 15 is false.
        /// Example: TextFile is 8, so false; NetworkShare is 26, so true.
        /// </summary>
        public static bool IsExpandable(this FileDirListModel.FileType type)
        {
            return (int)type < (int)FileDirListModel.FileType.File ||
                    (int)type >= (int)FileDirListModel.FileType.UnknownDrive;
        }
    }
}
