/*
 * Writes a Document as a minimal Word package built by hand. Create turns the title into one bold
 * paragraph and each entry of Paragraphs into a plain one. It then writes three XML entries into a
 * new zip archive: the content types, the package relationship pointing at word/document.xml, and
 * the body itself. Once the archive is closed, the file can be opened with its associated program.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Security;
using System.Text;

namespace Alvovio.Diag.Framework.PsDoc
{
    /// <summary>Makes Word documents of a ProActive service's findings.</summary>
    public interface IPsWordDoc
    {
        void Create(ProactiveService proactiveService);
        void Create(Document doc, string filename, Display context);
    }

    /// <summary>A ProActive service and its findings on a report.</summary>
    public class ProactiveService
    {
        private readonly List<string> _Findings = new List<string>();

        public string Name { get; set; }
        public List<string> Findings { get { return _Findings; } }
    }

    /// <summary>A document: a title and its paragraphs.</summary>
    public class Document
    {
        private readonly List<string> _Paragraphs = new List<string>();

        public string Title { get; set; }
        public List<string> Paragraphs { get { return _Paragraphs; } }
    }

    /// <summary>What follows the making of a document: nothing, or opening it.</summary>
    public enum Display { None, Open }

    /// <summary>Writes a Document as a Word (.docx) file.</summary>
    public class WordDoc
    {
        public void Create(Document doc, string filename, Display context)
        {
            var body = new StringBuilder();
            body.Append(Paragraph(doc.Title, true));
            foreach (string p in doc.Paragraphs) body.Append(Paragraph(p, false));
            // ZipFile.Open in Create mode fails when the file already exists, so any earlier file
            // is removed first; File.Delete does nothing when there is none.
            File.Delete(filename);
            using (var zip = ZipFile.Open(filename, ZipArchiveMode.Create))
            {
                Part(zip, "[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/></Types>");
                Part(zip, "_rels/.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"word/document.xml\"/></Relationships>");
                Part(zip, "word/document.xml", "<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body>" + body + "</w:body></w:document>");
            }
            // Runs after the using block, so the archive is flushed and closed before another
            // program opens it.
            if (context == Display.Open) Process.Start(filename);
        }

        private static string Paragraph(string text, bool bold)
        {
            // A null text becomes an empty run. Escape turns <, >, &, quotes and apostrophes into
            // entities, so "a < b" becomes "a &lt; b". xml:space="preserve" keeps leading and
            // trailing spaces.
            return "<w:p><w:r>" + (bold ? "<w:rPr><w:b/></w:rPr>" : "") + "<w:t xml:space=\"preserve\">" + SecurityElement.Escape(text ?? "") + "</w:t></w:r></w:p>";
        }

        private static void Part(ZipArchive zip, string name, string xml)
        {
            // The encoding without a byte-order mark makes the declaration the entry's first
            // bytes; disposing the writer closes the entry stream.
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
                writer.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" + xml);
        }
    }
}
