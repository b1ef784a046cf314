using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Diag.Ui.Net4;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net4
{
    [Localize]
    internal class GridControlFilterMenuVM : UserControlViewModel<GridControlFilterMenu>
    {
        private GridControlColumn _Column;


        /// <summary>
        /// Builds the menu once per open; the init order matters because InitStrings reads the
        /// column name and InitPickValues reads the column's current filters.
        /// </summary>
        public GridControlFilterMenuVM(GridControlFilterMenu menu, GridControlColumn col) : base(menu)
        {
            _Column = col;
            InitStrings();
            InitTextFilters();
            InitNumberFilters();
            InitDateFilters();
            InitCustomFilters();
            InitPickValues();
        }


        protected override void OnLoaded()
        {
            base.OnLoaded();
        }


        #region Localized Strings


        public LtString ClearFilterStr { get; set; }

        public LtString TextFiltersStr { get; set; }

        public LtString NumberFiltersStr { get; set; }

        public LtString DateFiltersStr { get; set; }


        /// <summary>
        /// Column-specific text is formatted with the column's display name; the other three are
        /// plain localization ids.
        /// </summary>
        private void InitStrings()
        {
            ClearFilterStr = LtString.Format("GridClearFilterFor_LT", _Column.ToString());
            TextFiltersStr = "TextFilters_LT";
            NumberFiltersStr = "NumberFilters_LT";
            DateFiltersStr = "DateFilters_LT";
            UpdateIsoText();
        }


        #endregion
        #region Clear Filter



        /// <summary>Whether this column has been filtered in order to visually bind to color the Filter button.</summary>
        public bool IsFiltered
        {
            get { return _Column.IsFiltered; }
        }

        /// <summary>Remove any/all filters</summary>
        public ICommand ClearFilterCmd
        {
            // Setting Filters to null, not an empty list, is the cleared state that the rest of
            // this class checks for before touching the list.
            get { return new RelayCommand(o => { _Column.Filters = null; _Column.OnFiltersChanged(); }); }
        }


        #endregion
        #region Text Filter



        /// <summary>Precompiled filters for the dropdown button choices</summary>
        public List<FilterChoice> AvailableTextFilters { get; set; }


        /// <summary>Instantiate available filter templates</summary>
        private void InitTextFilters()
        {
            AvailableTextFilters = new List<FilterChoice>();
            // The loop variable is copied into its own local each pass so every lambda opens the
            // dialog with its own template.
            foreach (GridControlTextFilter local_filter in GridControlTextFilter.Types)
                AvailableTextFilters.Add(new FilterChoice(LtString.Format("{1}...", local_filter.OpLtid), () => OpenFilterDlg(local_filter)));

            OnPropertyChanged("AvailableTextFilters");
        }


        private void OpenFilterDlg(GridControlFilter template_filter)
        {
            new CustomGridFilterDlgVM(_Column, template_filter).ShowDialog();
        }



        #endregion
        #region Number Filter



        /// <summary>Whether the original column is type Number</summary>
        public bool IsNumberColumn
        {
            get { return (_Column.DataType == typeof(long) || _Column.DataType == typeof(long?) || _Column.DataType == typeof(double) || _Column.DataType == typeof(double?)); }
        }


        /// <summary>Precompiled filters for the dropdown button choices</summary>
        public List<FilterChoice> AvailableNumberFilters { get; set; }


        /// <summary>Instantiate available filter templates</summary>
        private void InitNumberFilters()
        {
            AvailableNumberFilters = new List<FilterChoice>();
            List<GridControlNumberFilter> filters;
            // Nullable long shares the long templates; every other type, including non-numeric
            // columns, falls back to the double templates.
            if (_Column.DataType == typeof(long) || _Column.DataType == typeof(long?))
                filters = GridControlNumberFilter<long>.Types;
            else
                filters = GridControlNumberFilter<double>.Types;

            foreach (GridControlNumberFilter local_filter in filters)
                AvailableNumberFilters.Add(new FilterChoice(LtString.Format("{1}...", local_filter.OpLtid), () => OpenFilterDlg(local_filter)));

            OnPropertyChanged("AvailableNumberFilters");
        }



        #endregion
        #region Date Filter



        /// <summary>Whether the original column is type DateTime</summary>
        public bool IsDateColumn
        {
            get { return (_Column.DataType == typeof(DateTime) || _Column.DataType == typeof(DateTime?)); }
        }


        /// <summary>Precompiled filters for the dropdown button choices</summary>
        public List<FilterChoice> AvailableDateFilters { get; set; }


        /// <summary>Instantiate available filter templates</summary>
        private void InitDateFilters()
        {
            AvailableDateFilters = new List<FilterChoice>();
            foreach (GridControlDateFilter local_filter in GridControlDateFilter.Types)
                AvailableDateFilters.Add(new FilterChoice(LtString.Format("{1}...", local_filter.OpLtid), () => OpenFilterDlg(local_filter)));

            // This raises a change for a name that is not a property of this class, so bindings on
            // AvailableDateFilters are not notified here.
            OnPropertyChanged("GridControlDateFilter");
        }

        #endregion
        #region Custom Filters

        /// <summary>The list of custom GridControlFilters currently applied to the column.</summary>
        public List<CustomFilter> CustomFilters { get; set; }


        /// <summary>Used to hide the Custom filter section entirely if not applicable.</summary>
        public bool HasCustomFilters
        {
            get { return ((CustomFilters != null) && (CustomFilters.Count > 0)); }
        }


        /// <summary>Fill the custom filters list from the column's current filter list.</summary>
        private void InitCustomFilters()
        {
            CustomFilters = new List<CustomFilter>();
            if (_Column.Filters != null)
            {
                bool is_first = true;
                // Every existing filter is marked checked so that RemoveUncheckedFilters on OK
                // keeps it unless the user unticks it in this menu.
                foreach (GridControlFilter filter in _Column.Filters) //Don't iterate over new List<>(Filters) because we want the CustomFilter.Filter references to affect the actual Filters
                {
                    filter.IsChecked = true;
                    if (filter.IsCustom)
                    {
                        // Only the first custom filter gets no combine operator, so its text reads
                        // without a leading "And" or "Or".
                        CustomFilters.Add(new CustomFilter(filter, is_first));
                        is_first = false;
                    }
                }
            }
        }


        /// <summary>Wrapper around GridControlFilter needed to set .CombineOp</summary>
        public class CustomFilter
        {
            public GridControlFilter Filter;
            public GridControlFilter.Combine? CombineOp; //Null only for the first filter


            public bool IsChecked
            {
                get { return Filter.IsChecked; }
                set { Filter.IsChecked = value; }
            }


            public CustomFilter(GridControlFilter f, bool is_first)
            {
                Filter = f;
                if (!is_first)
                    CombineOp = Filter.CombineOp;
            }


            public override string ToString()
            {
                return CombineOpStr + Filter.ToString().Translate();
            }


            private string CombineOpStr
            {
                get
                {
                    if (!CombineOp.HasValue)
                        return "";
                    else
                        return (CombineOp.Value == GridControlFilter.Combine.Or ? "FilterOr_LT" : "FilterAnd_LT").Translate() + " ";
                }
            }
        };

        #endregion
        #region Pick (aka Include Filter)



        /// <summary>
        /// One checklist entry; the IsChecked setter keeps the select-all box's running count in
        /// step with each toggle.
        /// </summary>
        public class PickValue : NotifyPropertyChanged, IComparable<PickValue>
        {
            private bool _IsChecked;


            public IComparable Value { get; set; }


            /// <summary>The bulk selector</summary>
            public SelectAllPickValue SelectAllBox { get; set; }


            /// <summary>The checkmark state of the value</summary>
            public virtual bool IsChecked
            {
                get
                {
                    return _IsChecked;
                }

                set
                {
                    // Only real changes adjust the count, so setting the same value twice cannot
                    // push CountChecked off by one.
                    if (value != _IsChecked)
                    {
                        if (SelectAllBox != null)
                            SelectAllBox.CountChecked += (value ? 1 : -1);
                        SetIsChecked(value);
                    }
                }
            }


            /// <summary>
            /// Changes the check without touching SelectAllBox, so bulk updates from the select-all
            /// box don't recount each item.
            /// </summary>
            public void SetIsChecked(bool value)
            {
                _IsChecked = value;
                OnPropertyChanged("IsChecked");
            }


            /// <summary>
            /// Sort order: the select-all entry always comes first, then null values, then values
            /// by their own CompareTo. Because SortedSet drops entries that compare equal,
            /// duplicate cell values collapse into one row.
            /// </summary>
            public int CompareTo(PickValue that)
            {
                if (that is SelectAllPickValue)
                {
                    if (this is SelectAllPickValue)
                        return 0;

                    return 1;
                }
                else if (this is SelectAllPickValue)
                    return -1;
                else if (Value == null)
                {
                    if (that.Value != null)
                        return -1;
                    return 0;
                }

                // Both values must be of comparable types; mixing, say, a long and a string here
                // throws.
                return Value.CompareTo(that.Value);
            }


            public override string ToString()
            {
                // Line breaks are flattened so multi-line cell text fits on one checklist row and
                // can be matched by search.
                return (Value ?? "").ToString().Replace('\r', ' ').Replace('\n', ' ');
            }
        }



        public class SelectAllPickValue : PickValue
        {
            private int _CountChecked; //Only way to check down-low if they're all selected 'cuz their is no view


            public IEnumerable<PickValue> PickValueList { get; set; }


            public int CountBoxes { get; set; }


            public int CountChecked
            {
                get { return _CountChecked; }
                set { _CountChecked = value; OnPropertyChanged("CountChecked"); } //Only exists to Binding TemplateTrigger
            }


            /// <summary>
            /// Shows checked only when every box is ticked; with CountBoxes 5 and CountChecked 4 it
            /// reads unchecked.
            /// </summary>
            [DependsOn("CountChecked")]
            public override bool IsChecked
            {
                get
                {
                    // CountBoxes is still 0 while the list is being filled, and also for an empty
                    // column, so the stored value is used instead.
                    if (CountBoxes == 0) //Haven't checked them all yet
                        return base.IsChecked;
                    return CountBoxes == CountChecked;
                }

                set
                {
                    base.IsChecked = value;
                    // The object initializer sets IsChecked before PickValueList is assigned, so
                    // there is nothing to propagate yet.
                    if (PickValueList != null) //Nonsense in the constructor
                    {
                        foreach (PickValue v in PickValueList)
                        {
                            v.SetIsChecked(value);
                            // Set directly rather than through each item's setter, so the count is
                            // exact after a bulk change.
                            CountChecked = (value ? CountBoxes : 0);
                        }
                    }
                }
            }

            public override string ToString()
            {
                return LtString.Format("({1})", "SelectAll_LT").Translate();
            }
        }




        /// <summary>Pick dropdown pop-up implementation</summary>
        public class FilterChoice
        {
            public FilterChoice(string id, Action action)
            {
                FilterLtid = id;
                Command = new RelayCommand(o => action());
            }


            public string FilterLtid { get; set; }
            public ICommand Command { get; set; }
            public override string ToString() { return FilterLtid; }
        };




        /// <summary>SearchText for the TextBox</summary>
        public string SearchText
        {
            get { return _SearchText; }
            set { _SearchText = value; UpdateSearchFilter(); }
        }
        private string _SearchText;



        /// <summary>
        /// Holds the select-all entry too; it is added last so CountBoxes excludes it.
        /// </summary>
        public SortedSet<PickValue> PickValues { get; set; } //The static actual options source



        public System.ComponentModel.ICollectionView PickValuesView { get; set; } //Filtered from PickValues by the text box



        /// <summary>Look in the filter list for the special pick filter and return it.</summary>
        private GridControlPickFilter GetCurrentPickFilter()
        {
            if (_Column.Filters != null)
                return (_Column.Filters.Find(filter => filter is GridControlPickFilter) as GridControlPickFilter);

            return null;
        }



        private SelectAllPickValue _SelectAllValue;


        /// <summary>Look for an existing pick filter object and default check/uncheck items accordingly.</summary>
        public void InitPickValues()
        {
            PickValues = new SortedSet<PickValue>();
            // PickValueList points to the same set, so the select-all box will see items added
            // later.
            _SelectAllValue = new SelectAllPickValue { PickValueList = PickValues };
            FillPickValues();
            _SelectAllValue.CountBoxes = PickValues.Count;
            // Counted after filling, since the items increment CountChecked only when SelectAllBox
            // was already set as they were created.
            _SelectAllValue.CountChecked = PickValues.Count(pick => pick.IsChecked);

            PickValues.Add(_SelectAllValue);
            PickValuesView = System.Windows.Data.CollectionViewSource.GetDefaultView(PickValues);
        }


        private void FillPickValues()
        {
            if (_Column == null || _Column.GridVM == null)
                return;

            GridControlPickFilter pickfilter = GetCurrentPickFilter();
            foreach (GridControlRow row in _Column.GridVM.GetAllRowsMatchingCustomFilter(_Column))
            {
                IComparable value = _Column.GetCellValue(row) as IComparable;
                // Only non-nullable DateTime columns are reduced to the date; the cell is expected
                // to be a GridControlDateTimeCell.
                if (_Column.DataType == typeof(DateTime) && value != null)
                    value = (value as GridControlDateTimeCell).FilterValue; //Ignore time of day so that all day on 12/17/2014 aggregates as it should.

                // With no pick filter yet, every value starts checked.
                bool is_checked = (pickfilter == null || pickfilter.IncludedValues.Contains(value ?? (object)System.DBNull.Value));
                PickValues.Add(new PickValue { Value = value, IsChecked = is_checked, SelectAllBox = _SelectAllValue });
            }
        }


        #endregion
        #region Cancel/Ok Buttons



        public ICommand CancelCmd
        {
            get { return new RelayCommand(o => View.IsOpen = false); }
        }


        public ICommand OkCmd
        {
            get
            {
                return new RelayCommand(o =>
                {
                    // Order matters: unchecked filters are dropped first, hidden search misses are
                    // unticked next, and only then is the pick filter rebuilt from the checks.
                    RemoveUncheckedFilters();
					if (!String.IsNullOrEmpty(SearchText))
						FilterPickList();
					ReplacePickFilter();
                    View.IsOpen = false;
                    _Column.OnFiltersChanged();
                });
            }
        }


		/// <summary>In order to ignore the SearchText filtering nature, we are uncheck the hidden filtered fields in OK button click when a search text is provided. 
		/// This should be done before replacing the pick filter</summary>
		private void FilterPickList()
		{
			// Values hidden by the search box are unticked so OK keeps only what was visible and
			// checked.
			foreach (PickValue pick in PickValues)
			{
				if (!AcceptSearchText(pick))
					pick.IsChecked = false;
			}
		}

        /// <summary>Act on the Cancel/Ok/etc buttons</summary>
        private void RemoveUncheckedFilters()
        {
            if (_Column.Filters != null)
                _Column.Filters.RemoveAll(filter => !filter.IsChecked);
        }


        /// <summary>Stick the new filter in place, copied from CustomGridFilterDlg</summary>
        private void AddFilter(GridControlFilter filter)
        {
            if (_Column.Filters == null)
                _Column.Filters = new List<GridControlFilter>();
            _Column.Filters.Add(filter);
        }



        /// <summary>Make or update the existing pickfilter with the value selections</summary>
        private void ReplacePickFilter()
        {
            // The select-all entry is in the set too, but with every value checked no pick filter
            // is needed, so the existing one is simply removed.
            if (PickValues.All(pick => pick.IsChecked)) //Quick optimization: if everybody's checked, there's basically no filter.
            {
                RemovePickFilter();
                return;
            }

            GridControlPickFilter pickfilter = GetCurrentPickFilter() ?? CreatePickFilter();
            ModifyPickFilter(pickfilter);
        }


        private GridControlPickFilter CreatePickFilter()
        {
            // Date columns need their own pick filter type because their picked values are dates
            // without time.
            if (_Column.DataType == typeof(DateTime) || _Column.DataType == typeof(DateTime?))
                return new GridControlDateTimePickFilter();

            return new GridControlPickFilter();
        }


        private void ModifyPickFilter(GridControlPickFilter pickfilter)
        {
            foreach (PickValue pick in PickValues)
            {
                if (!(pick is SelectAllPickValue)) //Bulk selector does not directly correspond to an included value
                {
                    object value = pick.Value;
                    // Null cell values are stored as DBNull in the included set.
                    if (value == null)
                        value = System.DBNull.Value;
                    if (pick.IsChecked)
                        pickfilter.IncludedValues.Add(value);
                    else
                        pickfilter.IncludedValues.Remove(value);
                }
            }

            // Removes every non-custom filter, this pick filter included, before adding it again,
            // so exactly one pick filter remains.
            RemovePickFilter(); //Since we can't edit the GridControlPickFilter in place, delete the old one first
            AddFilter(pickfilter);
        }


        /// <summary>Remove the pick filter, if it exists. Any/all custom "filters" (not the dlg) are preserved.</summary>
        private void RemovePickFilter()
        {
            if (_Column.Filters != null)
                _Column.Filters.RemoveAll(filter => !filter.IsCustom);
        }



        #endregion
        #region Search



        /// <summary>Once the SearchText field is set, update PickValuesView</summary>
        private void UpdateSearchFilter()
        {
            if (PickValuesView != null)
                PickValuesView.Filter = AcceptSearchText;
        }


        /// <summary>Filters off PickValue.ToString().Contains(SearchText).</summary>
        private bool AcceptSearchText(object o)
        {
            if (String.IsNullOrEmpty(_SearchText))
                return true;

            // Select-all always stays visible so the user can bulk toggle a filtered list.
            if (o is SelectAllPickValue)
                return true;

            return ((o ?? "").ToString().Contains(_SearchText, StringComparison.CurrentCultureIgnoreCase));
        }



        #endregion
    }
}
