/*
 * Code-behind for a tree paired with a content pane, with a splitter between them. It forwards the
 * tree's selection, expand and collapse events to its own public events. It can search the tree
 * depth-first to select the first item that meets a condition. The tree column width follows the
 * tree's scroll extent until the user drags the splitter, and a double-click on the splitter
 * restores that tracking. Expanding or collapsing an item also sends a command with the item's
 * path through ComparisonPipe.Current, unless a command is marked in progress.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using Alvovio.Diag.Ui.Net4;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Ui.Net4
{
    [ContentProperty("Content")]
    public partial class Explorer
    {
        public Explorer()
        {
            InitializeComponent();
            // Bindings inside the layout resolve against this control's own properties.
            LayoutRoot.DataContext = this;
        }

        public System.Windows.Controls.ItemCollection Items
        {
            get
            {
                return Tree.Items;
            }
        }

        /// <summary>
        /// The selected item and its descendants are searched first, then the whole tree from the
        /// top items, so a match below the selection wins over an earlier match elsewhere. Returns
        /// true once a match is selected and false if nothing matches.
        /// </summary>
        public bool SelectItem(Predicate<ExpTreeItem> condition)
        {
            var item = Tree.SelectedItem as ExpTreeItem;
            if (item != null)
                if (SelectItem(item, condition))
                    return true;

            if (Items != null)
                foreach (object i in Items)
                {
                    item = i as ExpTreeItem;
                    if (item != null)
                        if (SelectItem(item, condition))
                            return true;
                }

            return false;
        }

        /// <summary>
        /// Works depth-first and pre-order: the node is tested before its children, and the first
        /// match ends the search. Children that are not ExpTreeItem are skipped together with their
        /// subtrees.
        /// </summary>
        public bool SelectItem(ExpTreeItem node, Predicate<ExpTreeItem> condition)
        {
            if (condition(node))
            {
                node.IsSelected = true;
                return true;
            }

            if (node.Items != null)
                foreach (object i in node.Items)
                {
                    ExpTreeItem item = i as ExpTreeItem;
                    if (item != null)
                        if (SelectItem(item, condition))
                            return true;
                }

            return false;
        }

        /// <summary>
        /// Set once the user drags the splitter horizontally. While it is true, extent changes no
        /// longer resize the tree column.
        /// </summary>
        private bool user_width = false;
        /// <summary>
        /// The width wanted for the tree column, which is the scroll extent plus 50. Until the
        /// first extent change it holds the default GridLength.
        /// </summary>
        private GridLength DesiredTreeColWidth = new GridLength();
        protected void GridSplitter_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (e.HorizontalChange != 0)
            {
                user_width = true;
            }
        }

        protected void treeView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.ExtentWidthChange != 0)
            {
                if (e.ExtentWidth > 0)
                {
                    // Example: an extent width of 300 gives a desired column width of 350. An
                    // extent of 0 keeps the previous value.
                    DesiredTreeColWidth = new GridLength(e.ExtentWidth + 50);
                }

                // if the user has not dragged the splitter, we allow the link
                // between the actual width of the extent and the width of the column
                if (!user_width)
                {
                    TreeColWidth = DesiredTreeColWidth;
                }
            }
        }

        protected void GridSplitter_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Hands the column back to the extent-driven width and applies that width at once.
            user_width = false;
            TreeColWidth = DesiredTreeColWidth;
        }

        #region ExplorerTree Members
        public static readonly DependencyProperty TreeColWidthProperty = DependencyProperty.Register
                ("TreeColWidth", typeof(GridLength), typeof(Explorer));

        public GridLength TreeColWidth
        {
            set
            {
                this.SetValue(TreeColWidthProperty, value);
            }
            get
            {
                return (GridLength)GetValue(TreeColWidthProperty);
            }
        }

        #endregion

        #region Content Members
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register
                ("Content", typeof(object), typeof(Explorer));

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        #endregion

        private void Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The delegate is copied first, so a handler removed between the null check and the
            // call cannot lead to a null invocation.
            RoutedPropertyChangedEventHandler<object> handler = SelectedItemChanged;
            if (handler != null)
                handler(sender, e);
        }

        public event RoutedPropertyChangedEventHandler<object> SelectedItemChanged;

        private void Tree_Expanded(object sender, RoutedEventArgs e)
        {
            RoutedEventHandler handler = TreeExpanded;
            if (handler != null)
                handler(sender, e);
        }

        private void Tree_Collapsed(object sender, RoutedEventArgs e) 
        {
            RoutedEventHandler handler = TreeCollapsed;
            if (handler != null)
                handler(sender, e);
        }

        public event RoutedEventHandler TreeExpanded;
        public event RoutedEventHandler TreeCollapsed;
        private void treeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            // The event bubbles through every ancestor item; only the item expanded acts on it.
            if (e.OriginalSource != sender)
                return;
            // Any exception from the comparison pipe is swallowed, so expanding still works
            // without it.
            try
            {
                ExpTreeItem item = sender as ExpTreeItem;

                // While CmdInProgress is set, nothing is sent and the flag is cleared instead.
                // This suppresses only one expand or collapse; a null item also clears the flag.
                if (!ComparisonPipe.Current.CmdInProgress && item != null)
                {
                    ComparisonPipe.Current.SendCmd(new CompareCmd(CompareCmdAction.ExpItemExpand, item.Path));
                }
                else
                {
                    ComparisonPipe.Current.CmdInProgress = false;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Unlike the expand handler, this has no OriginalSource check. It marks the event handled
        /// so that it stops bubbling to ancestor items.
        /// </summary>
        private void treeViewItem_Collapsed(object sender, RoutedEventArgs e)
        {

            try
            {
                ExpTreeItem item = sender as ExpTreeItem;

                if (!ComparisonPipe.Current.CmdInProgress && item != null)
                {
                    ComparisonPipe.Current.SendCmd(new CompareCmd(CompareCmdAction.ExpItemCollapse, item.Path));
                }
                else
                {
                    ComparisonPipe.Current.CmdInProgress = false;
                }
            }
            catch
            {

            }
            e.Handled = true;
        }
    }
}
