using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>A checkable menu item of a view's window.</summary>
    public class WindowMenuItem : MenuItem
    {
    }

    /// <summary>
    /// Keeps a menu item's checked and enabled state while its view is unloaded, and gives it back
    /// when the view is loaded again.
    /// </summary>
    public class WindowMenuItemState
    {
        private bool _IsChecked;
        private bool _IsEnabled;

        public WindowMenuItemState(WindowMenuItem item)
        {
            Item = item;
            SaveWindowMenuItemState();
        }

        public WindowMenuItem Item { get; private set; }

        public void SaveWindowMenuItemState()
        {
            _IsChecked = Item.IsChecked;
            _IsEnabled = Item.IsEnabled;
        }

        public void RestoreWindowMenuItemState()
        {
            Item.IsChecked = _IsChecked;
            Item.IsEnabled = _IsEnabled;
        }
    }
}
