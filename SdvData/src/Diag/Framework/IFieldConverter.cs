namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Turns a field's stored value into the text a grid shows; a grid view names its converters
    /// (SqlSelectSerialize.FieldConverters) by type and assembly file.
    /// </summary>
    public interface IFieldConverter
    {
        string Convert(object value);
    }
}
