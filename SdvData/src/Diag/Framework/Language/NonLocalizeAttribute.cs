using System;

namespace Alvovio.Diag.Framework.Language
{
    /// <summary>
    /// A property of a [Localize] class whose text is not read again on a change of language by
    /// itself: it follows other properties ([DependsOn]) that are.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class NonLocalizeAttribute : Attribute
    {
    }
}
