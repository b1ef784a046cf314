/*
 * Abstract base for explorer controls that select, expand and collapse tree items by UID or path;
 * derived classes implement those operations. It carries the same splitter logic as Explorer.
 * TreeColWidth follows the tree's scroll extent plus 50 until the user drags the splitter, and a
 * double-click on the splitter brings back the extent-driven width.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// This is the base class for the new Version 2 explorers.
    /// </summary>
    public abstract class Explorer2 : UserControl
    {
        #region ExplorerTree Members
        public static readonly DependencyProperty TreeColWidthProperty = DependencyProperty.Register
                ("TreeColWidth", typeof(GridLength), typeof(Explorer2));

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

        public abstract bool SelectItem(long item_uid);
        public abstract bool SelectItem(string Path);

        public abstract bool ExpandItem(string path);

        public abstract bool CollapseItem(string path);

        private bool width_bound = false;
        private void BindWidth()
        {
            if (width_bound)
            {

            }
        }

        /// <summary>
        /// True after a horizontal splitter drag, which stops extent changes from overriding the
        /// width the user chose.
        /// </summary>
        private bool user_width = false;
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
                    // A zero extent leaves the desired width unchanged, so an empty tree does not
                    // shrink the column.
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
            // Clears the user override and applies the last desired width immediately.
            user_width = false;
            TreeColWidth = DesiredTreeColWidth;
        }
    }
}
