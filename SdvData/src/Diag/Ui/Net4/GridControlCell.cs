/*
 * Wraps grid cell values so a data grid can sort and filter them. The generic base holds a Value,
 * shows it as text, and sends the typed CompareTo to the abstract object overload. The class-type
 * and nullable-struct branches implement that overload by casting the other object to their own
 * branch, so a cell from another branch is treated as null. In both branches a missing Value sorts
 * before any present one, and two missing values tie. The concrete cells fix T to long, double,
 * DateTime, string or LtString; the DateTime cell also changes how it is shown and filtered.
 */
using Alvovio.Diag.Framework;
using System;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// Cells DataContexts, must implement IComparable to make cells sortable
    /// </summary>
    abstract class GridControlCell<T> : IComparable, IComparable<GridControlCell<T>>
    {
        #region Value

        /// <summary>
        /// A null Value shows as an empty string, never as null.
        /// </summary>
        virtual public string DisplayValue { get { return Value != null ? Value.ToString() : ""; } }

        public T Value { get; set; }

        public int CompareTo(GridControlCell<T> that)
        {
            return CompareTo((object)that);
        }

        public override string ToString()
        {
            return DisplayValue;
        }

        #endregion

        #region IComparable

        abstract public int CompareTo(Object o);

        #endregion

        /// <summary>
        /// Filtering reads this value, which defaults to Value itself, so subclasses can give
        /// filters a coarser value than the one used for sorting.
        /// </summary>
        virtual public T FilterValue
        {
            get { return Value; }
        }
    }

    abstract class GridControlClassCell<T> : GridControlCell<T>, IComparable, IComparable<GridControlClassCell<T>> where T : IComparable<T>
    {
        public override int CompareTo(Object o)
        {
            // A null argument, or a cell of another type, fails the as cast and becomes null,
            // which the typed overload ranks below this cell (returns 1).
            return CompareTo(o as GridControlClassCell<T>);
        }

        public int CompareTo(GridControlClassCell<T> that)
        {
            // From MSDN: If this instance or value is a null reference, the return value is zero if value is also a null reference, or 1 if value is not a null reference.
            if (that == null)
            {
                return 1;
            }
            // A missing value sorts before any present value, and two missing values compare
            // equal.
            if (this.Value == null)
            {
                if (that.Value != null)
                {
                    return -1;
                }
                return 0;
            }
            if (that.Value == null)
            {
                return 1;
            }
            // Both values are present, so T's own CompareTo decides.
            return Value.CompareTo(that.Value);
        }
    }

    abstract class GridControlNullableCell<T> : GridControlCell<T?>, IComparable, IComparable<GridControlNullableCell<T>> where T : struct, IComparable<T>
    {
        public override int CompareTo(Object o)
        {
            return CompareTo(o as GridControlNullableCell<T>);
        }

        public int CompareTo(GridControlNullableCell<T> that)
        {
            // From MSDN: If this instance or value is a null reference, the return value is zero if value is also a null reference, or 1 if value is not a null reference.
            if (that == null)
            {
                return 1;
            }
            if (!this.Value.HasValue)
            {
                if (that.Value.HasValue)
                {
                    return -1;
                }
                return 0;
            }
            if (!that.Value.HasValue)
            {
                return 1;
            }
            // Both values are present, so the structs are unwrapped and compared; for example, 3L
            // against 7L gives a negative result.
            return Value.Value.CompareTo(that.Value.Value);
        }
    }

    class GridControlIntCell : GridControlNullableCell<long>, IComparable<GridControlIntCell>
    {
        public int CompareTo(GridControlIntCell that)
        {
            // The cast selects the nullable base comparison; passing the argument uncast would
            // pick this same overload again and recurse.
            return base.CompareTo((GridControlNullableCell<long>)that);
        }
    }

    class GridControlFPCell : GridControlNullableCell<Double>, IComparable<GridControlFPCell>
    {
        public int CompareTo(GridControlFPCell that)
        {
            return base.CompareTo((GridControlNullableCell<Double>)that);
        }
    }

    class GridControlDateTimeCell : GridControlNullableCell<DateTime>, IComparable<GridControlDateTimeCell>
    {
        /// <summary>
        /// DateTime.MinValue is shown blank, like a missing date; any other date shows as the short
        /// date and long time joined by a space, in the current culture.
        /// </summary>
        public override string DisplayValue { get { return Value.HasValue && Value != DateTime.MinValue ? (Value.Value.ToShortDateString() + " " + Value.Value.ToLongTimeString()) : "";  } }

        private DateTime? _FilterValue;
        public override DateTime? FilterValue
        {
            get
            {
                if (!Value.HasValue)
                    return null;
                // Computed on the first read and then kept: the date with its fraction of a second
                // dropped, so 10:15:30.750 filters as 10:15:30 and filters compare to the whole
                // second.
                if(!_FilterValue.HasValue)
                    _FilterValue = new DateTime(Value.Value.Year, Value.Value.Month, Value.Value.Day, Value.Value.Hour, Value.Value.Minute, Value.Value.Second);
                return _FilterValue;
            }
        }

        public int CompareTo(GridControlDateTimeCell that)
        {
            return base.CompareTo((GridControlNullableCell<DateTime>)that);
        }
    }

    class GridControlStringCell : GridControlClassCell<string>, IComparable<GridControlStringCell>
    {
        public int CompareTo(GridControlStringCell that)
        {
            return base.CompareTo((GridControlClassCell<string>)that);
        }
    }

    class GridControlLtStringCell : GridControlClassCell<LtString>, IComparable<GridControlLtStringCell>
    {
        public int CompareTo(GridControlLtStringCell that)
        {
            return base.CompareTo((GridControlClassCell<LtString>)that);
        }
    }
}
