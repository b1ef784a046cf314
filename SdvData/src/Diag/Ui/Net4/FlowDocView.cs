using System.Windows;
using System.Xml.Serialization;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.DC;
using FlowDocument = Alvovio.Diag.Tables.FlowDoc;
using System.Windows.Controls;
using EO.WebBrowser;
using EO.WebBrowser.DOM;
using Alvovio.Help;
using System.Windows.Threading;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// Derives from the plain SdvTabView, so it offers no Export override.
    /// </summary>
    public class FlowDocView : SdvTabView
    {
        #region Constructors
        /// <summary>
        /// Flow Document UX Base Class
        /// </summary>
        /// <param name="item">Base View item for this view</param>
        public FlowDocView(ViewTreeItem item)
            : base(item)
        { }
        /// <summary>
        /// Create UI
        /// </summary>
        protected override FrameworkElement OnCreateUI()
        {
            // A new element is built on every call, tied to this view's tree item.
            return new FlowDoc(this.ViewTreeItem);
        }
        #endregion
    }
}
