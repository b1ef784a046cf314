using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Help.DC
{
    /// <summary>
    /// A collector of the OS collection: OnPreCollect gathers (it may run commands), then Run
    /// writes what was gathered. Db is set before either is called.
    /// </summary>
    public abstract class MultiThreadCollector : Collector
    {
        public abstract void OnPreCollect();

        /// <summary>Gathers, then writes, recording the run; an exception in either is reported.</summary>
        public SdCmdTbl.Status Collect(Db db)
        {
            Db = db;
            try
            {
                OnPreCollect();
            }
            catch (System.Exception ex)
            {
                ex.ReportTo(Help.ReportException.To.DcLogUi, db, GetType().Name + ".OnPreCollect");
            }
            return RunRecorded(db);
        }
    }

    /// <summary>The collectors every report of a platform holds.</summary>
    public interface IMinimalOsCollectors
    {
        List<MultiThreadCollector> MultiThreadCollectors { get; }

        void RunCollectors();
    }

    /// <summary>
    /// The computer's name, user, domain, processors and OS version, kept as the report's
    /// SystemInformation; with a view, the report's named values are shown as a grid.
    /// </summary>
    public class ScSystemInformation : MultiThreadCollector
    {
        private readonly bool _WriteView;
        private SystemInformation _Info;

        public ScSystemInformation(bool writeView)
        {
            _WriteView = writeView;
        }

        public override void OnPreCollect()
        {
            _Info = new SystemInformation
            {
                ComputerName = System.Environment.MachineName,
                UserName = System.Environment.UserName,
                DomainName = System.Environment.UserDomainName,
                ProcessorCount = System.Environment.ProcessorCount,
                OsVersion = System.Environment.OSVersion.VersionString
            };
        }

        public override SdCmdTbl.Status Run()
        {
            SdConsole.WriteLine("Collecting system information...");
            var source = new ObjectName(this);
            DbVarClass<SystemInformation>.Set(Db, _Info, source);
            DbVar.Set(Db, "ComputerName", _Info.ComputerName, source);
            if (_WriteView)
            {
                var sql = new Sql(Db, DbVarTbl.ToString());
                sql.AddFields(DbVarTbl.Name_LTH, DbVarTbl.Value_LTH);
                new ScGridView(sql, source, @"Os_LT\SystemInformation_LT").Write(Db);
            }
            return SdCmdTbl.Status.OK;
        }
    }
}
