using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>A registry explorer view (SdvData.RegExp) that opens with the key RegPath selected.</summary>
    public class ViewRegKey : ScView
    {
        public ViewRegKey() : base(null, null)
        {
        }

        public string RegPath { get; set; }

        public override string DisplayedBy { get { return "SdvData.RegExp"; } }

        protected override object ViewObject { get { return this; } }
    }
}
