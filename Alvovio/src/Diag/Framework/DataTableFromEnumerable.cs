using System.Collections.Generic;
using System.Data;

namespace Alvovio.Diag.Framework
{
    /// <summary>A streaming table over rows that another enumeration makes, with the columns of schema.</summary>
    public class DataTableFromEnumerable : DataTableStreamingBase
    {
        private readonly IEnumerable<DataRow> _Rows;

        public DataTableFromEnumerable(DataTable schema, IEnumerable<DataRow> rows)
        {
            foreach (DataColumn column in schema.Columns) Columns.Add(column.ColumnName, column.DataType);
            _Rows = rows;
        }

        public override IEnumerable<DataRow> Rows { get { return _Rows; } }
    }
}
