/*
 * Builds a set of file items, keyed by file UID, from a deserialized view object. If that object
 * is a ViewBinaryFileList, it queries the groups table for the distinct UIDs of file-type items in
 * the listed groups, and wraps each looked-up file. Any other object, null included, fills the set
 * from every collected text file that has a file entry. GetItem and Items both read the same
 * dictionary. Nothing here clears it, so a repeated parse adds to or overwrites earlier entries.
 */
using System.Collections.Generic;

using Alvovio.Help.DC;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

using FileInfo = Alvovio.Diag.Os.FileInfo;

namespace Alvovio.Diag.Ui.Net4
{
    public class BinaryFileModel : FileDirListModel
    {
        /// <summary>
        /// One entry per file UID; only files are stored, never directories.
        /// </summary>
        private Dictionary<long, FileDirItemModel> _files = new Dictionary<long, FileDirItemModel>();

        public override FileDirItemModel GetItem(long uid, bool is_directory)
        {
            FileDirItemModel retItem;
            // A directory request always yields null, even when a file has the same UID. For
            // example, GetItem(5, true) returns null, while GetItem(5, false) returns the item if
            // UID 5 was loaded.
            return (!is_directory && _files.TryGetValue(uid, out retItem)) ? retItem : null;
        }

        public override ICollection<FileDirItemModel> Items
        {
            get
            {
                // Returns the dictionary's live value collection, so later fills show through it;
                // the order is not defined.
                return _files.Values;
            }
        }

        public override void ParseObjectFromXml(object objectFromXml)
        {
            // The "as" cast gives null for null or any other type, and both cases go to the
            // collected-text-file branch.
            var viewBinaryList = objectFromXml as ViewBinaryFileList;
            if (viewBinaryList != null)
            {
                FillFrombinaryFileList(viewBinaryList);
                return;
            }
            else
            {
                using (var db = App.Current.Sdb.OpenDb())
                {
                    foreach (var item in CollectedTextFileInfo.LookupAll(db))
                    {
                        // Entries without a file entry are skipped.
                        if (item.FileEntry != null)
                            _files[item.FileEntry.UID] = new FileDirItemModel(item.FileEntry);
                    }
                }
            }
        }

        private void FillFrombinaryFileList(ViewBinaryFileList list)
        {
            using (var db = App.Current.Sdb.OpenDb())
            {
                using (var sql = new Sql(db, SdGroupsTbl.ToString()))
                {
                    // Selects the distinct item UIDs where the type is File and the group is in
                    // list.Groups. A file in two selected groups therefore yields one row.
                    sql.AddFieldKeyword(SdGroupsTbl.ItemUID_LTH, SqlInst.Keyword.DISTINCT);
                    sql.Where.And(SdGroupsTbl.TypeI_LTHD, SqlWhere.Operator.Equals, SdGroupsTbl.ItemType.File);
                    sql.Where.And(SdGroupsTbl.Group_LTH, SqlWhere.Operator.In, list.Groups);

                    var table = sql.ExecuteRows();
                    // A null or empty result leaves the dictionary as it was.
                    if (table != null && table.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow row in table.Rows)
                        {
                            // The first column is parsed through its string form; a non-numeric
                            // value makes long.Parse throw out of this method.
                            var uid = long.Parse(row[0].ToString());
                            var item = FileInfo.Lookup(db, uid);
                            // A UID already present, as on a second fill, is replaced.
                            _files[uid] = new FileDirItemModel(item);
                        }
                    }
                }
            }
        }
    }
}
