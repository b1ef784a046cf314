/*
 * Builds the device explorer tree. A "Computer" root holds one child per hardware class that has
 * at least one device, and each class holds its devices. Classes and devices are read from the
 * database over one open connection. Classes are sorted case-insensitively by name, and devices by
 * description and then device ID. The default constructor pairs the model with a
 * DevicePropertiesModel, which the view later initializes with the explorer. GetTreeRoots hands
 * the finished root to SetRoot.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Ui.Net4
{
    public class DeviceExpModel : ExpModelBase
    {
        protected IItemsFromExpModel _ItemsModel;
        public override IItemsFromExpModel ItemsModel
        {
            get { return _ItemsModel; }
        }

        public long DirID { get; set; }

        public DeviceExpModel()
            : base()
        {
            _ItemsModel = new DevicePropertiesModel();
        }

        /// <summary>
        /// This constructor does not chain to the default one, so _ItemsModel stays null unless a
        /// derived class sets it. The parameter is not read.
        /// </summary>
        protected DeviceExpModel(bool dummy)
        {

        }

        public DeviceExpModel(ViewTreeItem viewerTreeItem)
            : this()
        {
            ViewerTreeItem = viewerTreeItem;
        }

        public override void Initialize()
        {
        }

        public override void GetTreeRoots(ObservableCollection<object> selectedFilters = null)
        {
            var computer = GetDeviceClasses(selectedFilters);
            SetRoot(computer);
        }

        private ExpTreeRootItem GetDeviceClasses(ObservableCollection<object> selectedFilters)
        {
            var computer = new ExpTreeRootItem("Computer");
            computer.IsExpanded = true;
            using (var db = App.Current.Sdb.OpenDb())
            {
                // Copied into a list so it can be sorted in place.
                List<Win_HWClass> deviceClasses = new List<Win_HWClass>(Win_HWClass.LookupList(db));
                deviceClasses.Sort(delegate(Win_HWClass a, Win_HWClass b)
                {
                    return a.ClassName.ToLowerInvariant().CompareTo(b.ClassName.ToLowerInvariant());
                });
                foreach (var deviceClass in deviceClasses)
                {
                    try
                    {
                        // The class node is created lazily on the first device, so a class with no
                        // devices never appears under Computer.
                        ExpTreeItem classTreeItem = null;
                        // The class GUID is matched both with and without surrounding braces, so
                        // rows storing it in either form are found.
                        SqlWhere condition = new SqlWhere().And(Win_HardwareTbl.HW_ClassGUID, SqlWhere.Operator.Like, "{" + deviceClass.ClassGUID + "}");
                        condition.Or(Win_HardwareTbl.HW_ClassGUID, SqlWhere.Operator.Like, deviceClass.ClassGUID);
                        List<Win_Hardware> devices = new List<Win_Hardware>(Win_Hardware.LookupList(db, condition));
                        devices.Sort(delegate(Win_Hardware a, Win_Hardware b)
                            {
                                // Case-insensitive sort by description, then by device ID to keep
                                // equal descriptions in a stable order. A missing value sorts as
                                // empty.
                                int val = (a.Description ?? "").ToLowerInvariant().CompareTo((b.Description ?? "").ToLowerInvariant());
                                if (val == 0)
                                {
                                    return (a.DeviceID ?? "").ToLowerInvariant().CompareTo((b.DeviceID ?? "").ToLowerInvariant());
                                }
                                else
                                {
                                    return val;
                                }
                            }
                            );
                        foreach (var device in devices)
                        {
                            if (classTreeItem == null)
                            {
                                classTreeItem = new ExpTreeItem(new DeviceClassItemModel(deviceClass), computer, false, false);
                                computer.Items.Add(classTreeItem);
                            }
                            classTreeItem.Items.Add(new ExpTreeItem(new DeviceItemModel(device), classTreeItem, false, false));
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // A failure for one class is reported and the loop goes on, so the
                        // remaining classes are still listed.
                        ex.ReportToUser();
                    }
                }
            }

            return computer;
        }

        /// <summary>
        /// Nothing is loaded on demand, because GetDeviceClasses builds the whole tree up front.
        /// </summary>
        internal override void FillNode(ExpTreeItem node)
        {
        }
    }
}
