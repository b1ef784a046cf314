using System;
using System.Collections.Generic;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// A text of the user interface named by its id (Name_LT), shown in App.Current.Iso: from Texts,
    /// else from the language database; an id with no text shows as itself.
    /// </summary>
    public class LtString
    {
        /// <summary>Texts the program sets itself; they come before the language database.</summary>
        public static readonly Dictionary<string, string> Texts = new Dictionary<string, string>();

        public LtString(string id)
        {
            Id = id;
        }

        public string Id { get; private set; }

        public string Text
        {
            get { return GetText(Id); }
        }

        public override string ToString()
        {
            return Text;
        }

        public static implicit operator LtString(string id)
        {
            return id == null ? null : new LtString(id);
        }

        public static bool IsNullOrEmpty(LtString s)
        {
            return s == null || string.IsNullOrEmpty(s.Id);
        }

        public static string GetText(string id)
        {
            string text;
            if (id == null) return null;
            lock (Texts)
                if (Texts.TryGetValue(id, out text)) return text;
            return DbLang.Translate(id, App.Current == null ? DbLang.DefaultIso : App.Current.Iso);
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
