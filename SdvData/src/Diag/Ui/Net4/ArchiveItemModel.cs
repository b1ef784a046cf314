/*
 * Represents one archive entry as a grid row: either a file entry backed by an IZipFileInfo, or a
 * directory entry backed by a path string and a tree node. GetValue turns each Columns index into
 * a cell value, and directories fill only the name, icon, parent path and UID cells. A file entry
 * can be exported to disk, or opened in a text viewer tab after it is first extracted to the app's
 * private temp directory. Directory entries can only be descended into.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Help.DC;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net4;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net4 {
	public class ArchiveItemModel : FileDirItemModel {
		//these two variables are mutually exclusive.  one will be null and the other one will be non-null
		private IZipFileInfo _file;
		private string _dir;
		/// <summary>
		/// Set only by the directory constructor; file entries leave it null, so HasChildren
		/// reports false for them.
		/// </summary>
		private Tree<ArchiveItemModel>.Node _node;
		long _uid;

		/// <summary>
		/// GetValue casts its integer index straight to this enum, so member order defines the
		/// index: 0 is UID, 2 is Filename, and so on.
		/// </summary>
		public enum Columns {
			[GridColumn(typeof(long), GridColumnType.Internal)]UID,
			[GridColumn(typeof(int), GridColumnType.Icon)]Icon,
			[GridColumn(typeof(SortingString<string>), GridColumnType.Visible)]Filename,
			[GridColumnAttribute(GridColumnType.HiddenInExplorer)]ParentPath,
			Attributes,
			FileSize,
			[GridColumn(typeof(long), GridColumnType.Hidden)]FileSizeInBytes,
			[GridColumn(typeof(DateTime), GridColumnType.Visible)]TimeCreated,
			[GridColumn(typeof(DateTime), GridColumnType.Visible)]TimeModified,
			[GridColumn(typeof(DateTime), GridColumnType.Hidden)]TimeAccessed,
		};

		public override Type AvailableColumnsEnum { get { return typeof(Columns); } }

		/// <summary>
		/// Builds a file entry; _dir stays null, so GetItemType, FullPath and the export and view
		/// flags all take their file branches.
		/// </summary>
		public ArchiveItemModel(IZipFileInfo item, long uid) {
			this._file = item;
			this._uid = uid;
		}

		internal ArchiveItemModel(string dirname, Tree<ArchiveItemModel>.Node node, long uid) {
			this._dir = dirname;
			this._node = node;
			this._uid = uid;
		}

		public override object GetValue(int index, Alvovio.Diag.Framework.Db db = null) {
			if(_dir != null) {
				switch((Columns)index) {
					case Columns.Filename:
						string filename = System.IO.Path.GetFileName(_dir) ?? "";
						// The first value is the name prefixed with 'd', while file rows use 'f';
						// if rows sort on that value, every directory comes before every file,
						// e.g. 'dzeta' before 'falpha'.
						return new SortingString<string>("d"+filename, filename);
					case Columns.Icon:
						return this.GetItemType();
					case Columns.ParentPath:
						return System.IO.Path.GetDirectoryName(_dir) ?? "";
					case Columns.UID:
						return this.UID;
					default:
						// Size, time and attribute columns have no meaning for a directory and
						// come back as DBNull.
						return DBNull.Value;
				}
			}
			if(_file != null) {
				switch((Columns)index) {
					case Columns.Attributes:
						return TranslateAttributes(_file.attrib);
					case Columns.Filename:
						string filename = System.IO.Path.GetFileName(_file.filename) ?? "";
						return new SortingString<string>("f"+filename, filename);
					case Columns.FileSize:
						// Formatted for display, while FileSizeInBytes gives the raw count in a
						// hidden column.
						return Alvovio.Diag.Framework.SdConvert.FormatSize((Int64)_file.fileSize);
					case Columns.FileSizeInBytes:
						return (Int64)_file.fileSize;
					case Columns.Icon:
						return this.GetItemType();
					case Columns.ParentPath:
						return System.IO.Path.GetDirectoryName(_file.filename) ?? "";
					case Columns.TimeAccessed:
						return _file.aTime;
					case Columns.TimeCreated:
						return _file.cTime;
					case Columns.TimeModified:
						return _file.mTime;
					case Columns.UID:
						return this.UID;
					default:
						return DBNull.Value;
				}
			}
			// Reached only when neither _dir nor _file is set.
			return DBNull.Value;
		}

		public override Int32 GetItemType() {
			if(_dir != null) {
				return (int)FileDirListModel.FileType.Directory;
			}
			return (int)FileDirListModel.FileType.BinaryFile;
		}

		/// <summary>
		/// Rounds packed/original to the nearest whole percent using only integer maths: scaling by
		/// 200 keeps one extra half-step, then adding 1 and halving rounds it. For packed 2 and
		/// original 3: 400/3=133, plus 1 is 134, halved is 67, giving '67%'. An original size of
		/// zero yields 'N/A' instead of dividing by zero.
		/// </summary>
		public static string TranslatePackRatio(UInt64 packed, UInt64 original) {
			if(original == 0) {
				return "N/A";
			}
			return ((((packed*200/original)+1)/2).ToString() + "%");
		}

		public override void GetPermissions(ICollection<string> out_permissions) {
		}

		public override string FullPath {
			get {
				// Directories report their own path; otherwise the path comes from _file.
				return _dir ?? _file.filename;
			}
		}

		public override Int64 UID {
			get {
				return _uid;
			}
		}

		public override string ItemName {
			get {
				return System.IO.Path.GetFileName(FullPath);
			}
		}

		public override bool IsExportable {
			get {
				return (_dir == null);
			}
		}

		public override bool IsDescendable {
			get {
				return (_dir != null);
			}
		}

		public override bool IsViewableFile {
			get {
				return IsExportable;
			}
		}

		/// <summary>
		/// Directory entries have no timestamp and report DateTime.MinValue.
		/// </summary>
		public override DateTime TimeModified {
			get {
				if(_file == null) {
					return DateTime.MinValue;
				}
				return _file.mTime;
			}
		}

		public bool HasChildren {
			get {
				return (_node == null) ? false : (_node.Children.Count > 0);
			}
		}

		internal Tree<ArchiveItemModel>.Node Node {
			get {
				return _node;
			}
		}

		/// <summary>
		/// Directories return false. A null result from ResolveConflict also returns false;
		/// otherwise the archive entry is copied to the resolved path. preferred_transforms is not
		/// passed on.
		/// </summary>
		internal override bool ExportToFile(string destination_path, bool resolve_conflict, params Alvovio.Diag.Tables.TextFileTransform.Transform[] preferred_transforms) {
			if(!IsExportable) {
				return false;
			}
			var native_path = ResolveConflict(destination_path, resolve_conflict);
			if(native_path == null) {
				return false;
			}
			return FileDirItemModel.ExportToFile(_file.filename, native_path, false, null);
		}

		public override bool ViewFile(string viewpath) {
			if(!IsViewableFile) {
				return false;
			}
			try {
				var tabcontainer = DataViewerTab.Instance;
				var viewer = new TextEditorView(null, ItemName, viewpath);
				viewer.LoadData(false);
				viewer.CreateUI();
				// The viewer reads this extracted copy in the private temp dir, not the archive
				// itself.
				var tempfname = ExportToDir(_file.filename, App.Current.PrivateTempDir, true, false, null);
				var loadresult = viewer.PreloadFileFromFileSystem(tempfname, true);
				if (loadresult != TextEditor.LoadFileResult.Ok)
				{
					if (loadresult == TextEditor.LoadFileResult.FileTooLarge)
					{
						// A file too large for the built-in editor still counts as viewable, so
						// the user is offered an external app and true is returned; any other load
						// failure returns false.
						AskToOpenFileInExternalApp();
						return true; // it was viewable - we just want to give them an opportunity view it elsewhere
					}
					return false;
				}
				// The tab is named after the extracted temp file, not after viewpath.
				tabcontainer.Add(viewer, viewpath).TabName = System.IO.Path.GetFileName(tempfname);
				return true;
			} catch(Exception ex) {
				ex.ReportToUser("View file exception:");
				return false;
			}
		}
	}
}
