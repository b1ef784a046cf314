/*
 * Abstract window view model whose subclasses report debug state, supply its tooltip text and
 * switch debugging on or off.
 */
using Alvovio.Diag.Framework;
using System.Windows.Controls;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Ui.Net4
{
    public abstract class SdViewModelDebug : SdViewModelWindow
    {
        public abstract string DebugStrToolTip { get; }
        public abstract void DisableDebug();
        public abstract void EnableDebug();
        public abstract bool IsAnyDebugEnabled { get; }
    }
}
