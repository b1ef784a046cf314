using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;
using Alvovio.Diag.Ui;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// TreeItem in the Explorer tree for either Files or Registry.
    /// </summary>
    public class ExpTreeItem : TreeViewItem, IComparable<ExpTreeItem>
    {
        #region Static Fields
        static List<BitmapImage> type_images = new List<BitmapImage>();
        static BitmapImage FolderOpenImage;
        #endregion

        #region Static Constructor
        static ExpTreeItem()
        {
            // Fill list of images for each FileType
            foreach (string name in typeof(FileDirListModel.FileType).GetEnumNames())
            {
                type_images.Add(new BitmapImage(new Uri("pack://application:,,,/SdvData;component/Images/" + name + ".png")));
            }

            // Images for what to show when expanded for file and dir
            FolderOpenImage   = new BitmapImage(new Uri("pack://application:,,,/SdvData;component/Images/FolderOpen16.png"));
        }
        #endregion

        #region Properties

        /// <summary>
        /// Name of this instance (either file or reg-key name)
        /// </summary>
        public virtual string Name
        {
            get { return this.ShowFullPath ? this._item.FullPath : this._item.ItemName; }
        }
        /// <summary>
        /// Path of this instance (either file or reg-key full path)
        /// </summary>
        public virtual string Path
        {
            get { return this._item.FullPath; }
        }
        /// <summary>
        /// Date modified of this instance (either file or reg-key)
        /// </summary>
        public virtual DateTime ModifiedDate
        {
            get { return this._item.TimeModified; }
        }
        /// <summary>
        /// UID of this instance
        /// </summary>
        public virtual long ItemUid
        {
            get { return (this._item == null ? 0 : this._item.UID); }
        }
        /// <summary>
        /// If this instance is a regkey and it is a link, this is the UID
        /// of the target location, otherwise this is the same as ItemUid
        /// </summary>
        public virtual long ItemLinkUid
        {
            get { return ((this._item as RegKeyValueModel != null) ? (this._item as RegKeyValueModel).LinkUID : this.ItemUid); }
        }
        /// <summary>
        /// Parent ExpTreeItem
        /// </summary>
        public ExpTreeItem Parent { get; private set; }
        /// <summary>
        /// Is ChildItems Fill is Deffered.
        /// </summary>
        public bool IsLoadOnDemand { get; private set; }
        /// <summary>
        /// Show full path or just last part
        /// </summary>
        public bool ShowFullPath { get; set; }

        /// <summary>
        /// This instance's RegKey - if it is one, else null
        /// </summary>
        internal StRegKey ItemAsKey { get { return (this._item as RegKeyValueModel == null) ? null   : (this._item as RegKeyValueModel).AsKey; } }
        /// <summary>
        /// This instance's ArchiveItemModel - if it is one, else null
        /// </summary>
        internal ArchiveItemModel ItemAsArchiveitem { get { return (this._item as ArchiveItemModel); } }
        /// <summary>
        /// This instance's DeviceItemModel - if it is one, else null
        /// </summary>
        internal DeviceItemModel ItemAsDeviceItem { get { return (this._item as DeviceItemModel); } }
        #endregion

        #region IComparable Implementation
        /// <summary>
        /// Compare this instance with another instance.
        /// </summary>
        /// <param name="that">Other instance</param>
        /// <returns>Integer indicating the comparison</returns>
        public int CompareTo(ExpTreeItem that)
        {
            return this.Name.CompareTo(that.Name); // compare by name
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Protected constructor - to be used by structure class.
        /// </summary>
        protected ExpTreeItem()
        {
            this.IsLoadOnDemand = false;
            this.Header = new ExpTreeItemHeader(this);

            this.Expanded  += this.ExpTreeItem_Expanded;
            this.Collapsed += this.ExpTreeItem_Collapsed;
        }
        /// <summary>
        /// Item Collapsed event handler
        /// </summary>
        private void ExpTreeItem_Collapsed(object sender, RoutedEventArgs e)
        {
            ((ExpTreeItemHeader)this.Header).OnPropertyChanged("ImageSource");
        }
        /// <summary>
        /// Item Expanded event handler
        /// </summary>
        private void ExpTreeItem_Expanded(object sender, RoutedEventArgs e)
        {
            ((ExpTreeItemHeader)this.Header).OnPropertyChanged("ImageSource");
        }
        /// <summary>
        /// Create and populate an instance of ExpTreeItem.
        /// </summary>
        /// <param name="item">Associated file or reg-key</param>
        /// <param name="parent">Parent of the new instance, null if root item</param>
        /// <param name="load_on_demand">True if child items are to be filled when needed</param>
        /// <param name="show_fullpath">Show the Fullpath as Name</param>
        public ExpTreeItem(FileRegItemModel item, ExpTreeItem parent = null, bool load_on_demand = false, bool show_fullpath = false) : this()
        {
            this._item           = item;
            this.IsLoadOnDemand  = load_on_demand;
            this.Parent          = parent;
            this.ShowFullPath    = show_fullpath;

            this.SetImages();

            if (this._item.IsLink)
            {
                this.FontStyle = FontStyles.Italic;

                RegKeyValueModel key = this._item as RegKeyValueModel;

                if (key != null)
                {
                    StRegKey skey = key.AsKey;

                    if (skey != null) this.ToolTip = RegPath.FromNtSyntax(skey.Symlink);
                }
            }
            else
            {
                this.FontStyle = FontStyles.Normal;
                this.ToolTip = "";
                this.ToolTipOpening += delegate(object source, ToolTipEventArgs evt)
                {
                    evt.Handled = true;
                };
            }

            // some dummy fill to show the expansion icon
            // only needed when ChildItems are to be filled later.
            if (load_on_demand)
            {
                this.Items.Add(new ExpTreeDummyItem());
            }
        }
        /// <summary>
        /// Clear and fill ourself - Subdirectory version
        /// </summary>
        /// <param name="dirs">Directories to fill</param>
        /// <param name="dirs_with_children">Directory list with sub-directories</param>
        public void Fill(ICollection<IDirectoryInfo> dirs, Set<long> dirs_with_children)
        {
            this.Items.Clear(); // clear items first

            this.IsLoadOnDemand = false; // disable load on demand (since we're loading right now)

            var item_list = new List<ExpTreeItem>();

            // add directories:
            foreach (IDirectoryInfo dir in dirs)
            {
                bool has_children = dirs_with_children.Contains(dir.UID);

                item_list.Add(new ExpTreeItem(new FileDirItemModel(dir), this, has_children));
            }

            item_list.Sort(); // sort the item list

            // add all from sorted list:
            foreach (ExpTreeItem item in item_list)
            {
                this.Items.Add(item);
            }
        }
        /// <summary>
        /// Clear and fill ourself - RegKey version
        /// </summary>
        /// <param name="keys">Registry keys to fill</param>
        /// <param name="keys_with_children">Registry key list with sub-keys</param>
        public void Fill(ICollection<StRegKey> keys, Set<long> keys_with_children)
        {
            this.Items.Clear(); // clear items first

            this.IsLoadOnDemand = false; // disable load on demand (since we're loading right now)

            var item_list = new List<ExpTreeItem>(); // create a temporary list to add and sort items

            // add registry keys:
            foreach (StRegKey key in keys)
            {
                bool has_children = keys_with_children.Contains(key.LinkUID);

                item_list.Add(new ExpTreeItem(new RegKeyValueModel(key), this, has_children));
            }

            item_list.Sort(); // sort the item list

            // add all from sorted list:
            foreach (ExpTreeItem item in item_list)
            {
                this.Items.Add(item);
            }
        }
        /// <summary>
        /// Find the sub-item with the specified name
        /// </summary>
        /// <param name="name">Name to look for</param>
        /// <returns>Requested instance if found, else null</returns>
        public ExpTreeItem FindChild(string name)
        {
            foreach (ExpTreeItem instance in this.Items.OfType<ExpTreeItem>())
            {
                if (instance.Name == name) return instance;
            }

            return null;
        }
        private void SetImages()
        {
            int item_type = this._item.GetItemType();

            if ((item_type >= 0) && (item_type < type_images.Count))
            {
                this._ImageClosed = type_images[item_type];

                if (item_type < (int)FileDirListModel.FileType.MissingDirectory)
                {
                    this._ImageOpen = FolderOpenImage;
                }
                else
                {
                    this._ImageOpen = this._ImageClosed;
                }
            }
            else
            {
                this._ImageClosed = type_images[0];
                this._ImageOpen = FolderOpenImage;
            }
        }
        #endregion

        #region Permissions implementation
        /// <summary>
        /// does _item have permissions list?
        /// </summary>
        public bool HasPermissions { 
            get { return this._item != null && this._item.HasPermissions; } 
        }
        /// <summary>
        /// Gets all permission combined as a string
        /// </summary>
        /// <returns>Permission string</returns>
        public string GetPermissions()
        {
            if (this._item == null) return "";
            return this._item.GetPermissions();
        }
        /// <summary>
        /// Get the directory permissions
        /// </summary>
        /// <param name="out_permissions">Permission list to fill</param>
        public void GetPermissions(System.Collections.ObjectModel.ObservableCollection<string> out_permissions)
        {
            if (this._item == null)
            {
                out_permissions.Clear();
            }
            else
            {
                this._item.GetPermissions(out_permissions);
            }
        }
        #endregion

        #region Fields
        FileRegItemModel _item;
        internal BitmapImage _ImageOpen;
        internal BitmapImage _ImageClosed;
        #endregion
    }

    public class ExpTreeRootItem : ExpTreeItem
    {

        public ExpTreeRootItem(string name)
            : base()
        {
            this._ImageOpen = new BitmapImage(new Uri("pack://application:,,,/SdvData;component/Images/Computer.png"));
            this._ImageClosed = this._ImageOpen;
            this._name = name;
        }

        public override string Name { get { return this._name; } }

        public override string Path { get { return ""; } }

        public override DateTime ModifiedDate { get { return DateTime.MinValue; } }

        String _name;
    }
}
