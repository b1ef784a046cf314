/*
 * Builds SQL text from fields and runs it through Db, passing every value as a positional
 * parameter @p0, @p1 and so on. StatementSelect assembles a SELECT from the select terms, joins,
 * SqlWhere and order terms, or returns a given Statement. Insert, Update and Delete build their
 * own text. Every run first passes through Prepare, which needs a Db and ensures the table of each
 * field involved exists. SqlWhere keeps conditions with {n} marks that Text renders as parameter
 * names from a chosen start, so Update can number its WHERE values after its SET values. The text
 * uses SQLite forms such as COLLATE NOCASE and last_insert_rowid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Alvovio.Diag.Framework
{
    /// <summary>The words of the SQL builder.</summary>
    public abstract class SqlInst
    {
        public enum OrderBy { Ascending, Descending, AscendCaseIns, DescendCaseIns }

        public enum JoinType { Inner, Left }

        public enum Keyword { DISTINCT, COUNT }
    }

    /// <summary>
    /// Builds one SELECT, INSERT or UPDATE over a table from its Fields; every value goes to the
    /// database as a parameter.
    /// </summary>
    public class Sql : SqlInst, IDisposable
    {
        /// <summary>
        /// Text of each select term; _SelectFields holds the fields behind them, so Prepare can
        /// ensure their tables.
        /// </summary>
        private readonly List<string> _Select = new List<string>();
        private readonly List<Field> _SelectFields = new List<Field>();
        private readonly List<KeyValuePair<Field, object>> _Values = new List<KeyValuePair<Field, object>>();
        private readonly List<string> _Joins = new List<string>();
        /// <summary>
        /// Fields used by joins and ORDER BY; they are read only by Prepare, to ensure their tables
        /// exist.
        /// </summary>
        private readonly List<Field> _JoinFields = new List<Field>();
        private readonly List<string> _OrderBy = new List<string>();
        private SqlWhere _Where;

        public Sql(Db db, string table)
        {
            Db = db;
            TableName = table;
        }

        public Db Db { get; set; }
        public string TableName { get; protected set; }
        protected virtual Type TableType { get { return null; } }

        public SqlWhere Where
        {
            // Created on first use, so sql.Where.And(...) needs no setup; every builder checks for
            // null and IsEmpty, so an untouched Where adds no clause.
            get { return _Where ?? (_Where = new SqlWhere()); }
            set { _Where = value; }
        }

        public void AddField(Field field)
        {
            _SelectFields.Add(field);
            _Select.Add(field.FullName);
        }

        public void AddField(Field field, object value)
        {
            _Values.Add(new KeyValuePair<Field, object>(field, value));
        }

        public void AddFields(params Field[] fields)
        {
            foreach (var f in fields) AddField(f);
        }

        public void AddFieldKeyword(Field field, Keyword keyword)
        {
            _SelectFields.Add(field);
            // COUNT is aliased to the field's Name so the result column keeps that name; DISTINCT
            // just prefixes the full name.
            _Select.Add(keyword == Keyword.COUNT ? "COUNT(" + field.FullName + ") AS [" + field.Name + "]" : "DISTINCT " + field.FullName);
        }

        public void AddOrderBy(Field field, OrderBy order)
        {
            _JoinFields.Add(field);
            string ci = order == OrderBy.AscendCaseIns || order == OrderBy.DescendCaseIns ? " COLLATE NOCASE" : "";
            // DescendCaseIns gives " COLLATE NOCASE DESC", and Ascending gives " ASC".
            string dir = order == OrderBy.Descending || order == OrderBy.DescendCaseIns ? " DESC" : " ASC";
            _OrderBy.Add(field.FullName + ci + dir);
        }

        /// <summary>Joins the table of <paramref name="joined"/> on joined = on.</summary>
        public void Join(JoinType type, Field joined, Field on)
        {
            _JoinFields.Add(joined);
            _JoinFields.Add(on);
            // A Left join of joined on on gives " LEFT JOIN [table of joined] ON joined = on",
            // appended after FROM in order.
            _Joins.Add((type == JoinType.Left ? " LEFT JOIN [" : " INNER JOIN [") + joined.Table + "] ON " + joined.FullName + " = " + on.FullName);
        }

        public void ClearFields()
        {
            _Values.Clear();
        }

        /// <summary>A whole statement given as it is, such as one stored with a view.</summary>
        public string Statement { get; set; }

        public string StatementSelect
        {
            get
            {
                // A given Statement wins, and every added field, join, condition and order is
                // ignored.
                if (Statement != null) return Statement;
                var sb = new StringBuilder("SELECT ");
                sb.Append(_Select.Count == 0 ? "*" : string.Join(", ", _Select));
                sb.Append(" FROM [").Append(TableName).Append("]");
                foreach (var j in _Joins) sb.Append(j);
                // Text(0) numbers the WHERE values from @p0, because a SELECT binds no other
                // values.
                if (_Where != null && !_Where.IsEmpty) sb.Append(" WHERE ").Append(_Where.Text(0));
                if (_OrderBy.Count > 0) sb.Append(" ORDER BY ").Append(string.Join(", ", _OrderBy));
                return sb.ToString();
            }
        }

        /// <summary>Inserts the added values as one row and returns its RowId.</summary>
        public long Insert(DbException.Throw onFailure = DbException.Throw.Yes)
        {
            var names = _Values.Select(v => "[" + v.Key.Name + "]");
            var marks = _Values.Select((v, i) => "@p" + i);
            string statement = "INSERT INTO [" + TableName + "] (" + string.Join(", ", names) + ") VALUES (" + string.Join(", ", marks) + ")";
            // With no values there is no column list, so the row takes every default.
            if (_Values.Count == 0) statement = "INSERT INTO [" + TableName + "] DEFAULT VALUES";
            Run(statement, _Values.Select(v => v.Value).ToList());
            // The rowid comes from a second statement run after the insert.
            return Convert.ToInt64(Scalar("SELECT last_insert_rowid()", null));
        }

        /// <summary>Sets the added values on the rows that Where selects; returns how many changed.</summary>
        public int Update(DbException.Throw onFailure = DbException.Throw.Yes)
        {
            var values = _Values.Select(v => v.Value).ToList();
            // Two values A and B give "[A] = @p0, [B] = @p1"; Text(2) then starts the WHERE marks
            // at @p2, and the WHERE values are appended after them, so names and list positions
            // match.
            string sets = string.Join(", ", _Values.Select((v, i) => "[" + v.Key.Name + "] = @p" + i));
            string statement = "UPDATE [" + TableName + "] SET " + sets;
            if (_Where != null && !_Where.IsEmpty)
            {
                statement += " WHERE " + _Where.Text(values.Count);
                values.AddRange(_Where.Values);
            }
            // The count is what ExecuteNonQuery reports.
            return Run(statement, values);
        }

        public DataTable ExecuteRows()
        {
            Prepare();
            return Db.Rows(StatementSelect, WhereValues);
        }

        /// <summary>At most limit rows; 0 gives them all.</summary>
        public DataTable ExecuteRows(int limit)
        {
            Prepare();
            // ExecuteRows(1) appends " LIMIT 1"; zero or a negative limit adds nothing.
            return Db.Rows(StatementSelect + (limit > 0 ? " LIMIT " + limit : ""), WhereValues);
        }

        public object ExecuteScalar()
        {
            return Scalar(StatementSelect, WhereValues);
        }

        public T ExecuteScalar<T>()
        {
            return SdConvert.ChangeType<T>(ExecuteScalar());
        }

        /// <summary>Deletes the rows that Where selects; returns how many went.</summary>
        public int Delete()
        {
            string statement = "DELETE FROM [" + TableName + "]";
            // With no condition, every row of the table is deleted.
            if (_Where != null && !_Where.IsEmpty) statement += " WHERE " + _Where.Text(0);
            return Run(statement, WhereValues);
        }

        public bool IsRowsReturned
        {
            // Runs the whole query and counts the rows it gives.
            get { return ExecuteRows().Rows.Count > 0; }
        }

        public static T ExecuteScalar<T>(Db db, string statement)
        {
            using (var cmd = db.Command(statement, null))
            {
                object o = cmd.ExecuteScalar();
                // Null or DBNull gives default(T), such as 0 for int; other values go through
                // Convert.ChangeType, which throws when they cannot become a T.
                return o == null || o is DBNull ? default(T) : (T)Convert.ChangeType(o, typeof(T));
            }
        }

        public static void TransactionBegin(Db db)
        {
            db.TransactionBegin();
        }

        public static void TransactionEnd(Db db)
        {
            db.TransactionEnd();
        }

        public void Dispose()
        {
        }

        private List<object> WhereValues
        {
            // A new list on every call, empty when there is no Where.
            get { return _Where == null ? new List<object>() : _Where.Values.ToList(); }
        }

        private object Scalar(string statement, IList<object> values)
        {
            Prepare();
            return Db.Run(statement, values, cmd => cmd.ExecuteScalar());
        }

        private int Run(string statement, IList<object> values)
        {
            Prepare();
            return Db.Run(statement, values, cmd => cmd.ExecuteNonQuery());
        }

        /// <summary>Creates every table this statement names.</summary>
        public void CreateTables()
        {
            Prepare();
        }

        private void Prepare()
        {
            // Every run, and CreateTables, needs a Db; without one this throws before any SQL is
            // built.
            if (Db == null) throw new DbException("No database for " + TableName);
            if (TableType != null) Db.EnsureTable(TableType);
            var fields = _SelectFields.Concat(_JoinFields).Concat(_Values.Select(v => v.Key));
            if (_Where != null) fields = fields.Concat(_Where.Fields);
            // Distinct ensures each table once, even when many fields share it.
            foreach (var t in fields.Select(f => f.TableType).Distinct()) Db.EnsureTable(t);
        }
    }

    public class Sql<T> : Sql
    {
        public Sql() : this(null) { }

        public Sql(Db db) : base(db, Field.TableName(typeof(T))) { }

        /// <summary>
        /// Non-null, so Prepare ensures T's table even when no field is added.
        /// </summary>
        protected override Type TableType { get { return typeof(T); } }
    }

    /// <summary>The WHERE clause: conditions joined by AND or OR, values as parameters.</summary>
    public class SqlWhere
    {
        /// <summary>In takes a collection of values: field IN (each value as a parameter).</summary>
        public enum Operator { Equals, NotEquals, Less, Greater, LessOrEqual, GreaterOrEqual, Like, In }

        /// <summary>
        /// Each part starts with " AND " or " OR " and holds {n} marks that index _Values.
        /// </summary>
        private readonly List<string> _Parts = new List<string>();
        private readonly List<object> _Values = new List<object>();
        private readonly List<Field> _Fields = new List<Field>();

        public SqlWhere And(Field field, Operator op, object value)
        {
            return Add(" AND ", field, op, value);
        }

        public SqlWhere Or(Field field, Operator op, object value)
        {
            return Add(" OR ", field, op, value);
        }

        /// <summary>Adds the conditions of group, in brackets, as one condition.</summary>
        public SqlWhere And(SqlWhere group)
        {
            if (group.IsEmpty) return this;
            // Renumbers the group's marks after this where's values: with 2 values here and one in
            // the group, the group's {0} is written out as a literal "{2}", which Text later
            // fills.
            int shift = _Values.Count;
            _Parts.Add(" AND (" + group.Joined(group._Values.Select((v, i) => "{" + (shift + i) + "}").ToArray()) + ")");
            _Fields.AddRange(group._Fields);
            _Values.AddRange(group._Values);
            return this;
        }

        internal bool IsEmpty { get { return _Parts.Count == 0; } }
        internal IEnumerable<object> Values { get { return _Values; } }
        internal IEnumerable<Field> Fields { get { return _Fields; } }

        internal string Text(int firstParameter)
        {
            // Two values with Text(2) become @p2 and @p3.
            return Joined(_Values.Select((v, i) => "@p" + (firstParameter + i)).ToArray());
        }

        /// <summary>The conditions with each value's {n} mark replaced by names[n].</summary>
        private string Joined(string[] names)
        {
            var sb = new StringBuilder();
            foreach (string part in _Parts) sb.Append(string.Format(part, names));
            // Drops the first conjunction, " AND " being 5 characters and " OR " 4; callers check
            // IsEmpty first, since _Parts[0] must exist.
            return sb.ToString().Substring(_Parts[0].StartsWith(" AND ") ? 5 : 4);
        }

        private SqlWhere Add(string conj, Field field, Operator op, object value)
        {
            _Fields.Add(field);
            if (op == Operator.In)
            {
                var marks = new List<string>();
                foreach (object v in (System.Collections.IEnumerable)value)
                {
                    marks.Add("{" + _Values.Count + "}");
                    _Values.Add(v);
                }
                // An empty collection gives IN (NULL), which matches no row.
                _Parts.Add(conj + field.FullName + (marks.Count == 0 ? " IN (NULL)" : " IN (" + string.Join(", ", marks) + ")"));
                return this;
            }
            // A Greater condition with 2 earlier values adds conj + FullName + " > {2}".
            _Parts.Add(conj + field.FullName + " " + OperatorText(op) + " {" + _Values.Count + "}");
            _Values.Add(value);
            return this;
        }

        private static string OperatorText(Operator op)
        {
            switch (op)
            {
                case Operator.NotEquals: return "<>";
                case Operator.Less: return "<";
                case Operator.Greater: return ">";
                case Operator.LessOrEqual: return "<=";
                case Operator.GreaterOrEqual: return ">=";
                case Operator.Like: return "LIKE";
                // Equals ends here as "="; In never reaches this switch, because Add handles it
                // first.
                default: return "=";
            }
        }
    }
}
