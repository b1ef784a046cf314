/*
 * Static helpers that turn a file record's format, attributes and collected part into the values
 * shown in file grids; the export model's Info constructor calls all three.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Help.DC;
using System.IO;
using System.Text;

namespace Alvovio.Diag.Ui.Net4
{
    internal static class FileModel
    {
        /// <summary>
        /// Binary files split into executable and plain binary, and Html, Text and Xml map to their
        /// own types. Any other format becomes File, and Directory is never returned here.
        /// </summary>
        public static FileModelBase.FileType GetFileType(IFileInfo f)
        {
            if (f.Format == FormatType.Binary)
            {
                if (f.ExeFileType != ExecutableFileType.NotExecutable)
                    return FileModelBase.FileType.ExeFile;
                else
                    return FileModelBase.FileType.BinaryFile;
            }
            if (f.Format == FormatType.Html)
                return FileModelBase.FileType.HtmlFile;
            if (f.Format == FormatType.Text)
                return FileModelBase.FileType.TextFile;
            if (f.Format == FormatType.Xml)
                return FileModelBase.FileType.XmlFile;
            return FileModelBase.FileType.File;
        }

        public static string TranslateAttributes(FileAttributes attrib)
        {
            // Appends one letter per set flag in this fixed order, whatever the flag values. For
            // example, Archive, Hidden and ReadOnly give "AHR", and no flags give an empty string.
            // ReparsePoint shows as L, SparseFile as P and NotContentIndexed as I.
            StringBuilder sb = new StringBuilder();
            if (attrib.HasFlag(FileAttributes.Archive))
                sb.Append('A');
            if (attrib.HasFlag(FileAttributes.Compressed))
                sb.Append('C');
            if (attrib.HasFlag(FileAttributes.Directory))
                sb.Append('D');
            if (attrib.HasFlag(FileAttributes.Encrypted))
                sb.Append('E');
            if (attrib.HasFlag(FileAttributes.Hidden))
                sb.Append('H');
            if (attrib.HasFlag(FileAttributes.Normal))
                sb.Append('N');
            if (attrib.HasFlag(FileAttributes.NotContentIndexed))
                sb.Append('I');
            if (attrib.HasFlag(FileAttributes.Offline))
                sb.Append('O');
            if (attrib.HasFlag(FileAttributes.ReadOnly))
                sb.Append('R');
            if (attrib.HasFlag(FileAttributes.ReparsePoint))
                sb.Append('L');
            if (attrib.HasFlag(FileAttributes.SparseFile))
                sb.Append('P');
            if (attrib.HasFlag(FileAttributes.System))
                sb.Append('S');
            if (attrib.HasFlag(FileAttributes.Temporary))
                sb.Append('T');
            return sb.ToString();
        }

        /// <summary>
        /// The archive flag takes precedence over ContentsPart, so a file collected into the
        /// archive reports Entirely whatever part is recorded.
        /// </summary>
        public static ContentPart GetContentPart(IFileInfo info)
        {
            if (info.AreContentsCollectedInArchive)
                return ContentPart.Entirely;
            if (info.ContentsPart == ContentPart.Entirely)
                return ContentPart.Entirely;
            if (info.ContentsPart == ContentPart.Beginning)
                return ContentPart.Beginning;
            if (info.ContentsPart == ContentPart.Tail)
                return ContentPart.Tail;
            // Any recorded part other than Entirely, Beginning or Tail maps to None.
            return ContentPart.None;
        }
    }
}
