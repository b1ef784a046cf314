using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>A file explorer view (SdvData.FileExp) that opens with the folder DirPath selected.</summary>
    public class ViewDirectory : ScView
    {
        public ViewDirectory() : base(null, null)
        {
        }

        public string DirPath { get; set; }

        public override string DisplayedBy { get { return "SdvData.FileExp"; } }

        protected override object ViewObject { get { return this; } }
    }
}
