using System.Collections.Generic;
using System.Data;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// The rows of a statement read from the database as they are enumerated, not held in memory.
    /// The table owns db and closes it when it is disposed.
    /// </summary>
    public class DataTableStreaming : DataTableStreamingBase
    {
        private readonly Db _Db;
        private readonly string _Statement;

        /// <summary>Runs the statement once for its columns; a failing statement throws a DbException.</summary>
        public DataTableStreaming(Db db, string statement)
        {
            _Db = db;
            _Statement = statement;
            db.Run(statement, null, cmd =>
            {
                using (var reader = cmd.ExecuteReader())
                    DataReaderToDataTableStreaming.AddColumns(this, reader);
                return this;
            });
        }

        public override IEnumerable<DataRow> Rows
        {
            get
            {
                using (var cmd = _Db.Command(_Statement, null))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        DataRow row = NewRow();
                        row.ItemArray = DataReaderToDataTableStreaming.Values(reader);
                        yield return row;
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _Db.Dispose();
            base.Dispose(disposing);
        }
    }
}
