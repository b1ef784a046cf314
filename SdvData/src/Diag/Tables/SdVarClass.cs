using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>An SdVarClassTbl row read back.</summary>
    public class SdVarClass
    {
        public string ObjectType { get; private set; }
        public string ObjectXml { get; private set; }

        /// <summary>The first row that where selects, or null.</summary>
        public static SdVarClass Lookup(Db db, SqlWhere where)
        {
            var sql = new Sql<SdVarClassTbl>(db) { Where = where };
            sql.AddFields(SdVarClassTbl.ObjectType, SdVarClassTbl.Object);
            var rows = sql.ExecuteRows(1).Rows;
            if (rows.Count == 0) return null;
            return new SdVarClass { ObjectType = rows[0][0] as string, ObjectXml = rows[0][1] as string };
        }

        /// <summary>The object; its assembly is loaded from executionDir when it is not loaded yet.</summary>
        public object GetObject(string executionDir)
        {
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
