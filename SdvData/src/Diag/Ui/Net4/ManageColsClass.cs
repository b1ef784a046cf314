using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// The View Model class for the show columns menu popup.
    /// </summary>
    public class ShowColumnsViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// Kept from the constructor but not read by the code here.
        /// </summary>
        ShowColumns _control;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="control">The show columns control using this view model.</param>
        public ShowColumnsViewModel(ShowColumns control)
        {
            _control = control;
            Items = new ObservableCollection<GridColumn>();
        }

        bool _IsDefaultButtonEnabled;
        /// <summary>
        /// True if the "Default" button is enabled.
        /// </summary>
        public bool IsDefaultButtonEnabled
        {
            get { return _IsDefaultButtonEnabled; }
            set
            {
                _IsDefaultButtonEnabled = value;
                OnPropertyChanged("IsDefaultButtonEnabled");
            }
        }
        
        /// <summary>
        /// The items bound to the list of checkbox items.
        /// </summary>
        public ObservableCollection<GridColumn> Items { get; private set; }
              
        /// <summary>
        /// Initializes this object with a collection of GridColumns.
        /// </summary>
        /// <param name="columns"></param>
        public void Initialize(ICollection<GridColumn> columns)
        {
            // Initialize can be called again. Clearing first avoids duplicate entries, but
            // handlers on the replaced items stay attached.
            Items.Clear();
            foreach(GridColumn column in columns)
            {
                // Each column is cloned, so checkbox changes affect only the copies until the
                // caller applies them.
                GridColumn newColumn = column.Clone();
                newColumn.IsVisibleChanged += ItemVisibleChanged;
                Items.Add(newColumn);
            }
            // Sets the Default button state once for the loaded items. No individual item has
            // changed yet, so null arguments are passed.
            ItemVisibleChanged(null, null);
        }

        /// <summary>
        /// Initializes this object with a collection of GridControlColumns.
        /// </summary>
        /// <param name="columns"></param>
        public void Initialize(ICollection<GridControlColumn> columns)
        {
            Items.Clear();
            // j counts every column, including skipped ones, so Index keeps the position in the
            // original grid.
            int j = 0;
            foreach (GridControlColumn column in columns)
            {
                // Columns with no DataType are not offered in the list.
                if (column.DataType != null)
                {
                    GridColumn newColumn = new GridColumn(j,
                        column.ToString(),
                        column.IsVisible,
                        column.DefaultVisible);
                    newColumn.IsVisibleChanged += ItemVisibleChanged;
                    Items.Add(newColumn);
                }
                j++;
            }
            ItemVisibleChanged(null, null);     
        }

        internal void ItemVisibleChanged(object sender, EventArgs e)
        {
            // The Default button is enabled only when at least one column differs from its default
            // visibility. With no items it is disabled.
            if (Items.Any(p => p.IsVisible != p.DefaultIsVisible))
            {
                IsDefaultButtonEnabled = true;
            }
            else
            {
                IsDefaultButtonEnabled = false;
            }
        }
 
        /// <summary>
        /// This method will validate the view model and display a message box if there is a problem.
        /// Currently there is only one rule:  at least one column must be visible.
        /// </summary>
        /// <returns>True if form validates, otherwise false</returns>
        public bool Validate()
        {
            // Passes as soon as any column is visible. If there are no items, the message is shown
            // and false is returned.
            foreach (GridColumn column in Items)
            {
                if (column.IsVisible)
                {
                    return true;
                }
            }
            SdMessageBox.Show("You must select at least one column.");
            return false;
        }

        /// <summary>
        /// Turns the visibility of all columns back to their default setting.
        /// </summary>
        public void SetDefaults()
        {
            foreach (GridColumn column in Items)
            {
                // Each assignment raises IsVisibleChanged, so the Default button state is
                // recalculated after every column change.
                column.IsVisible = column.DefaultIsVisible;
            }
        }
    }

    /// <summary>
    /// DataGridColumn wrapper class.
    /// </summary>
    public class GridColumn : DependencyObject
    {
        /// <summary>
        /// The IsVisible dependency property.  Used because the WPF data 
        /// grid does not raise property-visible events.  The data grid will
        /// bind to this property and update it.
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.Register("IsVisible", typeof(bool), typeof(GridColumn));

        /// <summary>
        /// Event which can be raised by this object.
        /// </summary>
        public event EventHandler IsVisibleChanged;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="index">The grid column index.</param>
        /// <param name="name">The column name.</param>
        /// <param name="is_visible">True means the column is currently visible, false otherwise.</param>
        /// <param name="default_visible">True means that this column should be visible by default.</param>
        public GridColumn(int index, string name, bool is_visible, bool default_visible)
        {
            this.Index = index;
            this.ColumnName = name;
            this.IsVisible = is_visible;
            this.DefaultIsVisible = default_visible;
        }

        /// <summary>
        /// The index of the column within the data grid.
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// The column name (header).
        /// </summary>
        public string ColumnName { get; private set; }

        /// <summary>
        /// True means this column is visible in the grid, otherwise false.
        /// </summary>
        public bool IsVisible
        {
            // The property is unset after registration, so its default is false. The constructor
            // always sets a value, though.
            get { return (bool)this.GetValue(IsVisibleProperty); }
            set
            {
                this.SetValue(IsVisibleProperty, value);
                // Raised on every set, even when the value does not change. Changes made through
                // the dependency property directly, such as by data binding, skip this setter and
                // do not raise the event.
                this.OnIsVisibleChanged();
            }
        }

        /// <summary>
        /// If True then this column should be visible in the grid by default.
        /// This is set externally, so if the column is initialized with a view 
        /// model, the view model initializer is responsible for initializing
        /// this value.
        /// </summary>
        public bool DefaultIsVisible
        {
            get; private set;
        }

        /// <summary>
        /// Gets the column name translated into the current Iso.
        /// </summary>
        public string TranslatedName
        {
            get
            {
                // Opens a language database on every read and disposes it before returning.
                // Binding to this property in a list costs one open per item.
                using (DbLang dblang = App.Current.OpenDbLang(TranslationContext.Ui))
                {
                    return new LtString(ColumnName, App.Current.Iso, dblang).Text;
                }

            }
        }

        /// <summary>
        /// Creates and returns a deep clone of this object.
        /// </summary>
        /// <returns>A copy of this object</returns>
        public GridColumn Clone()
        {
            // A new object with the same values and no event subscribers. The caller must attach
            // its own handlers.
            return new GridColumn(Index, ColumnName, IsVisible, DefaultIsVisible);
        }

        private void OnIsVisibleChanged()
        {
            if (IsVisibleChanged != null)
            {
                IsVisibleChanged(this, null);
            }
        }
    }
}
