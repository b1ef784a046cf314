/*
 * Hosts the SDV data viewer: a tree of views next to a docking panel of tabs, with code-behind
 * that passes tree and tab events to the DataViewerViewModel held in DataContext. Selecting a tree
 * item or pressing Return reloads views through the view model and prunes the docking panel's
 * unpinned tabs. Most user actions are also sent to ComparisonPipe.Current as CompareCmd messages
 * keyed by the item's TabLTIDPath. These handlers share the pipe's CmdInProgress flag: while it is
 * set, a handler that checks it sends nothing and clears it instead.
 */
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// The UserControl for the SDV DataViewer
    /// </summary>
    public partial class DataViewer : UserControl
    {
        /// <summary>
        /// The selected item of the collapsible treeView panel
        /// </summary>
        private ViewTreeItem SelectedItem
        {
            get
            {
                // Null when nothing is selected or the selection is not a ViewTreeItem.
                return this.treeView.SelectedItem as ViewTreeItem;
            }
        }

        public DataViewer()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates ViewerDockingPanel from the XAML; the
            // shared DataViewerTab instance then places its documents in this control's docking
            // panel.
            DataViewerTab.Instance.DocumentContainer = ViewerDockingPanel;
        }

        private void TreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            #region "SEND DATA TO THE - COMPARE"
            // Only a connected pipe gets Selectview; ReloadViews then checks the flag again, so
            // one selection can send both Selectview and KeyDown.
            if (ComparisonPipe.Current.State == ComparisonPipe.ConnectionState.Connected)
            {
                if(!ComparisonPipe.Current.CmdInProgress)
                {
                    ComparisonPipe.Current.SendCmd(new CompareCmd(CompareCmdAction.Selectview, SelectedItem.TabLTIDPath));
                }
                else
                {
                    // A set flag makes this selection send nothing and clears it, so ReloadViews
                    // below sees it cleared and may still send KeyDown.
                    ComparisonPipe.Current.CmdInProgress = false;
                }
            }
            #endregion

            ReloadViews();
        }

        private void TreeExpander_Expanded(object sender, RoutedEventArgs e)
        {
            // Skipped while DataContext is unset; a set DataContext is cast to DataViewerViewModel
            // and used directly.
            if (this.DataContext != null)
            {
                (this.DataContext as DataViewerViewModel).TreeExpander_Expanded();
            }
        }

        private void TreeExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            if (this.DataContext != null)
            {
                (this.DataContext as DataViewerViewModel).TreeExpander_Collapsed();
            }
        }

        private void ViewerDockingPanel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any tab selection change clears a cursor override, such as the wait cursor
            // ReloadViews sets.
            Mouse.OverrideCursor = null;            // restore it if in case its set
        }

        private void treeView_KeyDown(object sender, KeyEventArgs e)
        {
            // Return key is handled here explicitly so that keyboard users should be able to open a tab in non-dynamic mode
            if (e.Key == Key.Return)
            {
                // Return with no selection does nothing; other keys are left unhandled.
                if (this.SelectedItem != null)
                {
                    ReloadViews();
                }
            }
        }

        private void ReloadViews()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // AddView's return value is handed straight to RemoveUnpinnedTabs, so the new view is
            // added before tabs are pruned.
            this.ViewerDockingPanel.RemoveUnpinnedTabs((this.DataContext as DataViewerViewModel).AddView(this.SelectedItem));
            
            #region "SEND DATA TO THE - COMPARE"
            if (ComparisonPipe.Current.State == ComparisonPipe.ConnectionState.Connected)
            {
                if (!ComparisonPipe.Current.CmdInProgress)
                {
                    // KeyDown is sent on every reload, whether it came from a tree selection or a
                    // Return key press.
                    ComparisonPipe.Current.SendCmd(new CompareCmd(CompareCmdAction.KeyDown, SelectedItem.TabLTIDPath));
                }
                else
                {
                    ComparisonPipe.Current.CmdInProgress = false;
                }
            }
            #endregion

            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// select first non-spersator item in list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void treeView_Loaded(object sender, RoutedEventArgs e)
        {
            // Items are walked in order and the first ViewTreeItem whose IsSeparator is false is
            // selected; if every item is a separator or not a ViewTreeItem, nothing is selected.
            foreach (var vi in this.treeView.Items)
            {
                var item = vi as ViewTreeItem;
                if (item != null && item.IsSeparator == false)
                {
                    item.IsSelected = true;
                    return;
                }
            }
        }

        private void ViewerDockingPanel_TabClosing(object sender, DockingPanel.DockingTabEventArgs e)
        {
            // Any exception from closing the tab's view or sending the command is reported to the
            // user instead of leaving the handler.
            try
            {
                (e.Tab.TabContent as DataViewerTabFrame).TabView.Close(this);

                // The view is closed first; then, with no command in progress, CloseView is sent
                // only when the tab has a tree item.
                if (!ComparisonPipe.Current.CmdInProgress)
                {
                    ViewTreeItem viewTreeItem = (e.Tab.TabContent as DataViewerTabFrame).TabView.ViewTreeItem;
                    if (viewTreeItem != null)
                    {
                        ComparisonPipe.Current.SendCmd(new CompareCmd(CompareCmdAction.CloseView, viewTreeItem.TabLTIDPath));
                    }
                }
                else
                {
                    ComparisonPipe.Current.CmdInProgress = false;
                }
            }
            catch (Exception ex)
            {
                ex.ReportToUser();
            }
        }

        private void ViewerDockingPanel_TabPinChanged(object sender, DockingPanel.DockingTabEventArgs<bool> e)
        {
            ViewTreeItem viewTreeItem = (e.Tab.TabContent as DataViewerTabFrame).TabView.ViewTreeItem;

            #region "SEND DATA TO THE - COMPARE"
            if (ComparisonPipe.Current.State == ComparisonPipe.ConnectionState.Connected)
            {
                // NewState true means the tab was just pinned, false unpinned; this handler
                // neither reads nor clears CmdInProgress.
                if (e.NewState == true)
                {
                    ComparisonPipe.Current.SendCmd(new CompareCmd(CompareCmdAction.PinView, viewTreeItem.TabLTIDPath));
                }
                else
                {
                    ComparisonPipe.Current.SendCmd(new CompareCmd(CompareCmdAction.UnpinView, viewTreeItem.TabLTIDPath));
                }
            }
            #endregion
        }

        private void treeView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only horizontal extent changes resize the tree column; scrolling that leaves
            // ExtentWidthChange at 0 is ignored.
            if (e.ExtentWidthChange != 0)
                (this.DataContext as DataViewerViewModel).ResetTreeWidth(e.ExtentWidth);
        }

        private void GridSplitter_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            (this.DataContext as DataViewerViewModel).SetAutoTreeWidth();
        }

        private void GridSplitter_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            // Vertical-only drag steps are ignored; the view model is told of horizontal moves
            // without the amount.
            if (e.HorizontalChange != 0)
                (this.DataContext as DataViewerViewModel).TreeCol_DragDelta();
        }

        private void ViewerDockingPanel_ActiveTabChanged(object sender, DockingPanel.DockingTabEventArgs e)
        {
            (this.DataContext as DataViewerViewModel).AddViewMenuItems();
            #region "SEND DATA TO THE - COMPARE"
            // The menu items are rebuilt before the try; any failure reading the new tab's tree
            // item or sending SelectTabView is swallowed without a message.
            try
            {
                ViewTreeItem viewTreeItem = (e.Tab.TabContent as DataViewerTabFrame).TabView.ViewTreeItem;
                if (!ComparisonPipe.Current.CmdInProgress)
                {
                    ComparisonPipe.Current.SendCmd(new CompareCmd(CompareCmdAction.SelectTabView, viewTreeItem.TabLTIDPath));
                }
                else
                {
                    ComparisonPipe.Current.CmdInProgress = false;
                }
            }
            catch { }
            #endregion
        }

        private void SelectOnRightClick(object sender, MouseButtonEventArgs e)
        {
            // Selects the tree item under the right-click and stops the event routing; an element
            // without a ViewTreeItem DataContext throws inside the try, leaving the event
            // unhandled.
            try
            {
                ((e.OriginalSource as FrameworkElement).DataContext as ViewTreeItem).IsSelected = true;
                e.Handled = true;
            }
            catch { }
        }

        private void treeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            try
            {
                ViewTreeItem viewTreeItem = (e.OriginalSource as FrameworkElement).DataContext as ViewTreeItem;
                // A null item takes the else branch and clears the flag even if it was not set;
                // e.Handled is set afterwards in every case so the event does not bubble to parent
                // tree items.
                if (!ComparisonPipe.Current.CmdInProgress && viewTreeItem != null)
                {
                    ComparisonPipe.Current.SendCmd(new CompareCmd(CompareCmdAction.ExpandView, viewTreeItem.TabLTIDPath));
                }
                else
                {
                    ComparisonPipe.Current.CmdInProgress = false;
                }
            }
            catch { }
            e.Handled = true;
        }

        private void treeViewItem_Collapsed(object sender, RoutedEventArgs e)
        {
            try
            {
                ViewTreeItem viewTreeItem = (e.OriginalSource as FrameworkElement).DataContext as ViewTreeItem;
                if (!ComparisonPipe.Current.CmdInProgress && viewTreeItem != null)
                {
                    ComparisonPipe.Current.SendCmd(new CompareCmd(CompareCmdAction.CollpaseView, viewTreeItem.TabLTIDPath));
                }
                else
                {
                    ComparisonPipe.Current.CmdInProgress = false;
                }
            }
            catch { }
            e.Handled = true;
        }
    }

    #region Models
    /// <summary>
    /// Holds no state; its only member is an empty parameterless constructor.
    /// </summary>
    public class DataViewerModel
    {
        public DataViewerModel ()
        {
        }
    }
    #endregion
}
