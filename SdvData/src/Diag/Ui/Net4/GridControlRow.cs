/*
 * Holds one grid row as an object array, which columns index by their DataIndex and cell templates
 * bind through Values[n].
 */
using System;
using System.Windows.Media;

namespace Alvovio.Diag.Ui.Net4
{
    public class GridControlRow
    {
        public Object[] Values { get; set; }

        public SolidColorBrush RowBackground
        {
            get
            {
                return _RowBackground;
            }
            set
            {
                _RowBackground = value;
            }
        }

        /// <summary>
        /// Rows start with a white background until one is assigned.
        /// </summary>
        private SolidColorBrush _RowBackground = Brushes.White;

        public Object this[int index] { get { return Values[index]; } set { Values[index] = value; } }

        public GridControlRow()
        {
            // An empty array, so any index read fails until Values is replaced.
            Values = new Object[0];
        }

        public GridControlRow(int column_count)
        {
            Values = new Object[column_count];
        }

    }
}
