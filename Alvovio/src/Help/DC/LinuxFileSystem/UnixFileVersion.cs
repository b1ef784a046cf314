/*
 * Holds version metadata for one file, keyed by its file UID, and moves it to and from the
 * FsFileVersion table. The columns array gives the column order that the DataRow constructor reads
 * by position, so rows fetched by Lookup map straight onto the properties. The uid constructor
 * fills every text field with "N/A" as a placeholder. An instance whose FileUID stays 0, such as
 * the shared None, reports Collected as false.
 */
using System;
using System.Linq;
using System.Data;
using Alvovio.Diag.Framework;

namespace Alvovio.Help.DC.LinuxFileSystem
{
    public class UnixFileVersion : IFileVersion
    {
        /// <summary>
        /// The order must match the DataRow constructor, which reads FileUID at offset 0 through
        /// ProductVersion at offset 6.
        /// </summary>
        internal static Field[] columns = new Field[] { Alvovio.Diag.Tables.FsFileVersion.FileUIDFK,
                                                        Alvovio.Diag.Tables.FsFileVersion.FileVersion_LTH,
                                                        Alvovio.Diag.Tables.FsFileVersion.FileDescription_LTH,
                                                        Alvovio.Diag.Tables.FsFileVersion.Comments_LTH,
                                                        Alvovio.Diag.Tables.FsFileVersion.CompanyName_LTH,
                                                        Alvovio.Diag.Tables.FsFileVersion.ProductName_LTH,
                                                        Alvovio.Diag.Tables.FsFileVersion.ProductVersion_LTH
                                                      };
        /// <summary>
        /// A shared instance with FileUID 0 and null text fields, so Collected is false for it.
        /// </summary>
        public static UnixFileVersion None = new UnixFileVersion();
        public UnixFileVersion()
        {
        }
        public UnixFileVersion(Int64 uid)
        {
            this.FileUID = uid;
            this.Version = "N/A";
            this.FileDescription = "N/A";
            this.Comments = "N/A";
            this.CompanyName = "N/A";
            this.ProductName = "N/A";
            this.ProductVersion = "N/A";
        }

        /// <summary>
        /// offset lets the version columns sit after other columns in a wider row; with offset 5,
        /// FileUID is read from column 5 and ProductVersion from column 11.
        /// </summary>
        public UnixFileVersion(DataRow row, int offset = 0)
        {
            this.FileUID = SdConvert.ChangeType(row[offset], 0L);
            this.Version = row[offset + 1].ToString();
            this.FileDescription = row[offset + 2].ToString();
            this.Comments = row[offset + 3].ToString();
            this.CompanyName = row[offset + 4].ToString();
            this.ProductName = row[offset + 5].ToString();
            this.ProductVersion = row[offset + 6].ToString();
        }
        #region IFileVersion Members

        public long FileUID { get; private set;}
        public string Version { get; private set; }
        public string FileDescription { get; private set; }
        public string Comments { get; private set; }
        public string CompanyName { get; protected set; }
        public string ProductName { get; protected set; }
        public string ProductVersion { get; protected set; }

        public bool Collected
        {
            get
            {
                // 0 is the not-collected marker; any other UID counts as collected, including
                // negative ones.
                return this.FileUID != 0L;
            }
        }

        public void Store(Db db)
        {
            Sql<Alvovio.Diag.Tables.FsFileVersion> sql = new Sql<Alvovio.Diag.Tables.FsFileVersion>(db);
            sql.AddField(Alvovio.Diag.Tables.FsFileVersion.FileUIDFK, FileUID);
            sql.AddField(Alvovio.Diag.Tables.FsFileVersion.FileVersion_LTH, Version);
            sql.AddField(Alvovio.Diag.Tables.FsFileVersion.FileDescription_LTH, FileDescription);
            sql.AddField(Alvovio.Diag.Tables.FsFileVersion.Comments_LTH, Comments);
            sql.AddField(Alvovio.Diag.Tables.FsFileVersion.CompanyName_LTH, CompanyName);
            sql.AddField(Alvovio.Diag.Tables.FsFileVersion.ProductName_LTH, ProductName);
            sql.AddField(Alvovio.Diag.Tables.FsFileVersion.ProductVersion_LTH, ProductVersion);
            // The insert is asked to throw on failure; calling this twice for the same file tries
            // two inserts.
            sql.Insert(DbException.Throw.WhenFailure);
        }
        #endregion

        public static IFileVersion Lookup(Db db, long uid)
        {
            Sql<Alvovio.Diag.Tables.FsFileVersion> sql = new Sql<Alvovio.Diag.Tables.FsFileVersion>(db);
            sql.AddFields(columns); 
            sql.Where.And(Alvovio.Diag.Tables.FsFileVersion.FileUIDFK, SqlWhere.Operator.Equals, uid);
            // Only the first matching row is used, and null is returned when no row matches.
            foreach (DataRow row in sql.ExecuteRows().Rows)
            {
                return new UnixFileVersion(row, 0);
            }
            return null;
        }

        internal static bool IsPresentInRow(DataRow row, int offset)
        {
            // An empty or DBNull cell renders as an empty string and counts as absent.
            return !String.IsNullOrEmpty(row[offset].ToString());
        }

    }
}
