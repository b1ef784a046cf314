/*
 * Parses a dotted version into integer parts and compares two versions part by part, with the Type
 * fixing how many leading parts count.
 */
using System;
using System.Linq;

namespace Alvovio.Diag.Framework
{
    /// <summary>A dotted version number such as 3.0.5.1; its type says how many parts compare.</summary>
    public class SdVersion
    {
        public enum Type { Major, MajorMinor, Full }

        public enum Result { Lower, Same, Higher }

        private readonly Type _Type;
        private readonly int[] _Parts;

        public SdVersion(Type type, string version)
        {
            _Type = type;
            // int.Parse throws FormatException on any part that is not a whole number, such as
            // "1.2a".
            _Parts = version.Trim().Split('.').Select(p => int.Parse(p.Trim())).ToArray();
        }

        /// <summary>Higher when this version is newer than other.</summary>
        public Result CompareTo(string other)
        {
            return CompareTo(new SdVersion(_Type, other));
        }

        public Result CompareTo(SdVersion other)
        {
            // Major compares one part and MajorMinor two; Full compares as many parts as the
            // longer version has.
            int count = _Type == Type.Major ? 1 : _Type == Type.MajorMinor ? 2 : Math.Max(_Parts.Length, other._Parts.Length);
            for (int i = 0; i < count; i++)
            {
                // Missing parts count as 0, so under Full "3.0" and "3.0.0" are Same, and "3.1"
                // against "3.0.9" is Higher at the second part.
                int a = i < _Parts.Length ? _Parts[i] : 0, b = i < other._Parts.Length ? other._Parts[i] : 0;
                if (a != b) return a > b ? Result.Higher : Result.Lower;
            }
            return Result.Same;
        }

        public override string ToString()
        {
            return string.Join(".", _Parts);
        }
    }
}
