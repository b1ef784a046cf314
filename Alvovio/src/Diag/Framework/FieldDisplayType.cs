using System;

namespace Alvovio.Diag.Framework
{
    /// <summary>The type a grid shows a field as, e.g. a date stored as text shown as System.DateTime.</summary>
    public class FieldDisplayType
    {
        public FieldDisplayType() { }

        public FieldDisplayType(string fieldName, Type displayType)
        {
            FieldName = fieldName;
            DisplayType = displayType.FullName;
        }

        public string FieldName { get; set; }

        /// <summary>The full name of the type, such as System.DateTime.</summary>
        public string DisplayType { get; set; }

        public Type GetDisplayType()
        {
            return Type.GetType(DisplayType, true);
        }
    }
}
