using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help.DC;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;
using System.Windows.Controls.Primitives;
using Alvovio.Help;
using System.Collections.ObjectModel;

namespace Alvovio.Diag.Ui.Net4
{
    public partial class FileRegExp : UserControl, IStvUserControl
    {
        internal FileExpViewModel ViewModel { get { return DataContext as FileExpViewModel; } }
        public ViewSpecificMenuItems ViewSpecificMenuItems
        {
            get
            {
                return (this.explorer.Content as FileRegList).ViewSpecificMenuItems;
            }
        }
        public FileRegExp(SdvTabView view)
        {
            InitializeComponent();
            DataContext = new FileExpViewModel(this, view);
        }

        #region Props
        public FileRegList Items
        {
            get
            {
                return this.explorer.Content as FileRegList;
            }
        }
        #endregion
        /// <summary>
        /// Initialize the Control
        /// </summary>
        public FileRegExp Initialize(ExpModelBase displayItem)
        {
            this.ViewModel.Initialize(displayItem, Items, this.explorer);

            displayItem.ItemsModel.Initialize(this.explorer);
            
            Items.Initialize(ViewModel.TabView, displayItem.ItemsModel as FileRegListModel);

            return this;
        }

        /// <summary>
        /// Drag event of splitter to store the width of explorer tree
        /// </summary>
        private void GridSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
        }

        /// <summary>
        /// quick fix to fill permissions
        /// Main Explorer WIndow selection changed trigger
        /// we'll get the items(permissions.. add it to the shared model and fillthe grid
        /// </summary>
        private void explorer_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ExpTreeItem newSelection = e.NewValue as ExpTreeItem;
            ViewModel.OnSelectionChanged(newSelection);

            if (newSelection == null) return;

            ObservableCollection<string> perms = new ObservableCollection<string>();
            newSelection.GetPermissions(perms);
            (this.explorer.Content as FileRegList).ViewModel.SetPermissions(
                newSelection.Path,
                perms
                );
        }

        /// <summary>
        /// Event when we just expanded an item
        /// </summary>
        private void OnTreeExpanded(object sender, RoutedEventArgs e)
        {
            ViewModel.OnDirTreeExpanded(e.Source as ExpTreeItem);
        }
    }
}
