/*
 * Abstract base for button entries: subclasses supply visibility, icon and title, while callers
 * set Command and toggle IsEnabled, which reports each change through OnPropertyChanged.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui.Net3;
using System.Windows.Input;

namespace Alvovio.Diag.Ui.Net4
{
    public abstract class ButtonItem : NotifyPropertyChanged
    {
        bool _IsEnabled;

        public abstract bool IsVisible { get; }
        public abstract object Icon { get; }
        public abstract string Title { get; }
        public bool IsEnabled { get { return _IsEnabled; } set { _IsEnabled = value; OnPropertyChanged("IsEnabled"); } }
        public ICommand Command { get; set; }
    }
}
