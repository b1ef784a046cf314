/*
 * Reads every Win_HWClass row, with no filter, into objects that hold the row id, the class GUID
 * and the class name.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>The device classes of a Windows machine: a class GUID and its name.</summary>
    public class Win_HWClass : Table<Win_HWClass>
    {
        public static readonly Field ClassGUID_LTH = F<string>("ClassGUID_LTH");
        public static readonly Field ClassName_LTH = F<string>("ClassName_LTH");

        /// <summary>
        /// new hides the static RowId Field inherited from Table, which is why LookupList has to
        /// name that Field as Table&lt;Win_HWClass&gt;.RowId.
        /// </summary>
        public new long RowId { get; private set; }
        public string ClassGUID { get; private set; }
        public string ClassName { get; private set; }

        public static List<Win_HWClass> LookupList(Db db)
        {
            // r[0] to r[2] follow the trailing field order RowId, ClassGUID_LTH, ClassName_LTH.
            return ReadRows(new Sql<Win_HWClass>(db), r => new Win_HWClass { RowId = SdConvert.ChangeType<long>(r[0]), ClassGUID = r[1] as string, ClassName = r[2] as string },
                Table<Win_HWClass>.RowId, ClassGUID_LTH, ClassName_LTH);
        }
    }
}
