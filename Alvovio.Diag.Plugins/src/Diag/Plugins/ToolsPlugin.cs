/*
 * Describes what a tools plugin offers its host: an optional custom control and a list of menu
 * entries, each pairing a MenuIDs value with a name, a routed click handler and enabled and
 * checked flags.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;

namespace Alvovio.Diag.Plugins
{
    public enum MenuIDs
    {
        ID_EXPORT_FILE = 0,
        /// <summary>
        /// Implicitly numbered 1, following ID_EXPORT_FILE.
        /// </summary>
        ID_EXPORT_APP
    }

    public class ToolInfo
    {
        public string Name { get; set; }
        public string ResourceFile { get; set; }
        public string ControlType { get; set; }
    }

    public class ToolsMenuInfo
    {
        public MenuIDs ID { get; set; }
        public string Name { get; set; }
        public RoutedEventHandler MenuHandler { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsChecked { get; set; }

        public ToolsMenuInfo(MenuIDs id, string name,
            RoutedEventHandler handler, bool enabled, bool check)
        {
            this.ID = id;
            this.Name = name;
            this.MenuHandler = handler;
            this.IsEnabled = enabled;
            this.IsChecked = check;
        }
    }
	
    public class ToolsPlugin
    {
        public virtual UserControl GetCustomControl()
        {
            // The base class supplies no control; subclasses override this to provide one.
            return null;
        }

        /// <summary>
        /// No list is created by default, so this stays null until assigned.
        /// </summary>
        public virtual List<ToolsMenuInfo> MenuInfoList { get; set; }
    }
}
