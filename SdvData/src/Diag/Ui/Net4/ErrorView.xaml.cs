/*
 * Code-behind that builds the XAML content, then binds it to an ErrorViewVM for the given tab.
 */
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// Interaction logic for ErrorView.xaml
    /// </summary>
    public partial class ErrorView
    {
        public ErrorView(SdvTabView sdvTabView)
        {
            InitializeComponent();
            this.DataContext = new ErrorViewVM(this, sdvTabView);
        }
    }
}
