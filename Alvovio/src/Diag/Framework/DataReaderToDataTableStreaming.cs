using System;
using System.Data;

namespace Alvovio.Diag.Framework
{
    /// <summary>Reads the rows of a statement into a table whose columns have the types the database gives.</summary>
    public static class DataReaderToDataTableStreaming
    {
        public static DataTable SetDataTable(Db db, string statement)
        {
            return db.Run(statement, null, cmd =>
            {
                using (var reader = cmd.ExecuteReader())
                {
                    var table = new DataTable();
                    AddColumns(table, reader);
                    table.BeginLoadData();
                    while (reader.Read()) table.Rows.Add(Values(reader));
                    table.EndLoadData();
                    return table;
                }
            });
        }

        /// <summary>A column for each field of the reader, of its type (object when the database gives none).</summary>
        internal static void AddColumns(DataTable table, IDataReader reader)
        {
            for (int i = 0; i < reader.FieldCount; i++)
                table.Columns.Add(reader.GetName(i), reader.GetFieldType(i) ?? typeof(object));
        }

        internal static object[] Values(IDataReader reader)
        {
            var values = new object[reader.FieldCount];
            reader.GetValues(values);
            return values;
        }
    }
}
