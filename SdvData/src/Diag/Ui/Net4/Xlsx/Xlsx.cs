/*
 * Writes DataTables into an xlsx file with the Open XML SDK. A Workbook keeps a list of
 * Worksheets, each given a cleaned, unique name at construction. A Worksheet does not add itself
 * to Sheets, and it is only written once it is there. IncrementalSave creates the file on its
 * first call, then writes each sheet past the written count and saves the workbook part.
 * FinishSave does a last such save and then disposes the document.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using S = DocumentFormat.OpenXml.Spreadsheet;

namespace Alvovio.Diag.Ui.Net4.Xlsx
{
    /// <summary>
    /// An Excel workbook written sheet by sheet: IncrementalSave writes the sheets added since the
    /// last save (the file is made on the first), FinishSave closes the file. Nothing is written
    /// when no save is called.
    /// </summary>
    public class Workbook : IDisposable
    {
        private SpreadsheetDocument _Document;
        /// <summary>
        /// The index of the next sheet to write; sheets therefore have to be appended to Sheets,
        /// not inserted before this index.
        /// </summary>
        private int _Written;

        public Workbook(string path)
        {
            Path = path;
            Sheets = new List<Worksheet>();
        }

        public string Path { get; private set; }

        public List<Worksheet> Sheets { get; private set; }

        public void IncrementalSave()
        {
            if (_Document == null)
            {
                _Document = SpreadsheetDocument.Create(Path, SpreadsheetDocumentType.Workbook);
                _Document.AddWorkbookPart().Workbook = new S.Workbook(new S.Sheets());
            }
            WorkbookPart book = _Document.WorkbookPart;
            for (; _Written < Sheets.Count; _Written++)
            {
                Worksheet sheet = Sheets[_Written];
                var part = book.AddNewPart<WorksheetPart>();
                part.Worksheet = new S.Worksheet(sheet.CreateSheetData());
                part.Worksheet.Save();
                // SheetId counts from 1 in writing order, and Id links the sheet entry to its
                // worksheet part.
                book.Workbook.Sheets.Append(new S.Sheet { Id = book.GetIdOfPart(part), SheetId = (uint)(_Written + 1), Name = sheet.Name });
                // The rows now live only in the file; the sheet keeps no table after this.
                sheet.Table = null;
            }
            book.Workbook.Save();
        }

        public void FinishSave()
        {
            IncrementalSave();
            Dispose();
        }

        public void Dispose()
        {
            // A second call finds null and does nothing.
            if (_Document != null) _Document.Dispose();
            _Document = null;
        }

        /// <summary>
        /// A sheet name Excel takes: no []:*?/\, at most 31 characters, and not one already in the
        /// workbook ("Name (2)" then).
        /// </summary>
        internal string UniqueName(string name)
        {
            string clean = new string(name.Select(c => "[]:*?/\\".IndexOf(c) >= 0 ? '-' : c).ToArray()).Trim();
            if (clean.Length == 0) clean = "Sheet";
            // Example: a 40-character name is cut to 31; if that is taken, the loop gives its
            // first 27 characters plus " (2)". The comparison ignores case, so "Data" and "DATA"
            // clash.
            string unique = clean.Length > 31 ? clean.Substring(0, 31) : clean;
            for (int i = 2; Sheets.Any(s => string.Equals(s.Name, unique, StringComparison.OrdinalIgnoreCase)); i++)
            {
                string suffix = " (" + i + ")";
                unique = (clean.Length + suffix.Length > 31 ? clean.Substring(0, 31 - suffix.Length) : clean) + suffix;
            }
            return unique;
        }
    }

    /// <summary>One sheet: a header row of the column names, then a row for each table row.</summary>
    public class Worksheet
    {
        public Worksheet(Workbook workbook, string name, DataTable table)
        {
            Name = workbook.UniqueName(name);
            Table = table;
        }

        public string Name { get; private set; }

        public DataTable Table { get; internal set; }

        internal S.SheetData CreateSheetData()
        {
            var data = new S.SheetData();
            data.Append(Row(Table.Columns.Cast<DataColumn>().Select(c => (object)c.ColumnName)));
            // Tables of the streaming type supply their rows through their own Rows; others use
            // DataTable.Rows.
            foreach (DataRow row in (Table as Alvovio.Diag.Framework.DataTableStreamingBase)?.Rows ?? Table.Rows.Cast<DataRow>()) data.Append(Row(row.ItemArray));
            return data;
        }

        private static S.Row Row(IEnumerable<object> values)
        {
            var row = new S.Row();
            foreach (object value in values)
            {
                // Numeric types become number cells written in the invariant culture, so 1.5 is
                // stored as "1.5" in any locale. Everything else, dates included, becomes inline
                // text in the current culture.
                if (value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint
                    || value is long || value is ulong || value is float || value is double || value is decimal)
                    row.Append(new S.Cell { DataType = S.CellValues.Number, CellValue = new S.CellValue(Convert.ToString(value, CultureInfo.InvariantCulture)) });
                else
                    row.Append(new S.Cell { DataType = S.CellValues.InlineString, InlineString = new S.InlineString(new S.Text(Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty)) });
            }
            return row;
        }
    }
}
