using System;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Help.Globals
{
    /// <summary>The report database this program writes or reads.</summary>
    public class UserSdb
    {
        public UserSdb(string path)
        {
            Sdb = new Sdb(path);
        }

        /// <summary>A report database to come: the viewer sets Sdb when it opens a report.</summary>
        public UserSdb()
        {
        }

        public static UserSdb Current { get; set; }

        public Sdb Sdb { get; set; }

        public Db OpenDb()
        {
            return Sdb.OpenDb();
        }
    }
}

namespace Alvovio.Diag.Framework
{
    /// <summary>Properties of this run: the machine's architecture and the private temp folder.</summary>
    public class BrileRoProperties
    {
        private static BrileRoProperties _Current;

        public static BrileRoProperties Current
        {
            get { return _Current ?? (_Current = new BrileRoProperties()); }
            set { _Current = value; }
        }

        public Alvovio.Diag.Tables.SdOs.OsArchitecture Architecture { get; set; }

        public bool Is32BitProcess { get { return IntPtr.Size == 4; } }

        /// <summary>True when the report holds an archive of collected files.</summary>
        public bool IsArchivePresent { get; set; }

        private PrivateDir _PrivateTempDir;

        /// <summary>A folder of this process alone, made on first use.</summary>
        public PrivateDir PrivateTempDir
        {
            get { return _PrivateTempDir ?? (_PrivateTempDir = new PrivateDir(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Alvovio-" + Guid.NewGuid().ToString("N")))); }
            set { _PrivateTempDir = value; }
        }

        public class PrivateDir
        {
            public PrivateDir(string path)
            {
                Path = path;
                Directory.CreateDirectory(path);
            }

            public string Path { get; private set; }
        }
    }

    /// <summary>A report database file.</summary>
    public class Sdb
    {
        public Sdb(string path)
        {
            Path = path;
        }

        public string Path { get; protected set; }

        /// <summary>What the report says of the system it was collected on.</summary>
        public Alvovio.Help.Globals.SdbSettings Settings
        {
            get { using (Db db = OpenDb()) return new Alvovio.Help.Globals.SdbSettings(db); }
        }

        /// <summary>The key of the report's encrypted data, once the key service gave it.</summary>
        public UserSdbKey UserSdbKey { get; } = new UserSdbKey();

        public Db OpenDb()
        {
            return new Db(Path);
        }
    }
}
