/*
 * Abstract window view model whose subclasses apply scan settings from a given Db.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net4
{
    public abstract class SdViewModelSettings : SdViewModelWindow
    {
        public abstract void SetScans(Db db);
    }
}
