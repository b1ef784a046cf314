using System.Windows;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// The decryption service settings (Help menu); DecryptUiVm makes it and is its DataContext.
    /// </summary>
    public partial class DecryptUi : Window
    {
        public DecryptUi()
        {
            InitializeComponent();
        }
    }
}
