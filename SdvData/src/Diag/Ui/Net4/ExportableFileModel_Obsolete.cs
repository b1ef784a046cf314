/*
 * Builds a grid of every file whose contents were collected, so the user can pick files to export.
 * The constructor reads all such files from the database once into a cache keyed by UID. It then
 * attaches the product and description text parsed from text files to the cached entries.
 * GetFileList turns the cache into a sorted DataTable whose columns come from the Columns enum.
 * ExportFile maps a selected row back to its UID and hands it to the base-class export, and
 * because the cache is filled only at construction, later database changes are not seen.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using System.Diagnostics;
using System.ComponentModel;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;
using Alvovio.Help.DC;


namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// User interface model for export stuff
    /// </summary>
    class ExportableFileModel_Obsolete : FileModelBase
    {
        /// <summary>
        /// Cache of exportable files keyed by file UID; filled once in the constructor and read by
        /// GetFileList and ExportFile.
        /// </summary>
        Dictionary<long, Info> _ExportableFiles = new Dictionary<long, Info>();


        /// <summary>
        /// Member order fixes the column index, because CreateDataTable adds one column per value
        /// in value order and GetFileList writes cells by the member's integer value. The prefix of
        /// each name picks the column type and is cut from the name, so strName_LTH becomes the
        /// string column "Name_LTH" and i becomes an int column named " ".
        /// </summary>
        enum Columns
        {
            i,
            strName_LTH,
            strPath_LTH,
            ulSize_LTH,
            strAttribute_LTH,
            dtCreated_LTH,
            dtLastWrite_LTH,
            strContentPart_LTH,
            strError_LTHD,
            strProduct_LTHD,
            strDescription_LTHD,
            lUID,
            bExists

        };
        /// <summary>
        /// Return information object
        /// </summary>
        private class Info
        {
            public FileType Type { get; private set; }
            public long UID { get; private set; }
            public string Name { get; private set; }
            public string NativeParentPath { get; private set; }
            public ulong FileSize { get; private set; }
            public string Attributes { get; private set; }
            public DateTime Created { get; private set; }
            public DateTime Modified { get; private set; }
            public ContentPart ContentPart { get; private set; }
            public string WindowsError { get; private set; }
            public bool Exists { get; private set; }
            public string Product { get; private set; }
            public string Description { get; private set; }
            /// <summary>
            /// Constructor for info object by file
            /// </summary>
            /// <param name="file"></param>
            public Info(IFileInfo file)
            {
                // Each value is copied from the file when the cache is built, and the FileModel
                // helpers turn format, attributes and content part into display forms; for
                // example, Hidden plus ReadOnly attributes become "HR".
                Type = FileModel.GetFileType(file);
                UID = file.UID;
                Name = file.Name;
                NativeParentPath = file.NativePath;
                FileSize = file.Size;
                Attributes = FileModel.TranslateAttributes(file.Attributes);
                Created = file.TimeCreated;
                Modified = file.TimeModified;
                ContentPart = FileModel.GetContentPart(file);
                WindowsError = Framework.Win.WinErrorExtensions.TranslateForDisplay((Framework.Win.WinError)file.Error);
                Exists = file.Exists;
            }
            /// <summary>
            /// Merge by iformation object
            /// </summary>
            /// <param name="info"></param>
            public void Merge(CollectedTextFileInfo info)
            {
                // Product and Description stay null for files with no parsed text info, and a
                // second merge for the same file replaces the earlier text.
                Product = info.ProductsText;
                Description = info.DescriptionsText;
            }
        }

        public ExportableFileModel_Obsolete()
        {
            // One connection serves both lookups and is disposed once the cache is built.
            using (Db db = App.Current.Sdb.OpenDb())
            {
                // Create cache of all files that are selected for export into the archive
                foreach (IFileInfo file in FileInfo.LookupAllWithCollectedContents(db))
                {
                    // Indexing rather than Add means a repeated UID overwrites the earlier entry
                    // instead of throwing.
                    _ExportableFiles[file.UID] = new Info(file);
                }

                // Add additional info for text file properties that have been parsed out
                foreach (CollectedTextFileInfo info in CollectedTextFileInfo.LookupAll(db))
                {
                    // Text info for a file outside the export cache is skipped, so only exportable
                    // files gain a product and description.
                    if (!_ExportableFiles.ContainsKey(info.FileEntry.UID))
                    {
                        continue;
                    }
                    else
                        _ExportableFiles[info.FileEntry.UID].Merge(info);
                }
            }
        }

        public override bool CanDisplayFiles { get { return true; } }

        /// <summary>
        /// Accepts exactly the names CreateDataTable derives from strContentPart_LTH, strError_LTHD
        /// and bExists, and rejects every other name.
        /// </summary>
        public override bool IsValidColumn(string name)
        {
            if(name == "ContentPart_LTH"
                || name == "Error_LTHD"
                || name == "Exists")
                return true;
            return false;
        }

        /// <summary>
        /// Create Datatable with file info by dictionary _ExportableFiles
        /// </summary>
        /// <returns></returns>
        public override DataTable GetFileList()
        {
            // Create new DataTable model to retern
            DataTable dt = this.CreateDataTable<Columns>();

            // Fill the datatable
            if (_ExportableFiles != null && _ExportableFiles.Count > 0)
            {
                // The values are copied to a list and sorted, first by FileType value, which puts
                // Directory ahead of every file type, then by Name and then by path using
                // culture-sensitive comparison. For example, two files named a.txt in C:\x and
                // C:\w sort with C:\w first.
                List<Info> _ExportableFilesList = new List<Info>(_ExportableFiles.Values);

                // Sort list for data
                _ExportableFilesList.Sort(
                    delegate(Info a, Info b)
                    {
                        // Folders before file
                        if (a.Type < b.Type)
                            return -1;
                        else if (a.Type > b.Type)
                            return 1;

                        int result = a.Name.CompareTo(b.Name);
                        if (result == 0)
                            result = a.NativeParentPath.CompareTo(b.NativeParentPath);
                        return result;
                    }
                );

                foreach (Info info in _ExportableFilesList)
                {
                    DataRow row = dt.NewRow();

                    row[(int)Columns.i] = info.Type;
                    row[(int)Columns.strName_LTH] = info.Name;
                    row[(int)Columns.strPath_LTH] = info.NativeParentPath;
                    row[(int)Columns.ulSize_LTH] = info.FileSize;
                    row[(int)Columns.strAttribute_LTH] = info.Attributes;
                    row[(int)Columns.dtCreated_LTH] = info.Created;
                    row[(int)Columns.dtLastWrite_LTH] = info.Modified;
                    // ContentPart is stored as its enum name, for example "Entirely".
                    row[(int)Columns.strContentPart_LTH] = info.ContentPart.ToString();
                    row[(int)Columns.strError_LTHD] = info.WindowsError;
                    // UID and Exists are filled even though GetHideColumnList hides them, so
                    // ExportFile can read the UID back from the row.
                    row[(int)Columns.lUID] = info.UID;
                    row[(int)Columns.bExists] = info.Exists;
                    row[(int)Columns.strProduct_LTHD] = info.Product;
                    row[(int)Columns.strDescription_LTHD] = info.Description;

                    dt.Rows.Add(row);
                }
            }
            return dt;

        }

        /// <summary>
        /// Return id hidde columns
        /// </summary>
        /// <returns></returns>
        public override List<int> GetHideColumnList()
        {
            // Indexes 11 and 12, the positions of lUID and bExists in Columns.
            return new List<int>() { (int)Columns.lUID, (int)Columns.bExists };
        }

        /// <summary>
        /// Extraction file
        /// </summary>
        /// <param name="Drv"></param>
        /// <param name="DestPath"></param>
        public override void ExportFile(DataRowView Drv, string DestPath)
        {
            try
            {
                // The UID is read back from the hidden column by position and parsed from text; a
                // missing or non-numeric value throws and is reported below with its call stack.
                long UID = long.Parse(Drv.Row.ItemArray[(int)ExportableFileModel_Obsolete.Columns.lUID].ToString());
                Info info;
                // A UID absent from the cache is ignored without any message. A found one goes to
                // the base ExportFile(long, string), which looks the file up again in the
                // database.
                if (_ExportableFiles.TryGetValue(UID, out info))
                {
                    ExportFile(info.UID, DestPath);
                }
            }
            catch (Exception ex)
            {
                ex.ReportToUser(showCallStack: true);
            }
        }

        public override int IconColumn
        {
            get
            {
                // Column 0 holds each row's FileType value.
                return (int)Columns.i;
            }
        }
    }
}
