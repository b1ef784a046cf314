using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>A list view (SdvData.TextFileList) of the collected text files of its groups (SdGroupsTbl).</summary>
    public class ViewTextFileList : ScView
    {
        public ViewTextFileList() : base(null, null)
        {
            Groups = new List<string>();
        }

        public List<string> Groups { get; set; }

        public override string DisplayedBy { get { return "SdvData.TextFileList"; } }

        protected override object ViewObject { get { return this; } }
    }
}
