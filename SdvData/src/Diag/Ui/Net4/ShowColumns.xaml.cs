/*
' DESCRIPTION:
'    A dialog box for showing, hiding, and reordering columns in the DataGrid.
*/
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// Interaction logic for ShowColumns.xaml
    /// </summary>
    public partial class ShowColumns : System.Windows.Window
    {
        /// <summary>
        /// The ViewModel for this User Control.
        /// </summary>
        public ShowColumnsViewModel ViewModel
        {
            get
            {
                // Returns null if DataContext is replaced by something other than a
                // ShowColumnsViewModel.
                return (this.DataContext as ShowColumnsViewModel);
            }
        }

        public ShowColumns()
        {
            InitializeComponent();
            this.DataContext = new ShowColumnsViewModel(this);
        }

        /// <summary>
        /// The view model is set in the constructor, so either Initialize overload works at any
        /// time after construction.
        /// </summary>
        public void Initialize(ICollection<GridColumn> columns)
        {
            ViewModel.Initialize(columns);
        }

        public void Initialize(ICollection<GridControlColumn> columns)
        {
            ViewModel.Initialize(columns);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // When validation fails, the window stays open and DialogResult is not set.
            if (ViewModel.Validate())
            {
                DialogResult = true;
                Close();
            }
        }

        private void DefaultButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.SetDefaults();
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Need to update the textblock's FontWeight
            ViewModel.ItemVisibleChanged(null, null);
        }
    }
}
