using System;
using System.Linq;
using System.Windows.Forms;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>The exports a view offers; each is one item of its Export menu.</summary>
    [Flags]
    public enum ExportableViewOptions
    {
        None = 0,
        /// <summary>All rows of the table to a file.</summary>
        ExportTable = 1,
        /// <summary>The selected rows to a file.</summary>
        ExportRows = 2,
        /// <summary>The selected items (files) to a folder.</summary>
        ExportItems = 4,
        /// <summary>The item opened in another program.</summary>
        ExportItemToApp = 8,
        /// <summary>The selected text to a file.</summary>
        ExportText = 16,
        /// <summary>All the text to a file.</summary>
        ExportAllText = 32,
        /// <summary>Event logs as .evt files.</summary>
        ExportWinLogEvt = 64,
    }

    /// <summary>A view that can be exported: from its Export menu, and by default to a file.</summary>
    public interface IExportableView
    {
        void Export(ExportableViewOptions which);

        SaveFormat DefaultExportFormat { get; }
    }
}

namespace Alvovio.Diag.Ui
{
    /// <summary>A file format a view is saved as: its description and extensions.</summary>
    public class SaveFormat
    {
        public SaveFormat(string description, params string[] fileExtensions)
        {
            Description = description;
            FileExtensions = fileExtensions;
        }

        public string Description { get; private set; }

        public string[] FileExtensions { get; private set; }

        /// <summary>A file dialog filter, such as "CSV (*.csv)|*.csv|Zip (*.zip)|*.zip".</summary>
        public static string FilterString(params SaveFormat[] formats)
        {
            return string.Join("|", formats.Select(f =>
            {
                string patterns = string.Join(";", f.FileExtensions.Select(e => "*." + e));
                return f.Description + " (" + patterns + ")|" + patterns;
            }));
        }
    }

    public static class SaveFormats
    {
        public static readonly SaveFormat CSV = new SaveFormat("CSV", "csv");
        public static readonly SaveFormat ExcelWorkbook = new SaveFormat("Excel Workbook", "xlsx");
        public static readonly SaveFormat SevenZip = new SaveFormat("7-Zip", "7z");
        public static readonly SaveFormat Zip = new SaveFormat("Zip", "zip");
    }

    /// <summary>Asks for a folder; gives its path, or null when the user cancels.</summary>
    public static class SdFolderBrowserDialog
    {
        public static string ShowDialog(string description = null, string selectedPath = null)
        {
            using (var dialog = new FolderBrowserDialog { Description = description ?? string.Empty, SelectedPath = selectedPath ?? string.Empty })
                return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : null;
        }
    }
}
