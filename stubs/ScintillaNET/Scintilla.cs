// Stand-in for the third-party ScintillaNET text control (no registry here serves it). Written from
// its callers (004 ScintillaEditor.cs, TextEditorHost.cs): a thin WinForms control around a
// RichTextBox that keeps text, read-only flag, selection, font, colours, lines and margin widths.
// No syntax styling and no line numbers are drawn.
using System;
using System.Windows.Forms;

namespace ScintillaNET
{
    public class Scintilla : Control
    {
        // Font and ForeColor set on this control reach the box as ambient properties.
        private readonly RichTextBox _box = new RichTextBox
        {
            Dock = DockStyle.Fill, BorderStyle = BorderStyle.None, WordWrap = false,
            DetectUrls = false, ScrollBars = RichTextBoxScrollBars.Both,
            BackColor = System.Drawing.SystemColors.Window, // stays white when read-only
        };

        public Scintilla()
        {
            Controls.Add(_box);
            Selection = new Selection(_box);
            Margins = new MarginCollection(this);
            Lines = new LineCollection(_box);
            _box.SelectionChanged += (s, e) => SelectionChanged?.Invoke(this, e);
        }

        public override string Text
        {
            get { return _box.Text; }
            set { _box.Text = value; }
        }

        public bool IsReadOnly
        {
            get { return _box.ReadOnly; }
            set { _box.ReadOnly = value; }
        }

        public event EventHandler SelectionChanged;
        public Selection Selection { get; }
        public MarginCollection Margins { get; }
        public LineCollection Lines { get; }

        // The margins are a blank strip at the left, as wide as all margins together.
        internal void LayoutMargins()
        {
            int left = 0;
            foreach (var m in Margins.Items)
                left += m.Width;
            Padding = new Padding(left, 0, 0, 0);
        }
    }

    public class Selection
    {
        private readonly RichTextBox _box;
        internal Selection(RichTextBox box) { _box = box; }

        public string Text
        {
            get { return _box.SelectedText; }
        }
    }

    public class LineCollection
    {
        private readonly RichTextBox _box;
        internal LineCollection(RichTextBox box) { _box = box; }

        // At least one line, as an empty document still has one.
        public int Count
        {
            get { return Math.Max(1, _box.Lines.Length); }
        }
    }

    public class MarginCollection
    {
        internal readonly Margin[] Items;
        internal MarginCollection(Scintilla owner)
        {
            Items = new Margin[4];
            for (int i = 0; i < Items.Length; i++)
                Items[i] = new Margin(owner);
        }

        public Margin this[int index]
        {
            get { return Items[index]; }
        }
    }

    public class Margin
    {
        private readonly Scintilla _owner;
        private int _width;
        internal Margin(Scintilla owner) { _owner = owner; }

        public int Width
        {
            get { return _width; }
            set { _width = Math.Max(0, value); _owner.LayoutMargins(); }
        }
    }

    /// <summary>
    /// Only constructed (TextEditorHost touches it to see whether the assembly loads).
    /// </summary>
    public class ScintillaMouseEventArgs : EventArgs
    {
        public ScintillaMouseEventArgs(int x, int y, int position)
        {
        }
    }
}
