/*
 * Tab view whose UI is an ExceptionView bound to this tab, which then loads the tab's stored
 * exception details.
 */
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net4
{
    public class DisplayExceptionView : SdvTabView
    {
        public DisplayExceptionView(ViewTreeItem item) : base (item)
        {}

        protected override FrameworkElement OnCreateUI()
        {
            return new ExceptionView(this);
        }
    }
}
