using System;
using System.Collections.Generic;
using System.Data;

namespace Alvovio.Diag.Framework
{
    /// <summary>Base of the table classes whose objects are rows read back from their table.</summary>
    public abstract class TableRow
    {
        /// <summary>The rows sql gives after fields are added to it, each made into a T by make.</summary>
        protected static List<T> ReadRows<T>(Sql sql, Func<DataRow, T> make, params Field[] fields)
        {
            sql.AddFields(fields);
            var rows = new List<T>();
            foreach (DataRow row in sql.ExecuteRows().Rows) rows.Add(make(row));
            return rows;
        }
    }
}
