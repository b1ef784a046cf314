/*
 * Shows text from a TextEditor2Data subclass in an editor tab with a font picker and text export.
 * TextEditor2View holds the data until its UI is created, then builds a TextEditor2 whose view
 * model, TextEditor2Vm, fills the font list and export menus in its constructor. After the view is
 * created, the view model loads the text into EditControl. Export requests reach the view model
 * only once the UI exists; before that they are ignored.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// Subclasses supply the text, which OnLoadData reads into the editor on each load.
    /// </summary>
    public abstract class TextEditor2Data
    {
        public abstract string Text { get; }
    }

    public class TextEditor2View : SdvExportableTabView
    {
        /// <summary>
        /// This stays null until OnCreateUI runs, so the null check in Export drops requests made
        /// before the tab is shown.
        /// </summary>
        TextEditor2Vm _editor;
        /// <summary>
        /// This is kept only to hand to the view model when the UI is created.
        /// </summary>
        TextEditor2Data _textEditor2Data;

        public TextEditor2View(ViewTreeItem item, TextEditor2Data textEditor2Data) : base(item)
        {
            _textEditor2Data = textEditor2Data;
        }
        
        public override void Export(ExportableViewOptions which)
        {
            if (_editor != null)
                _editor.Export(which);
        }

        /// <summary>
        /// OnViewCreated loads data once the view exists.
        /// </summary>
        protected override FrameworkElement OnCreateUI()
        {
            _editor = new TextEditor2(this, _textEditor2Data).ViewModel;
            return _editor.View;
        }
    }

    public class TextEditor2Vm : SdvTabViewModel<TextEditor2>
    {
        DisplayFont _displayFont;
        TextEditor2Data _textEditor2Data;
        string _selectedText;
        bool _fontSelectionEnabled;
        bool _fontSizeColorEnabled;

        /// <summary>
        /// The setter raises PropertyChanged so bindings see changes. OnLoadData resets it to an
        /// empty string on each load.
        /// </summary>
        public string SelectedText { get { return _selectedText; } set { _selectedText = value; OnPropertyChanged("SelectedText"); } }
        public bool FontSelectionEnabled { get { return _fontSelectionEnabled; } set { _fontSelectionEnabled = value; OnPropertyChanged("FontSelectionEnabled"); } }
        public bool FontSizeColorEnabled { get { return _fontSizeColorEnabled; } set { _fontSizeColorEnabled = value; OnPropertyChanged("FontSizeColorEnabled"); } }

        public ObservableCollection<FontFamily> FontFamilies { get; } = new ObservableCollection<FontFamily>();
        [Localize]
        public ViewSpecificMenuItems ViewSpecificMenuItems { get; } = new ViewSpecificMenuItems();


        public TextEditor2Vm(TextEditor2 view, TextEditor2Data textEditor2Data, SdvTabView tabview = null) : base(view, tabview) 
        {
            _textEditor2Data = textEditor2Data;
            // The font list and export menus are built here, before the view exists and before any
            // data is loaded.
            Initialize();
        }

        /// <summary>Writes the selection (ExportText) or all the text to a UTF-8 file the user picks.</summary>
        public void Export(ExportableViewOptions which)
        {
            // Any option other than ExportText, such as ExportAllText, takes the full editor text.
            string text = which == ExportableViewOptions.ExportText ? SelectedText : View.EditControl.Text;
            var dlg = new Microsoft.Win32.SaveFileDialog { Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*", Title = "Export text..." };
            // A cancelled dialog returns false or null, so nothing is written.
            if (dlg.ShowDialog() != true)
                return;
            try
            {
                // A null selection is written as an empty file instead of failing.
                System.IO.File.WriteAllText(dlg.FileName, text ?? "", System.Text.Encoding.UTF8);
            }
            catch (Exception ex)
            {
                // A write error is shown to the user rather than passed on to the caller.
                ex.ReportToUser();
            }
        }


        protected override void OnViewCreated()
        {
            LoadData();
        }

        /// <summary>
        /// With no DisplayFont, the font follows the fontlst selection. With one, the font is fixed
        /// and the size defaults to 10.
        /// </summary>
        protected override void OnLoadData()
        {
            View.EditControl.Text = _textEditor2Data.Text;
            SelectedText = "";

            FontSelectionEnabled = true;
            FontSizeColorEnabled = true;

            // FontFamilies can be an internal app font or a font from a DisplayFont object
            if (_displayFont == null)
            {
                // This binds to the element named fontlst, so picking a family in that list
                // changes the editor's font.
                View.EditControl.SetBinding(System.Windows.Forms.Integration.WindowsFormsHost.FontFamilyProperty, new System.Windows.Data.Binding("SelectedItem") { ElementName = "fontlst" });
            }
            else
            {
                View.EditControl.FontFamily = new FontFamily(_displayFont.GetFamily());
                View.EditControl.FontSize = _displayFont.GetSize(10f);
            }
        }

        internal void Initialize()
        {
            // Families that WPF rejects are skipped.
            foreach (var fontfam in System.Drawing.FontFamily.Families)
            {
                try
                {
                    FontFamilies.Add(new FontFamily(fontfam.Name));
                }
                catch { }
            }

            // Sorting by each family's string form puts the picker list in name order.
            FontFamilies.Sort((a, b) => a.ToString().CompareTo(b.ToString()));

            // These are the two options that Export tells apart: the selection or the whole text.
            CreateExportMenus(ExportableViewOptions.ExportText | ExportableViewOptions.ExportAllText, ViewSpecificMenuItems.ExportMenuItems);
        }
    }

}
