/*
 * Wraps a text editor as an exportable tab built either from a view-tree item or from an explicit
 * file model and tab path. The editor view model exists only after OnCreateUI runs, so before that
 * both preload calls return Error and Export does nothing.
 */
using System.Windows;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Ui.Net4
{
    public class TextEditorView : SdvExportableTabView
    {
        public TextEditorView(ViewTreeItem item)
            : base(item)
        {
        }

        public TextEditorView(FileDirItemModel model, string filename, string viewpath)
            : base(null)
        {
            this.ExplicitModel = model;
            this.ExplicitFilename = filename;
            this.ExplicitTabPath = viewpath;
        }

        public TextEditor.LoadFileResult PreloadFile()
        {
            if (_editor != null)
                return _editor.PreloadFile();
            return TextEditor.LoadFileResult.Error;
        }

        public TextEditor.LoadFileResult PreloadFileFromFileSystem(string path, bool delete_file)
        {
            if (_editor != null)
                return _editor.PreloadFileFromFileSystem(path, delete_file);
            return TextEditor.LoadFileResult.Error;
        }

        /// <summary>
        /// An explicit path from the second constructor takes precedence; otherwise the base class
        /// supplies it.
        /// </summary>
        public override string TabPath
        {
            get
            {
                return this.ExplicitTabPath ?? base.TabPath;
            }
        }

        public override void Export(ExportableViewOptions which)
        {
            if (_editor != null)
                _editor.Export(which);
        }

        protected override FrameworkElement OnCreateUI()
        {
            _editor = new TextEditor(this).ViewModel;
            // The second constructor passes a null tree item to the base, so the presence of an
            // explicit model decides which Initialize overload runs.
            if (ExplicitModel == null)
                _editor.Initialize(this.ViewTreeItem);
            else
                _editor.Initialize(ExplicitModel);
            return _editor.View;
        }

        TextEditorViewModel _editor = null;
        string ExplicitTabPath, ExplicitFilename;
        FileDirItemModel ExplicitModel;
    }
}
