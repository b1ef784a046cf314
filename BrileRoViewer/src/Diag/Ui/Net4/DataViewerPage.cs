/*
 * Navigation page, registered under the DataViewer_LT name, whose content is the view of a new
 * DataViewerViewModel.
 */
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Ui.Net4
{
    public class DataViewerPage : NavBarPage
    {
        public const string Name = "DataViewer_LT";
        DataViewer _Ui;

        public DataViewerPage()
        {
            base.Name = Name;
            var vm = new DataViewerViewModel();
            PageContent = _Ui = vm.View;
        }
    }
}
