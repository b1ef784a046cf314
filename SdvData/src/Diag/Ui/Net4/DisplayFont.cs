namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>The font a view asks its text to be shown in: a family and a size in points.</summary>
    public class DisplayFont
    {
        public string Family { get; set; }
        public double Size { get; set; }

        public string GetFamily()
        {
            return Family;
        }

        /// <summary>The size, or default_size when the view names none.</summary>
        public double GetSize(double default_size)
        {
            return Size > 0 ? Size : default_size;
        }
    }
}
