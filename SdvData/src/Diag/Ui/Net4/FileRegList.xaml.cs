/*
 * Code-behind for the file list control: the constructor creates a FileRegListViewModel and makes
 * it the data context, and Initialize then hands it the tab path and the list model. Closing,
 * reloading, double clicks and selection changes are all passed straight to the view model, which
 * also provides the view-specific menu items.
 */
using Alvovio.Diag.Ui;
using System.Windows.Controls;
using System.Windows;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// Interaction logic for FileRegList.xaml
    /// </summary>
    public partial class FileRegList : UserControl, IStvUserControl
    {
        private FileRegListViewModel _ViewModel;
        internal FileRegListViewModel ViewModel { get { return _ViewModel; } }
        public ViewSpecificMenuItems ViewSpecificMenuItems { get { return this.ViewModel.ViewSpecificMenuItems; } }

        public FileRegList()
        {
            this.InitializeComponent();
            // The view model is created with this control and bound as DataContext before
            // Initialize can be called.
            this.DataContext = _ViewModel = new FileRegListViewModel(this);
        }

        public FileRegList Initialize(SdvTabView tabview, FileRegListModel model)
        {
            // Returns the control itself so creation and initialization can be chained.
            this.ViewModel.Initialize(tabview.TabPath, model);
            return this;
        }

        public void CloseGrid()
        {
            this.ViewModel.Close(this);
        }

        public void Reload()
        {
            this.ViewModel.Reload();
        }

        #region GridBase Events

        private void GridBase_CellDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.ViewModel.OnCellDoubleClicked();
        }

        private void GridBase_SelectionChanged(object sender, System.Windows.Controls.SelectedCellsChangedEventArgs e)
        {
            this.ViewModel.OnSelectionChanged();
        }

        #endregion
    }
}
