using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Alvovio.Help
{
    /// <summary>Reads resources of a Windows module loaded as a data file.</summary>
    public sealed class Win32ResourceLoader : IDisposable
    {
        /// <summary>
        /// This flag maps the module only for reading its resources, so none of its code runs.
        /// </summary>
        private const uint LOAD_LIBRARY_AS_DATAFILE = 0x2;
        private static readonly IntPtr RT_RCDATA = new IntPtr(10);
        private IntPtr _Module;

        public bool Open(string path)
        {
            // Any module already held is released first, so the loader owns at most one handle. On
            // failure _Module stays zero.
            Dispose();
            _Module = LoadLibraryEx(path, IntPtr.Zero, LOAD_LIBRARY_AS_DATAFILE);
            return _Module != IntPtr.Zero;
        }

        /// <summary>The bytes of RCDATA resource id; throws when the module has none.</summary>
        public MemoryStream GetRCData(int id)
        {
            IntPtr info = FindResource(_Module, new IntPtr(id), RT_RCDATA);
            if (info == IntPtr.Zero) throw new FileNotFoundException("No RCDATA resource " + id);
            // Resource pointers are not freed and stay valid only while the module is loaded. The
            // bytes are copied out before returning.
            IntPtr data = LockResource(LoadResource(_Module, info));
            var bytes = new byte[SizeofResource(_Module, info)];
            Marshal.Copy(data, bytes, 0, bytes.Length);
            return new MemoryStream(bytes);
        }

        public void Dispose()
        {
            // Zeroing the handle lets Dispose be called again without a second FreeLibrary.
            if (_Module != IntPtr.Zero) FreeLibrary(_Module);
            _Module = IntPtr.Zero;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibraryEx(string path, IntPtr file, uint flags);
        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr module);
        [DllImport("kernel32.dll")]
        private static extern IntPtr FindResource(IntPtr module, IntPtr name, IntPtr type);
        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadResource(IntPtr module, IntPtr info);
        [DllImport("kernel32.dll")]
        private static extern IntPtr LockResource(IntPtr data);
        [DllImport("kernel32.dll")]
        private static extern uint SizeofResource(IntPtr module, IntPtr info);
    }
}
