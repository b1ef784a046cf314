/*
 * Initialize stores the tree item and subscribes to Created and Closed, so it must run before the
 * tab is created. When Created fires, the handler looks up the SdView row and reads the assembly
 * and type name from its data. It then creates that type from the execution directory and adds it
 * to DisplayUserControl if it is a UIElement. Closed detaches both handlers.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using System;
using System.IO;
using System.Runtime.Remoting;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Help;
namespace Alvovio.Diag.Ui.Net4
{
    public class UserControlViewUiVM : SdvTabViewModel<UserControlViewUi>
    {
        public UserControlViewUiVM(UserControlViewUi view) : base(view) { }

        internal void Initialize(ViewTreeItem viewTreeItem)
        {           
            ViewTreeItem = viewTreeItem;
            Created += ViewCreated;
            Closed += ViewClosed;
        }

        protected override void OnLoadData()
        {
            
        }

        private void ViewClosed(object sender, object e)
        {
            // Detaches both handlers that Initialize added.
            Created -= ViewCreated;
            Closed -= ViewClosed;
        }

        private void ViewCreated(object sender, object e)
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                var view = SdView.Lookup(db, ViewTreeItem.ViewRowId);
                // The lookup and this cast sit outside the try, so an exception from them is not
                // reported by the catch below.
                ScUserControlView.Data data = (ScUserControlView.Data)view.GetObject(App.Current.ExecutionDir);
                try
                {
                    object typeInstance = Activator.CreateInstanceFrom(Path.Combine(App.Current.ExecutionDir, data.UcAssembly), data.UcTypeName).Unwrap();
                    // An instance that is not a UIElement is dropped without any report.
                    if (typeInstance is UIElement)
                    {
                        View.DisplayUserControl.Children.Add(typeInstance as UIElement);
                    }
                }
                catch (Exception ex)
                {
                    // If loading the assembly or creating the type fails, a report is sent and the
                    // view is left without a control.
                    ex.ReportToAlvovio("Unable to load the UserControl.");
                }
            }
		}
    }
}
