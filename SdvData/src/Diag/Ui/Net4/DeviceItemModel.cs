/*
 * Adapts one Win_Hardware record into a grid row item. GetValue serves the three Columns (internal
 * UID, icon, description), and the item reports itself as a leaf that is not descendable,
 * viewable, exportable or a link, and has no permissions. The detail properties mostly pass record
 * fields through. Multi-value fields are trimmed of CR/LF, and coded fields go through
 * TranslateEnum, which opens a language database on each call. DriverDetails looks up the device's
 * service, then its file version row, opening a database connection for each step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net4
{
    public class DeviceItemModel : FileRegItemModel
    {
        /// <summary>
        /// Every member reads this record with no null check. The public constructor sets it and
        /// the protected one leaves it null, so it must be set before any property or GetValue is
        /// used.
        /// </summary>
        private Win_Hardware _item = null;
        /// <summary>
        /// GetValue casts its index back to this enum, so member order fixes the indexes: 0 UID, 1
        /// Icon, 2 Description.
        /// </summary>
        public enum Columns
        {
            [GridColumn(typeof(long), GridColumnType.Internal)]
            UID,
            [GridColumn(typeof(int), GridColumnType.Icon)]
            Icon,
            Description
        };
        /// <summary>
        /// Fixed item type HardDrive, also returned as the Icon column value.
        /// </summary>
        public override int GetItemType()
        {
            return (int)FileDirListModel.FileType.HardDrive;
        }
        public override long UID
        {
            get { return _item.RowId; }
        }
        public override DateTime TimeModified
        {
            get
            {
                return DateTime.MinValue;
            }
        }
        public override Type AvailableColumnsEnum
        {
            get { return typeof(Columns); }
        }
        /// <summary>
        /// Fields FindDriverInfo selects from FsFileVersion. The result row is read by position, so
        /// r[0] must stay the version and r[1] the company.
        /// </summary>
        Field[] DriverFields = new Field[] {
            FsFileVersion.FileVersion_LTH,
            FsFileVersion.CompanyName_LTH,
        };
        public DeviceItemModel(Win_Hardware info)
        {
            _item = info;
        }
        protected DeviceItemModel()
        {
        }
        /// <summary>
        /// An index outside the three Columns falls through and returns null. The db argument is
        /// not used.
        /// </summary>
        public override object GetValue(int index, Db db = null)
        {
            switch ((Columns)index)
            {
                case Columns.Description: return _item.Description;
                case Columns.Icon: return GetItemType();
                case Columns.UID: return _item.RowId;
            }
            return null;
        }
        public override bool IsDescendable
        {
            get { return false; }
        }

        public override bool IsViewableFile
        {
            get { return false; }
        }

        public override bool IsExportable
        {
            get { return false; }
        }

        public override string ItemName
        {
            get
            {
                return FormatUiId(_item.Description, _item.UINumberInt);
            }
        }
        public override string FullPath
        {
            get { return _item.Description; }
        }

        public override bool IsLink
        {
            get
            {
                return false;
            }
        }

        public override void GetPermissions(ICollection<string> out_permissions)
        {

        }

        #region Item properties
        public string DeviceId
        {
            get { return _item.DeviceID; }
        }
        public string DeviceAddress
        {
            get { return _item.DeviceAddress; }
        }
        public string BusNumber
        {
            get { return _item.BusNumber; }
        }
        public string BusTypeGUID
        {
            get { return _item.BusTypeGUID; }
        }
        public string Capabilities
        {
            get { return TranslateEnum(_item.Capabilties);  }
        }
        public string Characteristics
        {
            get { return TranslateEnum(_item.Characteristics); }
        }
        public string CompatibleIDs
        {
            // The null check turns a missing value into an empty string. Trim strips only leading
            // and trailing CR and LF, so line breaks between the IDs stay.
            get { return (_item.CompatibleIDs ?? "").Trim(new char[] { '\r', '\n' }); }
        }
        public string ConfigFlags
        {
            get { return TranslateEnum(_item.ConfigFlags); }
        }
        public string Type
        {
            get { return TranslateEnum(_item.TypeStr); }
        }
        public string DriverKey
        {
            // The record's Driver value is appended to the class key path. A null Driver leaves
            // just the base path, since concatenating null adds nothing.
            get { return @"HKLM\SYSTEM\CurrentControlSet\Control\Class\" + _item.Driver; }
        }
        public string EnumName
        {
            get { return _item.EnumName; }
        }
        public string Exclusivity
        {
            get
            {
                if (_item.Exclusive) return "Yes";
                return "No";
            }
        }
        public string FriendlyName
        {
            get { return _item.FriendlyName; }
        }
        public string HardwareIDs
        {
            get { return (_item.HardwareIDs ?? "").Trim(new char[] { '\r', '\n' }); }
        }
        public string InstallState
        {
            get { return TranslateEnum(_item.InstallState); }
        }
        public string LegacyBusType
        {
            get {
                // A null or empty value gives an empty string with no lookup. Otherwise the value
                // is prefixed, so a value such as "PCI" is looked up as "InterfaceType_PCI_LT".
                return string.IsNullOrEmpty(_item.LegacyBusTypeStr) ? "" :
                    TranslateEnum("InterfaceType_" + _item.LegacyBusTypeStr);
                    
            }
        }

        public string LocationInformation
        {
            get { return _item.LocationInfo; }
        }
        public string LocationPaths
        {
            get { return (_item.LocationPath ?? "").Trim(new char[] { '\r', '\n' }); }
        }
        public string LowerFilters
        {
            get { return (_item.LowerFilters ?? "").Trim(new char[] { '\r', '\n' }); }
        }
        public string UpperFilters
        {
            get { return (_item.UpperFilters ?? "").Trim(new char[] { '\r', '\n' }); }
        }
        public string Manufacturer
        {
            get { return _item.Manufacturer; }
        }
        public string PhysicalName
        {
            get { return _item.PhysicalName; }
        }
        public string RemovalPolicy
        {
            get { return TranslateEnum(_item.RemovalPolicyStr); }
        }
        public string DefaultRemovalPolicy
        {
            get { return TranslateEnum(_item.DfltRemovalPolicyStr); }
        }
        public string OverrideRemovalPolicy
        {
            get { return TranslateEnum(_item.RemovalPolicyOverRideStr); }
        }
        public string SecurityDescriptor
        {
            get { return _item.SecurityStr; }
        }
        public string ServiceName
        {
            get { return _item.ServiceName; }
        }
        public string DriverDetails
        {
            // Each read opens two database connections. It gives an empty string when the service
            // is not found or the version query does not return exactly one row.
            get { return FindDriverInfo(_item.ServiceName); }
        }
        private string FindDriverInfo(string inServiceName)
        {
            string m = string.Empty;
            DataTable t = null;
            // LookupDriver reports any lookup failure as null, which skips the version query and
            // leaves m empty.
            var service = LookupDriver(inServiceName);
            if (service != null)
            {
                // File version
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    using (Sql sql = new Sql(db, FsFileVersion.ToString()))
                    {
                        sql.AddFields(DriverFields);
                        sql.Where.And(FsFileVersion.FileUIDFK, SqlWhere.Operator.Equals, service.FileId);
                        t = sql.ExecuteRows();
                    }

                    // There should be a 1:1 match between FsFile and fsFileVersion...
                    if (t.Rows.Count == 1)
                    {
                        var r = t.Rows[0];
                        // Builds three lines: the service file, then "Version:" with r[0], then
                        // "Company:" with r[1].
                        m = string.Format("{0}\nVersion: {1}\nCompany: {2}",
                            service.ServiceFile,
                            r[0],
                            r[1]);
                    }
                }
            }
            return m;
        }

        private Service LookupDriver(string inServiceName)
        {
            Service service = null;
            using (Db db = App.Current.Sdb.OpenDb())
            {
                try
                {
                    // Any exception from the lookup is swallowed and turned into null, so callers
                    // see a failure the same way as a missing service.
                    service = Service.Lookup(db, inServiceName, false);
                }
                catch
                {
                    service = null;
                }
            }
            return service;
        }

        private static string TranslateEnum(string source)
        {
            StringBuilder sb = new StringBuilder();
            using (DbLang db = App.Current.Sdb.OpenDbLang())
            {
                // Spaces are removed everywhere, then the string is split on commas. For example,
                // "Removable, SurpriseRemovalOK" gives the tokens "Removable" and
                // "SurpriseRemovalOK". Each is looked up as token + "_LT" in the current Iso
                // language and joined with ", ". Empty tokens are skipped, so null or "" yields
                // "".
                string[] tokens = (source ?? "").Replace(" ", "").Split(new char[] { ',' });
                foreach (string token in tokens)
                {
                    if (token != "")
                        sb.AppendDelimited(db.Text(token + "_LT", App.Current.Iso), ", ");
                }
            }
            return sb.ToString();
        }
        #endregion


        /// <summary>
        /// Appends the number only when it is positive. For example, "USB Root Hub" with 2 gives
        /// "USB Root Hub (2)", while 0 or a negative number returns the description unchanged.
        /// </summary>
        private string FormatUiId(string s, int i)
        {
            if (i > 0)
                return s + " (" + i.ToString() + ")";
            return s;
        }
    }
}
