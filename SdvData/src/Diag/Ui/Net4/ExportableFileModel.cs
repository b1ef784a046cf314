/*
 * Holds file items, keyed by UID, for files whose contents were collected, filled by Initialize
 * from one database query. GetItem and Items read the same dictionary, and directory requests
 * always get null.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Help.DC;
namespace Alvovio.Diag.Ui.Net4
{
    public class ExportableFileModel : FileDirListModel
    {
        private Dictionary<long, FileDirItemModel> _ExportableFiles = new Dictionary<long, FileDirItemModel>();

        public override FileDirItemModel GetItem(long uid, bool is_directory)
        {
            FileDirItemModel retItem;
            return (!is_directory && _ExportableFiles.TryGetValue(uid, out retItem)) ? retItem : null;
        }

        public override ICollection<FileDirItemModel> Items
        {
            get
            {
                return _ExportableFiles.Values;
            }
        }

        public override void Initialize()
        {
            using (var db = App.Current.Sdb.OpenDb())
            {
                foreach (var item in Diag.Os.FileInfo.LookupAllWithCollectedContents(db))
                {
                    // Indexer assignment replaces an existing UID, so calling Initialize twice
                    // does not create duplicate entries.
                    _ExportableFiles[item.UID] = new FileDirItemModel(item);
                }
            }
        }
    }
}
