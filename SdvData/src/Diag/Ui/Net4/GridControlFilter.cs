/*
 * Defines the filter objects a grid column evaluates against its cells. Each filter answers Accept
 * for one cell value and carries a resource id for its operation, an And/Or combine flag and a
 * checked state. The text, number and date families each expose a list of prototype instances, one
 * per operation, which the filter dialog shows and instantiates by type. Pick filters instead test
 * membership in a set of chosen values. Number and date filters unwrap typed values or
 * GridControlCell wrappers, then compare the filter's own value, passed as the first argument,
 * with the cell's.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// Accept returns whether one cell value passes. OpLtid is the resource id naming the
    /// operation, and the dialog also uses it to match dropdown entries.
    /// </summary>
    public abstract class GridControlFilter
    {
        public abstract bool Accept( Object obj );
        public abstract string OpLtid { get; }

        public Combine CombineOp { get; set; }

        public enum Combine
        {
            And,
            Or
        }

        /// <summary>
        /// Operator filters report true; the pick filter overrides this to false.
        /// </summary>
        public virtual bool IsCustom
        {
            get { return true; }
        }

        public bool IsChecked { get; set; }
    }

    public abstract class GridControlTextFilter : GridControlFilter
    {
        public bool CaseSensitive { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// A null cell and a null Value both become empty strings, so an Equals filter with empty
        /// text accepts empty cells.
        /// </summary>
        public override bool Accept( object obj )
        {
            return this.Compare( ( obj ?? "" ).ToString(), Value ?? "" );
        }

        /// <summary>
        /// Comparisons use the current culture and ignore case unless CaseSensitive is set.
        /// </summary>
        protected StringComparison ComparisonType
        {
            get { return CaseSensitive ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase; }
        }

        protected abstract bool Compare( string a, string b );

        public override string ToString()
        {
            return LtString.Format( "{1}: {2}", OpLtid, Value ?? "" );
        }

        /// <summary>
        /// Shared prototype instances, one per text operation, in dropdown order. The dialog
        /// creates new instances of their types rather than filling these.
        /// </summary>
        public static List<GridControlTextFilter> Types = new List<GridControlTextFilter>()
        {
            new Equals(),
            new DoesNotEqual(),
            new Contains(),
            new StartsWith(),
            new EndsWith()
        };

        public class Equals : GridControlTextFilter
        {
            protected override bool Compare( string a, string b )
            {
                return a.Equals( b, ComparisonType );
            }

            public override string OpLtid
            {
                get { return "GridFilterEquals_LT"; }
            }
        }

        public class DoesNotEqual : GridControlTextFilter
        {
            protected override bool Compare( string a, string b )
            {
                return !a.Equals( b, ComparisonType );
            }

            public override string OpLtid
            {
                get { return "GridFilterDoesNotEqual_LT"; }
            }
        }

        public class Contains : GridControlTextFilter
        {
            protected override bool Compare( string a, string b )
            {
                return a.Contains( b, ComparisonType );
            }

            public override string OpLtid
            {
                get { return "GridFilterContains_LT"; }
            }
        }

        public class StartsWith : GridControlTextFilter
        {
            protected override bool Compare( string a, string b )
            {
                return a.StartsWith( b, ComparisonType );
            }

            public override string OpLtid
            {
                get { return "GridFilterStartsWith_LT"; }
            }
        }

        public class EndsWith : GridControlTextFilter
        {
            protected override bool Compare( string a, string b )
            {
                return a.EndsWith( b, ComparisonType );
            }

            public override string OpLtid
            {
                get { return "GridFilterEndsWith_LT"; }
            }
        }
    }

    public abstract class GridControlNumberFilter : GridControlFilter
    {
        protected abstract string DisplayValue { get; }

        public override string ToString()
        {
            return LtString.Format( "{1}: {2}", OpLtid, DisplayValue );
        }

        /// <summary>
        /// In these operations a is the filter's Value and b is the cell's value, so each
        /// comparison reads from the filter's side.
        /// </summary>
        public class Equals<T> : GridControlNumberFilter<T> where T : struct, IComparable<T>
        {
            protected override bool Accept( T a, T? b )
            {
                return b != null && a.CompareTo( b.Value ) == 0;
            }

            protected override bool AcceptNull( T? b )
            {
                return b == null;
            }

            public override string OpLtid
            {
                get { return "GridFilterEquals_LT"; }
            }
        }

        public class DoesNotEqual<T> : GridControlNumberFilter<T> where T : struct, IComparable<T>
        {
            protected override bool Accept( T a, T? b )
            {
                return b == null || a.CompareTo( b.Value ) != 0;
            }

            protected override bool AcceptNull( T? b )
            {
                return b != null;
            }

            public override string OpLtid
            {
                get { return "GridFilterDoesNotEqual_LT"; }
            }
        }

        /// <summary>
        /// Accepts when the filter value is not greater than the cell. With Value 10, a cell of 12
        /// gives 10.CompareTo(12) &lt; 0 and passes. With no Value set, AcceptNull lets every cell
        /// through.
        /// </summary>
        public class IsAtLeast<T> : GridControlNumberFilter<T> where T : struct, IComparable<T>
        {
            protected override bool Accept( T a, T? b )
            {
                return b != null && a.CompareTo( b.Value ) <= 0;
            }

            protected override bool AcceptNull( T? b )
            {
                return true;
            }

            public override string OpLtid
            {
                get { return "GridFilterIsAtLeast_LT"; }
            }
        }

        /// <summary>
        /// Accepts cells not greater than the filter value; with no Value it only accepts empty
        /// cells.
        /// </summary>
        public class IsAtMost<T> : GridControlNumberFilter<T> where T : struct, IComparable<T>
        {
            protected override bool Accept( T a, T? b )
            {
                return b != null && a.CompareTo( b.Value ) >= 0;
            }

            protected override bool AcceptNull( T? b )
            {
                return b == null;
            }

            public override string OpLtid
            {
                get { return "GridFilterIsAtMost_LT"; }
            }
        }
    }

    public abstract class GridControlNumberFilter<T> : GridControlNumberFilter where T : struct, IComparable<T>
    {
        public T? Value { get; set; }

        protected abstract bool Accept( T a, T? b );
        protected abstract bool AcceptNull( T? b );

        /// <summary>
        /// Unlike the text and date lists, this builds new prototype instances for the T in use on
        /// every read.
        /// </summary>
        public static List<GridControlNumberFilter> Types
        {
            get
            {
                return new List<GridControlNumberFilter>
                {
                    new Equals<T>(),
                    new DoesNotEqual<T>(),
                    new IsAtLeast<T>(),
                    new IsAtMost<T>()
                };
            }
        }

        protected override string DisplayValue
        {
            get { return Value != null ? Value.ToString() : ""; }
        }

        /// <summary>
        /// A null obj matches none of the type tests and falls through to false. A boxed T? that
        /// has a value arrives as a boxed T, so the first test catches it. Empty cells therefore
        /// reach the comparison only through a GridControlCell whose FilterValue is null. With no
        /// Value set, AcceptNull decides instead; for example, Equals then accepts only empty
        /// cells.
        /// </summary>
        public override bool Accept( object obj )
        {
            if ( Value == null )
            {
                if ( obj is T )
                    return AcceptNull( ( T )obj );

                if ( obj is T? )
                    return AcceptNull( ( T? )obj );

                if ( obj is GridControlCell<T> )
                    return AcceptNull( ( ( GridControlCell<T> )obj ).FilterValue );

                if ( obj is GridControlCell<T?> )
                    return AcceptNull( ( ( GridControlCell<T?> )obj ).FilterValue );
            }
            else
            {
                if ( obj is T )
                    return Accept( Value.Value, ( T )obj );

                if ( obj is T? )
                    return Accept( Value.Value, ( T? )obj );

                if ( obj is GridControlCell<T> )
                    return Accept( Value.Value, ( ( GridControlCell<T> )obj ).FilterValue );

                if ( obj is GridControlCell<T?> )
                    return Accept( Value.Value, ( ( GridControlCell<T?> )obj ).FilterValue );
            }

            return false;
        }
    }

    /// <summary>
    /// Dates reuse the number-filter machinery; the display shows the short date followed by the
    /// long time.
    /// </summary>
    public abstract class GridControlDateFilter : GridControlNumberFilter<DateTime>
    {
        protected override string DisplayValue
        {
            get { return Value != null ? Value.Value.ToShortDateString() + " " + Value.Value.ToLongTimeString() : ""; }
        }

        public override string ToString()
        {
            return LtString.Format( "{1}: {2}", OpLtid, DisplayValue );
        }

        /// <summary>
        /// Lets the dialog demand time text; none of the three operations below override it.
        /// </summary>
        public virtual bool NeedsTimeValue
        {
            get { return false; }
        }

        /// <summary>
        /// Shared prototypes for the date operations, in dropdown order.
        /// </summary>
        public static List<GridControlNumberFilter> Types = new List<GridControlNumberFilter>()
        {
            new IsOnDate(),
            new IsEarlierThan(),
            new IsLaterThan()
        };

        /// <summary>
        /// Compares calendar days only, so a cell at 23:59 on the filter's day passes. The display
        /// drops the time part to match.
        /// </summary>
        public class IsOnDate : GridControlDateFilter
        {
            protected override bool Accept( DateTime a, DateTime? b )
            {
                return b == null ? false : a.Date == b.Value.Date;
            }

            protected override bool AcceptNull( DateTime? b )
            {
                return b == null;
            }

            protected override string DisplayValue
            {
                get { return Value != null ? Value.Value.ToShortDateString() : ""; }
            }

            public override string OpLtid
            {
                get { return "GridFilterIsOnDate_LT"; }
            }
        }

        /// <summary>
        /// Passes when the cell is strictly before the filter moment; with no Value it passes every
        /// non-empty cell.
        /// </summary>
        public class IsEarlierThan : GridControlDateFilter
        {
            protected override bool Accept( DateTime a, DateTime? b )
            {
                return b == null ? false : a > b.Value;
            }

            protected override bool AcceptNull( DateTime? b )
            {
                return b != null;
            }

            public override string OpLtid
            {
                get { return "GridFilterIsEarlierThan_LT"; }
            }
        }

        /// <summary>
        /// Passes when the cell is strictly after the filter moment; with no Value nothing passes.
        /// </summary>
        public class IsLaterThan : GridControlDateFilter
        {
            protected override bool Accept( DateTime a, DateTime? b )
            {
                return b == null ? false : a < b.Value;
            }

            protected override bool AcceptNull( DateTime? b )
            {
                return false;
            }

            public override string OpLtid
            {
                get { return "GridFilterIsLaterThan_LT"; }
            }
        }
    }

    /// <summary>
    /// Checkbox-style filter: a cell passes when its value is in IncludedValues, compared by the
    /// boxed value's Equals and GetHashCode. Null is looked up as DBNull.Value, so empty cells are
    /// selected by adding that entry.
    /// </summary>
    public class GridControlPickFilter : GridControlFilter
    {
        private HashSet<Object> _IncludedValues = new HashSet<Object>();

        public override bool IsCustom
        {
            get { return false; }
        }

        public override string OpLtid
        {
            get { return ""; }
        }

        public HashSet<Object> IncludedValues
        {
            get { return _IncludedValues; }
        }

        public override bool Accept( object obj )
        {
            return IncludedValues.Contains( ( obj ?? DBNull.Value ) );
        }
    }

    public class GridControlDateTimePickFilter : GridControlPickFilter
    {
        public override bool Accept( object obj )
        {
            // Values are compared by the cell's FilterValue, not by the cell object; an empty
            // cell is looked up as DBNull.Value, as the pick list stores it.
            var cell = obj as GridControlDateTimeCell;
            return IncludedValues.Contains( cell != null ? ( object )cell.FilterValue : DBNull.Value );
        }
    }
}
