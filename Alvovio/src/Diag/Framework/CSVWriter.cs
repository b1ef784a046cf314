using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Writes rows of comma-separated values (RFC 4180): a field with a comma, a quote or a line
    /// break is quoted, its quotes doubled; a null field is empty.
    /// </summary>
    public class CSVWriter
    {
        private readonly TextWriter _Writer;
        private readonly bool _QuoteAll;

        /// <param name="quoteAll">Quote every field, not only those that need it.</param>
        public CSVWriter(TextWriter writer, bool quoteAll)
        {
            _Writer = writer;
            _QuoteAll = quoteAll;
        }

        /// <summary>One line of the text of each value (its ToString).</summary>
        public void WriteRow(IEnumerable<object> values)
        {
            _Writer.Write(string.Join(",", values.Select(v => Field(v == null ? null : v.ToString()))));
            _Writer.Write("\r\n");
        }

        private string Field(string text)
        {
            if (text == null) return _QuoteAll ? "\"\"" : "";
            if (_QuoteAll || text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
                return "\"" + text.Replace("\"", "\"\"") + "\"";
            return text;
        }
    }
}
