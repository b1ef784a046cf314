using System.Windows;
using System.Windows.Input;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>The main window: menu bar, notification bar, page buttons, page area and status bar.</summary>
    public partial class BrileRoAppWindow : Window
    {
        private ICommand _NotificationCommand;

        public BrileRoAppWindow()
        {
            InitializeComponent();
        }

        /// <summary>Shows a bar offering the newer version; its button runs command.</summary>
        public void AddNewVersionNotification(ICommand command)
        {
            _NotificationCommand = command;
            NotificationText.Text = new LtString("NewVersionAvailable_LT").Text;
            NotificationButton.Content = new LtString("Update_LT").Text;
            NotificationBar.Visibility = Visibility.Visible;
        }

        private void NotificationButton_Click(object sender, RoutedEventArgs e)
        {
            if (_NotificationCommand != null && _NotificationCommand.CanExecute(null)) _NotificationCommand.Execute(null);
        }

        private void PageButton_Click(object sender, RoutedEventArgs e)
        {
            var page = ((FrameworkElement)sender).DataContext as NavBarPage;
            if (page != null) AppUi3.Current.Navigate(page.Name);
        }
    }
}
