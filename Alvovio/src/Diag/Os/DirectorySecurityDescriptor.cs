using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Os
{
    /// <summary>The security descriptors (SDDL) of the collected folders; UID is the FsDirectories UID.</summary>
    public class DirectorySecurityDescriptor : Table<DirectorySecurityDescriptor>
    {
        public static readonly Field UID = F<long>("UID");
        public static readonly Field Sddl_LTH = F<string>("Sddl_LTH");

        public static SecurityDescriptor Lookup(Db db, long uid)
        {
            return SecurityDescriptor.Lookup(db, UID, Sddl_LTH, uid);
        }
    }
}
