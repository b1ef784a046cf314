using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Tables
{
    /// <summary>One view of the report: who shows it (DisplayedBy) and the view object as XML.</summary>
    public class SdViewTbl : Table<SdViewTbl>
    {
        public static readonly Field DisplayedBy = F<string>("DisplayedBy");
        public static readonly Field Source = F<string>("Source");
        public static readonly Field ObjectType = F<string>("ObjectType");
        public static readonly Field Object = F<string>("Object");
    }

    /// <summary>A place of a view in the viewer's tree, such as Os_LT\Network_LT\KernelRoute_LT.</summary>
    public class SdViewPathTbl : Table<SdViewPathTbl>
    {
        public static readonly Field Path = F<string>("Path");
        public static readonly Field ViewRowIdFK = F<long>("ViewRowIdFK");
    }

    /// <summary>An SdViewTbl row read back.</summary>
    public class SdView
    {
        public long RowId { get; private set; }
        public string DisplayedBy { get; private set; }
        public string Source { get; private set; }
        public string ObjectType { get; private set; }
        public string ObjectXml { get; private set; }

        public static SdView Lookup(Db db, long rowId)
        {
            var sql = new Sql<SdViewTbl>(db);
            sql.AddFields(SdViewTbl.DisplayedBy, SdViewTbl.Source, SdViewTbl.ObjectType, SdViewTbl.Object);
            sql.Where.And(SdViewTbl.RowId, SqlWhere.Operator.Equals, rowId);
            var rows = sql.ExecuteRows().Rows;
            if (rows.Count == 0) return null;
            return new SdView
            {
                RowId = rowId,
                DisplayedBy = rows[0][0] as string,
                Source = rows[0][1] as string,
                ObjectType = rows[0][2] as string,
                ObjectXml = rows[0][3] as string
            };
        }

        /// <summary>The view object; its assembly is loaded from executionDir when it is not loaded yet.</summary>
        public object GetObject(string executionDir)
        {
            if (string.IsNullOrEmpty(ObjectType)) return null;
            Type type = Type.GetType(ObjectType);
            if (type == null)
            {
                string[] parts = ObjectType.Split(new[] { ',' }, 2);
                type = Assembly.LoadFrom(Path.Combine(executionDir, parts[1].Trim() + ".dll")).GetType(parts[0], true);
            }
            using (var reader = new StringReader(ObjectXml))
                return new XmlSerializer(type).Deserialize(reader);
        }
    }
}

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// A view the collector writes: one SdViewTbl row with the view object serialised as XML, and
    /// one SdViewPathTbl row for its place in the tree.
    /// </summary>
    public abstract class ScView
    {
        protected ScView(ObjectName source, string path)
        {
            Source = source;
            Path = path;
        }

        [XmlIgnore]
        public ObjectName Source { get; set; }
        [XmlIgnore]
        public string Path { get; set; }

        public abstract string DisplayedBy { get; }

        protected abstract object ViewObject { get; }

        public virtual long Write(Db db)
        {
            object view = ViewObject;
            var sql = new Sql<SdViewTbl>(db);
            sql.AddField(SdViewTbl.DisplayedBy, DisplayedBy);
            sql.AddField(SdViewTbl.Source, Source == null ? string.Empty : Source.Name);
            if (view != null)
            {
                var type = view.GetType();
                sql.AddField(SdViewTbl.ObjectType, type.FullName + ", " + type.Assembly.GetName().Name);
                using (var writer = new StringWriter())
                {
                    new XmlSerializer(type).Serialize(writer, view);
                    sql.AddField(SdViewTbl.Object, writer.ToString());
                }
            }
            long rowId = sql.Insert();
            var path = new Sql<SdViewPathTbl>(db);
            path.AddField(SdViewPathTbl.Path, Path);
            path.AddField(SdViewPathTbl.ViewRowIdFK, rowId);
            path.Insert();
            return rowId;
        }
    }

    /// <summary>The SELECT of a grid view, stored with the view.</summary>
    public class SqlSelectSerialize
    {
        public SqlSelectSerialize() { }

        public SqlSelectSerialize(Sql sql)
        {
            Statement = sql.StatementSelect;
        }

        public string Statement { get; set; }

        /// <summary>Per field: its name, the converter's type name and the assembly file it is in (beside the viewer).</summary>
        public List<string[]> FieldConverters { get; set; }

        /// <summary>The type a field is shown as, where it is not the type the database gives.</summary>
        public List<FieldDisplayType> FieldDisplayTypes { get; set; }

        /// <summary>Whether the rows hold values encrypted with the report's key.</summary>
        public bool HasEncryptedData { get; set; }

        public Sql GetSql(Db db)
        {
            return new Sql(db, null) { Statement = Statement };
        }
    }

    /// <summary>A grid of the rows a SELECT gives.</summary>
    public class ScGridView : ScView
    {
        private readonly Sql _Sql;

        public ScGridView(Sql sql, ObjectName source, string path) : base(source, path)
        {
            _Sql = sql;
        }

        public override string DisplayedBy { get { return "SdvData.Grid"; } }

        protected override object ViewObject { get { return new SqlSelectSerialize(_Sql); } }

        public override long Write(Db db)
        {
            // The tables the grid reads exist even when nothing was collected into them.
            _Sql.Db = db;
            _Sql.CreateTables();
            return base.Write(db);
        }
    }

    public class ExceptionSerialize
    {
        public string Message { get; set; }
        public string Source { get; set; }
        public string Stacktrace { get; set; }
        public string Type { get; set; }
    }

    /// <summary>A view that shows an exception in place of the data it stopped.</summary>
    public class ExceptionView : ScView
    {
        private readonly Exception _Exception;

        public ExceptionView(Exception exception, ObjectName source, string path) : base(source, path)
        {
            _Exception = exception;
        }

        public override string DisplayedBy { get { return "SdvData.ExceptionError"; } }

        protected override object ViewObject
        {
            get
            {
                return new ExceptionSerialize
                {
                    Message = _Exception.Message,
                    Source = _Exception.Source,
                    Stacktrace = _Exception.StackTrace,
                    Type = _Exception.GetType().FullName
                };
            }
        }
    }

    public class FlowDocSerialize
    {
        public long RowId { get; set; }
    }
}

