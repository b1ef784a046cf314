using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using Mono.Data.Sqlite;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// One open connection to a report database (SQLite). Tables are created from their table
    /// classes the first time a statement names one of their fields.
    /// </summary>
    public class Db : IDisposable
    {
        private static readonly Dictionary<string, HashSet<Type>> _CreatedTables = new Dictionary<string, HashSet<Type>>();
        private int _TransactionDepth;

        public Db(string path)
        {
            Path = path;
            Connection = new SqliteConnection("Data Source=" + path + ";Version=3;");
            Connection.Open();
            using (var cmd = Connection.CreateCommand())
            {
                cmd.CommandText = "PRAGMA busy_timeout=30000;";
                cmd.ExecuteNonQuery();
            }
        }

        public string Path { get; private set; }
        public SqliteConnection Connection { get; private set; }
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed) return;
            if (_TransactionDepth > 0) Execute("COMMIT");
            Connection.Dispose();
            IsDisposed = true;
        }

        internal void TransactionBegin()
        {
            if (_TransactionDepth++ == 0) Execute("BEGIN");
        }

        internal void TransactionEnd()
        {
            if (_TransactionDepth > 0 && --_TransactionDepth == 0) Execute("COMMIT");
        }

        /// <summary>Runs a statement; each value is bound as @p0, @p1, ...</summary>
        public int Execute(string statement, params object[] values)
        {
            using (var cmd = Command(statement, values)) return cmd.ExecuteNonQuery();
        }

        public SqliteCommand Command(string statement, IList<object> values)
        {
            var cmd = Connection.CreateCommand();
            cmd.CommandText = statement;
            for (int i = 0; values != null && i < values.Count; i++)
                cmd.Parameters.Add(new SqliteParameter("@p" + i, ToDbValue(values[i])));
            return cmd;
        }

        /// <summary>Runs a statement through run; a failing statement throws a DbException naming it.</summary>
        public T Run<T>(string statement, IList<object> values, Func<SqliteCommand, T> run)
        {
            try
            {
                using (var cmd = Command(statement, values)) return run(cmd);
            }
            catch (SqliteException ex) { throw new DbException(ex.Message + " [" + statement + "]", ex); }
        }

        public DataTable Rows(string statement, IList<object> values)
        {
            return Run(statement, values, cmd =>
            {
                using (var reader = cmd.ExecuteReader())
                {
                    var table = new DataTable();
                    for (int i = 0; i < reader.FieldCount; i++)
                        table.Columns.Add(reader.GetName(i), typeof(object));
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        table.Rows.Add(row);
                    }
                    return table;
                }
            });
        }

        static object ToDbValue(object value)
        {
            if (value == null) return DBNull.Value;
            if (value is Enum) return Convert.ToInt64(value);
            if (value is ulong) return unchecked((long)(ulong)value);
            if (value is uint) return (long)(uint)value;
            return value;
        }

        /// <summary>Creates the table of a table class (its static Field members) if it is not there yet.</summary>
        public void EnsureTable(Type table)
        {
            lock (_CreatedTables)
            {
                HashSet<Type> created;
                if (!_CreatedTables.TryGetValue(Path, out created)) _CreatedTables[Path] = created = new HashSet<Type>();
                if (created.Contains(table)) return;
                var columns = new List<string> { "RowId INTEGER PRIMARY KEY AUTOINCREMENT" };
                foreach (var f in table.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy))
                {
                    var field = f.GetValue(null) as Field;
                    if (field != null && field.TableType == table && field.Name != "RowId")
                        columns.Add("[" + field.Name + "] " + field.SqlType);
                }
                Execute("CREATE TABLE IF NOT EXISTS [" + Field.TableName(table) + "] (" + string.Join(", ", columns) + ")");
                created.Add(table);
            }
        }

        internal static void Forget(string path)
        {
            lock (_CreatedTables) _CreatedTables.Remove(path);
        }
    }

    /// <summary>A database error; Throw tells a caller whether a failed statement throws.</summary>
    public class DbException : Exception
    {
        public DbException(string message, Exception inner = null) : base(message, inner) { }

        public enum Throw
        {
            /// <summary>A failure throws a DbException.</summary>
            Yes,
            /// <summary>Run inside the collector's own try: a failure is reported and not thrown.</summary>
            IN_TRY,
            /// <summary>A failure is reported and the call returns false.</summary>
            WhenFailure
        }
    }

    /// <summary>One column of a table class.</summary>
    public class Field
    {
        public Field(Type tableType, string name, Type valueType)
        {
            TableType = tableType;
            Name = name;
            ValueType = valueType;
        }

        public Type TableType { get; private set; }
        public string Name { get; private set; }
        public Type ValueType { get; private set; }
        public string Table { get { return TableName(TableType); } }
        public string FullName { get { return "[" + Table + "].[" + Name + "]"; } }

        internal string SqlType
        {
            get
            {
                var t = ValueType;
                if (t == typeof(string) || t == typeof(DateTime)) return "TEXT";
                if (t == typeof(double) || t == typeof(float) || t == typeof(decimal)) return "REAL";
                if (t == typeof(byte[])) return "BLOB";
                return "INTEGER";
            }
        }

        public static string TableName(Type table)
        {
            return table.Name;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Base of the table classes: the static ToString() gives the table's name, and F makes its
    /// columns.
    /// </summary>
    public abstract class Table<T> : TableRow
    {
        public new static string ToString()
        {
            return Field.TableName(typeof(T));
        }

        protected static Field F<TValue>(string name)
        {
            return new Field(typeof(T), name, typeof(TValue));
        }

        public static readonly Field RowId = new Field(typeof(T), "RowId", typeof(long));
    }
}
