/*
 * SettingsExp is a control whose DataContext is a SettingsViewModel. SettingsTab builds it and
 * enables decryption from DecryptKeys, then loads the root CcPath nodes and gives each one the
 * status bar and the grid view model. It then selects the first root and sets the roots as the
 * explorer's tree items. Both StatusBar and SdDataGridVm must be assigned before IsSelected is
 * set, because selecting a node writes its path and loads grid data, and child nodes take both
 * from their parent.
 */
using Alvovio.Diag.Ui.Net4;
using Alvovio.Diag.Framework;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Alvovio.Help;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net4.ExplorerV2
{
    /// <summary>
    /// Interaction logic for SettingsExp.xaml
    /// </summary>
    public partial class SettingsExp : UserControl
    {
        public SettingsViewModel ViewModel
        {
            get
            {
                return DataContext as SettingsViewModel;
            }
        }

        public SettingsExp(SdvTabView view)
        {
            InitializeComponent();
            DataContext = new SettingsViewModel(this, view);
        }
    }

    public class SettingsTab : SdvTabView
    {
        private SettingsViewModel _settingsViewModel;

        public SettingsTab(ViewTreeItem item) : base(item)
        {

        }

        protected override FrameworkElement OnCreateUI()
        {
            _settingsViewModel = new SettingsExp(this).ViewModel;
            // Turns the path display on, because selecting a node writes the node's path here.
            StatusBar statusBar = _settingsViewModel.View.explorer.StatusBar;
            statusBar.IsPathVisible = true;
            // If Panel is not an SdDataGrid, the roots get a null grid view model.
            SdDataGrid sdDataGrid = _settingsViewModel.View.explorer.Panel as SdDataGrid;
            _settingsViewModel.View.explorer.EncryptedData.SetDecryptable(DecryptKeys.GetDecryptSource());
            bool isDecryptable = _settingsViewModel.View.explorer.EncryptedData.IsDecryptable;
            // A null parent selects the rows whose ParentId is 0.
            var rootTreeItems = CcPathViewModel.GetChildren(null, isDecryptable);
            foreach (CcPathViewModel cpm in rootTreeItems)
            {
                cpm.StatusBar = statusBar;
                cpm.SdDataGridVm = sdDataGrid?.ViewModel;
            }
            if (rootTreeItems.Count > 0)
            {
                // Selecting the first root writes its path to the status bar and fills the grid at
                // once.
                rootTreeItems[0].IsSelected = true;
            }
            _settingsViewModel.View.explorer.TreeItems = rootTreeItems;
            return _settingsViewModel.View;
        }
    }
}
