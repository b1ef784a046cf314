namespace Alvovio.Diag.Framework
{
    /// <summary>The object of a var-class view: the source its object is stored under (SdVarClassTbl.Source).</summary>
    public class ViewObject
    {
        public string ViewType { get; set; }
    }
}
