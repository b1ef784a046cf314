using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui.Net4;
using Alvovio.Help;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// Tab view over an ExpModelBase. Expand, Collapse and Select pass the path straight to the
    /// model and return its result.
    /// </summary>
    public class FileRegExpView : SdvExportableTabView
    {
        #region props
        ExpModelBase _Model;
        #endregion
        #region View
        /// <summary>
        /// Load the Models and the Background required to fill the tree
        /// </summary>
        public override void LoadData(bool useStreaming = false)
        {
            // Initialize the whole Model:
            this._Model.Initialize();
        }

        /// <summary>
        /// Export Menu Entry action
        /// </summary>
        public override void Export(ExportableViewOptions which)
        {
            // _explorer is only set in OnCreateUI, so an export before the UI exists does nothing.
            if(_explorer != null)
                _explorer.Export(which);
        }
        /// <summary>
        /// Create UI
        /// </summary>
        protected override FrameworkElement OnCreateUI()
        {
            this._explorer = new FileRegExp(this).ViewModel;
            // The view must be initialized with the model before it is returned to be shown.
            this._explorer.View.Initialize(_Model);
            return this._explorer.View;
        }
        #endregion

        #region constructor
        FileExpViewModel _explorer;
        /// <summary>
        /// Create the view for the given model
        /// </summary>
        public FileRegExpView(ExpModelBase model)
            : base(model.ViewerTreeItem)
        {
            // A null model fails in the base call above, because model.ViewerTreeItem is read
            // first.
            this._Model = model;
        }
        /// <summary>
        /// Simulate the expand
        /// </summary>
        public bool ExpandItem(string Path)
        {
            return this._Model.ExpandAllNodesInPath(Path);
        }
        /// <summary>
        /// Simulate the collapse
        /// </summary>
        public bool CollapseItem(string Path)
        {
            return this._Model.CollapseNode(Path);
        }
        /// <summary>
        /// Simulate the selection
        /// </summary>
        public bool SelectItem(string Path)
        {
            return this._Model.SelectNodeByPath(Path);
        }
        #endregion
    }
}
