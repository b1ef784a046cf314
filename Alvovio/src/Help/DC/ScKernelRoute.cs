/*
 * Captures the kernel routing table in two phases. OnPreCollect runs route and turns each data row
 * into a pending Sql<NixKernelRoute> insert held in _Routes, built with no database attached. Run
 * later binds each one to Db, then inserts them all and writes the grid view inside a single
 * transaction. Rows are inserted only if OnPreCollect has filled _Routes before Run.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using System.Collections.Generic;

namespace Alvovio.Help.DC
{
    public class ScKernelRoute : MultiThreadCollector
    {
        private List<Sql<NixKernelRoute>> _Routes = new List<Sql<NixKernelRoute>>();

        public override void OnPreCollect()
        {
            var route = new NixExe("route", "");
            var lines = Diag.Os.Linux.NixCmd.StringsOut(route, StringSplitOptions.RemoveEmptyEntries);
            // When route gives no output the failure is recorded and _Routes stays empty, so Run
            // still writes the view but inserts no rows.
            if (lines == null) { route.Status = NixExeTbl.Status.Failed; route.Write(Db); return; }

            route.Write(Db);
            // Starts at 2 to skip the title line and the column header line that route prints
            // before the table rows.
            for (int i = 2; i < lines.Length; i++)
            {
                var parts = lines[i].SplitOnWhitespace(StringSplitOptions.RemoveEmptyEntries);
                // Rows with fewer than eight whitespace-separated columns are skipped; the first
                // eight map in order to destination, gateway, genmask, flags, metric, ref, use and
                // interface.
                if (parts.Length >= 8)
                {
                    var sqlNixKernelRoute = new Sql<NixKernelRoute>(null);
                    sqlNixKernelRoute.AddField(NixKernelRoute.Destination_LTH, parts[0].Trim());
                    sqlNixKernelRoute.AddField(NixKernelRoute.Gateway_LTH, parts[1].Trim());
                    sqlNixKernelRoute.AddField(NixKernelRoute.Genmask_LTH, parts[2].Trim());
                    sqlNixKernelRoute.AddField(NixKernelRoute.Flags_LTH, parts[3].Trim());
                    sqlNixKernelRoute.AddField(NixKernelRoute.Metric_LTH, parts[4].Trim());
                    sqlNixKernelRoute.AddField(NixKernelRoute.Ref_LTH, parts[5].Trim());
                    sqlNixKernelRoute.AddField(NixKernelRoute.Use_LTH, parts[6].Trim());
                    sqlNixKernelRoute.AddField(NixKernelRoute.Interface_LTH, parts[7].Trim());

                    _Routes.Add(sqlNixKernelRoute); 
                }
            }
        }

        public override SdCmdTbl.Status Run()
        {
            SdConsole.WriteLine("Collecting information about Kernel routing table...");
            Sql.TransactionBegin(Db);
            foreach (var r in _Routes)
            {
                // The Db is attached only here because the Sql objects were created with none in
                // OnPreCollect.
                r.Db = Db;
                r.Insert(DbException.Throw.IN_TRY);
            }
            WriteKernelRouteViews();
            Sql.TransactionEnd(Db);
            return SdCmdTbl.Status.SUCCESS;
        }

        private void WriteKernelRouteViews()
        {
            Sql sql = new Sql(Db, NixKernelRoute.ToString());
            sql.AddFields(NixKernelRoute.Destination_LTH,
                          NixKernelRoute.Interface_LTH,
                          NixKernelRoute.Flags_LTH,
                          NixKernelRoute.Gateway_LTH,
                          NixKernelRoute.Genmask_LTH,
                          NixKernelRoute.Metric_LTH,
                          NixKernelRoute.Ref_LTH,
                          NixKernelRoute.Use_LTH);

            new ScGridView(sql, new ObjectName(this), @"Os_LT\Network_LT\KernelRoute_LT").Write(Db);
        }
    }
}
