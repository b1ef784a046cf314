/*
 * A user control that shows a tree of items beside a content panel, with the width of the tree
 * column controlled by a splitter. It sets itself as its DataContext, so its XAML binds to
 * TreeItems, Panel, TreeColWidth, StatusBar and EncryptedData. Because of ContentProperty, content
 * placed inside the control in XAML goes into Panel. Dragging the splitter marks the width as
 * chosen by the user, and a double-click restores DesiredTreeColWidth.
 */
using System.Collections;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using Alvovio.Diag.Framework;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net4.ExplorerV2
{
    /// <summary>
    /// Interaction logic for Explorer2.xaml
    /// </summary>
    [ContentProperty("Panel")] //HACK. Explorer -> itemviewspanel will be inserted as content view
    public partial class Explorer2 : UserControl
    {
        /// <summary>
        /// Set to true by a horizontal splitter drag and back to false by a double-click on the
        /// splitter.
        /// </summary>
        bool _userWidth = false;
        /// <summary>
        /// A double-click on the splitter puts this value back into TreeColWidth.
        /// </summary>
        GridLength DesiredTreeColWidth;
        public ResourceDictionary TreeResources => TreeView.Resources;
        private void GridSplitter_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // A drag with no horizontal movement does not count as a width the user chose.
            if (e.HorizontalChange != 0)
                _userWidth = true;
        }

        private void GridSplitter_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            _userWidth = false;
            TreeColWidth = DesiredTreeColWidth;
        }

        public GridLength TreeColWidth
        {
            get { return (GridLength)GetValue(TreeColWidthProperty); }
            set { SetValue(TreeColWidthProperty, value); }
        }
        public static readonly DependencyProperty TreeColWidthProperty =
                DependencyProperty.Register("TreeColWidth", typeof(GridLength), typeof(Explorer2));

        public Explorer2()
        {
            InitializeComponent();
            // The bindings in the XAML resolve against this control's own properties.
            DataContext = this;
        }

        public object Panel
        {
            get { return GetValue(PanelProperty); }
            set { SetValue(PanelProperty, value); }
        }
        public static readonly DependencyProperty PanelProperty =
          DependencyProperty.Register("Panel", typeof(object), typeof(Explorer2));

        public IEnumerable TreeItems
        {
            get { return (IEnumerable)GetValue(TreeItemsProperty); }
            set
            {
                // Only assignments through this CLR setter raise the extra notification; XAML and
                // bindings call SetValue directly and skip it.
                IEnumerable oldValue = TreeItems;
                SetValue(TreeItemsProperty, value);
                OnPropertyChanged(new DependencyPropertyChangedEventArgs(TreeItemsProperty, oldValue, value));
            }
        }

        // Using a DependencyProperty as the backing store for TreeItems.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TreeItemsProperty =
            DependencyProperty.Register("TreeItems", typeof(IEnumerable), typeof(Explorer2));

        /// <summary>
        /// Created once per control; SettingsTab turns on its path display and hands it to the root
        /// nodes.
        /// </summary>
        public StatusBar StatusBar { get; } = new StatusBar();

        /// <summary>
        /// SettingsTab fills it from DecryptKeys, and its IsDecryptable value decides whether tree
        /// nodes decrypt.
        /// </summary>
        public EncryptedData EncryptedData { get; } = new EncryptedData();
    }
}
