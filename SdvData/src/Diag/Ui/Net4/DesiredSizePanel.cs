using System;
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// A panel that asks for no more height than MaxDesiredHeight and clips what is taller, so a
    /// grid row of several text lines can show only its first.
    /// </summary>
    public class DesiredSizePanel : Panel
    {
        public static readonly DependencyProperty MaxDesiredHeightProperty = DependencyProperty.Register(
            "MaxDesiredHeight", typeof(double), typeof(DesiredSizePanel),
            new FrameworkPropertyMetadata(double.PositiveInfinity, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public DesiredSizePanel()
        {
            // Needed because ArrangeOverride can give children more height than the panel has.
            ClipToBounds = true;
        }

        public double MaxDesiredHeight
        {
            get { return (double)GetValue(MaxDesiredHeightProperty); }
            set { SetValue(MaxDesiredHeightProperty, value); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var size = new Size();
            foreach (UIElement child in InternalChildren)
            {
                // Children are measured with the full available size, so they report their true
                // height. Only the panel's own request is capped.
                child.Measure(availableSize);
                size.Width = Math.Max(size.Width, child.DesiredSize.Width);
                size.Height = Math.Max(size.Height, child.DesiredSize.Height);
            }
            size.Height = Math.Min(size.Height, MaxDesiredHeight);
            return size;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in InternalChildren)
                child.Arrange(new Rect(0, 0, finalSize.Width, Math.Max(finalSize.Height, child.DesiredSize.Height)));
            return finalSize;
        }
    }
}
