using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Elements
{
    /// <summary>An Expander whose IsOpen is its IsExpanded: the data viewer's tree pane.</summary>
    public class PaneExpander : Expander
    {
        public bool IsOpen
        {
            get { return IsExpanded; }
            set { IsExpanded = value; }
        }
    }
}
