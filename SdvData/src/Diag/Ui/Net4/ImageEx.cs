/*
 * A WPF Image whose ImageWidth and ImageHeight dependency properties are copied into its Width and
 * Height whenever they change, so the element's size comes from them and not from its source.
 */
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>An image of a given size (ImageWidth, ImageHeight) whatever the size of its source.</summary>
    public class ImageEx : Image
    {
        /// <summary>
        /// NaN is the default, as it is for Width and Height, where WPF reads it as automatic size;
        /// the callback runs only when the value changes, so the default never reaches Width.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.Register(
            "ImageWidth", typeof(double), typeof(ImageEx), new PropertyMetadata(double.NaN, (d, e) => ((ImageEx)d).Width = (double)e.NewValue));

        public static readonly DependencyProperty ImageHeightProperty = DependencyProperty.Register(
            "ImageHeight", typeof(double), typeof(ImageEx), new PropertyMetadata(double.NaN, (d, e) => ((ImageEx)d).Height = (double)e.NewValue));

        public double ImageWidth
        {
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }

        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }
    }
}
