using System.Collections.Generic;
using System.Data;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// A table whose rows are not held: its columns are known, and each enumeration of Rows makes
    /// them one by one (detached rows of this table).
    /// </summary>
    public abstract class DataTableStreamingBase : DataTable
    {
        public new abstract IEnumerable<DataRow> Rows { get; }
    }
}
