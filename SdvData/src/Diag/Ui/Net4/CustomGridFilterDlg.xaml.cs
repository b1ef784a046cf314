/*
 * Window code-behind that only loads the dialog's XAML layout when constructed.
 */
using System.Windows;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui.Net3;


namespace Alvovio.Diag.Ui.Net4
{
    public partial class CustomGridFilterDlg : Window
    {
        public CustomGridFilterDlg()
        {
            InitializeComponent();
        }
    }
}
