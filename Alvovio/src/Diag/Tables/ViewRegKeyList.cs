using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>A list view (SdvData.RegKeyValueList) of the registry keys and values of its groups (SdGroupsTbl).</summary>
    public class ViewRegKeyList : ScView
    {
        public ViewRegKeyList() : base(null, null)
        {
            Groups = new List<string>();
        }

        public List<string> Groups { get; set; }

        public override string DisplayedBy { get { return "SdvData.RegKeyValueList"; } }

        protected override object ViewObject { get { return this; } }
    }
}
