/*
 * Hosts a grid whose behaviour lives in an InsightGridVM created as its DataContext. The ViewModel
 * and ViewSpecificMenuItems properties read back from that object, and grid selection changes are
 * forwarded to the view model's OnSelectionChanged.
 */
using System.Windows;
using System.Windows.Controls;

using System.Data.Common;


using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Ui;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net4
{
	/// <summary>
	/// Interaction logic for InsightGrid.xaml
	/// </summary>

	public partial class InsightGrid : UserControl, IStvUserControl
	{
        internal InsightGridVM ViewModel
        {
            get
            {
                return this.DataContext as InsightGridVM;
            }
        }

        public ViewSpecificMenuItems ViewSpecificMenuItems
        {
            get
            {
                return ViewModel.ViewSpecificMenuItems;
            }
        }


		public InsightGrid(SdvTabView view)
		{
            this.InitializeComponent();
            this.DataContext = new InsightGridVM(this, view);
        }

        private void GridBase_SelectionChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // This relies on the DataContext still being the InsightGridVM set in the constructor.
            // Otherwise ViewModel is null and this call throws.
            ViewModel.OnSelectionChanged();
        }
	}
}
