/*
 * UserControlView creates a UserControlViewUi and passes its ViewTreeItem to the UI's view model,
 * which later loads the configured user control. Initialize returns the control itself, so
 * OnCreateUI can create and initialize it in one expression.
 */
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using System.Runtime.Remoting;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net4
{
    public class UserControlView : SdvTabView
    {
        public UserControlView(ViewTreeItem item) : base(item)
        {

        }

        protected override FrameworkElement OnCreateUI()
        {
            return new UserControlViewUi().Initialize(ViewTreeItem);
        }
    }

    /// <summary>
    /// Interaction logic for UserControlViewUi.xaml
    /// </summary>
    public partial class UserControlViewUi : IStvUserControl
    {

        UserControlViewUiVM ViewModel
        {
            get
            {
                return DataContext as UserControlViewUiVM;
            }
        }

        public ViewSpecificMenuItems ViewSpecificMenuItems
        {
            get 
            { 
                // This view contributes no menu entries of its own.
                return null; 
            }
        }

        public UserControlViewUi()
        {
            InitializeComponent();
            DataContext = new UserControlViewUiVM(this);
        }

        public UserControlViewUi Initialize(ViewTreeItem viewTreeItem)
        {
            // The view model stores the item here and subscribes to the Created and Closed events
            // of the tab.
            ViewModel.Initialize(viewTreeItem);
            return this;
        }
    }
}
