/*
 * Gives a tab's user control the menu entries that belong to its view.
 */
namespace Alvovio.Diag.Ui.Net4
{
    public interface IStvUserControl
    {
        ViewSpecificMenuItems ViewSpecificMenuItems { get; }
    }
}
