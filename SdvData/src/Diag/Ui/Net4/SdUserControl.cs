/*
 * Static helpers that pair a UserControl with an SdViewModel as its DataContext. They subscribe
 * the view model's UserControlLoaded and UserControlUnloaded to the control's Loaded and Unloaded
 * events. The three Initialize overloads differ only in whether the control, the view model or
 * neither is created here. Closed removes the same two handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net4 
{
    public class SdUserControl
    {
        /// <summary>
        /// Create instance of user control
        /// </summary>
        public static T Initialize<T>(SdViewModel sdViewModel) where T : UserControl
        {
            // T is built with its parameterless constructor.
            var userControl = Activator.CreateInstance(typeof(T)) as UserControl;
            userControl.DataContext = sdViewModel;
            AddEvents(userControl);
            return userControl as T;
        }

        public static void Initialize<T>(UserControl userControl) where T : SdViewModel
        {
            userControl.DataContext = Activator.CreateInstance<T>();
            AddEvents(userControl);
        }

        public static void Initialize(UserControl userControl, SdViewModel sdViewModel)
        {
            userControl.DataContext = sdViewModel;
            AddEvents(userControl);
        }

        /// <summary>
        /// Called when closing temporary control of override initializer
        /// </summary>
        public static void Closed(UserControl userControl)
        {
            // Reads the current DataContext, so it must still be the same SdViewModel that
            // AddEvents subscribed; otherwise the original handlers stay attached.
            userControl.Loaded  -= (userControl.DataContext as SdViewModel).UserControlLoaded;
            userControl.Unloaded -= (userControl.DataContext as SdViewModel).UserControlUnloaded;
        }

        private static void AddEvents(UserControl userControl)
        {
            userControl.Loaded += (userControl.DataContext as SdViewModel).UserControlLoaded;
            userControl.Unloaded += (userControl.DataContext as SdViewModel).UserControlUnloaded;
        }

    }

}
