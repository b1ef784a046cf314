/*
 * Bundles a grid's column headers and row objects with a sort collection that is created fresh for
 * each instance.
 */
using Alvovio.Diag.Ui.Net4;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// Plain holder passed to SdDataGridVm.Data; SortDescriptions starts empty (no sort).
    /// </summary>
    public class DataGridData : IDataGridData
    {
        public List<SdDataGridHeader> Headers { get; set; }
        public Collection<SortDescription> SortDescriptions { get; set; }
        public IEnumerable<object> Items { get; set; }

        /// <summary>
        /// Headers and items are stored by reference, so later changes to the passed list show
        /// through this holder.
        /// </summary>
        public DataGridData(List<SdDataGridHeader> headers, IEnumerable<object> items)
        {
            Headers = headers;
            Items = items;
            SortDescriptions = new Collection<SortDescription>();
        }
    }
}
