/*
 * Lists running processes by running ps -axl, storing each output row as a NixProcesses record,
 * then writing the executable's record and a grid view. All work happens in Run, between BEGIN and
 * END log entries that are each written through their own short-lived connection, while rows, the
 * ps record and the view go through the Db member. If ps gives no output it is marked failed, no
 * rows are stored, and the view is still written.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Help.DC
{
    public class ScLinuxProcesses : MultiThreadCollector
    {
        public override void OnPreCollect()
        {
        }

        public override SdCmdTbl.Status Run()
        {
            SdConsole.WriteLine("Collecting information on running processes...");
            using (Db Db = Globals.UserSdb.Current.OpenDb())
                new SdCmdLog(new ObjectName(this), SdCmdLogTbl.EntryType.BEGIN, "ScLinuxProcesses::Run()").Write(Db);

            NixExe prs = new NixExe("ps", "-axl");
            var lines = Diag.Os.Linux.NixCmd.StringsOut(prs, StringSplitOptions.RemoveEmptyEntries);
            if (lines == null) { prs.Status = NixExeTbl.Status.Failed; }
            else
            {
                using (var sqlProcesses = new Sql<NixProcesses>(Db))
                {
                    // Index 0 is the ps header line, so parsing starts at 1.
                    for (int i = 1; i < lines.Length; i++)
                    {
                        var parts = lines[i].SplitOnWhitespace(StringSplitOptions.RemoveEmptyEntries);
                        // Rows need at least 13 whitespace-separated columns; the command is the
                        // thirteenth, so only its first token is stored and any arguments after a
                        // space are dropped.
                        if (parts.Length >= 13)
                        {
                            sqlProcesses.AddField(NixProcesses.ProcessFlags_LTH, parts[0]);
                            // UID, PID, PPID and priority must parse as int and VSZ and RSS as
                            // long, or the parse throws.
                            sqlProcesses.AddField(NixProcesses.UID_LTH, int.Parse(parts[1]));
                            sqlProcesses.AddField(NixProcesses.PID_LTH, int.Parse(parts[2]));
                            sqlProcesses.AddField(NixProcesses.PPID_LTH, int.Parse(parts[3]));
                            sqlProcesses.AddField(NixProcesses.Priority_LTH, int.Parse(parts[4]));
                            sqlProcesses.AddField(NixProcesses.NiceValue_LTH, parts[5]);
                            // VSZ and RSS are in KiB; they are stored as formatted size strings
                            // rather than numbers.
                            sqlProcesses.AddField(NixProcesses.VSZ_LTH, SdConvert.FormatSize(long.Parse(parts[6]) * 1024));
                            // For example an RSS of 2048 becomes 2097152 bytes before FormatSize
                            // turns it into a display string.
                            sqlProcesses.AddField(NixProcesses.RSS_LTH, SdConvert.FormatSize(long.Parse(parts[7]) * 1024));
                            sqlProcesses.AddField(NixProcesses.WChan_LTH, parts[8]);
                            sqlProcesses.AddField(NixProcesses.Status_LTH, parts[9]);
                            sqlProcesses.AddField(NixProcesses.Tty_LTH, parts[10]);
                            sqlProcesses.AddField(NixProcesses.CpuTime_LTH, parts[11]);
                            sqlProcesses.AddField(NixProcesses.Command_LTH, parts[12]);
                            sqlProcesses.Insert(DbException.Throw.IN_TRY);
                            // Clearing after each insert lets the one Sql object be reused across
                            // rows.
                            sqlProcesses.ClearFields();
                        }
                    }
                }
            }
            // The ps record is written whether or not it failed, so a failure is kept alongside
            // the empty table.
            prs.Write(Db);

            WriteViewProcesses();

            using (Db Db = Globals.UserSdb.Current.OpenDb())
                new SdCmdLog(new ObjectName(this), SdCmdLogTbl.EntryType.END, "ScLinuxProcesses::Run()").Write(Db);

            return SdCmdTbl.Status.SUCCESS;
        }

        private void WriteViewProcesses()
        {
            Sql sql = new Sql(Db, NixProcesses.ToString());
            sql.AddFields(NixProcesses.Command_LTH,
                          NixProcesses.UID_LTH,
                          NixProcesses.PID_LTH,
                          NixProcesses.PPID_LTH,
                          NixProcesses.Priority_LTH,
                          NixProcesses.ProcessFlags_LTH,
                          NixProcesses.RSS_LTH,
                          NixProcesses.Status_LTH,
                          NixProcesses.Tty_LTH,
                          NixProcesses.VSZ_LTH,
                          NixProcesses.WChan_LTH);
            new ScGridView(sql, new ObjectName(this), @"Os_LT\Processes_LT\Processes_LT").Write(Db);
        }
    }
}
