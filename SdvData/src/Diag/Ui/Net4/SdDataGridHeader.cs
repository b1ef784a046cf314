using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>A column of an SdDataGrid: the property it shows and its header text id.</summary>
    public class SdDataGridHeader
    {
        public SdDataGridHeader() : this(null) { }

        public SdDataGridHeader(string name, string ltid = null)
        {
            Name = name;
            DisplayName = new LtString(ltid);
            IsVisible = true;
        }

        /// <summary>The name of the row objects' property.</summary>
        public string Name { get; set; }

        public LtString DisplayName { get; set; }

        public bool IsVisible { get; set; }
    }
}
