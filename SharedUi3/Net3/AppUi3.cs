using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.PsDoc;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// The WPF user interface: the menus and pages the main window shows (SetBindings makes it the
    /// window's DataContext), navigation between pages, and the open report.
    /// </summary>
    public abstract class AppUi3 : AppUi, INotifyPropertyChanged
    {
        public delegate void NavigateEventHandler(object sender, NavigateEventArgs e);

        public class NavigateEventArgs : EventArgs
        {
            public NavigateEventArgs(string page)
            {
                Page = page;
            }

            /// <summary>The name of the page to be shown.</summary>
            public string Page { get; private set; }

            /// <summary>Set by a handler to stay on the current page.</summary>
            public bool Cancel { get; set; }
        }

        private readonly ObservableCollection<SdMenuItem> _Menus = new ObservableCollection<SdMenuItem>();
        private readonly ObservableCollection<NavBarPage> _Pages = new ObservableCollection<NavBarPage>();
        private readonly Lazy<bool> _IsOnAlvovioNetwork = new Lazy<bool>(() =>
        {
            // As the collector decides: the user's DNS domain is one of the company's two domains.
            string domain = (Environment.GetEnvironmentVariable("USERDNSDOMAIN") ?? string.Empty).ToLowerInvariant();
            return domain.Contains("corp-one.example") || domain.Contains("corp-two.example");
        });
        private NavBarPage _SelectedPage;

        public new static AppUi3 Current
        {
            get { return AppUi.Current as AppUi3; }
            set { AppUi.Current = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised when the main window closes.</summary>
        public event EventHandler Closing;

        /// <summary>Raised before another page is shown; a handler may cancel.</summary>
        public event NavigateEventHandler OnNavigate;

        public ObservableCollection<SdMenuItem> Menus { get { return _Menus; } }

        public ObservableCollection<NavBarPage> Pages { get { return _Pages; } }

        public NavBarPage SelectedPage
        {
            get { return _SelectedPage; }
            private set
            {
                _SelectedPage = value;
                OnPropertyChanged("SelectedPage");
            }
        }

        public IPsWordDoc PsWordDoc { get; set; }

        /// <summary>The main window's title: the program and the open report.</summary>
        public string Title
        {
            get
            {
                var sdb = App.Current == null ? null : App.Current.Sdb;
                return sdb == null || sdb.FileNameOriginal == null ? UiNames.ThisApp : UiNames.ThisApp + " - " + Path.GetFileName(sdb.FileNameOriginal);
            }
        }

        public virtual Visibility StatusBarVisibility
        {
            get { return Visibility.Collapsed; }
        }

        /// <summary>The status bar's text: the open report's path.</summary>
        public string StatusText
        {
            get
            {
                var sdb = App.Current == null ? null : App.Current.Sdb;
                return sdb == null ? string.Empty : sdb.FileNameOriginal;
            }
        }

        /// <summary>Adds the program's own buttons once the window is bound.</summary>
        public abstract void CreateMenuButtons();

        /// <summary>Ends the program (File, Exit).</summary>
        protected abstract void ShutdownApplication();

        public void Shutdown()
        {
            ShutdownApplication();
        }

        /// <summary>Makes this the window's DataContext and forwards its closing.</summary>
        public void SetBindings(Window window)
        {
            window.DataContext = this;
            window.Closing += (s, e) => { if (Closing != null) Closing(this, EventArgs.Empty); };
            CreateMenuButtons();
        }

        /// <summary>Adds page in place of one of the same name, and shows it.</summary>
        public void AddPage(NavBarPage page)
        {
            var old = _Pages.FirstOrDefault(p => p.Name == page.Name);
            if (old != null) _Pages.Remove(old);
            _Pages.Add(page);
            Navigate(page.Name);
        }

        /// <summary>Shows the page of that name unless a handler of OnNavigate cancels; true when shown.</summary>
        public bool Navigate(string name)
        {
            var page = _Pages.FirstOrDefault(p => p.Name == name);
            if (page == null) return false;
            var args = new NavigateEventArgs(name);
            if (OnNavigate != null) OnNavigate(this, args);
            if (args.Cancel) return false;
            SelectedPage = page;
            return true;
        }

        public void NavigateFirst()
        {
            if (_Pages.Count > 0) Navigate(_Pages[0].Name);
        }

        /// <summary>App.Current.Sdb holds the report just opened.</summary>
        public virtual void OnReportOpened()
        {
            OnPropertyChanged("Title");
            OnPropertyChanged("StatusText");
        }

        /// <summary>Shows the menus and page titles in the language just chosen.</summary>
        public void RefreshTexts()
        {
            foreach (var page in _Pages) page.RefreshTitle();
            App.Current.InitMenu();
            UiPropertyChange.RaiseIsoChanged();
        }

        public bool IsOnAlvovioNetwork()
        {
            return _IsOnAlvovioNetwork.Value;
        }

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
