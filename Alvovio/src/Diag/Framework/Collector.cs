using System;
using System.Collections.Generic;
using System.Windows.Markup;
using Alvovio.Diag.Tables;
using Alvovio.Help.Globals;

namespace Alvovio.Diag.Framework
{
    /// <summary>One item of a collection script: a collector, or an entry a collector runs.</summary>
    public abstract class ScriptItem
    {
        public enum ErrorHandling { Default, AllOK }

        public string Name { get; set; }
        public ErrorHandling AutoError { get; set; }
        public Db Db { get; set; }
        public ScriptItem Parent { get; set; }

        /// <summary>When true, the item's name is part of the source name of what it writes.</summary>
        protected virtual bool AddNameToSource { get { return false; } }

        internal string SourceName
        {
            get
            {
                string name = GetType().Name;
                if (AddNameToSource && !string.IsNullOrEmpty(Name)) name += "." + Name;
                return Parent == null ? name : Parent.SourceName + "\\" + name;
            }
        }
    }

    /// <summary>A collector: Run writes what it collects into Db and gives the run's status.</summary>
    public abstract class Collector : ScriptItem
    {
        private readonly List<string> _Groups = new List<string>();

        public List<string> Groups { get { return _Groups; } }

        public abstract SdCmdTbl.Status Run();

        /// <summary>
        /// Runs this collector at once, on its own connection to the report, and records the run.
        /// </summary>
        public SdCmdTbl.Status DirectCmd(ObjectName source, string name, ScriptItem parent = null)
        {
            Name = name;
            Parent = parent;
            using (Db db = UserSdb.Current.OpenDb())
                return RunRecorded(db, source);
        }

        /// <summary>Runs on db and writes the SdCmdTbl row of the run; an exception is reported.</summary>
        public SdCmdTbl.Status RunRecorded(Db db, ObjectName source = null)
        {
            Db = db;
            var cmd = new SdCmd(source ?? new ObjectName(this), Name ?? GetType().Name);
            try
            {
                cmd.Status = Run();
            }
            catch (Exception ex)
            {
                ex.ReportTo(db);
                cmd.Status = SdCmdTbl.Status.Fail;
            }
            cmd.Write(db);
            return cmd.Status;
        }
    }

    /// <summary>A collector of a list of script items, filled from a script through Items.</summary>
    [ContentProperty("Items")]
    public abstract class Collector<T> : Collector where T : ScriptItem
    {
        private readonly List<T> _Items = new List<T>();

        public List<T> Items { get { return _Items; } }
    }

    /// <summary>The name of what wrote a row or a view: the writing item's type and name.</summary>
    public class ObjectName
    {
        public ObjectName()
        {
            Name = string.Empty;
        }

        public ObjectName(object source)
        {
            var item = source as ScriptItem;
            Name = item != null ? item.SourceName : source.GetType().Name;
        }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>How a file path is expanded before it is collected.</summary>
    public enum ExpandBy { None, Variables }

    /// <summary>Where a collected item is shown.</summary>
    public enum SystemView { Physical, Native, Wow, Hidden, Bundle, EmptyView, CustomNx, Imaged }
}
