/*
 * Holds the state shared by file, directory and drive records (attributes, existence, error code,
 * name, parent link, times and UIDs) and exposes it through IFsObject, mostly as read-only
 * properties over protected fields that derived constructors fill in. Parent is resolved lazily
 * from the database through ParentUID and then cached, and NativePath is built by walking that
 * Parent chain upward. DoDb lets these lookups reuse the Db given at construction while it is
 * still open, and otherwise open a temporary one from the current user database and dispose it
 * afterward.
 */
using System;
using System.Linq;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Help.DataCollector.FileSys;

namespace Alvovio.Help.DC.LinuxFileSystem
{
    public abstract class BaseFs : IFsObject
    {
        protected FileAttributes m_Attrib = FileAttributes.Normal;
        /// <summary>
        /// May be null; DoDb then opens a short-lived database for each lookup instead of reusing
        /// this one.
        /// </summary>
        protected Db m_Db;
        protected bool m_Exist;
        protected bool m_HasPermission;
        protected bool m_IsError;
        /// <summary>
        /// Stays -1 until a derived constructor stores a code; UnixFileInfoSd counts only 0 as a
        /// clean read when deciding whether contents are in the database.
        /// </summary>
        protected long m_Error = -1;
        protected string m_Name = string.Empty;
        protected string m_NativePath = string.Empty;
        protected IDirectoryInfo m_ParentDirInfo = null;
        /// <summary>
        /// Defaults to -1, which is not the no-parent marker: only 0 makes Parent return null
        /// without a lookup.
        /// </summary>
        protected long m_ParentUID = -1;
        protected uint m_ReparseTag;
        protected string m_shortName = string.Empty;
        protected DateTime m_TimeAccessed = DateTime.MinValue;
        protected DateTime m_TimeCreated = DateTime.MinValue;
        protected DateTime m_TimeModified = DateTime.MinValue;
        /// <summary>
        /// long.MinValue marks a record whose UID was never assigned.
        /// </summary>
        protected long m_UID = long.MinValue;
        protected IDirectoryInfo m_Wow64Parent;
        protected long m_Wow64ParentUID = long.MinValue;

        // Base Constructor for File, Drive, and Directory Informations
        public BaseFs()
        {
            this.m_Db = null;
        }

        // Base Contructor Database for File,Drive, and Directory Informations
        public BaseFs(Db db)
        {
            this.m_Db = db;
        }
        #region IFsObject Members

        public FileAttributes Attributes
        {
            get { return m_Attrib; }
            set { m_Attrib = value; }
        }

        public long Error
        {
            get { return m_Error; }
        }
        /// <summary>
        /// Determines whether the current file or director exists.
        /// </summary>
        public bool Exists
        {
            get { return m_Exist; }
        }

        public bool HasPermissions
        {
            get { return m_HasPermission; }
            set { m_HasPermission = value; }
        }

        /// <summary>
        /// Ignores the db argument and returns the same flag as HasPermissions.
        /// </summary>
        public bool HasPermissionsDb(Db db)
        {
            return this.HasPermissions;
        }

        public bool IsError
        {
            get
            {
                return m_IsError;
            }
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
        }

        public virtual string NativePath
        {
            get
            {
                // A record with no parent renders as the root, whatever its own Name is.
                string np = "/";
                if (this.Parent != null)
                    np = Mono.Unix.UnixPath.Combine(this.Parent.NativePath, this.Name);
                return np;
            }
        }

        public IDirectoryInfo Parent
        {
            get
            {
                // ParentUID 0 means no parent directory, so no database work is done.
                if (this.ParentUID == 0)
                {
                    return null;
                }

                // The first successful lookup is cached; if Lookup returns null, the next read
                // queries again.
                if (m_ParentDirInfo == null)
                {
                    this.DoDb((db) =>
                        {
                            m_ParentDirInfo = DirUtils.Lookup(db, this.ParentUID);
                        });
                }

                return m_ParentDirInfo;
            }
            set
            {
                m_ParentDirInfo = value;
            }
        }

        /// <summary>
        /// Handles whether to open a new DB or use the existing DB
        /// </summary>
        /// <param name="action"></param>
        protected void DoDb(Action<Db> action)
        {
            // A disposed Db counts as absent, so a fresh one is opened, handed to the action and
            // disposed when it returns; the action must not keep that Db after the call.
            if (this.m_Db == null || this.m_Db.IsDisposed)
            {
                using (Db db = Alvovio.Help.Globals.UserSdb.Current.Sdb.OpenDb())
                {
                    action(db);
                }
            }
            else
            {
                action(this.m_Db);
            }
        }

        public long ParentUID
        {
            get
            {
                return m_ParentUID;
            }
        }

        public UInt32 ReparseTag
        {
            get
            {
                return m_ReparseTag;
            }
        }

        public string ShortName
        {
            get
            {
                return m_shortName;
            }
        }
        public DateTime TimeAccessed
        {
            get
            {
                return m_TimeAccessed;
            }
        }
        public DateTime TimeCreated
        {
            get
            {
                return m_TimeCreated;
            }
        }
        public DateTime TimeModified
        {
            get
            {
                return m_TimeModified;
            }
        }
        public long UID
        {
            get { return m_UID; }
        }
        public IDirectoryInfo Wow64Parent
        {
            get { return m_Wow64Parent; }
            set { m_Wow64Parent = value; }
        }
        public long Wow64ParentUID
        {
            get
            {
                return m_Wow64ParentUID;
            }
        }
        #endregion

        protected virtual void Store(Db db)
        {
            // intentional NOOP
        }
    }
}
