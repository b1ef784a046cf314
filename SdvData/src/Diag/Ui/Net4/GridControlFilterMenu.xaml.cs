/*
 * Context menu for a grid column's filters, which takes its data context from a view model built
 * for that column.
 */
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Ui.Net4
{
    public partial class GridControlFilterMenu : ContextMenu
    {
        public GridControlFilterMenu( GridControlColumn col )
        {
            InitializeComponent();
            DataContext = new GridControlFilterMenuVM( this, col );
        }
    }
}
