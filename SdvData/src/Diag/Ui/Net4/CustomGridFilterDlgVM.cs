/*
 * Drives the dialog that adds one custom filter to a grid column. The constructor picks text, date
 * or number mode from the template filter's runtime type. It fills the operation dropdown from
 * that kind's prototype list and preselects the entry whose OpLtid matches the template. On OK,
 * the mode-specific validator parses the entered value. Bad input shows a message and leaves the
 * dialog open. Otherwise it builds a fresh filter of the selected prototype's type and hands it to
 * ApplyFilter, which appends it to the column's filter list, notifies the column and closes the
 * view.
 */
#region Using
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Schema;
using System.Xml.Serialization;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Diag.Ui.Net4;
using Alvovio.Help;
#endregion

namespace Alvovio.Diag.Ui.Net4
{
    [Localize]
    internal class CustomGridFilterDlgVM : WindowViewModel<CustomGridFilterDlg>
    {
        /// <summary>
        /// template_filter decides the mode and the preselected operation; it is not itself added
        /// to the column. And is the default combine operation.
        /// </summary>
        public CustomGridFilterDlgVM( GridControlColumn column, GridControlFilter template_filter )
        {
            _Column = column;
            _TemplateFilter = template_filter;
            InitLabelAndDropdown();
            IsAnd = true;
            UpdateIsoText();
        }

        /// <summary>
        /// Focuses the value box once the view is loaded, so the user can type at once.
        /// </summary>
        protected override void OnLoaded()
        {
            View.TextBox.Focus();
        }

        public bool IsTextFilter
        {
            get { return _TemplateFilter is GridControlTextFilter; }
        }

        public bool IsDateFilter
        {
            get { return _TemplateFilter is GridControlDateFilter; }
        }

        /// <summary>
        /// Date filters derive from GridControlNumberFilter&lt;DateTime&gt;, so the date case is
        /// excluded here to keep the three mode flags exclusive.
        /// </summary>
        public bool IsNumberFilter
        {
            get { return _TemplateFilter is GridControlNumberFilter && !IsDateFilter; }
        }

        public string Title
        {
            get { return UiNames.ThisApp; }
        }

        public string Label { get; set; }

        /// <summary>
        /// The And/Or choice only matters when the column already has custom filters to combine
        /// with.
        /// </summary>
        public bool ShowCombineType
        {
            get { return _Column.HasCustomFilters; }
        }

        public bool IsAnd { get; set; }

        public bool IsOr { get; set; }

        /// <summary>
        /// Label starts as a resource id and is then formatted with the column's text. The branch
        /// order matters, because a date template would also pass a number-filter type test.
        /// </summary>
        private void InitLabelAndDropdown()
        {
            if ( IsTextFilter )
            {
                Label = "GridAddTextFilterFor_LT";
                FillFilterTypesFrom( GridControlTextFilter.Types );
            }
            else if ( IsDateFilter )
            {
                Label = "GridAddDateFilterFor_LT";
                FillFilterTypesFrom( GridControlDateFilter.Types );
            }
            else
            {
                Label = "GridAddNumberFilterFor_LT";

                // Nullable and non-nullable long columns share the integer prototypes; every other
                // numeric column type falls back to double.
                if ( _Column.DataType == typeof( long ) || _Column.DataType == typeof( long? ) )
                    FillFilterTypesFrom( GridControlNumberFilter<long>.Types );
                else
                    FillFilterTypesFrom( GridControlNumberFilter<double>.Types );
            }

            Label = LtString.Format( Label, _Column.ToString() );
        }

        [Localize]
        public List<LtString> FilterTypes { get; set; }

        /// <summary>
        /// Raises change notification so that IsDateOnly, declared as depending on this property,
        /// is refreshed when the user picks another operation.
        /// </summary>
        public int SelectedFilterIndex
        {
            get { return _SelectedFilterIndex; }
            set
            {
                _SelectedFilterIndex = value;
                OnPropertyChanged( "SelectedFilterIndex" );
            }
        }

        /// <summary>
        /// Returns the prototype at the dropdown index; only its runtime type and OpLtid are used.
        /// </summary>
        public GridControlFilter SelectedFilter
        {
            get { return _AvailableFilters[SelectedFilterIndex]; }
        }

        /// <summary>
        /// The prototype list and the display list come from the same source in the same order, so
        /// one dropdown index addresses both. Matching by OpLtid lets a template that is a
        /// different instance still select its entry.
        /// </summary>
        private void FillFilterTypesFrom<T>( List<T> types ) where T: GridControlFilter
        {
            _AvailableFilters = types.ConvertAll( t => ( GridControlFilter )t );
            FilterTypes = types.ConvertAll( t => new LtString( t.OpLtid ) );

            SelectedFilterIndex = _AvailableFilters.FindIndex( filter => filter.OpLtid == _TemplateFilter.OpLtid );
        }

        public string ValueText { get; set; }

        public bool CaseSensitive { get; set; }

