/*
 * Code-behind for the export window. It keeps the list view from holding a selection and passes
 * the Export, Browse and checkbox clicks to the view model in the window's DataContext.
 */
using System.Windows;
using System.Windows.Controls;

using Alvovio.Help;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// Interaction logic for ExportEvt.xaml
    /// </summary>
    public partial class ExportEvt : Window
    {
        /// <summary>
        /// Read on each click, so the handlers always use whatever view model DataContext currently
        /// holds.
        /// </summary>
        ExportEvtVM ViewModel
        {
            get { return base.DataContext as ExportEvtVM; }
        }

        public ExportEvt()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Prevent selection but allow checkbox toggle
        /// </summary>
        private void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting the index back to -1 raises SelectionChanged again, and this check ends that
            // second call because the index is then -1.
            if(this.ListView.SelectedIndex != -1)
            {
                this.ListView.SelectedIndex = -1;
            }
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.ExportClicked();
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.BrowseClicked();
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.CheckBoxClicked();
        }
    }
}
