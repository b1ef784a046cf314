/*
 * Adds nothing to UserControlViewModel<T>; with only internal constructors, it can be created or
 * subclassed only within this assembly.
 */
using System.Windows.Controls;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Ui.Net4 
{
    public class SdvViewModel<T> : UserControlViewModel<T> where T : UserControl
    {
        internal SdvViewModel()
        {
        }
        
        internal SdvViewModel(T userControl) : base (userControl)
        {
        }
    }
}
