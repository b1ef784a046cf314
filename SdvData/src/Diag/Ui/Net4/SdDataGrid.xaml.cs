using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// Document Data Grid - contains display columns that represent
    /// table columns for a document.
    /// </summary>
    public partial class SdDataGrid
    {
        #region Public Fields

        internal SdDataGridVm ViewModel => DataContext as SdDataGridVm;

        #endregion

        #region CTOR

        public SdDataGrid()
        {
            InitializeComponent();
            DataContext = new SdDataGridVm(this);
        }

        #endregion

        #region Event Handlers Methods
        private void DisplayGrid_OnLoadingRow(object sender, DataGridRowEventArgs e)
        {
            var row = e.Row;
            // Detaching before attaching keeps at most one subscription per row when the grid
            // raises LoadingRow again for a recycled row.
            row.DataContextChanged -= Row_DataContextChanged;
            row.DataContextChanged += Row_DataContextChanged;

        }

        private void Row_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void DisplayGrid_OnAutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            ViewModel.OnGeneratingColumn(e);
        }
        #endregion
    }
}
