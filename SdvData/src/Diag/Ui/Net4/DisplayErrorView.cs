/*
 * Tab view whose UI is an ErrorView bound to this tab, which then loads the tab's stored error
 * message.
 */
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net4
{
    public class DisplayErrorView : SdvTabView
    {
        public DisplayErrorView(ViewTreeItem item) : base (item)
        {}

        protected override FrameworkElement OnCreateUI()
        {
            return new ErrorView(this);
        }
    }
}
