using System.Collections.Generic;
using Alvovio.Diag.Ui.Net4;

namespace Alvovio.Diag.Framework
{
    /// <summary>A grid of the items of a list property of an object kept in the report.</summary>
    public static class ScVarClassGridView
    {
        /// <summary>The view object: the object's source, its list property and the grid's columns.</summary>
        public class Data
        {
            public string VarClassSource { get; set; }
            public string DataProperty { get; set; }
            public List<SdDataGridHeader> Headers { get; set; }
        }
    }
}
