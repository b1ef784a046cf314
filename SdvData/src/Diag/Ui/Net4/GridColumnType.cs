/*
 * Lists the kinds of grid column, with fixed values from 0 to 5.
 */
namespace Alvovio.Diag.Ui.Net4
{
    public enum GridColumnType
    {
        Visible = 0,
        Hidden = 1,
        HiddenInExplorer = 2,
        Icon = 3,
        Internal = 4,
        Permissions = 5,
    }
}
