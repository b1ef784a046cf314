/*
 * Serves as the base for file-grid models, which override the virtual queries and build their
 * tables with CreateDataTable from an enum whose member names encode column types. Export by UID
 * looks the file up, then either extracts it from the loaded archive or writes its database
 * contents through FileDirItemModel. The constructor fills IconList with seven images that match
 * the FileType members by position.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help.DC;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Alvovio.Diag.Ui.Net4
{
    public class FileModelBase
    {
        #region Datatable function


        /// <summary>
        /// A column needs a usable name, so an empty one becomes a single space. A second empty
        /// name in the same table would clash with it, and Add throws DuplicateNameException.
        /// </summary>
        void AddDataColumn(DataTable dt, string name, Type type)
        {
            if (string.IsNullOrEmpty(name))
                name = " ";
            dt.Columns.Add(new DataColumn(name, type));
        }

        /// <summary>
        /// Columns are added in enum value order, so for an enum numbered 0, 1, 2 and so on, the
        /// column index equals the member's value. The leading letter, or for some types the first
        /// two or three letters, picks the type and is removed from the name: bExists gives bool
        /// "Exists", dtCreated_LTH gives DateTime "Created_LTH", ulSize_LTH gives ulong "Size_LTH"
        /// and lUID gives long "UID".
        /// </summary>
        protected DataTable CreateDataTable<T>()
        {
            DataTable dt = new DataTable();

            foreach (var column in typeof(T).GetEnumValues())
            {
                string name = column.ToString();
                switch (name[0])
                {
                    case 'b':
                        AddDataColumn(dt, name.Substring(1), typeof(bool));
                        break;
                    case 'd':
                        if (name.StartsWith("dt"))
                            AddDataColumn(dt, name.Substring(2), typeof(DateTime));
                        else
                            AddDataColumn(dt, name.Substring(1), typeof(double));
                        break;
                    case 'i':
                        AddDataColumn(dt, name.Substring(1), typeof(int));
                        break;
                    case 'l':
                        AddDataColumn(dt, name.Substring(1), typeof(long));
                        break;
                    case 's':
                        if (name.StartsWith("str"))
                            AddDataColumn(dt, name.Substring(3), typeof(string));
                        else
                            AddDataColumn(dt, name, typeof(string));
                        break;
                    case 'u':
                        if (name.StartsWith("ul"))
                            AddDataColumn(dt, name.Substring(2), typeof(ulong));
                        else
                            AddDataColumn(dt, name.Substring(1), typeof(uint));
                        break;

                    default:
                        // Any other first letter keeps the whole name as a string column.
                        AddDataColumn(dt, name, typeof(string));
                        break;
                }
            }

            return dt;

        }
       
        #endregion
        #region Public

        public virtual bool CanDisplayFiles { get { return false; } }

        public virtual void ParseObjectFromXml(Object objectFromXml)
        {
        }
        
        public virtual DataTable GetFileList()
        {
            return null;
        }
        #endregion


        public FileModelBase()
        {
            // The images follow FileType member order by position: Directory gets the directory
            // image; File, BinaryFile and ExeFile get the binary image; and TextFile, XmlFile and
            // HtmlFile get the text image.
            IconList = new ObservableCollection<Image>();
            LoadImage("Directory");
            LoadImage("BinaryFile");
            LoadImage("BinaryFile");
            LoadImage("TextFile");
            LoadImage("TextFile");
            LoadImage("TextFile");
            LoadImage("BinaryFile");
        }

        private void LoadImage(string image_filename_no_ext)
        {
            Image severity_image = new Image();
            // The pack URI loads a PNG compiled as a resource into the SdvData assembly's Images
            // folder.
            severity_image.Source = new BitmapImage(new Uri(@"pack://application:,,,/SdvData;component/Images/" + image_filename_no_ext + ".png"));
            IconList.Add(severity_image);
        }

        public ObservableCollection<Image> IconList { get; private set; }

        public virtual int IconColumn { get { return -1; } }

        public virtual List<int> GetHideColumnList()
        {
            return null;
        }

        public virtual void ExportFile(DataRowView Drv, string DestPath)
        {

        }

        /// <summary>
        /// Archive contents are used only when an archive is loaded; otherwise the file falls back
        /// to database contents. Any failure is shown to the user.
        /// </summary>
        public void ExportFile(long uid, string DestPath)
        {
            try
            {
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    // The lookup and both export paths run inside the try, so an exception from
                    // any of them is reported to the user.
                    IFileInfo info = Alvovio.Diag.Os.FileInfo.Lookup(db, uid);
                    if (App.Current.IsArchivePresent && info.AreContentsCollectedInArchive)
                        ExportFile(info.GetPathInArchive(), DestPath);
                    else if (info.AreContentsCollectedInDatabase)
                        ExportFile(info, DestPath, db);
                }
            }
            catch (Exception ex)
            {
                ex.ReportToUser();
            }
        }

        public void ExportFile(IFileInfo info, string DestPath, Db db = null)
        {
            if (info.AreContentsCollectedInDatabase)
            {
                try

                {
                    // Without a connection from the caller, one is opened here; either way, the
                    // using block disposes it when the export ends.
                    if (db == null) db = App.Current.Sdb.OpenDb();
                    using (db)
                    {
                        // Writing the file is left to FileDirItemModel.ExportToFile, and any
                        // exception it throws is reported to the user.
                        FileDirItemModel.ExportToFile(info, DestPath);
                    }
                }
                catch (Exception ex)
                {
                    ex.ReportToUser();
                }
            }

        }

        public void ExportFile(string PathInArchive, string DestPath)
        {
            // The file keeps its archive-relative path below DestPath.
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

        public virtual bool IsValidColumn(string name) { return false; }

        /// <summary>
        /// Member order matters: the export model sorts rows by this value, so Directory comes
        /// first, and the IconList images follow the same positions.
        /// </summary>
        public enum FileType
        {
            Directory,
            File,
            BinaryFile,
            TextFile,
            XmlFile,
            HtmlFile,
            ExeFile
        }
    }
}
