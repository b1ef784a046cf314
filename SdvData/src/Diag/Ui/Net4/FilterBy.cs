/*
 * Defines one entry of the directory filter list: a display name, a code from Filters, and a Count
 * that raises a change notification only when its value really changes. CreateList builds a fresh
 * collection with one entry per Filters value, each starting at zero.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// Dir Filter Items
    /// </summary>
    public class FilterBy : UiPropertyChange
    {
        public string Name { get; private set; }
        public Filters Code { get; private set; }

        public enum Filters
        {
            /// <summary>
            /// Implicit numbering makes Collected 0, NotExists 1 and Errors 2.
            /// </summary>
            Collected = 0, NotExists, Errors
        };

        int _Count;
        public int Count 
        {
            get { return _Count; }
            set
            {
                // Assigning the current value does nothing; setting Count from 3 to 3 raises no
                // notification, from 3 to 4 raises one.
                if (value != _Count)
                {
                    _Count = value;
                    OnPropertyChanged("Count");
                }
            }
        }

        /// <summary>
        /// Create one filter entry
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="code">Code</param>
        public FilterBy(string name, Filters code)
        {
            this.Name = name;
            this.Code = code;
            // The field already defaults to 0, so this assignment raises no notification.
            this.Count = 0;
        }

        /// <summary>
        /// Create an instance of all the filters
        /// </summary>
        /// <returns></returns>
        public static ObservableCollection<FilterBy> CreateList()
        {
            // Populate dir filter options
            return new ObservableCollection<FilterBy>
            {
                new FilterBy("Collected",FilterBy.Filters.Collected),
                new FilterBy("Does not Exist",FilterBy.Filters.NotExists),
                new FilterBy("Collection Error", FilterBy.Filters.Errors),
            };
        }
    }
}
