/*
 * Describes a model that is initialized with an explorer, is filled from an explorer item and can
 * be cleared.
 */
namespace Alvovio.Diag.Ui.Net4
{
    public interface IItemsFromExpModel
    {
        void Initialize(Explorer explorer);
        void FillFrom(ExpTreeItem item);
        void Clear();
        bool CanExportFiles { get; }
    }
}
