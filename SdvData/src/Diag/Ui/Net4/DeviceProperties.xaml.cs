/*
 * Code-behind for a device properties control. The constructor makes a new
 * DevicePropertiesViewModel its DataContext and hooks its load handlers. Initialize and Reload
 * forward to that view model.
 */
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// Interaction logic for DeviceProperties.xaml
    /// </summary>
    public partial class DeviceProperties : UserControl
    {
        #region Properties

        /// <summary>
        /// The viewmodel for this control
        /// </summary>
        internal DevicePropertiesViewModel ViewModel
        {
            get { return DataContext as DevicePropertiesViewModel; }
        }

        #endregion

        public DeviceProperties()
        {
            InitializeComponent();

            SdUserControl.Initialize<DevicePropertiesViewModel>(this);
        }

        /// <summary>
        /// Returns this so the call can be chained after construction. DataContext must still be
        /// the view model set in the constructor.
        /// </summary>
        internal DeviceProperties Initialize(DeviceExpViewModel tabview, DevicePropertiesModel model)
        {
            ViewModel.Initialize(tabview.TabPath, model);
            return this;
        }

        public void Reload()
        {
            ViewModel.Reload();
        }
    }
}
