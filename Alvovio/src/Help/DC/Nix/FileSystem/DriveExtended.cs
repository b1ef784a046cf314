/*
 * Supplies the Nix drive-extension interfaces; Set keeps nothing from the given FsDrive.
 */
using Alvovio.Diag.Tables;

namespace Alvovio.Help.DC.Nix.FileSystem
{
    public class DriveExtended : IDriveExtended, ISetFsDrive
    {
        public void Set(FsDrive fsDrive)
        {

        }

    }
}
