/*
 * Gives the RegisterTypes base two Linux tables that map a requested type to the type that
 * implements it, one through InitalInitTypes and one through BackgroundInitTypes. Each getter
 * builds a new dictionary on every read, so changing a returned table does not alter the next one.
 */
namespace Alvovio.Help.DC
{
    using System;
    using System.Collections.Generic;

    using Alvovio.Diag;
    using Alvovio.Diag.Framework;

    using Alvovio.Help.DC.Nix.FileSystem;
    using Alvovio.Help.DC.OS.Files;
    using Alvovio.Help.DC.Startup;
    using Alvovio.Help.Globals;
    using Alvovio.Help.Startup;
    using Alvovio.Diag.Os;
    using Alvovio.Diag.Os.Linux;
    using Alvovio.Help.DC.Files;
    using Alvovio.Help.DC.LinuxFileSystem;

    using Alvovio.Help.Files;

    public class RegisterLinuxTypes : RegisterTypes
    {
        /// <summary>
        /// InitialDataPatcher maps to itself, so the concrete class is its own registration.
        /// IFileSystem resolves to LinuxFileSystemUtils, the same pair that
        /// StartupForLinuxOs.RegisterBrileRoProperties adds to GpTypes.
        /// </summary>
        protected override IDictionary<Type, Type> InitalInitTypes
        {
            get
            {
                return new Dictionary<Type, Type>
                {
                    {typeof(InitialDataPatcher), typeof(InitialDataPatcher)},
                     { typeof(IFileSystem), typeof(LinuxFileSystemUtils) }
                };
            }
        }

        /// <summary>
        /// Eleven interface-to-implementation pairs. The collection initializer adds each key in
        /// turn, so a second entry for one interface throws when the table is first read.
        /// </summary>
        protected override IDictionary<Type, Type> BackgroundInitTypes
        {
            get
            {
                return new Dictionary<Type, Type>
                {
                    {typeof(IStartupForOs),typeof(StartupForLinuxOs)},
                    { typeof(IMinimalOsCollectors),typeof(MinimalOsCollectors)},
                    {typeof(IErrorSuppressor), typeof(ErrorSuppressor)},
                    {typeof(IDriveExtended), typeof(DriveExtended)},
                    {typeof (IFileInfoCollector), typeof(LinuxFileInfoCollector)},
                    {typeof (IFileInfo), typeof(UnixFileInfoSd)},
                    {typeof (IDirectoryInfo), typeof(UnixDirecoryInfoSd)},
                    {typeof (IZipFileInfo), typeof(ZipFileInfo)},
                    {typeof(IArchive), typeof(ZipArchive)},
                    {typeof(IFileVersion), typeof (UnixFileVersion)},
                    {typeof (ICollectSdTempFile), typeof(CollectSdTempFile)},
                };
            }
        }
    }


}
