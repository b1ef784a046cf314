using System.ComponentModel;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>A page of the main window: its name (a language id), its title and its content.</summary>
    public class NavBarPage : INotifyPropertyChanged
    {
        private object _PageContent;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }

        public string Title
        {
            get { return new LtString(Name).Text; }
        }

        public object PageContent
        {
            get { return _PageContent; }
            set
            {
                _PageContent = value;
                OnPropertyChanged("PageContent");
            }
        }

        /// <summary>Shows the title in the current language.</summary>
        public void RefreshTitle()
        {
            OnPropertyChanged("Title");
        }

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
