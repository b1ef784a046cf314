/*
 * Supplies helper views for explorer tree items: a header that reads its name, icon and
 * permissions from the item it wraps, and an empty TreeViewItem subclass.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Ui.Net4
{
    #region Views

    public class ExpTreeItemHeader : NotifyPropertyChanged
    {
        private ExpTreeItem _Item;
        public ExpTreeItemHeader(ExpTreeItem item)
        {
            _Item = item;
        }


        public string Name { get { return _Item.Name; } }
        /// <summary>
        /// Shows the open icon while the item is expanded and the closed icon otherwise.
        /// </summary>
        public ImageSource ImageSource { get { return _Item.IsExpanded ? _Item._ImageOpen : _Item._ImageClosed; } }

        public bool HasPermissions { get { return _Item.HasPermissions; } }

        public string Permissions { get { return _Item.GetPermissions(); } }

        public ICommand CopyPermissionsCmd
        {
            get
            {
                // Each read creates a new command. It reads Permissions when it runs, so it copies
                // the item's current text.
                return new RelayCommand((o) =>
                {
                    SdClipboard.SetText(this.Permissions);
                });
            }
        }
        

    }

    public class ExpTreeDummyItem : System.Windows.Controls.TreeViewItem
    {
        public ExpTreeDummyItem()
        {
        }
    }
    #endregion
}
