using System;
using System.Windows;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// The view model of a control: it becomes the control's DataContext. OnCreated runs on the
    /// control's first Loaded (then Created is raised), OnLoaded and OnUnloaded on each, OnIsoChanged
    /// when the language changes, and Close ends it (OnClosing, Closed, OnClosed).
    /// </summary>
    public abstract class UserControlViewModel : UiPropertyChange
    {
        private readonly FrameworkElement _Element;
        private bool _IsCreated;

        protected UserControlViewModel(FrameworkElement element)
        {
            _Element = element;
            _Element.DataContext = this;
            _Element.Loaded += View_Loaded;
            _Element.Unloaded += View_Unloaded;
            IsoChanged += OnIsoChanged;
        }

        public event EventHandler<object> Created;
        public event EventHandler<object> Closed;

        public void Close(object sender)
        {
            OnClosing();
            IsoChanged -= OnIsoChanged;
            _Element.Loaded -= View_Loaded;
            _Element.Unloaded -= View_Unloaded;
            if (Closed != null) Closed(sender, EventArgs.Empty);
            OnClosed();
        }

        protected virtual void OnCreated() { }
        protected virtual void OnLoaded() { }
        protected virtual void OnUnloaded() { }
        protected virtual void OnClosing() { }
        protected virtual void OnClosed() { }

        /// <summary>The texts are read again in the new language.</summary>
        protected virtual void OnIsoChanged()
        {
            UpdateIsoText();
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_IsCreated)
            {
                _IsCreated = true;
                OnCreated();
                if (Created != null) Created(this, e);
            }
            OnLoaded();
        }

        private void View_Unloaded(object sender, RoutedEventArgs e)
        {
            OnUnloaded();
        }
    }

    /// <summary>The view model of a control of type T, made here when none is given.</summary>
    public class UserControlViewModel<T> : UserControlViewModel where T : FrameworkElement
    {
        public UserControlViewModel() : this(Activator.CreateInstance<T>())
        {
        }

        public UserControlViewModel(T view) : base(view)
        {
            View = view;
        }

        public T View { get; private set; }
    }

    /// <summary>The view model of a dialog window, made on first use of View.</summary>
    public class WindowViewModel<T> : UiPropertyChange where T : Window, new()
    {
        private T _View;

        public T View
        {
            get
            {
                if (_View == null)
                {
                    _View = new T();
                    _View.DataContext = this;
                    _View.Loaded += (s, e) => OnLoaded();
                }
                return _View;
            }
        }

        public bool? ShowDialog()
        {
            var main = Application.Current == null ? null : Application.Current.MainWindow;
            if (main != null && main != View && main.IsLoaded) View.Owner = main;
            return View.ShowDialog();
        }

        protected virtual void OnLoaded() { }
    }
}
