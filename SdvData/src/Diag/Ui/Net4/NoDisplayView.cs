/*
 * Tab view whose UI is a new NoDisplay placeholder, created each time OnCreateUI runs.
 */
using System.Windows;

namespace Alvovio.Diag.Ui.Net4
{
    public class NoDisplayView : SdvTabView
    {
        public NoDisplayView(ViewTreeItem item) : base(item) { }

        protected override FrameworkElement OnCreateUI()
        {
            return new NoDisplay();
        }
    }
}
