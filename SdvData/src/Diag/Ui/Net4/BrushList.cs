/*
 * Builds a bindable list of every public static property on the WPF Brushes class whose declared
 * type is SolidColorBrush, pairing each brush with its property name. ToString returns that name,
 * so a list control with no template shows the colour names.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Media;

namespace Alvovio.Diag.Ui.Net4
{
    public class BrushList : ObservableCollection<TextBrush>
    {
        public BrushList()
        {
            foreach (var prop in typeof(System.Windows.Media.Brushes).GetProperties(BindingFlags.Static | BindingFlags.Public))
            {
                if (prop.PropertyType == typeof(System.Windows.Media.SolidColorBrush))
                    this.Add(new TextBrush(prop.Name, prop.GetValue(null, null) as SolidColorBrush));
            }
        }
    }

    public class TextBrush
    {
        public string Name { get; set; }
        public SolidColorBrush Brush { get; set; }

        public TextBrush(string name, SolidColorBrush brush)
        {
            this.Name = name;
            this.Brush = brush;
        }
        public override string ToString()
        {
            return Name;
        }
    }
}
