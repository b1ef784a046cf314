using System.Collections.Generic;
using System.Security.AccessControl;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Os
{
    /// <summary>The security descriptor of a collected item, as its SDDL text.</summary>
    public class SecurityDescriptor
    {
        public SecurityDescriptor(string sddl)
        {
            Sddl = sddl;
        }

        public string Sddl { get; private set; }

        /// <summary>The owner, then one line per access entry: its kind, account (SID) and access mask.</summary>
        public List<string> GetPermissions()
        {
            var sd = new RawSecurityDescriptor(Sddl);
            var lines = new List<string>();
            if (sd.Owner != null) lines.Add("Owner: " + sd.Owner);
            foreach (GenericAce ace in sd.DiscretionaryAcl ?? new RawAcl(GenericAcl.AclRevision, 0))
            {
                var known = ace as KnownAce;
                lines.Add(known == null ? ace.AceType.ToString() : ace.AceType + " " + known.SecurityIdentifier + " 0x" + known.AccessMask.ToString("X8"));
            }
            return lines;
        }

        /// <summary>The descriptor stored for uid in the table of sddl, whose key is uidField; null when there is none.</summary>
        public static SecurityDescriptor Lookup(Db db, Field uidField, Field sddl, long uid)
        {
            var sql = new Sql(db, sddl.Table);
            sql.AddField(sddl);
            sql.Where.And(uidField, SqlWhere.Operator.Equals, uid);
            string text = sql.ExecuteScalar<string>();
            return string.IsNullOrEmpty(text) ? null : new SecurityDescriptor(text);
        }
    }
}
