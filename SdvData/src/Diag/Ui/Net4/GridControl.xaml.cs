/*
 * Code-behind for a data grid user control that hands its work to a GridControlVM it creates and
 * uses as DataContext. Keyboard, header menu, cell menu and selection events from the grid are
 * passed to that view model. Selection changes and cell double-clicks are also re-raised as public
 * events.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;

using Alvovio.Diag.Framework;


namespace Alvovio.Diag.Ui.Net4
{
    public partial class GridControl : UserControl
    {
        private GridControlVM _ViewModel;
        public GridControlVM ViewModel { get { return _ViewModel; } }

        public GridControl()
        {
            InitializeComponent();


            // The view model gets this control so it can reach the grid; ViewModel returns this
            // same instance.
            DataContext = _ViewModel = new GridControlVM(this);
        }


        private void DataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers must equal Control exactly, so Ctrl+Shift+C is not caught; marking the key
            // handled stops the grid's own copy.
            if (e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control)
            {
                ViewModel.CopySelectedCells();
                e.Handled = true;
            }
        }

        private void ShowColumnsMenu_Opening(object sender, ContextMenuEventArgs e)
        {
            System.Windows.Controls.Primitives.DataGridColumnHeader header = sender as System.Windows.Controls.Primitives.DataGridColumnHeader;
            if (header != null)
            {
                // The column is null when the header's content is not a GridControlColumn.
                GridControlColumn column = header.Column.Header as GridControlColumn;
                ViewModel.ContextMenuColumn = column;
                // A header's DataContext is its column, so the header menu is pointed at this view model.
                header.ContextMenu.DataContext = ViewModel;
            }
        }

        private void CellContextMenu_Opening(object sender, ContextMenuEventArgs e)
        {
            ViewModel.RefreshCellContextMenu();
        }


        public event SelectedCellsChangedEventHandler SelectionChanged;
        private void DataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // The count is refreshed before subscribers run, so they see the new value; the
            // forwarded sender is the grid, not this control.
            ViewModel.RefreshSelectedRowCount();
            if (SelectionChanged != null)
                SelectionChanged(sender, e);
        }


        /// <summary>
        /// Raised for the cell double-clicks that come from the cell style.
        /// </summary>
        public event MouseButtonEventHandler CellDoubleClick;
        private void Cell_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (CellDoubleClick != null)
                CellDoubleClick(sender, e);
        }
    }
}
