/*
 * The tab view model for SettingsExp; it passes the view and its tab to the base class and adds no
 * behaviour of its own.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net4.ExplorerV2
{
    public class SettingsViewModel : SdvTabViewModel<SettingsExp>
    {
        public SettingsViewModel(SettingsExp view, SdvTabView tabview) : base(view,tabview) { }
    }
}
