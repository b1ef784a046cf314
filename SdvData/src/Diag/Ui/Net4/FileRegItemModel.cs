/*
 * Abstract base for one row of a file or registry list: subclasses give the column enum, the value
 * for each column index, the item type, path, name, UID and raw permissions, and override the
 * capability flags, which otherwise all return false. The base keeps cross-reference text built by
 * AddXRef and a permissions text built once from the subclass's permission list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net4
{
    public abstract class FileRegItemModel
    {
        public enum XRefType : int
        {
            Service, 
            Process, 
            ProductDir, 
            SyvenorDef
        }

        protected FileRegItemModel() { }

        public abstract Type AvailableColumnsEnum
        {
            get;
        }

        /// <summary>
        /// Appends "Type: name" entries separated by "; ". Adding Service "A" and then Process "B"
        /// gives "Service: A; Process: B"; duplicates are not filtered.
        /// </summary>
        public void AddXRef(XRefType t, string name)
        {
            string x = t.ToString() + ": " + name;
            if (String.IsNullOrEmpty(_xrefs))
                _xrefs = x;
            else
                _xrefs += "; " + x;
        }

        public abstract object GetValue(int index, Db db = null);
        
        public abstract int GetItemType();

        public virtual bool HasPermissions
        {
            get { return false; }
        }

        public virtual bool IsExportable
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsDescendable
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsViewableFile
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsValueCopyable
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsEncrypted
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsLink
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Starts empty, so XRefs never returns null.
        /// </summary>
        private string _xrefs = "";

        /// <summary>What refers to the item, as AddXRef wrote it.</summary>
        public string XRefs
        {
            get { return _xrefs; }
        }

        public abstract string FullPath
        {
            get;
        }

        public abstract string ItemName
        {
            get;
        }

        private string _permissions = null;
        /// <summary>
        /// Returns "" when HasPermissions is false, without asking the subclass.
        /// </summary>
        public string GetPermissions()
        {
            if (!HasPermissions)
                return "";

            // Built only on the first call; later calls reuse the cached text even if the
            // underlying permissions change.
            if (_permissions == null)
            {
                List<string> perms = new List<string>();
                this.GetPermissions(perms);

                // The text is a header naming the item, or "<item>" when the name is null,
                // followed by one indented line per permission. With no permissions it is just the
                // header.
                StringBuilder sb = new StringBuilder("Permissions for " + (ItemName ?? "<item>") + ":");
                foreach (string p in perms)
                {
                    sb.AppendLine();
                    sb.Append("    ");
                    sb.Append(p);
                }
                _permissions = sb.ToString();
            }
            return _permissions ?? "";
        }

        public abstract void GetPermissions(ICollection<string> out_permissions);

        public abstract long UID
        {
            get;
        }

        public abstract DateTime TimeModified
        {
            get;
        }
    }
}
