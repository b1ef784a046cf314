using System;
using System.Collections.Generic;
using System.IO;
using Alvovio.Diag.Tables;
using Alvovio.Help.DC;
using Mono.Unix;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// A file a script collects through IFileInfoCollector, with the views that show it. An
    /// executable file gets only its info unless AllowExecutables is set.
    /// </summary>
    public abstract class ScFile : ScriptItem
    {
        protected ScFile()
        {
            Views = new List<ViewTextFile>();
        }

        public string Path { get; set; }
        public ExpandBy ExpandBy { get; set; }
        public SystemView SystemView { get; set; }
        public bool AllowExecutables { get; set; }
        /// <summary>Deletes the file once collected, such as a command's output in the private temp folder.</summary>
        public bool DeleteAfterCollecting { get; set; }
        public List<ViewTextFile> Views { get; set; }

        protected abstract long CollectContents(IFileInfoCollector collector, string path);

        /// <summary>Collects the file into db and writes its views; gives its FsFiles UID, 0 when it is missing.</summary>
        public long Collect(Db db)
        {
            string path = ExpandBy == ExpandBy.Variables ? Environment.ExpandEnvironmentVariables(Path) : Path;
            if (!File.Exists(path))
            {
                new SdCmdLog(new ObjectName(this), SdCmdLogTbl.EntryType.CmdDrop, "File not found: " + path).Write(db);
                return 0;
            }
            var collector = SdFactory.CreateArgs<IFileInfoCollector>(TranslationContext.Cmd, db);
            const FileAccessPermissions execute = FileAccessPermissions.UserExecute | FileAccessPermissions.GroupExecute | FileAccessPermissions.OtherExecute;
            bool executable = (new UnixFileInfo(path).FileAccessPermissions & execute) != 0;
            long uid = AllowExecutables || !executable ? CollectContents(collector, path) : collector.CollectFileInfo(path, SystemView);
            foreach (ViewTextFile view in Views)
            {
                view.FileUID = uid;
                view.FilePath = UnixPath.GetCanonicalPath(path);
                if (view.Source == null) view.Source = new ObjectName(this);
                view.Write(db);
            }
            if (DeleteAfterCollecting) File.Delete(path);
            return uid;
        }

        /// <summary>Collects each item; a missing file or a failure gives MissingData unless the item allows it.</summary>
        internal static SdCmdTbl.Status CollectAll<T>(IEnumerable<T> items, Collector parent) where T : ScFile
        {
            var status = SdCmdTbl.Status.NoError;
            foreach (T item in items)
            {
                item.Parent = parent;
                long uid = 0;
                try
                {
                    uid = item.Collect(parent.Db);
                }
                catch (Exception ex)
                {
                    ex.ReportTo(parent.Db);
                }
                if (uid == 0 && item.AutoError != ErrorHandling.AllOK) status = SdCmdTbl.Status.MissingData;
            }
            return status;
        }
    }

    /// <summary>A text file: its contents go into the report database.</summary>
    public class ScTextFile : ScFile
    {
        protected override long CollectContents(IFileInfoCollector collector, string path)
        {
            return collector.CollectFileContents(path, SystemView, FormatType.Text);
        }
    }

    /// <summary>A file collected whole into Files.7z.</summary>
    public class ScBinaryFile : ScFile
    {
        protected override long CollectContents(IFileInfoCollector collector, string path)
        {
            long uid;
            collector.CollectWholeFile(out uid, path, SystemView);
            return uid;
        }
    }

    public class ScTextFiles : Collector<ScTextFile>
    {
        public override SdCmdTbl.Status Run()
        {
            return ScFile.CollectAll(Items, this);
        }
    }

    public class ScBinaryFiles : Collector<ScBinaryFile>
    {
        public override SdCmdTbl.Status Run()
        {
            return ScFile.CollectAll(Items, this);
        }
    }

    /// <summary>A collected file as its view names it: its FsFiles UID and path.</summary>
    public class TextFileSerialize
    {
        public long FileUID { get; set; }
        public string FilePath { get; set; }
    }

    /// <summary>
    /// The view of a collected file (SdvData.TextFile); its XML (a TextFileSerialize) names the
    /// file, by which the viewer finds the contents in the database or in Files.7z.
    /// </summary>
    public class ViewTextFile : ScView
    {
        public ViewTextFile() : base(null, null)
        {
        }

        public long FileUID { get; set; }
        public string FilePath { get; set; }

        public override string DisplayedBy { get { return "SdvData.TextFile"; } }

        protected override object ViewObject { get { return new TextFileSerialize { FileUID = FileUID, FilePath = FilePath }; } }
    }
}
