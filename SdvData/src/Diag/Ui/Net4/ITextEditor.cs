/*
 * Gives access to an editor's whole text and to its selected text.
 */
namespace Alvovio.Diag.Ui.Net4
{
    public interface ITextEditor
    {
        string Text { get; set; }
        string SelectedText { get; set; }
    }
}
