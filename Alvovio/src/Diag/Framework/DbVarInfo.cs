namespace Alvovio.Diag.Framework
{
    /// <summary>The view object of a DbVar shown as text (SdvData.DbVarTextEditorView): the DbVar's name.</summary>
    public class DbVarInfo
    {
        public string Name { get; set; }
    }
}
