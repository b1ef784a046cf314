/*
 * Presents one hardware device class from a Win_HWClass record as a read-only grid row. The row
 * shows a directory icon but cannot be descended into, exported or viewed. Its name and full path
 * both come from the class name, and its UID is derived from the record's row id.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net4 {
	public class DeviceClassItemModel : FileRegItemModel {
		public enum Columns {
			[GridColumn(typeof(long), GridColumnType.Internal)]UID,
			[GridColumn(typeof(int), GridColumnType.Icon)]Icon,
			Name,
		};
		/// <summary>
		/// Set by the public constructor; the parameterless protected constructor leaves it unset,
		/// and every member here reads it.
		/// </summary>
		Win_HWClass _item;

		public override Int32 GetItemType() {
			return (int)FileDirListModel.FileType.Directory;
		}
		/// <summary>
		/// Row 42 yields UID -42, so any positive row id maps to a negative UID.
		/// </summary>
		public override Int64 UID {
			get {
				return -_item.RowId;
			}
		}
		public override DateTime TimeModified {
			get {
				return DateTime.MinValue;
			}
		}
		public override Type AvailableColumnsEnum {
			get {
				return typeof(Columns);
			}
		}

		public DeviceClassItemModel(Win_HWClass info) {
			_item = info;
		}

		protected DeviceClassItemModel() {
		}

		public override object GetValue(int index, Alvovio.Diag.Framework.Db db = null) {
			switch ((Columns)index) {
				case Columns.Name: return _item.ClassName;
				case Columns.Icon: return this.GetItemType();
				// This column gives the negated UID property.
				case Columns.UID: return this.UID;
				// Unknown columns return null here, not DBNull.
				default: return null;
			}
		}

		#region TreeItemBase
		/// <summary>
		/// Although GetItemType reports a directory, this row cannot be opened.
		/// </summary>
		public override bool IsDescendable {
			get { return false; }
		}

		public override bool IsViewableFile {
			get { return false; }
		}

		public override bool IsExportable {
			get { return false; }
		}

		public override string ItemName {
			get { return _item.ClassName; }
		}

		public override string FullPath {
			get { return _item.ClassName; }
		}

		public override bool IsLink {
			get { return false; }
		}

		#endregion

		public override void GetPermissions(ICollection<string> out_permissions) {
		}
	}
}
