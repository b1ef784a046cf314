/*
 * Pairs a typed sort key with a separate display string, so lists show DisplayValue while
 * ordering, equality and hashing use only Value. A null Value sorts before any non-null one.
 */
using System;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// Wraps a string in a sortable class. Sorting is by value.
    /// </summary>
    public class SortingString<T> : IComparable, IComparable<SortingString<T>>, IEquatable<SortingString<T>>
        where T : IComparable<T>, IEquatable<T>
    {
        public string DisplayValue { get; private set; }
        public T Value { get; private set; }

        public SortingString(T value, string display_value)
        {
            Value = value;
            DisplayValue = display_value;
        }

        public override string ToString()
        {
            return DisplayValue;
        }

        /// <summary>
        /// A null other returns 1, placing this instance after it. Two null Values compare equal,
        /// and a null Value on this side alone returns -1.
        /// </summary>
        public int CompareTo(SortingString<T> other)
        {
            if (other == null) return 1;
            if (Value == null)
                if (other.Value != null) return -1;
                else return 0;
            if (other.Value == null) return 1;

            return Value.CompareTo(other.Value);
        }

        public int CompareTo(object other)
        {
            // An object that is not a SortingString<T> becomes null and so compares as smaller
            // (returns 1) rather than throwing.
            return CompareTo(other as SortingString<T>);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SortingString<T>);
        }

        public bool Equals(SortingString<T> that)
        {
            // Two null Values count as equal. DisplayValue is ignored, matching GetHashCode, which
            // also hashes only Value.
            if (that != null)
                return that.Value == null ? this.Value == null : that.Value.Equals(this.Value);
            return false;
        }

        public override int GetHashCode()
        {
            return Value == null ? 0 : Value.GetHashCode();
        }
    }
}
