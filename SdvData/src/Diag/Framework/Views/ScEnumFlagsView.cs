using System.Collections.Generic;

namespace Alvovio.Diag.Framework.Views
{
    /// <summary>A view of the flags of an enum value: one row per flag, checked when it is set.</summary>
    public static class ScEnumFlagsView
    {
        /// <summary>The view object: the SELECT of the value and the enum's members.</summary>
        public class Data
        {
            public SqlSelectSerialize Sql { get; set; }
            public List<EnumValue> EnumValues { get; set; }
        }

        public class EnumValue
        {
            public string name;
            public ulong value;
        }
    }
}
