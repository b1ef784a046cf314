/*
 * Code-behind for a text editor control whose DataContext is a TextEditorViewModel built in the
 * constructor; initialization and preloading are delegated to that view model. On first load it
 * picks a default font and colour from the control's lists. HTML is shown in a WebBrowser created
 * on first use inside Container, hidden rather than removed by HideHtml, and removed only by
 * DisposeWebBrowser.
 */
using Alvovio.Diag.Ui.Net3;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Windows.Threading;
using System.Reflection.Emit;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// Interaction logic for TextEditor.xaml
    /// </summary>
    public partial class TextEditor : System.Windows.Controls.UserControl, IStvUserControl
    {
        internal TextEditorViewModel ViewModel
        {
            get { return DataContext as TextEditorViewModel; }
        }

        /// <summary>
        /// Returned unchanged from the view model by both preload methods.
        /// </summary>
        public enum LoadFileResult { Ok, FileTooLarge, Error };

        public TextEditor(SdvTabView view)
        {
            InitializeComponent();
            DataContext = new TextEditorViewModel(this,view);
            Loaded += TextEditor_Loaded;
        }

        public ViewSpecificMenuItems ViewSpecificMenuItems
        {
            get { return ViewModel.ViewSpecificMenuItems; }
        }

        private void TextEditor_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes at once so the defaults are applied only on the first Loaded, not each
            // time the control is loaded into the tree again.
            Loaded -= TextEditor_Loaded;

            // Select a sensible font if using the default...

            fontlst.SelectedIndex = FindItemIndex(fontlst.Items,
                                      "Verdana", "Arial Unicode MS", "Arial", "Microsoft Sans Serif");

            // Select black if using the default...

            foreclr.SelectedIndex = FindItemIndex(foreclr.Items, "Black");
        }

        /// <summary>
        /// Returns the index of the best match by preference order: an item equal to the first name
        /// returns at once, otherwise the earliest-listed later name that matched wins, keeping the
        /// last occurrence of a repeated item. E.g. with items Arial, Tahoma, Arial Unicode MS and
        /// no Verdana, the result is 2. Matching is exact on ToString. An empty list gives -1 and
        /// no match gives 0.
        /// </summary>
        private int FindItemIndex(ItemCollection items, params string[] desired_names)
        {
            if (items.Count == 0)
                return -1;

            var idxs = new int?[desired_names.Length];
            int i = 0;

            foreach (var x in items)
            {
                for (int j = 0; j < desired_names.Length; ++j)
                {
                    if (x.ToString() == desired_names[j])
                    {
                        if (j == 0)
                            return i;
                        idxs[j] = i;
                    }
                }
                ++i;
            }

            foreach (var idx in idxs)
            {
                if ((idx ?? -1) >= 0)
                    return (int)idx;
            }

            return 0;
        }

        public TextEditor Initialize(FileDirItemModel file, string tabName, string tabPath)
        {
            ViewModel.File = file;
            ViewModel.TabName = tabName;
            // TabPath gets the tab name appended after a backslash, e.g. Logs and app.txt give
            // Logs\app.txt.
            ViewModel.TabPath = tabPath + "\\" + tabName;
            ViewModel.Initialize();
            return this;
        }

        /// <summary>
        /// Initialize the file Editor
        /// </summary>
        public TextEditor Initialize(ViewTreeItem viewTreeItem)
        {
            ViewModel.Initialize(viewTreeItem);
            return this;
        }

        /// <summary>
        /// Loads the file so that we can find out the size before making the decision about
        /// how to render it.
        /// </summary>
        public LoadFileResult PreloadFile()
        {
            return ViewModel.PreloadFile();
        }

        /// <summary>
        /// Loads the file so that we can find out the size before making the decision about
        /// how to render it.
        /// </summary>
        /// <param name="delete_file">True if file should be deleted after it is read</param>
        public LoadFileResult PreloadFileFromFileSystem(string path, bool delete_file = false)
        {
            return ViewModel.PreloadFileFromFileSystem(path, delete_file);
        }

        private void EditControl_SelectedTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Non-string values become null through the as cast.
            ViewModel.SelectedText = e.NewValue as string;
        }

        internal void ShowHtml(Stream stream)
        {
            this.CreateWebBrowser();
            // The stream is handed to the browser and is not disposed here.
            _WebBrowser.NavigateToStream(stream);
            _WebBrowser.Visibility = Visibility.Visible;
        }

        internal void HideHtml()
        {
            // Hidden keeps the browser's layout space reserved, unlike Collapsed in TextEditor2.
            if (_WebBrowser != null)
                _WebBrowser.Visibility = Visibility.Hidden;
        }

        private void CreateWebBrowser()
        {
            if (_WebBrowser == null)
            {
                _WebBrowser = new WebBrowser();
                Container.Children.Add(_WebBrowser);
            }
        }

        internal void DisposeWebBrowser()
        {
            if (_WebBrowser != null)
            {
                Container.Children.Remove(_WebBrowser);
                // Navigates to a blank page before disposing, then clears the field so a later
                // ShowHtml creates a fresh browser.
                _WebBrowser.Navigate("about:blank");
                _WebBrowser.Dispose();
                _WebBrowser = null;
            }
        }

        private WebBrowser _WebBrowser = null;
    }
}
