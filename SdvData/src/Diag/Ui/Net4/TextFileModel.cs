/*
 * Lists collected text files by their file entries, keyed by UID. ParseObjectFromXml picks the
 * source: a ViewTextFileList limits the list to files in its groups, and any other object loads
 * every collected text file. Entries are added to the existing map without clearing it, and a UID
 * seen twice keeps the later model.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Ui.Net4
{
    class TextFileModel : FileDirListModel
    {
        private Dictionary<long, FileDirItemModel> _files = new Dictionary<long, FileDirItemModel>();

        public TextFileModel()
        {
        }

        public override FileDirItemModel GetItem(long uid, bool is_directory)
        {
            FileDirItemModel item;
            // Only files are held, so a request for a directory always returns null.
            if (!is_directory && _files.TryGetValue(uid, out item))
            {
                return item;
            }
            return null;
        }

        public override ICollection<FileDirItemModel> Items
        {
            // Returns the dictionary's live value collection rather than a copy, so entries added
            // by later loads appear through it.
            get { return _files.Values; }
        }

        public override void ParseObjectFromXml(object objectFromXml)
        {
            if (objectFromXml is ViewTextFileList)
            {
                FillFromTextFileList(objectFromXml as ViewTextFileList);
                return;
            }
            
            using (Db db = App.Current.Sdb.OpenDb())
            {
                foreach (CollectedTextFileInfo info in CollectedTextFileInfo.LookupAll(db))
                {
                    // As in the group path, entries without a file entry are skipped.
                    if (info.FileEntry != null)
                        _files[info.FileEntry.UID] = new FileDirItemModel(info.FileEntry);
                }
            }
        }

        // might be used for selected groups
        private void FillFromTextFileList(ViewTextFileList fileList)
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                foreach (CollectedTextFileInfo info in CollectedTextFileInfo.LookupAllInGroups(db, fileList.Groups))
                {
                    if (info.FileEntry != null)
                    {
                        long uid = info.FileEntry.UID;
                        _files[uid] = new FileDirItemModel(info.FileEntry);
                    }
                }
            }
        }
    }
}
