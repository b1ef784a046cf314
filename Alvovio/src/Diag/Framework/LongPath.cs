namespace Alvovio.Diag.Framework
{
    /// <summary>Parts of a path of any length, with \ or / as separator (Windows, Unix and registry paths).</summary>
    public static class LongPath
    {
        private static readonly char[] Separators = { '\\', '/' };

        /// <summary>The path without its last part: "C:\a\b" gives "C:\a", "/a" gives "/", and "C:" or "/" gives "".</summary>
        public static string GetDirectory(string path)
        {
            int i = path.TrimEnd(Separators).LastIndexOfAny(Separators);
            if (i < 0 || path.Length == 1) return "";
            return path.Substring(0, i == 0 ? 1 : i);
        }

        /// <summary>The last part of the path.</summary>
        public static string GetFilename(string path)
        {
            return path.Substring(path.LastIndexOfAny(Separators) + 1);
        }

        /// <summary>The extension of the last part with its dot, such as ".log"; "" when it has none.</summary>
        public static string GetFileExtension(string path)
        {
            string name = GetFilename(path);
            int i = name.LastIndexOf('.');
            return i <= 0 ? "" : name.Substring(i);
        }

        /// <summary>The two parts joined with the separator the first one uses (\ when it uses none).</summary>
        public static string Combine(string path, string name)
        {
            if (string.IsNullOrEmpty(path)) return name;
            char separator = path.IndexOf('/') >= 0 && path.IndexOf('\\') < 0 ? '/' : '\\';
            return path.TrimEnd(Separators) + separator + name;
        }
    }
}
