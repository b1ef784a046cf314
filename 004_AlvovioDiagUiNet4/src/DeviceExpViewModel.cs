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
        /// These fields are never assigned in this class.
        /// </summary>
        private DevicePropertiesModel PropertiesModel;
        private DeviceProperties Properties;

        public ExpModel ExpModelPlaceholderDoNotUse { get { return null; } }
    }
}
