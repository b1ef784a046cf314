using System.Collections.Generic;
using System.Text;

namespace Alvovio.Diag.Framework
{
    /// <summary>Reads comma-separated values as CSVWriter writes them.</summary>
    public static class CSVReader
    {
        /// <summary>
        /// The fields of one line: a field enclosed in quote may hold commas, and a doubled quote
        /// in it is one quote; a null line has no fields.
        /// </summary>
        public static List<string> ParseRow(string line, char quote)
        {
            var fields = new List<string>();
            if (line == null) return fields;
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted)
                {
                    if (c != quote) field.Append(c);
                    else if (i + 1 < line.Length && line[i + 1] == quote) field.Append(line[++i]);
                    else quoted = false;
                }
                else if (c == quote) quoted = true;
                else if (c == ',')
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else field.Append(c);
            }
            fields.Add(field.ToString());
            return fields;
        }
    }
}
