using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net4 
{
    /// <summary>
    /// An internal pass-through to SdUserControl for views in this assembly.
    /// </summary>
    public class SdvUserControl
    {
        /// <summary>
        /// Enable Alvovio view features. This will set DataContext to a viewmodel 
        /// specific to the view's code behind. Attach view binders to events that
        /// need them
        /// </summary>
        internal static void Initialize<T>(UserControl userControl) where T : SdViewModel
        {
            SdUserControl.Initialize<T>(userControl);
        }

        /// <summary>
        /// Called when closing temporary control of override initializer
        /// </summary>
        internal static void Closed(UserControl userControl)
        {
            // Must run while DataContext is still the view model that Initialize set.
            SdUserControl.Closed(userControl);
        }
    }
}
