/*
 * Placeholder control; ViewSpecificMenuItems always returns null, so callers must handle a null
 * menu set.
 */
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net4
{
    public partial class NoDisplay : UserControl, IStvUserControl
    {
        public NoDisplay()
        {
            InitializeComponent();
        }

        public ViewSpecificMenuItems ViewSpecificMenuItems
        {
            get { return null; }
        }
    }
}
