/*
 * Records the Linux system's identity. OnPreCollect builds an SdSystem from .NET's OSVersion, the
 * process architecture and an OS name. That name is read from /etc/os-release or, failing that,
 * from lsb_release -d; OnPreCollect also reads uname -s. Run then writes, within one transaction,
 * the OsInfo.Current fields, DB variables, the SdSystem record, the command run records and the
 * local offset from UTC. OsName and OsPlatformType keep their first non-empty result, so later
 * reads reuse it without running a command again.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

using Alvovio.Help.DC.Files;
using Alvovio.Help;
using Alvovio.Diag.Os;


using Alvovio.Help.Globals;
using Alvovio.Help.ReportException;
using Alvovio.Diag.Os.Linux;

namespace Alvovio.Help.DC
{
    public class ScSdSystem : MultiThreadCollector
    {
        private SdSystem _SdSystem;
        #region Public Methods
        public override void OnPreCollect()
        {
            _SdSystem = new SdSystem()
            {
                Platform = System.Environment.OSVersion.Platform,
                ServicePack = System.Environment.OSVersion.ServicePack,
                VersionString = System.Environment.OSVersion.VersionString,
                Architecture = BrileRoProperties.Current.Architecture,
                Name = OsName,
                ProductName = OsName,
                OsType = SdOs.OsType.UnixLinux
            };
            // Reading the property here runs uname -s and caches the result for Write.
            string lOsPlatformType = OsPlatformType;
        }
        public override SdCmdTbl.Status Run()
        {
            SdConsole.WriteLine("Collecting information on System architecture...");
            // The transaction spans Write and the UTC offset, so all DB writes of this step sit in
            // one transaction.
            Sql.TransactionBegin(Db);
            Write();
            // Local minus UTC, e.g. UTC+2 gives 7200 and UTC-5 gives -18000; rounded to the
            // second, as the two clock reads lie a moment apart.
            long lSec = (long)Math.Round((DateTime.Now - DateTime.UtcNow).TotalSeconds);
            DbVar.Set<long>(Db, "LocalTimeSecondsOffsetFromUtc", lSec, new ObjectName());
            Sql.TransactionEnd(Db);

            return SdCmdTbl.Status.NoError;
        }
        #endregion Public Methods

        #region Private Methods
        private void Write()
        {
            ObjectName lObjN = new ObjectName(this);
            OsInfo.Current.OsName = OsName;
            OsInfo.Current.OsPlatformType = OsPlatformType;
            OsInfo.Current.OsArch = _SdSystem.Architecture.ToString().Trim('n');
            OsInfo.Current.OsType = _SdSystem.OsType.ToString();

            DbVar.Set<int>(Db, "Architecture.Os", (int)_SdSystem.Architecture, lObjN);
            DbVar.Set<string>(Db, "Processor.Os", _SdSystem.Processor.ToString(), lObjN);
            DbVar.Set<String>(Db, "Sd.TimeZone", TimeZone.CurrentTimeZone.StandardName, lObjN);

            _SdSystem.Write(Db);
            _catExe.Write(Db);
            // The lsb_release record is written only when its status is other than NoError; the
            // cat and uname records are always written.
            if (_lsbExe.Status != NixExeTbl.Status.NoError)
            {
                _lsbExe.Write(Db);
            }
            _unameExe.Write(Db);

        }
        string _OsPlatformType;
        string OsPlatformType
        {
            get
            {
                // A null or empty cache means uname is tried again. A thrown exception is
                // swallowed and the previous value, possibly null, is returned.
                if (!string.IsNullOrEmpty(_OsPlatformType))
                {
                    return _OsPlatformType;
                }
                try
                {
                    // E.g. "Linux\n" becomes "Linux".
                    _OsPlatformType = NixCmd.StringOut(_unameExe).Trim('\n');
                }
                catch (Exception)
                { }
                return _OsPlatformType;
            }
        }
        string _osName;
        private NixExe _catExe = new NixExe("cat", "/etc/os-release");
        private NixExe _lsbExe = new NixExe("lsb_release", "-d");
        private NixExe _unameExe = new NixExe("uname", "-s");
        string OsName
        {
            get
            {
                if (!string.IsNullOrEmpty(_osName))
                {
                    return _osName;
                }
                try
                {
                    string result;
                    // E.g. the lines NAME="Example Linux" and VERSION="1.0" give "Example Linux
                    // 1.0". Without a NAME line, _osName stays unset and ends as "Unknown", since
                    // lsb_release is tried only when cat's result is empty.
                    if (NixCmd.TryStringOut(_catExe, out result) && !result.IsNullOrEmpty())
                    {
                        var lines = result.Split('\n');
                        string linux = (GetFromKeyValues(lines, "NAME") ?? string.Empty).Trim().Trim('"');
                        string version = (GetFromKeyValues(lines, "VERSION") ?? string.Empty).Trim().Trim('"');
                        if (!linux.IsNullOrEmpty())
                        {
                            _osName = string.Format("{0} {1}", linux, version);
                        }


                    }
                    if (result.IsNullOrEmpty() && NixCmd.TryStringOut(_lsbExe, out result))
                    {
                        result = result.Trim('\n');
                        // E.g. "Description:\tExample Linux 1.0" keeps everything after the first
                        // tab, giving "Example Linux 1.0". With no tab, IndexOf gives -1 and
                        // nothing is removed.
                        _osName = result.Remove(0, result.IndexOf('\t') + 1);
                    }
                    if (_osName.IsNullOrEmpty())
                    {
                        _osName = "Unknown";
                    }
                }
                catch (Exception ex)
                {
                    // When Database is not created.
                    if (Db != null)
                    {
                        ex.ReportTo(To.ReportTest, Db);
                    }
                }
                return _osName;


            }
        }

        /// <summary>
        /// Returns, for the first line whose key matches name ignoring case, the text after the
        /// first '=' and before any second '='; it returns null if no line matches. Keys must match
        /// whole, so PRETTY_NAME does not match NAME.
        /// </summary>
        private string GetFromKeyValues(string[] keyValues,string name)
        {
            foreach (var kvPair in keyValues)
            {
                string[] kv = kvPair.Split('=');
                if (kv[0].Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return kv[1];
                }
            }
            return null;
        }
        #endregion Private Methods
    }
}
