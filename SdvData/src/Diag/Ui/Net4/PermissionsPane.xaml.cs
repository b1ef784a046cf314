/*
 * Code-behind for the permissions pane: after loading its XAML it calls SdUserControl.Initialize
 * with PermissionsPaneViewModel, and ViewModel reads the DataContext back, giving null if it holds
 * another type.
 */
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net4
{
	/// <summary>
	/// Xaml ui for the permissions pane.
	/// </summary>
    public partial class PermissionsPane : UserControl
    {

        internal PermissionsPaneViewModel ViewModel
        {
            get
            {
                return DataContext as PermissionsPaneViewModel;
            }
        }

        public PermissionsPane()
        {
            InitializeComponent();
            SdUserControl.Initialize<PermissionsPaneViewModel>(this);
        }
    }
}
