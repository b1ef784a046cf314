/*
 * Provides a read-only WPF TextBox that implements the same editor interface as the Scintilla
 * host. Whenever the selection changes, it mirrors the box's current selection into its own
 * SelectedText dependency property, and it exposes the box's Text for the interface's Text member.
 */
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net4
{
    public class TextBoxEditor : TextBox, ITextEditor
    {
        public TextBoxEditor()
        {
            this.IsReadOnly = true;
            this.SelectionChanged += TextBoxEditor_SelectionChanged;
        }

        private void TextBoxEditor_SelectionChanged(object sender, RoutedEventArgs e)
        {
            (sender as TextBoxEditor).UpdateSelectedText();
        }

        public static readonly DependencyProperty SelectedTextProperty = DependencyProperty.Register(
            "SelectedText", typeof(string), typeof(TextBoxEditor), new PropertyMetadata(_SelectedTextChanged));

        /// <summary>
        /// Declares its own SelectedText, which hides TextBox.SelectedText; UpdateSelectedText
        /// reads the inherited one through base to fill it.
        /// </summary>
        public string SelectedText
        {
            get { return GetValue(SelectedTextProperty) as string; }
            set { SetValue(SelectedTextProperty, value); }
        }

        private static void _SelectedTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var cb = (d as TextBoxEditor).SelectedTextChanged;
            if (cb != null)
                cb(d, e);
        }

        private void UpdateSelectedText()
        {
            SelectedText = base.SelectedText;
        }

        public event PropertyChangedCallback SelectedTextChanged;

        string ITextEditor.Text
        {
            get { return Text; }
            set { Text = value; }
        }
    }
}
