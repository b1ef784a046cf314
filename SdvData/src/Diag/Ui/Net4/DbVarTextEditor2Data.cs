/*
 * Reads an editor's text from a database variable named by the tree item's stored view object; the
 * database is opened again on every get of Text, and nothing is cached.
 */
using System;
using System.Linq;

namespace Alvovio.Diag.Ui.Net4
{
    public class DbVarTextEditor2Data : TextEditor2Data
    {
        ViewTreeItem _viewTreeItem;

        public DbVarTextEditor2Data(ViewTreeItem viewTreeItem)
        {
            _viewTreeItem = viewTreeItem;
        }

        public override string Text
        {
            get 
            {
                try
                {
                    using (var db = Framework.App.Current.Sdb.OpenDb())
                    {
                        var sdview = Tables.SdView.Lookup(db, _viewTreeItem.ViewRowId);
                        var info = (Framework.DbVarInfo)sdview.GetObject(Framework.App.Current.ExecutionDir);
                        return Framework.DbVar.Get<string>(db, info.Name);
                    }
                }
                catch (Exception)
                {
                    // Any failure, such as a missing view row or a stored object that is not a
                    // DbVarInfo, yields null text instead of an exception.
                    return null;
                }
            }
        }
    }
}
