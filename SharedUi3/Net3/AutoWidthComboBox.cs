using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>A combo box at least as wide as its widest item's text, so no choice shows cut off.</summary>
    public class AutoWidthComboBox : ComboBox
    {
        public AutoWidthComboBox()
        {
            Loaded += (s, e) => FitWidth();
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (IsLoaded) FitWidth();
        }

        /// <summary>Sets MinWidth to the widest item text, plus the padding and the drop-down button.</summary>
        private void FitWidth()
        {
            double width = 0;
            foreach (object item in Items)
            {
                var text = new TextBlock { Text = Convert.ToString(item), FontFamily = FontFamily, FontSize = FontSize };
                text.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                width = Math.Max(width, text.DesiredSize.Width);
            }
            MinWidth = width + Padding.Left + Padding.Right + SystemParameters.VerticalScrollBarWidth + 8;
        }
    }
}
