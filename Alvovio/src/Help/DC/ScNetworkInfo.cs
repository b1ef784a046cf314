/*
 * Collects network details on Linux by running ifconfig, dig, netstat, sysctl and iptables and by
 * reading /etc/resolv.conf. OnPreCollect has to run before Run: it parses ifconfig -a into
 * NicIpTbl rows queued in _Ips and settles the domain name. Run inserts the queued rows into Db
 * first, then runs each collector in turn. Every command's run record is written to Db, with
 * failed runs marked ExecutableFailed, and successful output goes through a temp file to a text
 * view. Run ends by storing the domain name as DomainName.Nic; any exception is reported and
 * NoError is still returned.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

using Alvovio.Help;
using Alvovio.Help.ReportException;
using Alvovio.Help.DC.Files;
using Alvovio.Help.Globals;
using Alvovio.Diag.Os.Linux;

namespace Alvovio.Help.DC
{
    public class ScNetworkInfo : MultiThreadCollector
    {
        /// <summary>
        /// Domain name stored as DomainName.Nic; the host name is used instead when the domain is
        /// empty or "(none)".
        /// </summary>
        private string _DomainName;

        public override void OnPreCollect()
        {
            // This only queues rows; they get their Db and are inserted at the start of Run.
            CreateIps(Db);

            var properties = IPGlobalProperties.GetIPGlobalProperties();
            _DomainName = properties.DomainName;
            // E.g. a DomainName of "(none)" with HostName "node1" stores "node1".
            if (_DomainName.IsNullOrEmpty() || _DomainName == "(none)")
                _DomainName = properties.HostName;
        }
        private void CreateIps(Db db)
        {
            var nixTable = new NixExe("ifconfig", "-a");
            var list = NixCmd.StringsOut(nixTable, StringSplitOptions.RemoveEmptyEntries);
            // A null list from StringsOut is treated as a failed run: the record gets
            // ExecutableFailed before it is written, and no rows are queued.
            if (list == null)
            {
                nixTable.Status = NixExeTbl.Status.ExecutableFailed;
                nixTable.Write(db);
            }
            else
            {
                nixTable.Write(db);
                foreach (var item in list)
                {
                    Sql<NicIpTbl> sql = null;

                    if (item.Contains("inet addr"))
                    {
                        sql = new Sql<NicIpTbl>();
                        sql.AddField(NicIpTbl.Address_LTH, item.SplitOnWhitespace()[1].Split(':')[1]);
                        sql.AddField(NicIpTbl.AddressFamily_LTH, AddressFamily.InterNetwork.ToString());
                    }
                    else if (item.Contains("inet6 addr"))
                    {
                        sql = new Sql<NicIpTbl>();
                        // E.g. "inet6 addr: fe80::1/64 Scope:Link": token 2 is "fe80::1/64", and
                        // the part before '/' gives fe80::1.
                        sql.AddField(NicIpTbl.Address_LTH, item.SplitOnWhitespace()[2].Split('/')[0]);
                        sql.AddField(NicIpTbl.AddressFamily_LTH, AddressFamily.InterNetworkV6.ToString());
                    }
                    else if (item.Contains("inet6 "))
                    {
                        sql = new Sql<NicIpTbl>();
                        // Current format, e.g. "inet6 fe80::1  prefixlen 64  scopeid 0x20<link>".
                        sql.AddField(NicIpTbl.Address_LTH, item.SplitOnWhitespace()[1]);
                        sql.AddField(NicIpTbl.AddressFamily_LTH, AddressFamily.InterNetworkV6.ToString());
                    }
                    else if (item.Contains("inet "))
                    {
                        sql = new Sql<NicIpTbl>();
                        sql.AddField(NicIpTbl.Address_LTH, item.SplitOnWhitespace()[1]);
                        sql.AddField(NicIpTbl.AddressFamily_LTH, AddressFamily.InterNetwork.ToString());
                    }

                    // Lines that match none of the four patterns, such as flags or counters, add
                    // no row.
                    if (sql != null)
                    {
                        // Every address gets both DHCP and Static set, stored as text and as the
                        // integer of the combined value.
                        NicIpTbl.Type type = NicIpTbl.Type.DHCP | NicIpTbl.Type.Static;
                        sql.AddField(NicIpTbl.Type_LTH, type.ToString().Append());
                        sql.AddField(NicIpTbl.TypeI, (int)type);

                        _Ips.Add(sql);
                    }
                }
            }
        }
        /// <summary>
        /// Rows are inserted before CollectNetworkInfo, whose grid view reads NicIpTbl. An
        /// exception in any step skips every step after it, DomainName.Nic included, yet the status
        /// is still NoError.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            try
            {
                SdConsole.WriteLine("Collecting information on Network...");
                foreach (Sql<NicIpTbl> item in _Ips)
                {
                    item.Db = Db;
                    item.Insert();
                }
                CollectNetworkInfo();
                CollectDNSLookup();
                CollectNetStat();
                CollectNetworkHardeningInfo();
                CollectIpTables();
                CollectNameServerInfo();
                DbVar.Set<string>(Db, "DomainName.Nic", _DomainName, new ObjectName(this));
            }
            catch (Exception ex)
            {
                ex.ReportTo(To.ReportTest, Db);
            }
            return SdCmdTbl.Status.NoError;
        }
        /// <summary>
        /// Reads /etc/resolv.conf in place rather than a command's output. DeleteAfterCollecting is
        /// not set, so the file is left as it is, and AllowExecutables is set only here.
        /// </summary>
        private void CollectNameServerInfo()
        {
            var scFile = new ScTextFile();
            scFile.Path = "/etc/resolv.conf";
            scFile.ExpandBy = ExpandBy.Variables;
            scFile.SystemView = SystemView.Hidden;
            scFile.AllowExecutables = true;
            var lTextView = new ViewTextFile();
            lTextView.Path = @"Os_LT\Network_LT\NameServer1_LT".Format();
            lTextView.Source = new ObjectName(this);
            scFile.Views.Add(lTextView);
            var collector = new ScTextFiles();
            collector.Items.Add(scFile);
            collector.Name = "nameserver";
            collector.Groups.Add("Network");
            collector.DirectCmd(new ObjectName(this), "nameserver");
        }
        /// <summary>
        /// The iptables -L output, with blank lines dropped, is written to the fixed file iptables
        /// in the private temp dir. It overwrites any earlier copy and is removed once collected.
        /// </summary>
        private void CollectIpTables()
        {
            var nixTable = new NixExe("iptables", "-L");
            var list = NixCmd.StringsOut(nixTable, StringSplitOptions.RemoveEmptyEntries);
            var filePath = lTempDir + "/iptables";
            if (list == null)
            {
                nixTable.Status = NixExeTbl.Status.ExecutableFailed;
                nixTable.Write(Db);
            }
            else
            {
                nixTable.Write(Db);
                using (var file = new StreamWriter(filePath, false))
                    foreach (var row in list)
                        file.WriteLine(row);

                var scFile = new ScTextFile();
                scFile.Path = filePath;
                scFile.ExpandBy = ExpandBy.Variables;
                scFile.SystemView = SystemView.Hidden;
                scFile.DeleteAfterCollecting = true;

                var lTextView = new ViewTextFile();
                lTextView.Path = @"Os_LT\Network_LT\IPTables_LT".Format();
                lTextView.Source = new ObjectName(this);
                scFile.Views.Add(lTextView);
                var collector = new ScTextFiles();
                collector.Items.Add(scFile);
                collector.Name = "iptables";
                collector.Groups.Add("Network");
                collector.DirectCmd(new ObjectName(this), "iptables");
            }
        }
        /// <summary>
        /// Keeps only the sysctl -A lines that contain net.ipv4.tcp, net.ipv4.ip or net.core
        /// anywhere. For example, "net.ipv4.ip_forward = 0" is kept and "kernel.hostname = node1"
        /// is dropped. The run record still describes the full command.
        /// </summary>
        private void CollectNetworkHardeningInfo()
        {
            var nixTable = new NixExe("sysctl", "-A");
            var list = NixCmd.StringsOut(nixTable, StringSplitOptions.RemoveEmptyEntries);
            var filePath = lTempDir + "/sysctl";
            if (list == null)
            {
                nixTable.Status = NixExeTbl.Status.ExecutableFailed;
                nixTable.Write(Db);
            }
            else
            {
                nixTable.Write(Db);
                using (var file = new StreamWriter(filePath, false))
                    foreach (var row in list)
                        if (row.Contains("net.ipv4.tcp") || row.Contains("net.ipv4.ip") || row.Contains("net.core"))
                            file.WriteLine(row);

                var scFile = new ScTextFile();
                scFile.Path = filePath;
                scFile.ExpandBy = ExpandBy.Variables;
                scFile.SystemView = SystemView.Hidden;
                scFile.DeleteAfterCollecting = true;

                var lTextView = new ViewTextFile();
                lTextView.Path = @"Os_LT\Network_LT\NetworkHardening_LT".Format();
                lTextView.Source = new ObjectName(this);
                scFile.Views.Add(lTextView);
                var collector = new ScTextFiles();
                collector.Items.Add(scFile);
                collector.Name = "sysctl";
                collector.Groups.Add("Network");
                collector.DirectCmd(new ObjectName(this), "sysctl");
            }
        }
        private void CollectNetStat()
        {
            // Lists TCP and UDP sockets with numeric hosts and ports, extended details and the
            // owning process, through a temp file named netstat.
            var nixTable = new NixExe("netstat", "-t -u --numeric-hosts --numeric-ports -e -p");
            var list = NixCmd.StringsOut(nixTable, StringSplitOptions.RemoveEmptyEntries);
            var filePath = lTempDir + "/netstat";
            if (list == null)
            {
                nixTable.Status = NixExeTbl.Status.ExecutableFailed;
                nixTable.Write(Db);
            }
            else
            {
                nixTable.Write(Db);
                using (var file = new StreamWriter(filePath, false))
                    foreach (var row in list)
                        file.WriteLine(row);

                var scFile = new ScTextFile();
                scFile.Path = filePath;
                scFile.ExpandBy = ExpandBy.Variables;
                scFile.SystemView = SystemView.Hidden;
                scFile.DeleteAfterCollecting = true;

                var lTextView = new ViewTextFile();
                lTextView.Path = @"Os_LT\Network_LT\NetStat_LT".Format();
                lTextView.Source = new ObjectName(this);
                scFile.Views.Add(lTextView);
                var collector = new ScTextFiles();
                collector.Items.Add(scFile);
                collector.Name = "netstat";
                collector.Groups.Add("Network");
                collector.DirectCmd(new ObjectName(this), "netstat");
            }
        }
        private void CollectDNSLookup()
        {
            // dig runs with empty arguments, so it makes its default query; the output lands in
            // the temp file dig.
            var nixTable = new NixExe("dig", "");
            var list = NixCmd.StringsOut(nixTable, StringSplitOptions.RemoveEmptyEntries);
            var filePath = lTempDir + "/dig";
            if (list == null)
            {
                nixTable.Status = NixExeTbl.Status.ExecutableFailed;
                nixTable.Write(Db);
            }
            else
            {
                nixTable.Write(Db);
                using (var file = new StreamWriter(filePath, false))
                    foreach (var row in list)
                        file.WriteLine(row);

                var scFile = new ScTextFile();
                scFile.Path = filePath;
                scFile.ExpandBy = ExpandBy.Variables;
                scFile.SystemView = SystemView.Hidden;
                scFile.DeleteAfterCollecting = true;

                var lTextView = new ViewTextFile();
                lTextView.Path = @"Os_LT\Network_LT\DNSLookup_LT".Format();
                lTextView.Source = new ObjectName(this);
                scFile.Views.Add(lTextView);
                var collector = new ScTextFiles();
                collector.Items.Add(scFile);
                collector.Name = "dig";
                collector.Groups.Add("Network");
                collector.DirectCmd(new ObjectName(this), "dig");
            }
        }
        /// <summary>
        /// Runs ifconfig -a a second time to get the raw text view, separate from the parse in
        /// CreateIps.
        /// </summary>
        private void CollectNetworkInfo()
        {
            var nixTable = new NixExe("ifconfig", "-a");
            var list = NixCmd.StringsOut(nixTable, StringSplitOptions.RemoveEmptyEntries);
            var filePath = lTempDir + "/ifcfg";
            if (list == null)
            {
                nixTable.Status = NixExeTbl.Status.ExecutableFailed;
                nixTable.Write(Db);
            }
            else
            {
                nixTable.Write(Db);
                using (var file = new StreamWriter(filePath, false))
                    foreach (var row in list)
                        file.WriteLine(row);

                // One fresh ObjectName is shared by the text view, DirectCmd and the grid view, so
                // all three are filed under that name rather than this collector's.
                var nic = new ObjectName();

                var scFile = new ScTextFile();
                scFile.Path = filePath;
                scFile.ExpandBy = ExpandBy.Variables;
                scFile.SystemView = SystemView.Hidden;
                scFile.DeleteAfterCollecting = true;

                var lTextView = new ViewTextFile();
                lTextView.Path = @"Os_LT\Network_LT\IpAddress_LT".Format();
                lTextView.Source = nic;
                scFile.Views.Add(lTextView);
                var collector = new ScTextFiles();
                collector.Items.Add(scFile);
                collector.Name = "ifconfig";
                collector.Groups.Add("Network");
                collector.DirectCmd(nic, "ifconfig");

                // Grid of AddressFamily and Address from NicIpTbl, holding the rows Run inserted
                // before this call. It is written only when this second ifconfig run succeeds.
                var sql = new Sql(Db, NicIpTbl.ToString());
                sql.AddFields(NicIpTbl.AddressFamily_LTH, NicIpTbl.Address_LTH);
                new ScGridView(sql, nic, @"Os_LT\Network_LT\Ips_LT").Write(Db);
            }
        }

        /// <summary>
        /// Read once per instance at construction. Every temp file name is fixed, so each run
        /// overwrites the previous file.
        /// </summary>
        private string lTempDir = BrileRoProperties.Current.PrivateTempDir.Path;
        /// <summary>
        /// Filled by CreateIps during OnPreCollect and inserted by Run.
        /// </summary>
        private List<Sql<NicIpTbl>> _Ips = new List<Sql<NicIpTbl>>();
        
    }
}
