using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>One line of an information list: a name and its value, both text ids.</summary>
    public class AboutData : NotifyPropertyChanged
    {
        public AboutData(string name, string value)
        {
            Name = name;
            Value = value;
        }

        [Localize]
        public LtString Name { get; private set; }

        [Localize]
        public LtString Value { get; private set; }
    }
}