        /// <summary>
        /// True when the "is on date" operation is chosen; then only the picked date is used and
        /// the time text is ignored.
        /// </summary>
        [DependsOn( "SelectedFilterIndex" )]
        public bool IsDateOnly
        {
            get { return SelectedFilter is GridControlDateFilter.IsOnDate; }
        }

        public DateTime? SelectedDate { get; set; }

        /// <summary>
        /// A new command is built on each read. The validators close the dialog only on success.
        /// </summary>
        public ICommand OkCmd
        {
            get
            {
                return new RelayCommand( o =>
                {
                    if ( IsTextFilter )
                        this.ValidateAndApplyTextFilter();
                    else if ( IsDateFilter )
                        this.ValidateAndApplyDateFilter();
                    else
                        this.ValidateAndApplyNumberFilter();
                } );
            }
        }

        /// <summary>
        /// Instantiates the selected prototype's runtime type through its parameterless
        /// constructor, so the shared prototype lists are not modified here. T must be a base of
        /// that type for the as-cast to yield the filter.
        /// </summary>
        private T CreateFilter<T>() where T : GridControlFilter
        {
            var f = Activator.CreateInstance( SelectedFilter.GetType() ) as T;
            f.CombineOp = IsAnd ? GridControlFilter.Combine.And : GridControlFilter.Combine.Or;
            return f;
        }

        private void ValidateAndApplyTextFilter()
        {
            var filter = CreateFilter<GridControlTextFilter>();
            filter.CaseSensitive = CaseSensitive;
            filter.Value = ValueText ?? "";

            ApplyFilter( filter );
        }

        /// <summary>
        /// Precondition: SelectedDate is not null, which ValidateAndApplyDateFilter checks first.
        /// Otherwise the date's short form and the time text are joined and parsed with current
        /// culture settings. For example, the picked day plus "14:30" gives that day at 14:30;
        /// unparseable text yields null.
        /// </summary>
        private DateTime? ParseDateTime()
        {
            if ( IsDateOnly )
                return SelectedDate;

            DateTime t;

            if ( DateTime.TryParse( SelectedDate.Value.ToShortDateString() + " " + ValueText, out t ) )
                return t;

            return null;
        }

        private void ValidateAndApplyDateFilter()
        {
            var filter = CreateFilter<GridControlDateFilter>();
            // The prompt embeds the current time as an example of the expected time format.
            string time_format_message = LtString.Format( "GridFilterPleaseEnterTime_LT", DateTime.Now.ToLongTimeString() );

            if ( SelectedDate == null )
            {
                LtMessageBox.Show( "GridFilterPleaseSelectDate_LT" );
                return;
            }

            // NeedsTimeValue is read from the newly created filter, which has the same type as the
            // selected prototype.
            if ( filter.NeedsTimeValue && string.IsNullOrEmpty( ValueText ) )
            {
                LtMessageBox.Show( time_format_message );
                return;
            }

            var parsed_value = ParseDateTime();

            if ( parsed_value == null )
            {
                LtMessageBox.Show( time_format_message );
                return;
            }

            filter.Value = parsed_value.Value;
            ApplyFilter( filter );
        }

        /// <summary>
        /// Dispatch follows the template filter's generic type, while the dropdown was filled
        /// according to the column's DataType.
        /// </summary>
        private void ValidateAndApplyNumberFilter()
        {
            if ( _TemplateFilter is GridControlNumberFilter<long> )
                ValidateAndApplyIntegerFilter();
            else if ( _TemplateFilter is GridControlNumberFilter<double> )
                ValidateAndApplyFPFilter();
            else
                throw new InvalidOperationException( "No filter for type " + _Column.DataType.Name );
        }

        private void ValidateAndApplyIntegerFilter()
        {
            long l;

            // Null text is parsed as empty, which fails and shows the integer prompt instead of
            // throwing.
            if ( !long.TryParse( ValueText ?? "", out l ) )
            {
                LtMessageBox.Show( "GridFilterPleaseEnterInteger_LT" );
                return;
            }

            var filter = CreateFilter<GridControlNumberFilter<long>>();
            filter.Value = l;
            ApplyFilter( filter );
        }

        private void ValidateAndApplyFPFilter()
        {
            double l;

            if ( !double.TryParse( ValueText ?? "", out l ) )
            {
                LtMessageBox.Show( "GridFilterPleaseEnterFP_LT" );
                return;
            }

            var filter = CreateFilter<GridControlNumberFilter<double>>();
            filter.Value = l;
            ApplyFilter( filter );
        }

        /// <summary>
        /// Appends rather than replaces, so earlier filters on the column stay and are combined by
        /// each filter's CombineOp. The list is created on first use.
        /// </summary>
        private void ApplyFilter( GridControlFilter filter )
        {
            if ( _Column.Filters == null )
                _Column.Filters = new List<GridControlFilter>();

            _Column.Filters.Add( filter );
            _Column.OnFiltersChanged();
            View.Close();
        }

        private GridControlColumn _Column;
        private GridControlFilter _TemplateFilter;
        private int _SelectedFilterIndex;
        private List<GridControlFilter> _AvailableFilters;
    }
}
