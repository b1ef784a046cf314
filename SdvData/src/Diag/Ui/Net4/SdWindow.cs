using System;
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net4 
{
    public class SdWindow
    {
        /// <summary>
        /// Create SdViewModel specific window. 
        /// This will set DataContext to the windows, and set the owner of the window
        /// </summary>
        public static T Create<T>(SdViewModel sdViewModel) where T : Window
        {
            // The cast throws if the created window is not a T.
            return (T) Create(typeof(T), sdViewModel);
        }

        /// <summary>
        /// windowType must derive from Window and have a parameterless constructor. The main window
        /// becomes the owner, and Loaded and Unloaded are hooked with no detach here.
        /// </summary>
        public static Window Create (Type windowType, SdViewModel sdViewModel)
        {
            Window window = Activator.CreateInstance(windowType) as Window;
            window.Owner = Application.Current.MainWindow;
            window.DataContext = sdViewModel;
            window.Loaded += (window.DataContext as SdViewModel).UserControlLoaded;
            window.Unloaded += (window.DataContext as SdViewModel).UserControlUnloaded;
            return window;
        }
    }
}
