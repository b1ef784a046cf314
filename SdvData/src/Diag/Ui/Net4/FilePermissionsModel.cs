/*
 * Lists every folder and file that has security permissions. Initialize reads both kinds from the
 * database into two dictionaries keyed by UID. GetItem and Items then answer from those
 * dictionaries without touching the database, so they return nothing until Initialize has run.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.DC;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Ui.Net4 {
    /// <summary>
    /// User interface data model for all folders and files that have security permissions
    /// </summary>
    class FilePermissionsModel : FileDirListModel
    {
        /// <summary>
        /// Folders and files are kept in separate dictionaries, so a UID is matched only within its
        /// own kind.
        /// </summary>
        Dictionary<long, FileDirItemModel> _DirList = new Dictionary<long, FileDirItemModel>();
        Dictionary<long, FileDirItemModel> _FileList = new Dictionary<long, FileDirItemModel>();

        public FilePermissionsModel()
        {
        }
        /// <summary>
        /// Get file or folder bu UID by directory flag
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="is_directory"></param>
        /// <returns></returns>
        public override FileDirItemModel GetItem(long uid, bool is_directory)
        {
            FileDirItemModel item;

            if (is_directory)
            {
                if (_DirList.TryGetValue(uid, out item))
                    return item;
            }
            else
            {
                if (_FileList.TryGetValue(uid, out item))
                    return item;
            }

            return null;
        }

        public override ICollection<FileDirItemModel> Items
        {
            get
            {
                // A new list is built on each read, with all folders first and then all files.
                List<FileDirItemModel> list = new List<FileDirItemModel>(_DirList.Values);
                list.AddRange(_FileList.Values);
                return list;
            }
        }

        public override void Initialize()
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                foreach (IDirectoryInfo dir_info in DirectoryInfo.LookupAllWithPermissions(db))
                {
                    // A UID seen again overwrites the earlier model instead of throwing.
                    _DirList[dir_info.UID] = new FileDirItemModel(dir_info);
                }
                foreach (IFileInfo file_info in FileInfo.LookupAllWithPermissions(db))
                {
                    _FileList[file_info.UID] = new FileDirItemModel(file_info);
                }
            }
        }
    }
}
