/*
 * Shows the properties of one selected device on a sheet, and holds the view model that connects
 * the sheet to its view. DevicePropertiesModel keeps one string dependency property per device
 * attribute, so a bound view is updated each time a value changes. FillFrom copies every attribute
 * from the device item behind a selected tree item, and Clear blanks them all when the selection
 * is not a device. DevicePropertiesViewModel gets its model and view path through Initialize,
 * which also announces the new Model and subscribes to the view's load, unload and close events.
 * Until FillFrom or Clear first runs, every field reads null.
 */
using System;
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net4 {
	/// <summary>
	/// Property-sheet model for one device. Every field is a string dependency property so the view
	/// can bind to it and update when FillFrom or Clear runs.
	/// </summary>
	public class DevicePropertiesModel : DependencyObject, IItemsFromExpModel {
		/// <summary>
		/// No property metadata is given, so the default value is null. DeviceDescription, like
		/// each of its siblings, reads null until FillFrom or Clear first writes it. The name
		/// passed to Register is the name that bindings look up.
		/// </summary>
		public static readonly DependencyProperty DeviceDescriptionProperty = DependencyProperty.Register("DeviceDescription", typeof(string), typeof(DevicePropertiesModel));
		public string DeviceDescription {
			get {
				// The "as string" cast yields null for the unset default instead of throwing. It
				// also yields null for any value that is not a string.
				return GetValue(DeviceDescriptionProperty) as string;
			}
			set {
				// SetValue belongs to DependencyObject, which is tied to the thread that created
				// the object. A call from any other thread throws InvalidOperationException, so
				// this setter, FillFrom and Clear must run on that UI thread.
				SetValue(DeviceDescriptionProperty, value);
			}
		}
		public static readonly DependencyProperty DeviceIDProperty = DependencyProperty.Register("DeviceID", typeof(string), typeof(DevicePropertiesModel));
		public string DeviceID {
			get {
				return GetValue(DeviceIDProperty) as string;
			}
			set {
				SetValue(DeviceIDProperty, value);
			}
		}
		public static readonly DependencyProperty DeviceAddressProperty = DependencyProperty.Register("DeviceAddress", typeof(string), typeof(DevicePropertiesModel));
		public string DeviceAddress {
			get {
				return GetValue(DeviceAddressProperty) as string;
			}
			set {
				SetValue(DeviceAddressProperty, value);
			}
		}
		public static readonly DependencyProperty DeviceBusNumberProperty = DependencyProperty.Register("DeviceBusNumber", typeof(string), typeof(DevicePropertiesModel));
		public string DeviceBusNumber {
			get {
				return GetValue(DeviceBusNumberProperty) as string;
			}
			set {
				SetValue(DeviceBusNumberProperty, value);
			}
		}
		/// <summary>
		/// FillFrom takes this text from the device item's BusTypeGUID. The sheet receives it as a
		/// string and shows it as it comes.
		/// </summary>
		public static readonly DependencyProperty DeviceBusTypeProperty = DependencyProperty.Register("DeviceBusType", typeof(string), typeof(DevicePropertiesModel));
		public string DeviceBusType {
			get {
				return GetValue(DeviceBusTypeProperty) as string;
			}
			set {
				SetValue(DeviceBusTypeProperty, value);
			}
		}
		public static readonly DependencyProperty DeviceCapabilitiesProperty = DependencyProperty.Register("DeviceCapabilities", typeof(string), typeof(DevicePropertiesModel));
		public string DeviceCapabilities {
			get {
				return GetValue(DeviceCapabilitiesProperty) as string;
			}
			set {
				SetValue(DeviceCapabilitiesProperty, value);
			}
		}
		public static readonly DependencyProperty DeviceCharacteristicsProperty = DependencyProperty.Register("DeviceCharacteristics", typeof(string), typeof(DevicePropertiesModel));
		public string DeviceCharacteristics {
			get {
				return GetValue(DeviceCharacteristicsProperty) as string;
			}
			set {
				SetValue(DeviceCharacteristicsProperty, value);
			}
		}
		public static readonly DependencyProperty DeviceCompatibleIDsProperty = DependencyProperty.Register("DeviceCompatibleIDs", typeof(string), typeof(DevicePropertiesModel));
		public string DeviceCompatibleIDs {
			get {
				return GetValue(DeviceCompatibleIDsProperty) as string;
			}
			set {
				SetValue(DeviceCompatibleIDsProperty, value);
			}
		}
		public static readonly DependencyProperty DeviceConfigFlagsProperty = DependencyProperty.Register("DeviceConfigFlags", typeof(string), typeof(DevicePropertiesModel));
		public string DeviceConfigFlags {
			get {
				return GetValue(DeviceConfigFlagsProperty) as string;
			}
			set {
				SetValue(DeviceConfigFlagsProperty, value);
			}
		}
		/// <summary>
		/// DeviceLastPowerState, DeviceSupportedPowerStates and DeviceWakeUpLatencies stay bindable
		/// like the rest. FillFrom and Clear both write an empty string to each of them.
		/// </summary>
		public static readonly DependencyProperty DeviceLastPowerStateProperty = DependencyProperty.Register("DeviceLastPowerState", typeof(string), typeof(DevicePropertiesModel));
		public string DeviceLastPowerState {
			get {
				return GetValue(DeviceLastPowerStateProperty) as string;
			}
			set {
				SetValue(DeviceLastPowerStateProperty, value);
			}
		}
		public static readonly DependencyProperty DeviceSupportedPowerStatesProperty = DependencyProperty.Register("DeviceSupportedPowerStates", typeof(string), typeof(DevicePropertiesModel));
		public string DeviceSupportedPowerStates {
			get {
				return GetValue(DeviceSupportedPowerStatesProperty) as string;
			}
			set {
				SetValue(DeviceSupportedPowerStatesProperty, value);
			}
		}
		public static readonly DependencyProperty DeviceWakeUpLatenciesProperty = DependencyProperty.Register("DeviceWakeUpLatencies", typeof(string), typeof(DevicePropertiesModel));
		public string DeviceWakeUpLatencies {
			get {
				return GetValue(DeviceWakeUpLatenciesProperty) as string;
			}
			set {
				SetValue(DeviceWakeUpLatenciesProperty, value);
			}
		}
		public static readonly DependencyProperty DeviceTypeProperty = DependencyProperty.Register("DeviceType", typeof(string), typeof(DevicePropertiesModel));
		public string DeviceType {
			get {
				return GetValue(DeviceTypeProperty) as string;
			}
			set {
				SetValue(DeviceTypeProperty, value);
			}
		}
		public static readonly DependencyProperty DeviceDriverKeyProperty = DependencyProperty.Register("DeviceDriverKey", typeof(string), typeof(DevicePropertiesModel));
		public string DeviceDriverKey {
			get {
				return GetValue(DeviceDriverKeyProperty) as string;
			}
			set {
				SetValue(DeviceDriverKeyProperty, value);
			}
		}
		public static readonly DependencyProperty DeviceEnumeratorProperty = DependencyProperty.Register("DeviceEnumerator", typeof(string), typeof(DevicePropertiesModel));
		public string DeviceEnumerator {
			get {
				return GetValue(DeviceEnumeratorProperty) as string;
			}
			set {
				SetValue(DeviceEnumeratorProperty, value);
			}
		}
		public static readonly DependencyProperty DeviceExclusivityProperty = DependencyProperty.Register("DeviceExclusivity", typeof(string), typeof(DevicePropertiesModel));
		public string DeviceExclusivity {
			get {
				return GetValue(DeviceExclusivityProperty) as string;
			}
			set {
				SetValue(DeviceExclusivityProperty, value);
			}
		}
		public static readonly DependencyProperty DeviceFriendlyNameProperty = DependencyProperty.Register("DeviceFriendlyName", typeof(string), typeof(DevicePropertiesModel));
		public string DeviceFriendlyName {
			get {
				return GetValue(DeviceFriendlyNameProperty) as string;
			}
			set {
				SetValue(DeviceFriendlyNameProperty, value);
			}
		}
		/// <summary>
		/// The short name differs from its source. FillFrom fills DeviceHWIDs from the device
		/// item's HardwareIDs.
		/// </summary>
		public static readonly DependencyProperty DeviceHWIDsProperty = DependencyProperty.Register("DeviceHWIDs", typeof(string), typeof(DevicePropertiesModel));
		public string DeviceHWIDs {
			get {
				return GetValue(DeviceHWIDsProperty) as string;
			}
			set {
				SetValue(DeviceHWIDsProperty, value);
			}
		}
		public static readonly DependencyProperty DeviceInstallStateProperty = DependencyProperty.Register("DeviceInstallState", typeof(string), typeof(DevicePropertiesModel));
		public string DeviceInstallState {
			get {
				return GetValue(DeviceInstallStateProperty) as string;
			}
			set {
				SetValue(DeviceInstallStateProperty, value);
			}
		}
		public static readonly DependencyProperty DeviceLegacyBusTypeProperty = DependencyProperty.Register("DeviceLegacyBusType", typeof(string), typeof(DevicePropertiesModel));
		public string DeviceLegacyBusType {
			get {
				return GetValue(DeviceLegacyBusTypeProperty) as string;
			}
			set {
				SetValue(DeviceLegacyBusTypeProperty, value);
			}
		}
		/// <summary>
		/// FillFrom fills this from LocationInformation. DeviceLocationPaths, registered next,
		/// comes from the separate LocationPaths value.
		/// </summary>
		public static readonly DependencyProperty DeviceLocationInfoProperty = DependencyProperty.Register("DeviceLocationInfo", typeof(string), typeof(DevicePropertiesModel));
		public string DeviceLocationInfo {
			get {
				return GetValue(DeviceLocationInfoProperty) as string;
			}
			set {
				SetValue(DeviceLocationInfoProperty, value);
			}
		}
		public static readonly DependencyProperty DeviceLocationPathsProperty = DependencyProperty.Register("DeviceLocationPaths", typeof(string), typeof(DevicePropertiesModel));
		public string DeviceLocationPaths {
			get {
				return GetValue(DeviceLocationPathsProperty) as string;
			}
			set {
				SetValue(DeviceLocationPathsProperty, value);
			}
		}
		public static readonly DependencyProperty DeviceLowerFiltersProperty = DependencyProperty.Register("DeviceLowerFilters", typeof(string), typeof(DevicePropertiesModel));
		public string DeviceLowerFilters {
			get {
				return GetValue(DeviceLowerFiltersProperty) as string;
			}
			set {
				SetValue(DeviceLowerFiltersProperty, value);
			}
		}
		public static readonly DependencyProperty DeviceUpperFiltersProperty = DependencyProperty.Register("DeviceUpperFilters", typeof(string), typeof(DevicePropertiesModel));
		public string DeviceUpperFilters {
			get {
				return GetValue(DeviceUpperFiltersProperty) as string;
			}
			set {
				SetValue(DeviceUpperFiltersProperty, value);
			}
		}
		public static readonly DependencyProperty DeviceManufacturerProperty = DependencyProperty.Register("DeviceManufacturer", typeof(string), typeof(DevicePropertiesModel));
		public string DeviceManufacturer {
			get {
				return GetValue(DeviceManufacturerProperty) as string;
			}
			set {
				SetValue(DeviceManufacturerProperty, value);
			}
		}
		public static readonly DependencyProperty DevicePhysicalNameProperty = DependencyProperty.Register("DevicePhysicalName", typeof(string), typeof(DevicePropertiesModel));
		public string DevicePhysicalName {
			get {
				return GetValue(DevicePhysicalNameProperty) as string;
			}
			set {
				SetValue(DevicePhysicalNameProperty, value);
			}
		}
		/// <summary>
		/// FillFrom fills the three removal policy fields separately, from RemovalPolicy,
		/// DefaultRemovalPolicy and OverrideRemovalPolicy. None of them is worked out from another
		/// here.
		/// </summary>
		public static readonly DependencyProperty DeviceRemovalPolicyProperty = DependencyProperty.Register("DeviceRemovalPolicy", typeof(string), typeof(DevicePropertiesModel));
		public string DeviceRemovalPolicy {
			get {
				return GetValue(DeviceRemovalPolicyProperty) as string;
			}
			set {
				SetValue(DeviceRemovalPolicyProperty, value);
			}
		}
		public static readonly DependencyProperty DeviceDefaultRemovalPolicyProperty = DependencyProperty.Register("DeviceDefaultRemovalPolicy", typeof(string), typeof(DevicePropertiesModel));
		public string DeviceDefaultRemovalPolicy {
			get {
				return GetValue(DeviceDefaultRemovalPolicyProperty) as string;
			}
			set {
				SetValue(DeviceDefaultRemovalPolicyProperty, value);
			}
		}
		public static readonly DependencyProperty DeviceOverrideRemovalPolicyProperty = DependencyProperty.Register("DeviceOverrideRemovalPolicy", typeof(string), typeof(DevicePropertiesModel));
		public string DeviceOverrideRemovalPolicy {
			get {
				return GetValue(DeviceOverrideRemovalPolicyProperty) as string;
			}
			set {
				SetValue(DeviceOverrideRemovalPolicyProperty, value);
			}
		}
		public static readonly DependencyProperty DeviceSecurityDescriptorProperty = DependencyProperty.Register("DeviceSecurityDescriptor", typeof(string), typeof(DevicePropertiesModel));
		public string DeviceSecurityDescriptor {
			get {
				return GetValue(DeviceSecurityDescriptorProperty) as string;
			}
			set {
				SetValue(DeviceSecurityDescriptorProperty, value);
			}
		}
		public static readonly DependencyProperty DeviceServiceNameProperty = DependencyProperty.Register("DeviceServiceName", typeof(string), typeof(DevicePropertiesModel));
		public string DeviceServiceName {
			get {
				return GetValue(DeviceServiceNameProperty) as string;
			}
			set {
				SetValue(DeviceServiceNameProperty, value);
			}
		}
		/// <summary>
		/// The registered name "DeviceDriverInfo" must match the CLR property below, not the field
		/// name, or bindings to DeviceDriverInfo will not resolve.
		/// </summary>
		public static readonly DependencyProperty DeviceDriverProperty = DependencyProperty.Register("DeviceDriverInfo", typeof(string), typeof(DevicePropertiesModel));
		/// <summary>
		/// The getter and setter go through the DeviceDriverProperty field. FillFrom fills this
		/// value from the device item's DriverDetails.
		/// </summary>
		public string DeviceDriverInfo {
			get {
				return GetValue(DeviceDriverProperty) as string;
			}
			set {
				SetValue(DeviceDriverProperty, value);
			}
		}

		/// <summary>
		/// Does nothing with the explorer. The model gets all of its values through FillFrom and
		/// Clear.
		/// </summary>
		public void Initialize(Explorer explorer) {
		}

		/// <summary>
		/// Copies every field from the selected item. Anything that is not a device item blanks the
		/// whole sheet, so no values are left over from an earlier selection.
		/// </summary>
		public void FillFrom(ExpTreeItem item) {
			// Only the device item is checked for null; item itself must be non-null.
			// ItemAsDeviceItem decides which selections count as devices.
			var device = item.ItemAsDeviceItem;
			// A null device item means the selection is of another kind; Clear keeps every field
			// set, so bound controls show empty text rather than old values.
			if(device == null) {
				this.Clear();
				return;
			}
			DeviceDescription           = device.ItemName;
			// A dependency property raises a change notification only when the new value differs
			// from the old. Refilling with the same device therefore leaves bound controls
			// untouched, while a changed field updates only its own control.
			DeviceID                    = device.DeviceId;
			DeviceAddress               = device.DeviceAddress;
			DeviceBusNumber             = device.BusNumber;
			// The bus type comes from the BusTypeGUID value. It is stored as a string, so the
			// sheet shows that text unchanged.
			DeviceBusType               = device.BusTypeGUID;
			DeviceCapabilities          = device.Capabilities;
			DeviceCharacteristics       = device.Characteristics;
			DeviceCompatibleIDs         = device.CompatibleIDs;
			DeviceConfigFlags           = device.ConfigFlags;
			// These three power fields have no source on the device item and are always shown
			// empty.
			DeviceLastPowerState        = "";
			DeviceSupportedPowerStates  = "";
			DeviceWakeUpLatencies       = "";
			DeviceType                  = device.Type;
			DeviceDriverKey             = device.DriverKey;
			// The enumerator field takes the device item's EnumName. The driver key just above
			// takes DriverKey.
			DeviceEnumerator            = device.EnumName;
			DeviceExclusivity           = device.Exclusivity;
			DeviceFriendlyName          = device.FriendlyName;
			DeviceHWIDs                 = device.HardwareIDs;
			DeviceInstallState          = device.InstallState;
			DeviceLegacyBusType         = device.LegacyBusType;
			DeviceLocationInfo          = device.LocationInformation;
			DeviceLocationPaths         = device.LocationPaths;
			DeviceLowerFilters          = device.LowerFilters;
			DeviceUpperFilters          = device.UpperFilters;
			DeviceManufacturer          = device.Manufacturer;
			DevicePhysicalName          = device.PhysicalName;
			DeviceRemovalPolicy         = device.RemovalPolicy;
			DeviceDefaultRemovalPolicy  = device.DefaultRemovalPolicy;
			DeviceOverrideRemovalPolicy = device.OverrideRemovalPolicy;
			DeviceSecurityDescriptor    = device.SecurityDescriptor;
			DeviceServiceName           = device.ServiceName;
			// DriverDetails feeds DeviceDriverInfo, the property registered through
			// DeviceDriverProperty. It is the last of the 32 assignments, which run in the same
			// order as in Clear.
			DeviceDriverInfo            = device.DriverDetails;
		}

		/// <summary>
		/// Sets every field to an empty string rather than null. Any field added to the class must
		/// be added here and in FillFrom, or it keeps stale text.
		/// </summary>
		public void Clear() {
			// The 32 assignments follow the same order as in FillFrom and the property
			// declarations. This makes it easy to check that a new field was added in all three
			// places.
			DeviceDescription           = "";
			DeviceID                    = "";
			DeviceAddress               = "";
			DeviceBusNumber             = "";
			DeviceBusType               = "";
			DeviceCapabilities          = "";
			DeviceCharacteristics       = "";
			DeviceCompatibleIDs         = "";
			DeviceConfigFlags           = "";
			DeviceLastPowerState        = "";
			DeviceSupportedPowerStates  = "";
			DeviceWakeUpLatencies       = "";
			DeviceType                  = "";
			DeviceDriverKey             = "";
			DeviceEnumerator            = "";
			DeviceExclusivity           = "";
			DeviceFriendlyName          = "";
			DeviceHWIDs                 = "";
			DeviceInstallState          = "";
			DeviceLegacyBusType         = "";
			DeviceLocationInfo          = "";
			DeviceLocationPaths         = "";
			DeviceLowerFilters          = "";
			DeviceUpperFilters          = "";
			DeviceManufacturer          = "";
			DevicePhysicalName          = "";
			DeviceRemovalPolicy         = "";
			DeviceDefaultRemovalPolicy  = "";
			DeviceOverrideRemovalPolicy = "";
			DeviceSecurityDescriptor    = "";
			DeviceServiceName           = "";
			DeviceDriverInfo            = "";
		}

		/// <summary>
		/// Always false, so this model offers no file export for a selected device.
		/// </summary>
		public bool CanExportFiles { get {
			return false;
		}}
	}

	/// <summary>
	/// View model pairing a view path with the shared properties model; it hooks the view lifecycle
	/// events when Initialize is called.
	/// </summary>
	class DevicePropertiesViewModel: SdViewModel {
		/// <summary>
		/// A plain auto-property that raises no change notification. Assigning Model directly,
		/// rather than through Initialize, leaves bindings showing the old model.
		/// </summary>
		public DevicePropertiesModel Model { get; set; }

		/// <summary>
		/// False until the first ViewLoaded event reaches OnLoaded. Nothing in this class sets it
		/// back to false.
		/// </summary>
		bool initialized = false;
		/// <summary>
		/// Holds the path given to Initialize, and is an empty string before that call.
		/// </summary>
		string _viewpath = "";

		/// <summary>
		/// Each call adds the handlers again, so Initialize should run once per instance or the
		/// handlers fire more than once.
		/// </summary>
		public void Initialize(string ViewPath, DevicePropertiesModel model) {
			this._viewpath = ViewPath;
			// Only the reference is stored, so this view model and any other holder of the model
			// see the same property values.
			this.Model = model;
			// The string must equal the property name "Model" so that bindings on it read the new
			// reference. A misspelt name raises a notification that no binding picks up.
			OnPropertyChanged("Model");
			ViewLoaded += OnLoaded;
			ViewUnloaded += OnUnloaded;
			// The subscriptions are made after Model is set, so the handlers always run with a
			// model in place.
			ViewClosed += OnClosed;
		}

		/// <summary>
		/// The flag only records that the first load happened; later loads after unload do nothing.
		/// </summary>
		void OnLoaded(object sender, RoutedEventArgs e) {
			if(!initialized) {
				initialized = true;
			}
		}

		/// <summary>
		/// Does nothing when the view unloads. The flag and the model stay as they were, so a later
		/// load finds the same state.
		/// </summary>
		void OnUnloaded(object sender, RoutedEventArgs e) {
		}

		/// <summary>
		/// Does nothing when the view closes. The model is not cleared here, and the handlers stay
		/// subscribed.
		/// </summary>
		void OnClosed(object sender, RoutedEventArgs e) {
		}

		/// <summary>
		/// Internal and does nothing. It neither calls FillFrom or Clear nor raises any property
		/// change.
		/// </summary>
		internal void Reload() {
		}
	}
}
