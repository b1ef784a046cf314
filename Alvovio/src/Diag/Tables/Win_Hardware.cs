/*
 * Reads Win_HardwareTbl rows that match a caller's condition into Win_Hardware objects. Reflection
 * pairs each HW_ column of the table with the property of the same name minus the prefix, so the
 * two classes must stay in step by name and by convertible type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>A device read back from its Win_HardwareTbl row.</summary>
    public class Win_Hardware : TableRow
    {
        /// <summary>
        /// RowId is set directly from r[0]. Every other property is filled by reflection from its
        /// HW_ column and otherwise keeps its default.
        /// </summary>
        public long RowId { get; private set; }
        public string Description { get; private set; }
        public int UINumberInt { get; private set; }
        public string DeviceID { get; private set; }
        public string ClassGUID { get; private set; }
        public string DeviceAddress { get; private set; }
        public string BusNumber { get; private set; }
        public string BusTypeGUID { get; private set; }
        /// <summary>
        /// The name is spelled as in the column HW_Capabilties. The reflection match needs exactly
        /// the same spelling.
        /// </summary>
        public string Capabilties { get; private set; }
        public string Characteristics { get; private set; }
        public string CompatibleIDs { get; private set; }
        public string ConfigFlags { get; private set; }
        public string TypeStr { get; private set; }
        public string Driver { get; private set; }
        public string EnumName { get; private set; }
        public bool Exclusive { get; private set; }
        public string FriendlyName { get; private set; }
        public string HardwareIDs { get; private set; }
        public string InstallState { get; private set; }
        public string LegacyBusTypeStr { get; private set; }
        public string LocationInfo { get; private set; }
        public string LocationPath { get; private set; }
        public string LowerFilters { get; private set; }
        public string UpperFilters { get; private set; }
        public string Manufacturer { get; private set; }
        public string PhysicalName { get; private set; }
        public string RemovalPolicyStr { get; private set; }
        public string DfltRemovalPolicyStr { get; private set; }
        public string RemovalPolicyOverRideStr { get; private set; }
        public string SecurityStr { get; private set; }
        public string ServiceName { get; private set; }

        /// <summary>The devices that meet where (conditions on Win_HardwareTbl fields).</summary>
        public static List<Win_Hardware> LookupList(Db db, SqlWhere where)
        {
            var sql = new Sql<Win_HardwareTbl>(db);
            // RowId is added before the HW_ columns and is read back as r[0] below.
            sql.AddField(Win_HardwareTbl.RowId);
            sql.Where.And(where);
            // BindingFlags has no FlattenHierarchy, so only statics declared on Win_HardwareTbl
            // are returned: the HW_ columns, not the inherited RowId.
            var fields = typeof(Win_HardwareTbl).GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => (Field)f.GetValue(null)).ToArray();
            return ReadRows(sql, r =>
            {
                var device = new Win_Hardware { RowId = SdConvert.ChangeType<long>(r[0]) };
                foreach (Field field in fields)
                {
                    // Substring(3) drops "HW_", so HW_FriendlyName fills FriendlyName. A column
                    // with no matching property leaves property null.
                    PropertyInfo property = typeof(Win_Hardware).GetProperty(field.Name.Substring(3));
                    // DBNull columns are skipped, so the property keeps null, 0 or false.
                    // Otherwise Convert.ChangeType turns the stored value into the property type,
                    // e.g. into int for UINumberInt or bool for Exclusive.
                    if (!(r[field.Name] is DBNull)) property.SetValue(device, Convert.ChangeType(r[field.Name], property.PropertyType), null);
                }
                return device;
            }, fields);
        }
    }
}
