/*
 * Declares the device columns as public static Fields. Win_Hardware.LookupList finds them by
 * reflection, so any public static field declared here is cast to Field and read as a column. Each
 * is mapped, after its three-letter prefix is dropped, to the Win_Hardware property of that name.
 * A new column therefore needs a property of that name whose type Convert.ChangeType can reach
 * from the stored value.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>The devices of a Windows machine: one row per device, each column HW_ and the name of the Win_Hardware property it fills.</summary>
    public class Win_HardwareTbl : Table<Win_HardwareTbl>
    {
        public static readonly Field HW_Description = F<string>("HW_Description");
        /// <summary>
        /// The only int column; it fills the int property UINumberInt.
        /// </summary>
        public static readonly Field HW_UINumberInt = F<int>("HW_UINumberInt");
        public static readonly Field HW_DeviceID = F<string>("HW_DeviceID");
        public static readonly Field HW_ClassGUID = F<string>("HW_ClassGUID");
        public static readonly Field HW_DeviceAddress = F<string>("HW_DeviceAddress");
        public static readonly Field HW_BusNumber = F<string>("HW_BusNumber");
        public static readonly Field HW_BusTypeGUID = F<string>("HW_BusTypeGUID");
        /// <summary>
        /// The spelling must match the Win_Hardware property Capabilties for the reflection match
        /// to find it.
        /// </summary>
        public static readonly Field HW_Capabilties = F<string>("HW_Capabilties");
        public static readonly Field HW_Characteristics = F<string>("HW_Characteristics");
        public static readonly Field HW_CompatibleIDs = F<string>("HW_CompatibleIDs");
        public static readonly Field HW_ConfigFlags = F<string>("HW_ConfigFlags");
        public static readonly Field HW_TypeStr = F<string>("HW_TypeStr");
        public static readonly Field HW_Driver = F<string>("HW_Driver");
        public static readonly Field HW_EnumName = F<string>("HW_EnumName");
        /// <summary>
        /// The only bool column; it fills the bool property Exclusive.
        /// </summary>
        public static readonly Field HW_Exclusive = F<bool>("HW_Exclusive");
        public static readonly Field HW_FriendlyName = F<string>("HW_FriendlyName");
        public static readonly Field HW_HardwareIDs = F<string>("HW_HardwareIDs");
        public static readonly Field HW_InstallState = F<string>("HW_InstallState");
        public static readonly Field HW_LegacyBusTypeStr = F<string>("HW_LegacyBusTypeStr");
        public static readonly Field HW_LocationInfo = F<string>("HW_LocationInfo");
        public static readonly Field HW_LocationPath = F<string>("HW_LocationPath");
        public static readonly Field HW_LowerFilters = F<string>("HW_LowerFilters");
        public static readonly Field HW_UpperFilters = F<string>("HW_UpperFilters");
        public static readonly Field HW_Manufacturer = F<string>("HW_Manufacturer");
        public static readonly Field HW_PhysicalName = F<string>("HW_PhysicalName");
        public static readonly Field HW_RemovalPolicyStr = F<string>("HW_RemovalPolicyStr");
        public static readonly Field HW_DfltRemovalPolicyStr = F<string>("HW_DfltRemovalPolicyStr");
        public static readonly Field HW_RemovalPolicyOverRideStr = F<string>("HW_RemovalPolicyOverRideStr");
        public static readonly Field HW_SecurityStr = F<string>("HW_SecurityStr");
        /// <summary>
        /// The last column; its property ServiceName is the name left after the prefix.
        /// </summary>
        public static readonly Field HW_ServiceName = F<string>("HW_ServiceName");
    }
}
