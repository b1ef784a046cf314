/*
 * Bundle of menu content a view supplies: an Edit copy item and the View and Export item
 * collections. Both collections are created with the object and have no setter, so consumers fill
 * them rather than replace them. All three members carry Localize.
 */
using System.Collections.ObjectModel;
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Ui.Net4
{
    [Localize]
    public class ViewSpecificMenuItems
    {
        [Localize]
        public SdMenuItem EditCopyItem { get; set; }

        private ObservableCollection<SdMenuItem> _ViewMenuItems = new ObservableCollection<SdMenuItem>();
        [Localize]
        public ObservableCollection<SdMenuItem> ViewMenuItems
        {
            get { return _ViewMenuItems; }
        }

        private ObservableCollection<ExportMenuItem> _ExportMenuItems = new ObservableCollection<ExportMenuItem>();
        [Localize]
        public ObservableCollection<ExportMenuItem> ExportMenuItems
        {
            get { return _ExportMenuItems; }
        }
    }
}
