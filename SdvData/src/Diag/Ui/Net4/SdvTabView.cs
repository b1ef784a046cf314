using System.Windows;


namespace Alvovio.Diag.Ui.Net4 
{
    /// <summary>
    /// Base for a tab whose control is built lazily through OnCreateUI.
    /// </summary>
    public abstract class SdvTabView
    {
        public ViewTreeItem ViewTreeItem {get; set;}

        protected SdvTabView(ViewTreeItem item)
        {
            ViewTreeItem = item;
        }

        /// <summary>
        /// If the view has any data that needs to be loaded asynchronously, this is the place
        /// to load the data.  It will be called on the UI thread, but do not block there, block
        /// inside an event or with a BackgroundWorker.
        /// </summary>
        public virtual void LoadData(bool useStreaming = false) 
        { 
        }

        public void Close(object sender)
        {
            var model = Control == null ? null : Control.DataContext;
            if (model is Alvovio.Diag.Ui.Net3.UserControlViewModel) ((Alvovio.Diag.Ui.Net3.UserControlViewModel)model).Close(sender);
            else if (model is SdViewModel) ((SdViewModel)model).Close(sender);
        }

        /// <summary>
        /// OnCreateUI runs at most once per instance. If it returns null, it is tried again on the
        /// next call.
        /// </summary>
        public void CreateUI()
        {
            if (Control == null)
                Control = OnCreateUI();
        }

        protected abstract FrameworkElement OnCreateUI();

        /// <summary>
        /// Null when no tree item is set.
        /// </summary>
        public virtual string TabPath
        {
            get
            {
                if (ViewTreeItem != null)
                    return this.ViewTreeItem.TabLTIDPath;
                else
                    return null;
            }
        }

        public FrameworkElement Control { get; protected set; }
    }

}
