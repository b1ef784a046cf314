using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Alvovio.Diag.Tables;
using Alvovio.Help.ReportException;

namespace Alvovio.Diag.Framework
{
    /// <summary>The collector's console output.</summary>
    public static class SdConsole
    {
        public static void WriteLine(string text)
        {
            Console.WriteLine(text);
        }
    }

    public static class SdConvert
    {
        /// <summary>A byte count as text with a unit: 1536 gives "1.5 KB".</summary>
        public static string FormatSize(long bytes)
        {
            string[] suffix = { "B", "KB", "MB", "GB", "TB", "PB" };
            double size = bytes;
            int i = 0;
            for (; i < suffix.Length - 1 && Math.Abs(size) >= 1024; i++) size /= 1024;
            return string.Format(CultureInfo.InvariantCulture, "{0:0.##} {1}", size, suffix[i]);
        }

        /// <summary>The value as T, or fallback when it is null, DBNull or does not convert.</summary>
        public static T ChangeType<T>(object value, T fallback)
        {
            if (value == null || value is DBNull) return fallback;
            if (value is T) return (T)value;
            try
            {
                if (typeof(T).IsEnum) return (T)Enum.ToObject(typeof(T), Convert.ToInt64(value, CultureInfo.InvariantCulture));
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception) { return fallback; }
        }

        public static T ChangeType<T>(object value)
        {
            return ChangeType(value, default(T));
        }
    }

    public static class SdGuid
    {
        public static string Guid()
        {
            return System.Guid.NewGuid().ToString();
        }

        /// <summary>A stable 64-bit id of a text, such as a path: the same text gives the same id.</summary>
        public static long Id(string text)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToInt64(md5.ComputeHash(Encoding.UTF8.GetBytes(text)), 0);
        }
    }

    public static class SdResource
    {
        /// <summary>The text of an embedded resource of the assembly.</summary>
        public static string GetString(Assembly assembly, string name)
        {
            using (var stream = assembly.GetManifestResourceStream(name))
            {
                if (stream == null) throw new FileNotFoundException("No resource " + name, name);
                using (var reader = new StreamReader(stream)) return reader.ReadToEnd();
            }
        }
    }

    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        public static bool Contains(this string s, string value, StringComparison comparison)
        {
            return s.IndexOf(value, comparison) >= 0;
        }

        public static string[] SplitOnWhitespace(this string s, StringSplitOptions options = StringSplitOptions.RemoveEmptyEntries)
        {
            return Regex.Split(s.Trim(), @"\s+").Where(options);
        }

        private static string[] Where(this string[] parts, StringSplitOptions options)
        {
            return options == StringSplitOptions.RemoveEmptyEntries ? Array.FindAll(parts, p => p.Length > 0) : parts;
        }

        private const char FormatArgSeparator = '\u001f';

        /// <summary>The text of the id s (LtString.GetText); an id that Format gave its arguments gets them in {1}, {2}, ...</summary>
        public static string Translate(this string s)
        {
            string[] parts = s.Split(FormatArgSeparator);
            if (parts.Length == 1) return LtString.GetText(s);
            var args = new object[parts.Length - 1];
            Array.Copy(parts, 1, args, 0, args.Length);
            return LtString.Format(parts[0], args);
        }

        /// <summary>An id (Name_LT) keeps its arguments for Translate; any other text is filled by string.Format.</summary>
        public static string Format(this string s, params object[] args)
        {
            if (args.Length == 0 || !s.EndsWith("_LT")) return string.Format(s, args);
            return s + FormatArgSeparator + string.Join(FormatArgSeparator.ToString(), args);
        }

        public static string Append(this string s, params string[] parts)
        {
            return s + string.Concat(parts);
        }

        /// <summary>Replaces oldValue until none is left: a run of backslashes, with "\\" to "\", becomes one.</summary>
        public static string ReplaceRecursive(this string s, string oldValue, string newValue)
        {
            while (s.Contains(oldValue)) s = s.Replace(oldValue, newValue);
            return s;
        }

        /// <summary>Appends text, after delimiter unless the builder is still empty.</summary>
        public static StringBuilder AppendDelimited(this StringBuilder sb, string text, string delimiter)
        {
            if (sb.Length > 0) sb.Append(delimiter);
            return sb.Append(text);
        }

        /// <summary>Splits at the first separator: "A\B\C" gives "A" and after = "B\C"; no separator gives s and null.</summary>
        public static string BisectAt(this string s, char separator, out string after)
        {
            int i = s.IndexOf(separator);
            after = i < 0 ? null : s.Substring(i + 1);
            return i < 0 ? s : s.Substring(0, i);
        }

        /// <summary>Splits at the last separator: "A\B\C" gives "A\B" and after = "C"; no separator gives s and null.</summary>
        public static string BisectAtLast(this string s, char separator, out string after)
        {
            int i = s.LastIndexOf(separator);
            if (i < 0) { after = null; return s; }
            after = s.Substring(i + 1);
            return s.Substring(0, i);
        }
    }

    /// <summary>Writes an exception into the report (an SdCmdLog row), or to the console without one.</summary>
    public static class ReportToExtensions
    {
        public static void ReportTo(this Exception ex, Db db)
        {
            ex.ReportTo(To.DcLogUi, db, null);
        }

        public static void ReportTo(this Exception ex, To to, Db db = null, string where = null)
        {
            string text = (where == null ? "" : where + ": ") + ex.GetType().Name + ": " + ex.Message;
            if (to == To.DcLogUi || db == null) SdConsole.WriteLine(text);
            if (db != null) new SdCmdLog(new ObjectName(), SdCmdLogTbl.EntryType.Exception, text + Environment.NewLine + ex.StackTrace).Write(db);
        }

        public static void ReportToDb(this Exception ex, Db db, string where)
        {
            ex.ReportTo(To.ReportTest, db, where);
        }
    }
}

namespace Alvovio.Help.ReportException
{
    /// <summary>Where a reported exception goes: DcLogUi also prints it on the collector's console.</summary>
    public enum To { DcLogUi, ReportTest, UserDebugViewer }
}
