using System;
using System.Collections.Generic;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Texts of the user interface by id (Name_LT); an id with no text in Texts shows as the id
    /// without its _LT.
    /// </summary>
    public static class LtString
    {
        public static readonly Dictionary<string, string> Texts = new Dictionary<string, string>();

        public static string GetText(string id)
        {
            string text;
            if (Texts.TryGetValue(id, out text)) return text;
            return id.EndsWith("_LT") ? id.Substring(0, id.Length - 3) : id;
        }

        /// <summary>The text of id with {1}, {2}, ... replaced by args; an arg that is an id gives its text.</summary>
        public static string Format(string id, params object[] args)
        {
            string text = GetText(id);
            for (int i = 0; i < args.Length; i++)
            {
                string arg = Convert.ToString(args[i]);
                text = text.Replace("{" + (i + 1) + "}", arg.EndsWith("_LT") ? GetText(arg) : arg);
            }
            return text;
        }
    }
}
