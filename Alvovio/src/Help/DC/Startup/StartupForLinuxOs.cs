/*
 * Picks x86 for a 32-bit process and x64 otherwise and sets it before the base registration runs.
 * It then adds the IFileSystem to LinuxFileSystemUtils mapping to GpTypes, a mapping
 * RegisterLinuxTypes also holds.
 */
namespace Alvovio.Help.DC.Startup
{
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Os;
    using Alvovio.Diag.Os.Linux;
    using Alvovio.Diag.Tables;

    using Alvovio.Help;
    using Alvovio.Help.DC;
    using Alvovio.Help.DC.Files;
    using Alvovio.Help.DC.Nix.FileSystem;

    public partial class StartupForLinuxOs : StartupForOs
    {
        #region Public Methods

        public override void RegisterBrileRoProperties()
        {
            BrileRoProperties.Current.Architecture = BrileRoProperties.Current.Is32BitProcess ? SdOs.OsArchitecture.x86 : SdOs.OsArchitecture.x64;
            base.RegisterBrileRoProperties();

            GpTypes.Add(typeof(IFileSystem), typeof(LinuxFileSystemUtils));
        }
        #endregion Public Methods
    }
}
