using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Os
{
    /// <summary>Physical memory and swap, in bytes and as text.</summary>
    public class Memory : Table<Memory>
    {
        public static readonly Field TotalPhys_LTH = F<long>("TotalPhys_LTH");
        public static readonly Field AvailPhys_LTH = F<long>("AvailPhys_LTH");
        public static readonly Field MemoryLoad_LTH = F<int>("MemoryLoad_LTH");
        public static readonly Field TotalPageFile_LTH = F<long>("TotalPageFile_LTH");
        public static readonly Field AvailPageFile_LTH = F<long>("AvailPageFile_LTH");
        public static readonly Field TotalPhysStr_LTH = F<string>("TotalPhysStr_LTH");
        public static readonly Field AvailPhysStr_LTH = F<string>("AvailPhysStr_LTH");
        public static readonly Field MemoryLoadStr_LTH = F<string>("MemoryLoadStr_LTH");
        public static readonly Field TotalPageFileStr_LTH = F<string>("TotalPageFileStr_LTH");
        public static readonly Field AvailPageFileStr_LTH = F<string>("AvailPageFileStr_LTH");

        public ulong TotalPhys { get; set; }
        public ulong AvailPhys { get; set; }
        public uint MemoryLoad { get; set; }
        public ulong TotalPageFile { get; set; }
        public ulong AvailPageFile { get; set; }
        public string TotalPhysStr { get; set; }
        public string AvailPhysStr { get; set; }
        public string MemoryLoadStr { get; set; }
        public string TotalPageFileStr { get; set; }
        public string AvailPageFileStr { get; set; }

        /// <summary>Writes the row; with ownTransaction it is written in a transaction of its own.</summary>
        public void Write(Db db, bool ownTransaction)
        {
            if (ownTransaction) Sql.TransactionBegin(db);
            var sql = new Sql<Memory>(db);
            sql.AddField(TotalPhys_LTH, TotalPhys);
            sql.AddField(AvailPhys_LTH, AvailPhys);
            sql.AddField(MemoryLoad_LTH, MemoryLoad);
            sql.AddField(TotalPageFile_LTH, TotalPageFile);
            sql.AddField(AvailPageFile_LTH, AvailPageFile);
            sql.AddField(TotalPhysStr_LTH, TotalPhysStr);
            sql.AddField(AvailPhysStr_LTH, AvailPhysStr);
            sql.AddField(MemoryLoadStr_LTH, MemoryLoadStr);
            sql.AddField(TotalPageFileStr_LTH, TotalPageFileStr);
            sql.AddField(AvailPageFileStr_LTH, AvailPageFileStr);
            sql.Insert();
            if (ownTransaction) Sql.TransactionEnd(db);
        }
    }

    /// <summary>What the computer is called and who runs the collector.</summary>
    public class SystemInformation
    {
        public string ComputerName { get; set; }
        public string UserName { get; set; }
        public string DomainName { get; set; }
        public int ProcessorCount { get; set; }
        public string OsVersion { get; set; }
    }
}

namespace Alvovio.Diag.Framework
{
    /// <summary>What the collector learnt of the operating system, for the steps after it.</summary>
    public class OsInfo
    {
        private static readonly OsInfo _Current = new OsInfo();

        public static OsInfo Current { get { return _Current; } }

        public string OsName { get; set; }
        public string OsPlatformType { get; set; }
        public string OsArch { get; set; }
        public string OsType { get; set; }
        /// <summary>"internal" on the company's own domains, else "external".</summary>
        public string SyvenorNetwork { get; set; }
    }

    /// <summary>Named values of the report (DbVarTbl).</summary>
    public static class DbVar
    {
        public static void Set<T>(Db db, string name, T value, ObjectName source)
        {
            var sql = new Sql<DbVarTbl>(db);
            sql.AddField(DbVarTbl.Name_LTH, name);
            sql.AddField(DbVarTbl.Value_LTH, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
            sql.AddField(DbVarTbl.Type_LTH, typeof(T).FullName);
            sql.AddField(DbVarTbl.Source_LTH, source == null ? string.Empty : source.Name);
            sql.Insert();
        }

        /// <summary>The last value stored under name, or default when there is none.</summary>
        public static T Get<T>(Db db, string name)
        {
            var sql = new Sql<DbVarTbl>(db);
            sql.AddField(DbVarTbl.Value_LTH);
            sql.Where.And(DbVarTbl.Name_LTH, SqlWhere.Operator.Equals, name);
            sql.AddOrderBy(DbVarTbl.RowId, SqlInst.OrderBy.Descending);
            var rows = sql.ExecuteRows().Rows;
            return rows.Count == 0 ? default(T) : SdConvert.ChangeType<T>(rows[0][0]);
        }
    }

    /// <summary>An object kept in the report as a DbVar: its XML under the name of its class.</summary>
    public static class DbVarClass<T>
    {
        public static void Set(Db db, T value, ObjectName source)
        {
            using (var writer = new System.IO.StringWriter())
            {
                new System.Xml.Serialization.XmlSerializer(typeof(T)).Serialize(writer, value);
                DbVar.Set(db, typeof(T).Name, writer.ToString(), source);
            }
        }

        /// <summary>The object last stored for T, or default when there is none; T's assembly is loaded already, so executionDir is not searched.</summary>
        public static T Lookup(Db db, string executionDir)
        {
            string xml = DbVar.Get<string>(db, typeof(T).Name);
            if (string.IsNullOrEmpty(xml)) return default(T);
            using (var reader = new System.IO.StringReader(xml))
                return (T)new System.Xml.Serialization.XmlSerializer(typeof(T)).Deserialize(reader);
        }

        /// <summary>The object last stored under the class name source, read as the loaded class of that name; default when there is none.</summary>
        public static T Lookup(Db db, string executionDir, string source)
        {
            string xml = DbVar.Get<string>(db, source);
            if (string.IsNullOrEmpty(xml)) return default(T);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type type in types)
                    if (type != null && type.Name == source)
                        using (var reader = new System.IO.StringReader(xml))
                            return (T)new System.Xml.Serialization.XmlSerializer(type).Deserialize(reader);
            }
            return default(T);
        }
    }
}
