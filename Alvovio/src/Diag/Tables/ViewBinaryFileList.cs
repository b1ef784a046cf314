using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>A list view (SdvData.BinaryFileList) of the collected binary files of its groups (SdGroupsTbl).</summary>
    public class ViewBinaryFileList : ScView
    {
        public ViewBinaryFileList() : base(null, null)
        {
            Groups = new List<string>();
        }

        public List<string> Groups { get; set; }

        public override string DisplayedBy { get { return "SdvData.BinaryFileList"; } }

        protected override object ViewObject { get { return this; } }
    }
}
