/*
 * Text editor control built around a TextEditor2Data source passed to its view model, with the
 * same default font and colour choice on first load and the same lazily created WebBrowser for
 * HTML as TextEditor.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net4
{
    public partial class TextEditor2 : UserControl, IStvUserControl
    {
        WebBrowser _webBrowser;
        
        internal TextEditor2Vm ViewModel { get { return this.DataContext as TextEditor2Vm; } }
        public ViewSpecificMenuItems ViewSpecificMenuItems { get { return this.ViewModel.ViewSpecificMenuItems; } }

        public TextEditor2(SdvTabView view, TextEditor2Data textEditor2Data)
        {
            InitializeComponent();
            this.DataContext = new TextEditor2Vm(this, textEditor2Data, view);
            this.Loaded += TextEditor_Loaded;
        }

        internal void ShowHtml(System.IO.Stream stream)
        {
            CreateWebBrowser();
            _webBrowser.NavigateToStream(stream);
            _webBrowser.Visibility = Visibility.Visible;
        }

        internal void HideHtml()
        {
            // Collapsed frees the browser's layout space while hidden, yet keeps it in Container
            // for reuse by ShowHtml.
            if (_webBrowser != null)
                _webBrowser.Visibility = Visibility.Collapsed;
        }

        void CreateWebBrowser()
        {
            if (_webBrowser == null)
            {
                _webBrowser = new WebBrowser();
                Container.Children.Add(_webBrowser);
            }
        }
        internal void DisposeWebBrowser()
        {
            if (_webBrowser != null)
            {
                Container.Children.Remove(_webBrowser);
                // The field is cleared after disposal so the next ShowHtml builds a new browser.
                _webBrowser.Navigate("about:blank");
                _webBrowser.Dispose();
                _webBrowser = null;
            }
        }

        void TextEditor_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler removes itself so the defaults are set only on the first load.
            this.Loaded -= TextEditor_Loaded;
            fontlst.SelectedIndex = FindItemIndex(fontlst.Items, "Verdana", "Arial Unicode MS", "Arial", "Microsoft Sans Serif");
            foreclr.SelectedIndex = FindItemIndex(foreclr.Items, "Black");
        }

        /// <summary>
        /// Same preference search as in TextEditor: an item equal to the first name returns at
        /// once, otherwise the earliest-listed later name found wins; e.g. items Tahoma, Arial with
        /// names Verdana, Arial Unicode MS, Arial give 1.
        /// </summary>
        private int FindItemIndex(ItemCollection items, params string[] desired_names)
        {
            if (items.Count == 0)
                return -1;

            int?[] desired_indexes = new int?[desired_names.Length];
            int index = 0;
            foreach (var item in items)
            {
                for (int i = 0; i < desired_names.Length; i++)
                {
                    if (item.ToString() == desired_names[i])
                    {
                        if (i == 0)
                            return index;
                        desired_indexes[i] = index;
                    }
                }

                index++;
            }

            foreach (var i in desired_indexes)
                if ((i ?? -1) >= 0)
                    return i.Value;
            // No match returns 0, the first item, so a non-empty list always yields a valid index.
            return 0;
        }

        void EditControl_SelectedTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            this.ViewModel.SelectedText = e.NewValue as string;
        }
    }
}
