using System;
using System.Collections.Generic;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// A text of the user interface named by its id (Name_LT), shown in App.Current.Iso: from Texts,
    /// else from the language database; an id with no text shows as itself.
    /// </summary>
    public class LtString : IComparable<LtString>, IComparable
    {
        /// <summary>Texts the program sets itself; they come before the language database.</summary>
        public static readonly Dictionary<string, string> Texts = new Dictionary<string, string>();

        public LtString(string id)
        {
            Id = id;
        }

        /// <summary>The text in iso from dblang (see SetTranslation).</summary>
        public LtString(string id, string iso, DbLang dblang) : this(id)
        {
            SetTranslation(iso, dblang);
        }

        /// <summary>For XmlSerializer (a view's column header keeps its id).</summary>
        public LtString() { }

        public string Id { get; set; }

        /// <summary>The text SetTranslation found, else the text of the id.</summary>
        public string Text
        {
            get { return _Translation ?? GetText(Id); }
        }

        private string _Translation;

        /// <summary>
        /// Fixes the text to the one dblang has for the id in iso, else in the default language. An id
        /// dblang lacks keeps its text; it is logged unless ignore is Unknown (data that need not be ids).
        /// </summary>
        public void SetTranslation(string iso, DbLang dblang, DbLang.Ignore ignore = DbLang.Ignore.DoNotIgnore)
        {
            if (string.IsNullOrEmpty(Id)) return;
            _Translation = dblang.Text(Id, iso) ?? (iso == DbLang.DefaultIso ? null : dblang.Text(Id, DbLang.DefaultIso));
            if (_Translation == null && ignore == DbLang.Ignore.DoNotIgnore)
                Alvovio.Help.DebugLog.Current.Write("No text for " + Id + " in " + iso);
        }

        public override string ToString()
        {
            return Text;
        }

        /// <summary>Orders by the shown texts (a grid sorts its LtString cells so).</summary>
        public int CompareTo(LtString that)
        {
            return that == null ? 1 : string.Compare(Text, that.Text, StringComparison.CurrentCulture);
        }

        public int CompareTo(object that) { return CompareTo(that as LtString); }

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
