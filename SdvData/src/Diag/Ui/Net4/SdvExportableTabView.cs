/*
 * Base for exportable tab views. Subclasses must implement Export for a chosen option. By default
 * the class gives no export format, returns false from ExportTo and supplies no DataTable, so
 * subclasses override these to support file and table export.
 */
using System.ComponentModel;
using System.Data;
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Ui.Net4 
{
    public abstract class SdvExportableTabView : SdvTabView, IExportableView
    {
        protected SdvExportableTabView(ViewTreeItem item) : base(item)
        {
        }

        public abstract void Export(ExportableViewOptions which);

        public virtual SaveFormat DefaultExportFormat
        {
            get { return null; }
        }

        public virtual bool ExportTo(string path, BackgroundWorker bw)
        {
            return false;
        }

        public virtual DataTable GetExportDataTable(BackgroundWorker bw)
        {
            return null;
        }
    }
}
