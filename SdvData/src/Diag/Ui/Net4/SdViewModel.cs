/*
 * Base view model that tracks whether its view is loaded and relays load, unload and close to
 * subscribers through ViewLoaded, ViewUnloaded and ViewClosed. On load it raises ViewLoaded and
 * then restores every WindowMenuItemState in its list. On unload it saves those states before
 * raising ViewUnloaded. The IsLoaded guard makes repeated Loaded events with no Unloaded between
 * them run once. It also has helpers for localized property text, language-change detection, a
 * one-shot initialization flag and a wait cursor.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui.Net3;
using System.Reflection;

namespace Alvovio.Diag.Ui.Net4
{
    public class SdViewModel : UiPropertyChange
    {
        public Window Window { get; internal set; }
        public UserControl UserControl { get; internal set; }
        public bool IsLoaded { get; set; }
        private Cursor m_lastCursor;

        public SdViewModel()
        {
            IsLoaded = false;
            LastIso = "";
            m_lastCursor = null;
            WindowMenuItemStateList = new List<WindowMenuItemState>();
        }

        /// <summary>
        /// Subscribes to the control's events itself, so SdUserControl.Initialize is not needed for
        /// a control passed here.
        /// </summary>
        public SdViewModel(UserControl userControl) : this()
        {
            UserControl = userControl;
            userControl.Loaded += UserControlLoaded;
            userControl.Unloaded += UserControlUnloaded;
        }

        public SdViewModel (Window window): this()
        {
            Window = window;
            Window.Loaded += UserControlLoaded;
            Window.Unloaded += UserControlUnloaded;
        }

        public void UserControlUnloaded(object sender, RoutedEventArgs e)
        {
            // Cleared first so the next Loaded event passes the guard in UserControlLoaded.
            IsLoaded = false;
            foreach(var v in WindowMenuItemStateList)
            {
                v.SaveWindowMenuItemState();
            }
            if (ViewUnloaded != null)
            {
                ViewUnloaded(sender, e);
            }
        }
        
        // called by UI loader
        public void UserControlLoaded(object sender, RoutedEventArgs e)
        {
            // safety check for WinNt Logs. ViewLoaded event was been invoked multiple times because subsciption of tab events
            if (IsLoaded == false)
            {
                // Set before ViewLoaded is raised, so a handler that causes another Loaded event
                // does not run the body again.
                IsLoaded = true;
                if (ViewLoaded != null)
                {
                    ViewLoaded(sender, e);
                }
                // Menu states are restored only after ViewLoaded subscribers have run.
                foreach(var v in WindowMenuItemStateList)
                {
                    v.RestoreWindowMenuItemState();
                }
            }
        }

        /// <summary>
        /// Called when the view is closed.
        /// </summary>
        /// <param name="sender"></param>
        public virtual void Close(object sender)
        {
            // Subscribers are notified before the model's flags and menu states are reset.
            if (ViewClosed != null)
            {
                ViewClosed(sender, new RoutedEventArgs());
            }
            // The IsInitialized setter resets the flag whatever value it gets, so the next read
            // returns false.
            IsInitialized = false;
            IsLoaded = false;
            // Drops the menu states, so nothing is saved or restored on later loads unless states
            // are added again.
            WindowMenuItemStateList.Clear();
        }

        /// <summary>
        /// The PropertyInfo comes from the runtime type of property but is applied to this, so both
        /// types must share the named property. The value is the text for isoName in
        /// App.Current.Iso, read from a language database that is opened and disposed for this
        /// call.
        /// </summary>
        public void SetPropertyText<T>(T property, string propertyName, string isoName)
        {
            PropertyInfo property_info = property.GetType().GetProperty(propertyName);
            using (DbLang lang = App.Current.Sdb.OpenDbLang())
            {
                property_info.SetValue(this, lang.Text(isoName, App.Current.Iso), null);
            }
            OnPropertyChanged(propertyName);
        }

        // This can be used if ViewLoaded is getting called multiple times
        // This will track state change
        private string LastIso;
        /// <summary>
        /// Returns true when App.Current.Iso differs from the value stored by the previous call,
        /// then stores the current one. A second call with the language unchanged returns false.
        /// </summary>
        public bool HasIsoChanged()
        {
            if (App.Current.Iso.Equals(LastIso) == false)
            {
                LastIso = App.Current.Iso;
                return true;
            }
            return false;
        }

        private bool _IsInitialized = false;
        /// <summary>
        /// Reading has a side effect. The first read after construction or a reset returns false
        /// and marks the flag set; every later read returns true. The setter ignores its value, so
        /// even IsInitialized = true makes the next read return false.
        /// </summary>
        public bool IsInitialized 
        {
            get 
            {
                if (_IsInitialized == false)
                {
                    _IsInitialized = true;
                    return false;
                }
                return true; 
            }
            set
            { 
                _IsInitialized = false; 
            }
        }

        public void MouseCursorWait ()
        {
            // Calls must pair without nesting: a second call before MouseCursorRestore overwrites
            // the saved cursor with the wait cursor.
            m_lastCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
        }
        public void MouseCursorRestore()
        {
            Mouse.OverrideCursor = m_lastCursor;
        }

        /// <summary>
        /// Toggles the sender's check state; sender must be a WindowMenuItem. Marking the event
        /// handled stops it from bubbling to outer handlers.
        /// </summary>
        public void MenuItemClickCheckEvent(object sender, RoutedEventArgs e)
        {
            (sender as WindowMenuItem).IsChecked = !(sender as WindowMenuItem).IsChecked;
            e.Handled = true;
        }
        
        public event RoutedEventHandler ViewLoaded;
        public event RoutedEventHandler ViewUnloaded;
        public event RoutedEventHandler ViewClosed;
        public List<WindowMenuItemState> WindowMenuItemStateList { get; set; }
    }
}