namespace Alvovio.Diag.Tables
{
    /// <summary>A flow document (XAML) shown as a page: its row, and the view that shows it.</summary>
    public class FlowDoc : Table<FlowDoc>
    {
        public static readonly Field Name_LTH = F<string>("Name_LTH");
        public static readonly Field Doc_LTH = F<string>("Doc_LTH");
        public static readonly Field CreateClass_LTH = F<string>("CreateClass_LTH");

        private readonly ObjectName _Source;
        private readonly string _Path;

        public FlowDoc() { }

        public FlowDoc(string name, string doc, ObjectName source, string path)
        {
            Name = name;
            Doc = doc;
            _Source = source;
            _Path = path;
        }

        public string Name { get; set; }
        public string Doc { get; set; }
        public string CreateClass { get; set; }

        public void Write(Db db)
        {
            var sql = new Sql<FlowDoc>(db);
            sql.AddField(Name_LTH, Name);
            sql.AddField(Doc_LTH, Doc);
            sql.AddField(CreateClass_LTH, CreateClass);
            new View(new FlowDocSerialize { RowId = sql.Insert() }, _Source, _Path).Write(db);
        }

        public static FlowDoc Lookup(Db db, long rowId)
        {
            var sql = new Sql<FlowDoc>(db);
            sql.AddFields(Name_LTH, Doc_LTH, CreateClass_LTH);
            sql.Where.And(RowId, SqlWhere.Operator.Equals, rowId);
            var rows = sql.ExecuteRows().Rows;
            if (rows.Count == 0) return null;
            return new FlowDoc { Name = rows[0][0] as string, Doc = rows[0][1] as string, CreateClass = rows[0][2] as string };
        }

        private class View : ScView
        {
            private readonly FlowDocSerialize _Doc;

            public View(FlowDocSerialize doc, ObjectName source, string path) : base(source, path)
            {
                _Doc = doc;
            }

            public override string DisplayedBy { get { return "SdvData.FlowDoc"; } }

            protected override object ViewObject { get { return _Doc; } }
        }
    }
}

namespace Alvovio.Diag.Framework
{
    using System.Collections.Generic;
    using System.Windows.Markup;

    /// <summary>A view with no view object of its own, such as the list of collected files.</summary>
    public class ScPlainView : ScView
    {
        public ScPlainView() : base(null, null)
        {
        }

        /// <summary>Who shows the view, such as SdvData.CollectedFiles.</summary>
        public string DisplayedByName { get; set; }

        public override string DisplayedBy { get { return DisplayedByName; } }

        protected override object ViewObject { get { return null; } }
    }

    /// <summary>A script's collector of views over what the report holds, such as its files.</summary>
    [ContentProperty("Views")]
    public class ScViews : Collector
    {
        private readonly List<ScView> _Views = new List<ScView>();

        public List<ScView> Views { get { return _Views; } }

        public override Tables.SdCmdTbl.Status Run()
        {
            foreach (ScView view in Views)
            {
                if (view.Source == null) view.Source = new ObjectName(this);
                view.Write(Db);
            }
            return Tables.SdCmdTbl.Status.Done;
        }
    }
}
