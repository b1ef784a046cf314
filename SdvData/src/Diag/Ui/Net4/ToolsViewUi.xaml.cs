using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Remoting;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// Interaction logic for ToolsViewUi.xaml
    /// </summary>
    public partial class ToolsViewUi : IStvUserControl
    {
        /// <summary>
        /// Hosts a plugin control loaded at run time; the control is created in Initialize, not in
        /// the constructor, so a bare instance has an empty dock panel.
        /// </summary>
        public ToolsViewUi()
        {
            InitializeComponent();
            // The view model must exist before Initialize, which casts DataContext to
            // ToolsViewUiVM and would throw on null otherwise.
            DataContext = new ToolsViewUiVM(this);
        }

        public ViewSpecificMenuItems ViewSpecificMenuItems
        {
            get 
            { 
                // The plugin's menu entries, hooked while the tab is loaded.
                return (DataContext as ToolsViewUiVM).ViewSpecificMenuItems;
            }
        }

        /// <summary>
        /// We need a factory function here, to create custom UI controls at that call final phase of UI creation
        /// without needing deep hooking of UI at higher level.
        /// </summary>
        public ToolsViewUi Initialize(Alvovio.Diag.Plugins.ToolInfo info)
        {
            // Loads the type named by ControlType from the assembly file at ResourceFile; any
            // failure to load or create it propagates to the caller.
            ObjectHandle handle = Activator.CreateInstanceFrom(info.ResourceFile,info.ControlType);
            (DataContext as ToolsViewUiVM).Plugin = handle.Unwrap() as Alvovio.Diag.Plugins.ToolsPlugin;
            // A plugin that is not a ToolsPlugin fails here with an exception; one with no control
            // of its own (null) leaves the dock panel empty.
            UIElement control = (DataContext as ToolsViewUiVM).Plugin.GetCustomControl();
            if (control != null)
                RootDockPanel.Children .Add( control );
            (DataContext as ToolsViewUiVM).Initialize(info);
            return this;
        }
    }

    /// <summary>
    /// Tab that keeps the tool description until WPF asks for its UI, then builds and initializes
    /// the plugin view.
    /// </summary>
    public class ToolsView : Ui.Net4.SdvTabView
    {
        private Alvovio.Diag.Plugins.ToolInfo ToolInfo;
        public ToolsView(ViewTreeItem item, Alvovio.Diag.Plugins.ToolInfo info)
            : base(item)
        {
            this.ToolInfo = info;
        }

        protected override FrameworkElement OnCreateUI()
        {
            return new ToolsViewUi().Initialize(this.ToolInfo);
        }
    }



    /// <summary>
    /// View model for a plugin tab; Plugin is assigned by ToolsViewUi.Initialize before Initialize
    /// here runs.
    /// </summary>
    class ToolsViewUiVM : SdvTabViewModel<ToolsViewUi>
    {
        public Alvovio.Diag.Plugins.ToolsPlugin Plugin;
        internal readonly ViewSpecificMenuItems ViewSpecificMenuItems = new ViewSpecificMenuItems();
        public ToolsViewUiVM(ToolsViewUi view) : base(view) { }
        internal void Initialize(Alvovio.Diag.Plugins.ToolInfo info)
        {
            TabName = info.Name;
            // The leading space in " Custom Tools" is part of the tab path, so changing it changes
            // where the tab is filed.
            TabPath = Path.Combine(" Custom Tools",info.Name);
        }

        protected override void OnLoadData()
        {
            
        }
        protected override void OnClosed()
        {
            // Closing and unloading both unhook, so unhooking must tolerate being run twice.
            this.UnhookMenu();
        }

        protected override void OnLoaded()
        {
            this.HookMenu();
        }

        protected override void OnUnloaded()
        {
            this.UnhookMenu();
        }

        void HookMenu()
        {
            // A missing plugin, or one with no menu entries, leaves the menu untouched.
            if (null != this.Plugin)
            {
                var menueInfoList = this.Plugin.MenuInfoList;
                if (null == menueInfoList || 0 == menueInfoList.Count)
                {
                    return; //found no toolstrip to add to
                }
                foreach (var menuInfo in menueInfoList)
                {
                    var handler = menuInfo.MenuHandler;
                    ViewSpecificMenuItems.ViewMenuItems.Add(new SdMenuItem(menuInfo.Name, () => handler?.Invoke(View, new RoutedEventArgs())) { IsEnabled = menuInfo.IsEnabled && handler != null });
                }

            }
        }
        void UnhookMenu()
        {
            if (null != this.Plugin)
            {
                var menueInfoList = this.Plugin.MenuInfoList;
                if (null == menueInfoList || 0 == menueInfoList.Count)
                {
                    return; //found no toolstrip to add to
                }
                ViewSpecificMenuItems.ViewMenuItems.Clear();

            }
        }
    }
}
