/*
 * Draws a magnifying glass, scaled uniformly into a 16 by 16 box.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>The Insight button's icon: a 16 x 16 magnifying glass.</summary>
    public class IconInsight : Decorator
    {
        public IconInsight()
        {
            Width = 16;
            Height = 16;
            // The arc ends just short of its start, because an arc whose end equals its start
            // draws nothing.
            Child = new Path
            {
                Data = Geometry.Parse("M6,1 A5,5 0 1 1 5.99,1 Z M9.5,9.5 L15,15"),
                Stroke = Brushes.SteelBlue,
                StrokeThickness = 2,
                Stretch = Stretch.Uniform
            };
        }
    }
}
