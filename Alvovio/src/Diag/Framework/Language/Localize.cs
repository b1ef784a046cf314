using System;

namespace Alvovio.Diag.Framework.Language
{
    /// <summary>
    /// Marks a class whose texts follow the user interface language, and a property whose value
    /// holds such texts (an LtString, a localized object, or a collection of them).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = true)]
    public class LocalizeAttribute : Attribute
    {
    }

    /// <summary>A property whose text ids come from the collected report.</summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class LocalizeFromCollectedAttribute : Attribute
    {
    }

    /// <summary>The property changes whenever one of the named properties changes.</summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class DependsOnAttribute : Attribute
    {
        public DependsOnAttribute(params string[] properties)
        {
            Properties = properties;
        }

        public string[] Properties { get; private set; }
    }
}
