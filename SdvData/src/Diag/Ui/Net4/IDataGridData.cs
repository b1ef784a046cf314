/*
 * Describes what a data grid needs: its column headers, its sort order and its rows.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Alvovio.Diag.Ui.Net4
{
    public interface IDataGridData
    {
        List<SdDataGridHeader> Headers { get; }
        Collection<SortDescription> SortDescriptions { get; set; }
        IEnumerable<object> Items { get; }
    }
}
