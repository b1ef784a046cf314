/*
 * User control whose DataContext is an SdDataGridViewVm created in the constructor; ViewModel
 * returns null if DataContext is later replaced by another type.
 */
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// Interaction logic for SdDataGridView.xaml
    /// </summary>
    public partial class SdDataGridView : UserControl
    {
        public SdDataGridViewVm ViewModel { get { return this.DataContext as SdDataGridViewVm; } }
        public SdDataGridView(SdvTabView view)
        {
            InitializeComponent();
            this.DataContext = new SdDataGridViewVm(this, view);
        }
    }
}
