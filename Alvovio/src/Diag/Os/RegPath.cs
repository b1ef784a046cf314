using System;

namespace Alvovio.Diag.Os
{
    /// <summary>A registry path in its long form, such as HKEY_LOCAL_MACHINE\SOFTWARE (from HKLM\SOFTWARE too).</summary>
    public class RegPath
    {
        private static readonly string[][] Roots =
        {
            new[] { "HKLM", "HKEY_LOCAL_MACHINE", @"\REGISTRY\MACHINE" },
            new[] { "HKU", "HKEY_USERS", @"\REGISTRY\USER" },
            new[] { "HKCU", "HKEY_CURRENT_USER", null },
            new[] { "HKCR", "HKEY_CLASSES_ROOT", null },
            new[] { "HKCC", "HKEY_CURRENT_CONFIG", null }
        };

        public RegPath(string path)
        {
            string p = (path ?? "").Trim('\\');
            string first = p.Split('\\')[0];
            foreach (string[] root in Roots)
                if (string.Equals(first, root[0], StringComparison.OrdinalIgnoreCase))
                    p = root[1] + p.Substring(first.Length);
            FullPath = p;
        }

        public string FullPath { get; private set; }

        /// <summary>A path in the kernel's syntax (\REGISTRY\MACHINE\SOFTWARE) in the long form; other text as it is.</summary>
        public static string FromNtSyntax(string ntPath)
        {
            foreach (string[] root in Roots)
                if (root[2] != null && ntPath != null && ntPath.StartsWith(root[2], StringComparison.OrdinalIgnoreCase))
                    return root[1] + ntPath.Substring(root[2].Length);
            return ntPath;
        }
    }
}
