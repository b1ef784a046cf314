using System;
using System.Collections.Generic;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Tables
{
    /// <summary>A language of the language database: its ISO code and its own name.</summary>
    public class LanguageTbl : Table<LanguageTbl>
    {
        public static readonly Field Iso = F<string>("Iso");
        public static readonly Field Name = F<string>("Name");
    }

    /// <summary>The text of one id (such as File_LT) in one language.</summary>
    public class LtTextTbl : Table<LtTextTbl>
    {
        public static readonly Field LtId = F<string>("LtId");
        public static readonly Field Iso = F<string>("Iso");
        public static readonly Field Text = F<string>("Text");
    }
}

namespace Alvovio.Diag.Framework
{
    /// <summary>The language database (SQLite): the texts of the user interface in each language.</summary>
    public class DbLang : IDisposable
    {
        public const string DefaultIso = "en";

        /// <summary>Which ids without a text LtString.SetTranslation passes over silently.</summary>
        public enum Ignore { DoNotIgnore, Unknown }

        private static readonly Dictionary<string, string> _Cache = new Dictionary<string, string>();
        private static string _LoadedPath;
        private static IList<KeyValuePair<string, string>> _Languages = new List<KeyValuePair<string, string>>();
        private readonly Db _Db;

        public DbLang(string path)
        {
            _Db = new Db(path);
        }

        /// <summary>The languages of the loaded database: ISO code and name.</summary>
        public static IList<KeyValuePair<string, string>> Languages { get { return _Languages; } }

        /// <summary>Makes path the language database of the program; a missing file leaves every id untranslated.</summary>
        public static void Load(string path)
        {
            lock (_Cache)
            {
                _Cache.Clear();
                _LoadedPath = File.Exists(path) ? path : null;
            }
            var languages = new List<KeyValuePair<string, string>>();
            if (_LoadedPath != null)
            {
                using (var lang = new DbLang(path))
                {
                    var sql = new Sql<LanguageTbl>(lang._Db);
                    sql.AddFields(LanguageTbl.Iso, LanguageTbl.Name);
                    sql.AddOrderBy(LanguageTbl.Name, SqlInst.OrderBy.AscendCaseIns);
                    foreach (System.Data.DataRow row in sql.ExecuteRows().Rows)
                        languages.Add(new KeyValuePair<string, string>((string)row[0], (string)row[1]));
                }
            }
            _Languages = languages;
            DebugLog.Current.Write(path + ": " + languages.Count + " languages");
        }

        /// <summary>Opens the language database Load made the program's.</summary>
        public static DbLang Open()
        {
            string path = _LoadedPath;
            if (path == null) throw new FileNotFoundException("No language database is loaded.");
            return new DbLang(path);
        }

        /// <summary>The text of id in iso, else in the default language, else id itself.</summary>
        public static string Translate(string id, string iso)
        {
            string path = _LoadedPath;
            if (string.IsNullOrEmpty(id) || path == null) return id;
            string key = iso + "\n" + id, text;
            lock (_Cache)
                if (_Cache.TryGetValue(key, out text)) return text;
            using (var lang = new DbLang(path))
                text = lang.Text(id, iso) ?? (iso == DefaultIso ? null : lang.Text(id, DefaultIso)) ?? id;
            lock (_Cache) _Cache[key] = text;
            return text;
        }

        /// <summary>The text of id in iso, or null when there is none.</summary>
        public string Text(string id, string iso)
        {
            var sql = new Sql<LtTextTbl>(_Db);
            sql.AddField(LtTextTbl.Text);
            sql.Where.And(LtTextTbl.LtId, SqlWhere.Operator.Equals, id).And(LtTextTbl.Iso, SqlWhere.Operator.Equals, iso);
            var rows = sql.ExecuteRows(1).Rows;
            return rows.Count == 0 ? null : rows[0][0] as string;
        }

        public void Dispose()
        {
            _Db.Dispose();
        }
    }
}
