/*
 * A device explorer control. Its constructor makes a DeviceExpViewModel as its DataContext.
 * Initialize then wires the view model, the items model and the properties pane to the embedded
 * explorer, in that order. Tree selection changes go straight to the view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// Interaction logic for DeviceExp.xaml
    /// </summary>
    public partial class DeviceExp : UserControl, IStvUserControl
    {
        private DeviceExpViewModel viewmodel
        {
            get { return DataContext as DeviceExpViewModel; }
        }

        public ViewSpecificMenuItems ViewSpecificMenuItems
        {
            get { return null; }
        }

        public DeviceExp()
        {
            InitializeComponent();
            DataContext = new DeviceExpViewModel(this);
        }

        public DeviceProperties Properties
        {
            get { return explorer.Content as DeviceProperties; }
        }

        public DeviceExp Initialize(ExpModelBase displayItem)
        {
            viewmodel.Initialize(displayItem, Properties, explorer);
            displayItem.ItemsModel.Initialize(explorer);
            // Properties is read from explorer.Content, so the explorer must hold a
            // DeviceProperties pane or this call throws a NullReferenceException.
            Properties.Initialize(viewmodel, displayItem.ItemsModel as DevicePropertiesModel);
            return this;
        }

        void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            viewmodel.OnSelectedItemChanged(sender, e);
        }
    }
}
