/*
 * Hosts a flow document viewer. The constructor builds the control and gives a FlowDocViewModel
 * the Doc viewer, which the view model fills once the view is created.
 */
using System.Windows;
using System.Windows.Controls;
using EO.WebBrowser;
using Alvovio.Diag.Ui.Net4;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net4
{
    public partial class FlowDoc : UserControl, IStvUserControl
    {
        public FlowDoc(ViewTreeItem viewTreeItem)
        {
            InitializeComponent();

            // InitializeComponent must run first so that Doc exists before it is handed over.
            DataContext = new FlowDocViewModel(this, viewTreeItem);
            (DataContext as FlowDocViewModel).FlowDocumentScrollViewer = Doc;
        }

        public ViewSpecificMenuItems ViewSpecificMenuItems
        {
            get
            {
                return null; //handle while flow doc specification
            }
        }
    }

}
