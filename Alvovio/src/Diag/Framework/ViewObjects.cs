using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Framework
{
    /// <summary>The object of an SdvData.ViewError view: the message shown in place of the view.</summary>
    public class ErrorSerialize
    {
        public string Message { get; set; }
    }

    /// <summary>A flow document kept as a file in the user's reports folder.</summary>
    public class FlowDocFileSerialize
    {
        public string FileName { get; set; }
    }

    /// <summary>A view that shows a user control: the type and the assembly (beside the viewer) it is in.</summary>
    public class ScUserControlView : ScView
    {
        private readonly Data _Data;

        public ScUserControlView(string ucAssembly, string ucTypeName, ObjectName source, string path) : base(source, path)
        {
            _Data = new Data { UcAssembly = ucAssembly, UcTypeName = ucTypeName };
        }

        public override string DisplayedBy { get { return "SdvData.UserControlView"; } }

        protected override object ViewObject { get { return _Data; } }

        public class Data
        {
            public string UcAssembly { get; set; }
            public string UcTypeName { get; set; }
        }
    }
}

namespace Alvovio.Diag.Tables
{
    /// <summary>
    /// Builds a flow document when it is first shown: a FlowDoc row with no Doc names a class
    /// derived from this one in CreateClass, and UpdateEmptyDoc stores the document it creates.
    /// </summary>
    public abstract class FlowDoc3
    {
        protected abstract string CreateDoc(Db db);

        public static void UpdateEmptyDoc(Db db, long rowId)
        {
            FlowDoc row = FlowDoc.Lookup(db, rowId);
            if (row == null || row.Doc != null || string.IsNullOrEmpty(row.CreateClass)) return;
            var creator = (FlowDoc3)Activator.CreateInstance(Type.GetType(row.CreateClass, true));
            var sql = new Sql<FlowDoc>(db);
            sql.AddField(FlowDoc.Doc_LTH, creator.CreateDoc(db));
            sql.Where.And(FlowDoc.RowId, SqlWhere.Operator.Equals, rowId);
            sql.Update();
        }
    }
}
