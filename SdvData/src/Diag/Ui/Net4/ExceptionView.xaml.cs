/*
 * Code-behind that builds the XAML content, then binds it to an ExceptionViewVM for the given tab.
 */
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// Interaction logic for ExceptionView.xaml
    /// </summary>
    public partial class ExceptionView
    {
        public ExceptionView(SdvTabView sdvTabView)
        {
            InitializeComponent();
            this.DataContext = new ExceptionViewVM(this, sdvTabView);
        }
    }
}
