/*
 * Collects the directories and files that the database marks as missing or failed into two maps
 * keyed by UID, then attaches labels from other tables (processes, modules, services, registry map
 * and definitions) to those items. Initialize fills _DirList and _FileList first, then runs
 * AddDirXRefs or AddFileXRefs once per source, each with a delegate that turns a row into the
 * stored label. Until Initialize runs, both maps are empty, so GetItem returns null and Items is
 * empty. GetItem chooses the map by the is_directory flag, and Items lists directories before
 * files.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Help.DC;
using System.Collections.Generic;

namespace Alvovio.Diag.Ui.Net4
{
    class FilesNotFoundModel : FileDirListModel
    {
        /// <summary>
        /// The delegate turns one table row into the text recorded as that row's cross-reference
        /// name.
        /// </summary>
        private delegate string GetName<T>(T x) where T : TableRow, IGetMissingXRef<T>;

        /// <summary>
        /// Directory and file UIDs live in separate maps, so the same number may appear in both
        /// without clashing.
        /// </summary>
        Dictionary<long, FileDirItemModel> _DirList = new Dictionary<long, FileDirItemModel>();
        Dictionary<long, FileDirItemModel> _FileList = new Dictionary<long, FileDirItemModel>();

        public override FileDirItemModel GetItem(long uid, bool is_directory)
        {
            FileDirItemModel item;

            if (is_directory)
            {
                if (_DirList.TryGetValue(uid, out item))
                    return item;
            }
            else
            {
                if (_FileList.TryGetValue(uid, out item))
                    return item;
            }

            // An unknown UID gives null instead of throwing, as does a UID looked up with the
            // wrong flag.
            return null;
        }

        public override ICollection<FileDirItemModel> Items
        {
            get
            {
                // A new list is built on each get, so changing it leaves the maps untouched.
                List<FileDirItemModel> list = new List<FileDirItemModel>(_DirList.Values);
                list.AddRange(_FileList.Values);
                return list;
            }
        }

        /// <summary>
        /// An item counts as not found when it is marked as not existing or has a nonzero error.
        /// The two conditions are joined with OR.
        /// </summary>
        public override void Initialize()
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {

                SqlWhere sql = new SqlWhere();
                sql.Or(Tables.FsDirectories.Exists_LTHD, SqlWhere.Operator.Equals, false);
                sql.Or(Tables.FsDirectories.Error_LTHD, SqlWhere.Operator.NotEquals, 0);

                foreach (IDirectoryInfo dir_info in DirectoryInfo.LookupWithConditions(db, sql))
                {
                    // The indexer assigns rather than adds, so a UID returned twice keeps the last
                    // model instead of throwing.
                    _DirList[dir_info.UID] = new FileDirItemModel(dir_info);
                }
                // A fresh SqlWhere is built for the file table, since the previous one holds
                // conditions on the directory table's columns.
                sql = new SqlWhere();
                sql.Or(Tables.FsFiles.Exists_LTHD, SqlWhere.Operator.Equals, false);
                sql.Or(Tables.FsFiles.Error_LTHD, SqlWhere.Operator.NotEquals, 0);

                foreach (IFileInfo file_info in FileInfo.LookupWithConditions(db, sql))
                {
                    _FileList[file_info.UID] = new FileDirItemModel(file_info);
                }

                // Each cross-reference source is added after both maps are filled, because rows
                // are attached only to items that are already loaded. Several sources may add to
                // the same kind.
                AddDirXRefs(
                    db, FileRegItemModel.XRefType.ProductDir,
                    delegate(Tables.FsRegMap pd) { return pd.Name; }
                );
                // Both processes and process modules report as Process, so one file can carry a
                // PID label from each source.
                AddFileXRefs(
                    db, FileRegItemModel.XRefType.Process,
                    delegate(Tables.Process p) { return "PID=" + p.ProcessId.ToString(); }
                );
                AddFileXRefs(
                    db, FileRegItemModel.XRefType.Process,
                    delegate(Tables.ProcessModule pm) { return "PID=" + pm.ProcessID.ToString(); }
                );
                // Services are labelled by service name, and only file rows are read from this
                // table.
                AddFileXRefs(
                    db, FileRegItemModel.XRefType.Service,
                    delegate(Tables.Service svc) { return svc.ServiceName; }
                );
                AddDirXRefs(
                    db, FileRegItemModel.XRefType.SyvenorDef,
                    delegate(Tables.SyvenorDef def) { return def.DefType.ToString(); }
                );
                AddFileXRefs(
                    db, FileRegItemModel.XRefType.SyvenorDef,
                    delegate(Tables.SyvenorDef def) { return def.DefType.ToString(); }
                );
                // This table is read only for files, with the same DefType label as the other
                // definition sources.
                AddFileXRefs(
                    db, FileRegItemModel.XRefType.SyvenorDef,
                    delegate(Tables.SyvenorDef2_for_MissingFiles def) { return def.DefType.ToString(); }
                );
                AddDirXRefs(
                    db, FileRegItemModel.XRefType.SyvenorDef,
                    delegate(Tables.SyvenorDefDir def) { return def.DefType.ToString(); }
                );
                // SyvenorDefFile is read twice, once through DirId for directories and once
                // through FileId for files, and both use its Source as the label.
                AddDirXRefs(
                    db, FileRegItemModel.XRefType.SyvenorDef,
                    delegate(Tables.SyvenorDefFile def) { return def.Source; }
                );
                AddFileXRefs(
                    db, FileRegItemModel.XRefType.SyvenorDef,
                    delegate(Tables.SyvenorDefFile def) { return def.Source; }
                );
            }
        }

        /// <summary>
        /// Rows whose FileId is not in the not-found map are ignored. Any lookup failure skips the
        /// whole source without a message.
        /// </summary>
        private void AddFileXRefs<T>(Db db, FileRegItemModel.XRefType type, GetName<T> namer)
            where T : TableRow, IGetMissingFileXRef<T>, new()
        {
            try
            {
                // The empty row from new T() serves only to reach the lookup, which is why T needs
                // a parameterless constructor.
                foreach (T row in new T().LookupMissingFileXRefList(db))
                {
                    FileDirItemModel file;

                    if (_FileList.TryGetValue(row.FileId, out file))
                        file.AddXRef(type, namer(row));
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Rows whose DirId is not in the not-found map are ignored. Any lookup failure skips the
        /// whole source without a message.
        /// </summary>
        private void AddDirXRefs<T>(Db db, FileRegItemModel.XRefType type, GetName<T> namer)
            where T : TableRow, IGetMissingDirXRef<T>, new()
        {
            try
            {
                // The same empty-row pattern is used, but rows are matched through DirId against
                // the directory map.
                foreach (T row in new T().LookupMissingDirXRefList(db))
                {
                    FileDirItemModel dir;

                    if (_DirList.TryGetValue(row.DirId, out dir))
                        dir.AddXRef(type, namer(row));
                }
            }
            catch
            { }
        }
    }
}
