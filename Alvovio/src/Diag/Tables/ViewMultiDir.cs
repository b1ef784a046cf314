using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>A file explorer view (SdvData.FileExp) whose roots are the folders of its groups (SdGroupsTbl).</summary>
    public class ViewMultiDir : ScView
    {
        public ViewMultiDir() : base(null, null)
        {
            Groups = new List<string>();
        }

        public List<string> Groups { get; set; }

        public override string DisplayedBy { get { return "SdvData.FileExp"; } }

        protected override object ViewObject { get { return this; } }
    }
}
