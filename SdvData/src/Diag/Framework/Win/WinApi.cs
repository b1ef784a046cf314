using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Alvovio.Diag.Framework.Win;

namespace Alvovio.Diag.Framework.Win
{
    /// <summary>Windows error codes (GetLastError).</summary>
    public enum WinError
    {
        /// <summary>
        /// Zero is what TryFindFirstFile returns on success; any other value is the last Win32
        /// error cast directly.
        /// </summary>
        SUCCESS = 0,
    }
}

namespace Alvovio.Diag.Framework.WinApi
{
    /// <summary>Windows file system calls of the viewer.</summary>
    public static class FileSystem
    {
        /// <summary>
        /// This is INVALID_HANDLE_VALUE, which FindFirstFile returns when nothing matches or the
        /// call fails.
        /// </summary>
        private static readonly IntPtr InvalidHandle = new IntPtr(-1);

        /// <summary>
        /// Sequential Unicode layout matches the wide-char structure that the Unicode FindFirstFile
        /// and FindNextFile imports fill.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WIN32_FIND_DATA
        {
            public uint dwFileAttributes;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint dwReserved0;
            public uint dwReserved1;
            /// <summary>
            /// 260 characters is MAX_PATH; the marshaller stops the name at the first null.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string cAlternateFileName;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr FindFirstFile(string fileName, out WIN32_FIND_DATA findData);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool FindNextFile(IntPtr findHandle, out WIN32_FIND_DATA findData);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool FindClose(IntPtr findHandle);

        /// <summary>The first entry that matches pattern; SUCCESS gives an open handle for FindNextFile and FindClose.</summary>
        public static WinError TryFindFirstFile(string pattern, out WIN32_FIND_DATA findData, out IntPtr findHandle)
        {
            findHandle = FindFirstFile(pattern, out findData);
            // GetLastWin32Error must be read right after the call, before other interop can
            // overwrite it. SetLastError on the import keeps the error available.
            return findHandle == InvalidHandle ? (WinError)Marshal.GetLastWin32Error() : WinError.SUCCESS;
        }

        /// <summary>Opens Explorer on the folder of path with the file selected.</summary>
        public static void ShowInExplorer(string path, SystemView view)
        {
            // The quotes keep a path that contains spaces as one argument to /select.
            Process.Start("explorer.exe", "/select,\"" + path + "\"");
        }
    }
}
