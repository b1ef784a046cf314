/*
 * Hosts a ScintillaNET control inside WPF as a read-only viewer whose font, foreground and text
 * follow WPF dependency properties. The static constructor sends inherited FontFamily, FontSize
 * and Foreground changes to handlers that convert WPF values into WinForms ones, and Text has its
 * own property. Each setter clears the control's read-only flag, applies the change and sets the
 * flag again. The control is created in the constructor but becomes Child only on the first Loaded
 * event, and selection changes are mirrored into SelectedText.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Forms;
using ScintillaNET;
using System.Windows.Threading;
using System.Windows.Forms.Integration;

namespace Alvovio.Diag.Ui.Net4
{
    public class ScintillaEditor : System.Windows.Forms.Integration.WindowsFormsHost, ITextEditor
    {
        public bool IsReadOnly;

        /// <summary>
        /// Overriding the metadata gives this type its own defaults (Verdana, 12 points, black) and
        /// change callbacks without registering new properties.
        /// </summary>
        static ScintillaEditor()
        {
            WindowsFormsHost.FontFamilyProperty.OverrideMetadata(typeof(ScintillaEditor),
                new FrameworkPropertyMetadata(new FontFamily("Verdana"), FontFamilyChanged));
            WindowsFormsHost.FontSizeProperty.OverrideMetadata(typeof(ScintillaEditor),
                new FrameworkPropertyMetadata((double)12, FontSizeChanged));
            WindowsFormsHost.ForegroundProperty.OverrideMetadata(typeof(ScintillaEditor),
                new FrameworkPropertyMetadata(System.Windows.Media.Brushes.Black, ForegroundChanged));
        }

        private static void FontFamilyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var s = d as ScintillaEditor;
            if (s != null)
                s._SetFont(e.NewValue as FontFamily, s.FontSize);
        }
        /// <summary>
        /// Both font handlers call this with the changed value plus the other current value, so
        /// family and size reach the control together.
        /// </summary>
        private void _SetFont(FontFamily fontfamily, double fontsize)
        {
            if (_Editor != null)
            {
                fontfamily = fontfamily ?? new FontFamily("Verdana");
                if (fontsize <= 0)
                    fontsize = 12;
                _Scintilla.IsReadOnly = false;
                try
                {
                    // A family name that GDI cannot resolve throws here, and the empty catch
                    // leaves the previous font in place.
                    using (var f = new System.Drawing.FontFamily(fontfamily.ToString()))
                    {
                        var style = System.Drawing.FontStyle.Regular;
                        // Counts upward through FontStyle values to find the first style the
                        // family supports: Regular is 0, so a family that lacks it tries 1 (Bold),
                        // 2 (Italic), 3 and so on. Reaching 8 returns without changing the font,
                        // and the finally block still restores read-only.
                        while (!f.IsStyleAvailable(style))
                        {
                            style = style + 1;
                            if ((int)style >= 8)
                                return;
                        }
                        _Editor.Font = new System.Drawing.Font(f, (float)fontsize, style, System.Drawing.GraphicsUnit.Point);
                    }
                }
                catch
                {
                }
                finally
                {
                    _Scintilla.IsReadOnly = true;
                }
            }
        }
        private static void FontSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var s = d as ScintillaEditor;
            if (s != null)
                s._SetFont(s.FontFamily, (double)e.NewValue);
        }

        private static void ForegroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var s = d as ScintillaEditor;
            if (s != null)
                s._SetForeground(e.NewValue as SolidColorBrush);
        }
        private void _SetForeground(SolidColorBrush brush)
        {
            if (_Editor != null)
            {
                _Scintilla.IsReadOnly = false;
                // A brush that is not a SolidColorBrush arrives as null from the as-cast and falls
                // back to black; alpha is copied along with RGB.
                brush = brush ?? System.Windows.Media.Brushes.Black;
                _Editor.ForeColor = System.Drawing.Color.FromArgb(brush.Color.A, brush.Color.R, brush.Color.G, brush.Color.B);
                _Scintilla.IsReadOnly = true;
            }
        }

        public static readonly DependencyProperty SelectedTextProperty = DependencyProperty.Register(
            "SelectedText", typeof(string), typeof(ScintillaEditor), new PropertyMetadata(_SelectedTextChanged));

        public string SelectedText
        {
            get { return GetValue(SelectedTextProperty) as string; }
            set { SetValue(SelectedTextProperty, value); }
        }

        private static void _SelectedTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var cb = (d as ScintillaEditor).SelectedTextChanged;
            if (cb != null)
                cb(d, e);
        }

        public event PropertyChangedCallback SelectedTextChanged;

        private System.Windows.Forms.Control _Editor;
        private ScintillaNET.Scintilla _Scintilla { get { return _Editor as ScintillaNET.Scintilla; } }

        public ScintillaEditor()
        {
            _Editor = new ScintillaNET.Scintilla();
            Loaded += ScintillaEditor_Loaded;
        }

        private void ScintillaEditor_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first means this setup runs only on the first load, even if the
            // control is unloaded and loaded again.
            Loaded -= ScintillaEditor_Loaded;
            this.Child = _Editor;
            // Replays the current values once the control is hosted, including metadata defaults,
            // which never raise change callbacks.
            _SetFont(this.FontFamily, this.FontSize);
            _SetForeground((this.Foreground as System.Windows.Media.SolidColorBrush));
            _SetText(this.Text);
            _Scintilla.IsReadOnly = true;
            _Scintilla.SelectionChanged += _Editor_SelectionChanged;
        }

        private void _Editor_SelectionChanged(object sender, EventArgs e)
        {
            SelectedText = _Scintilla.Selection.Text;
        }

        /// <summary>
        /// Detaches and disposes the hosted control once. Nulling _Editor turns every setter into a
        /// no-op afterwards, and exceptions are swallowed so base disposal still runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (_Editor != null)
                {
                    this.Child = null;
                    _Scintilla.SelectionChanged -= _Editor_SelectionChanged;
                    _Editor.Dispose();
                    _Editor = null;
                }
                Loaded -= ScintillaEditor_Loaded;
            }
            catch
            {
            }
            base.Dispose(disposing);
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(ScintillaEditor), new PropertyMetadata(TextChanged));

        public string Text
        {
            get { return GetValue(TextProperty) as string; }
            set { SetValue(TextProperty, value); }
        }

        private static void TextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var s = d as ScintillaEditor;
            if (s != null)
                s._SetText(e.NewValue as string);
        }

        private void _SetText(string text)
        {
            if (_Editor != null)
            {
                _Scintilla.IsReadOnly = false;
                // Null becomes empty text, and NUL characters are removed before assignment.
                _Editor.Text = (text ?? "").Replace("\0", "");
                // Sizes the first margin to the digit count of the line total: 250 lines gives 3
                // digits, so the width is 10 + 10 × 3 = 40.
                _Scintilla.Margins[0].Width = 10 + 10 * CountDigits(_Scintilla.Lines.Count);
                _Scintilla.IsReadOnly = true;
            }
        }

        /// <summary>
        /// Counts decimal digits by repeated division by 10; zero returns 1, so a count of zero
        /// still reserves one digit.
        /// </summary>
        private static int CountDigits(int n)
        {
            int count = 0;
            while (n != 0)
            {
                n /= 10;
                ++count;
            }
            return Math.Max(count, 1);
        }
    }
}
