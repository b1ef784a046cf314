/*
 * Content control that hosts a ScintillaEditor when the ScintillaNET library can be used and
 * otherwise falls back to a TextBoxEditor. Text passes straight through to the chosen editor,
 * while the editor's selected text is pushed one way into SelectedText, whose changes are raised
 * again as the SelectedTextChanged event.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net4
{
    public class TextEditorHost : System.Windows.Controls.ContentControl
    {
        ITextEditor _Editor;

        public TextEditorHost()
        {
            try
            {
                // Constructing a ScintillaNET type first makes a missing or unloadable library
                // throw here, so the catch leaves _Editor null and the fallback runs.
                TestForScintillaDll();
                Binding bind = new Binding("SelectedText") { Source = this, Mode = BindingMode.OneWayToSource };
                ScintillaEditor se = new ScintillaEditor();
                BindingOperations.SetBinding(se, ScintillaEditor.SelectedTextProperty, bind);
                _Editor = se;
            }
            catch
            {
            }
            if (_Editor == null)
            {
                Binding selectedTextBind = new Binding("SelectedText") { Source = this, Mode = BindingMode.OneWayToSource };
                // Only the fallback binds Foreground both ways with the host, so colour changes on
                // the host reach the text box.
                Binding foregroundBind = new Binding("Foreground") { Source = this, Mode = BindingMode.TwoWay };
                TextBoxEditor te = new TextBoxEditor();
                BindingOperations.SetBinding(te, TextBoxEditor.SelectedTextProperty, selectedTextBind);
                BindingOperations.SetBinding(te, ForegroundProperty, foregroundBind);
                _Editor = te;
            }
            Content = _Editor as FrameworkElement;
        }

        public void TestForScintillaDll()
        {
            // Just forcing the ScintillaNET to show if it is missing
            new ScintillaNET.ScintillaMouseEventArgs(0, 0, 0);
        }

        public string Text
        {
            get { return _Editor.Text; }
            set { _Editor.Text = value; }
        }

        public string SelectedText
        {
            get { return (string)GetValue(SelectedTextProperty); }
            set { SetValue(SelectedTextProperty, value); }
        }
        public static readonly DependencyProperty SelectedTextProperty = DependencyProperty.Register("SelectedText", typeof(string), typeof(TextEditorHost),
            new PropertyMetadata(_SelectedTextChanged));

        private static void _SelectedTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Reads the event's delegate through the instance d; with no subscribers nothing is
            // raised.
            PropertyChangedCallback cb = (d as TextEditorHost).SelectedTextChanged;
            if (cb != null)
            {
                cb(d, e);
            }
        }

        public event PropertyChangedCallback SelectedTextChanged;


    }
}
