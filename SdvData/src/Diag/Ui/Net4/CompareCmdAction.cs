/*
 * Lists user commands as named values with fixed numbers 0 to 15: connecting, changing views and
 * tabs, selecting grid ranges, sorting columns, acting on explorer items and key presses.
 */
namespace Alvovio.Diag.Ui.Net4
{
    public enum CompareCmdAction
    {
        Connect = 0,
        Disconnect = 1,
        ExpandView = 2,
        CollpaseView = 3,
        Selectview = 4,
        PinView = 5,
        UnpinView = 6,
        SelectTabView = 7,
        CloseView = 8,
        SelectGridRange = 9,
        SortColumn = 10,
        ExpItemExpand = 11,
        ExpItemCollapse = 12,
        ExpItemSelect = 13,
        ExpItemDoubleClick = 14,
        KeyDown = 15,
    }
}
