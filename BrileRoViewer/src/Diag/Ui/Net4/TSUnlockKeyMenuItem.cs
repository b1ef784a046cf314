/*
 * Menu item that opens one of two tech-support unlock dialogs, chosen by whether a background
 * check found the machine on the internal network.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Ui.Net4
{
    class TSUnlockKeyMenuItem : SdMenuItem
    {
        public TSUnlockKeyMenuItem()
            : base("EnableTechSupportFeatures_LT", () => { })
        {
            Name = "ShowTechSupportUnlockKey_LT";
            // The flag starts false, so a click before this check finishes opens the key-entry
            // dialog instead.
            SdBackgroundWorker.Do(bw =>
            {
                if (AppUi3.Current.IsOnAlvovioNetwork())
                {
                    is_on_syvenor = true;
                }
            });
            Command = new RelayCommand(o =>
            {
                ShowDialog();
            });
        }

        private void ShowDialog()
        {
            if (is_on_syvenor)
            {
                (new ShowTSUnlockKey()).ShowDialog();
            }
            else
            {
                var res = (new EnterTSUnlockKey()).ShowDialog();
                // Only a true dialog result disables the item; false or null leaves it enabled.
                if (res == true)
                {
                    IsEnabled = false;
                }
            }
        }

        private bool is_on_syvenor = false;
    }

}
