/*
 * A placeholder node with an empty name and no image. It is added to a parent's Children so the
 * tree can show an expander before the real children are loaded. Expanding the parent clears it
 * out, and its own load and select hooks do nothing.
 */
using Alvovio.Diag.Framework;
using System.Windows.Media;
using Alvovio.Diag.Tables;
using System.Windows;
using System.Timers;
using System.Windows.Threading;
using Alvovio.Diag.Ui.Net4;
using Microsoft.Win32;
using Alvovio.Help;
using System.Runtime.InteropServices.ComTypes;

namespace Alvovio.Diag.Ui.Net4.ExplorerV2
{
    public class DummyChildViewModel : TreeItemViewModel
    {
        /// <summary>
        /// Passing false for hasChildren keeps the placeholder from getting a placeholder of its
        /// own.
        /// </summary>
        public DummyChildViewModel(TreeItemViewModel parent) : base(parent, false, false) { }

        protected override void LoadChildren()
        {

        }

        protected override void OnIsSelected()
        {

        }

        public override string Name
        {
            get
            {
                return string.Empty;
            }
        }

        public override System.Windows.Media.ImageSource ImageSource
        {
            get
            {
                return null;
            }
        }
    }
}
