/*
 * Window view model that opens its own modal dialog. Call SetWindowType first; ShowDialog then
 * builds that window through SdWindow.Create, bound to this model, and returns its result.
 */
using System;
using Alvovio.Diag.Framework;
using System.Windows.Controls;
using System.Windows;

namespace Alvovio.Diag.Ui.Net4
{
    public abstract class SdViewModelWindow : SdViewModel
    {
        private Type _WindowType;
        public void SetWindowType<T>() where T : Window
        {
            _WindowType = typeof(T);
        }

        public Nullable<Boolean> ShowDialog()
        {
            Window = SdWindow.Create(_WindowType, this);
            return Window.ShowDialog();
        }
    }

}
