using System.IO;

namespace Alvovio.Help.DC
{
    /// <summary>What a file on the machine the viewer runs on holds, read from its first bytes.</summary>
    public static class FileInfoCollector
    {
        /// <summary>
        /// ELF for an ELF image, MaybeExecutable for a Windows image (MZ), else NotExecutable. native
        /// is the collectors' flag for reading past the file system redirection of 32-bit programs;
        /// the viewer reads the path as given.
        /// </summary>
        public static ExecutableFileType GetExecutableFileType(string path, bool native)
        {
            var head = new byte[4];
            using (var stream = File.OpenRead(path))
                stream.Read(head, 0, head.Length);
            if (head[0] == 0x7F && head[1] == 'E' && head[2] == 'L' && head[3] == 'F') return ExecutableFileType.ELF;
            if (head[0] == 'M' && head[1] == 'Z') return ExecutableFileType.MaybeExecutable;
            return ExecutableFileType.NotExecutable;
        }
    }
}
