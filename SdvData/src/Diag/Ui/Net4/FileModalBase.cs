/*
 * Gives default, mostly empty answers to the file-model queries, plus two export helpers. One
 * writes a file's database blob under DestPath using the file's own name, and the other extracts
 * an archived file through the opened 7z archive.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Help.DC;
using System;
using System.Collections.Generic;
using System.IO;

namespace Alvovio.Diag.Ui.Net4
{
    public class FileModalBase
    {
        public FileModalBase()
        {
        }
        public virtual bool CanDisplayFiles { get { return false; } }

        public virtual void ParseObjectFromXml(Object objectFromXml)
        {
        }
        public virtual System.Data.DataTable GetFileList()
        {
            return null;
        }

        public virtual List<int> GetHideColumnList()
        {
            return null;
        }

        public virtual void ExportFile(System.Data.DataRowView Drv, string DestPath)
        {

        }

        /// <summary>
        /// Writes the blob to DestPath under the file's own name. Any error is shown to the user.
        /// </summary>
        public void ExportFile(IFileInfo info, string DestPath)
        {
            // Files whose contents are not in the database are skipped with no message.
            if (info.AreContentsCollectedInDatabase)
            {
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    try
                    {
                        Blob blob = Blob.GetBlob(db, info.ContentsID);
                        // Create truncates a file of the same name, so none of its old bytes stay.
                        using (FileStream file = System.IO.File.Create(Path.Combine(DestPath, info.Name)))
                        {
                            // The whole blob is written in one call, starting at offset 0.
                            file.Write(blob.data, 0, blob.data.Length);
                            file.Flush();
                            file.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.ReportToUser();
                    }
                }
            }
        }

        public void ExportFile(string PathInArchive, string DestPath)
        {
            // The archive path is kept below DestPath, so "a\b.txt" with "C:\out" lands at
            // "C:\out\a\b.txt". A rooted archive path replaces DestPath entirely in Path.Combine.
            App.Current.OpenFiles7z().ExtractFile(PathInArchive, Path.Combine(DestPath, PathInArchive));
        }

        public virtual int AttributeColumnID()
        {
            return -1;
        }

        public virtual int SortColumnIndex()
        {
            return 0;
        }
    }
}
