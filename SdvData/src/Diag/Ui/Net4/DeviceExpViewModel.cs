using System.Windows;
using Alvovio.Diag.Ui.Net4;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// A General DeviceExp for Devices
    /// </summary>
    class DeviceExpViewModel : SdvTabViewModel<DeviceExp>
    {
        /// <summary>
        /// The properties pane and its model, set by Initialize.
        /// </summary>
        private DevicePropertiesModel PropertiesModel;
        private DeviceProperties Properties;

        public ExpModelBase ExpModel { get; private set; }

        public DeviceExpViewModel(DeviceExp view) : base(view)
        {
        }

        internal void Initialize(ExpModelBase displayItem, DeviceProperties properties, Explorer explorer)
        {
            ExpModel = displayItem;
            ExpModel.Explorer = explorer;
            ViewTreeItem = displayItem.ViewerTreeItem;
            Properties = properties;
            PropertiesModel = displayItem.ItemsModel as DevicePropertiesModel;
        }

        protected override void OnLoadData()
        {
            ExpModel.GetTreeRoots(null);
        }

        protected override void OnViewCreated()
        {
            LoadData();
        }

        /// <summary>
        /// Shows the selected device's properties; any other selection clears the sheet.
        /// </summary>
        internal void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ExpTreeItem item = e.NewValue as ExpTreeItem;
            ExpModel.UpdatePathInfo(item);
            if (item != null) PropertiesModel.FillFrom(item);
            else PropertiesModel.Clear();
        }
    }
}
