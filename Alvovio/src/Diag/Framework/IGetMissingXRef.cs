namespace Alvovio.Diag.Framework
{
    /// <summary>A table whose rows refer to collected files or folders, so the items not found can name what refers to them.</summary>
    public interface IGetMissingXRef<T> where T : TableRow
    {
    }
}
