/*
 * Gathers the installed package list by running rpm, or dpkg-query when rpm gives nothing, and
 * stores each '#'-separated output line as a NixInstalledPkg row. Run does all the work in order:
 * a BEGIN log entry, the query, the row inserts, a grid view whose columns match the tool used, an
 * END log entry, then records of the executables run.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Help.DC
{
    public class ScInstalledPackages : MultiThreadCollector
    {
        public override void OnPreCollect()
        {
        }

        public override SdCmdTbl.Status Run()
        {
            SdConsole.WriteLine("Collecting information about Installed Packages...");
            // The BEGIN entry goes through its own short-lived connection, opened and disposed
            // here; the rest of Run writes through the Db member.
            using (Db Db = Globals.UserSdb.Current.OpenDb())
                new SdCmdLog(new ObjectName(this), SdCmdLogTbl.EntryType.BEGIN, "ScInstalledPackages::Run()").Write(Db);

            bool isUbuntu = false;

            // rpm lines carry five '#'-joined fields: name, version, release, size and install
            // date; dpkg-query lines carry only package and version.
            var rpmExe = new NixExe("rpm", "-qa --queryformat '%{NAME}#%{VERSION}#%{RELEASE}#%{SIZE}#%{INSTALLTIME:date}\n'");
            var dpkgExe = new NixExe("dpkg-query", "--show --showformat='${Package}#${Version}\n'");

            var packages = Diag.Os.Linux.NixCmd.StringsOut(rpmExe, StringSplitOptions.RemoveEmptyEntries);
            // A missing or empty rpm result is taken to mean rpm is absent, so dpkg-query is tried
            // and the dpkg view (name and version only) is chosen even if dpkg also yields nothing.
            if (packages == null || packages.Length == 0)
            {
                rpmExe.Status = NixExeTbl.Status.Failed;
                packages = Diag.Os.Linux.NixCmd.StringsOut(dpkgExe, StringSplitOptions.RemoveEmptyEntries);
                isUbuntu = true;
            }

            if (packages != null && packages.Length > 0)
            {
                using (Sql<NixInstalledPkg> sqlNixInstalledPkg = new Sql<NixInstalledPkg>(Db))
                {
                    foreach (var line in packages)
                    {
                        string[] pkgInfo = line.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries);

                        // Five or more fields means an rpm line, e.g. "pkg#1.0#3#4096#<date>"
                        // stores name pkg, version 1.0, release 3 and size 4096; the size must
                        // parse as an int.
                        if (pkgInfo.Length >= 5)
                        {
                            sqlNixInstalledPkg.AddField(NixInstalledPkg.PkgName_LTH, pkgInfo[0]);
                            sqlNixInstalledPkg.AddField(NixInstalledPkg.PkgVersion_LTH, pkgInfo[1]);
                            sqlNixInstalledPkg.AddField(NixInstalledPkg.PkgRelease_LTH, pkgInfo[2]);
                            sqlNixInstalledPkg.AddField(NixInstalledPkg.PkgSize_LTH, int.Parse(pkgInfo[3]));
                            sqlNixInstalledPkg.AddField(NixInstalledPkg.PkgInstallTime_LTH, pkgInfo[4]);
                            sqlNixInstalledPkg.Insert(DbException.Throw.IN_TRY);
                            // Clearing after each insert lets the one Sql object be reused for
                            // every line without carrying values over.
                            sqlNixInstalledPkg.ClearFields();
                        }
                        else if (pkgInfo.Length >= 2)
                        {
                            sqlNixInstalledPkg.AddField(NixInstalledPkg.PkgName_LTH, pkgInfo[0]);
                            sqlNixInstalledPkg.AddField(NixInstalledPkg.PkgVersion_LTH, pkgInfo[1]);
                            sqlNixInstalledPkg.Insert(DbException.Throw.IN_TRY);
                            sqlNixInstalledPkg.ClearFields();
                        }
                    }
                }
            }

            // isUbuntu is set only in the fallback branch, so the five-column view is written only
            // when rpm returned lines.
            if (isUbuntu)
            {
                WriteInstallPkgViewForUbuntu();
            }
            else
            {
                WriteInstallPkgView();
            }

            new SdCmdLog(new ObjectName(this), SdCmdLogTbl.EntryType.END, "ScInstalledPackages::Run()").Write(Db);

            rpmExe.Write(Db);

            // dpkg-query runs only in the fallback branch, so its record is skipped while its
            // status is still NOT_STARTED.
            if (dpkgExe.Status != NixExeTbl.Status.NOT_STARTED)
            {
                dpkgExe.Write(Db);
            }

            return SdCmdTbl.Status.SUCCESS;
        }

        private void WriteInstallPkgView()
        {
            Sql sql = new Sql(Db, NixInstalledPkg.ToString());
            sql.AddFields(NixInstalledPkg.PkgName_LTH, NixInstalledPkg.PkgVersion_LTH, NixInstalledPkg.PkgSize_LTH, NixInstalledPkg.PkgRelease_LTH, NixInstalledPkg.PkgInstallTime_LTH);
            new ScGridView(sql, new ObjectName(this), @"Os_LT\Packages_LT\Installed_LT").Write(Db);
        }

        /// <summary>
        /// Shows only name and version, the two columns a dpkg line fills.
        /// </summary>
        private void WriteInstallPkgViewForUbuntu()
        {
            Sql sql = new Sql(Db, NixInstalledPkg.ToString());
            sql.AddFields(NixInstalledPkg.PkgName_LTH, NixInstalledPkg.PkgVersion_LTH);
            new ScGridView(sql, new ObjectName(this), @"Os_LT\Packages_LT\Installed_LT").Write(Db);
        }
    }
}
