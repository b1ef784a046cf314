/*
 * Plugs the incident XML viewer into the host's tools framework. GetCustomControl creates a viewer
 * and registers a "File Export" menu entry wired to that viewer's export handler. MenuInfoList
 * exposes the collected entries.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Plugins;

using ViewIncidentXML;

namespace ViewXML
{
    /// <summary>
    /// Tools plugin that hosts the incident XML viewer.
    /// </summary>
    class ViewXMLPlugin : ToolsPlugin
    {
        private List<ToolsMenuInfo> ViewXMLMenuList;
        public ViewXMLPlugin()
        {
            ViewXMLMenuList = new List<ToolsMenuInfo>();
        }

        public override System.Windows.Controls.UserControl GetCustomControl()
        {
            IncidentXMLViewer IncidentViewer = new IncidentXMLViewer();
           // Each call adds one more entry, bound to the viewer created in that call.
           ViewXMLMenuList.Add(new ToolsMenuInfo(MenuIDs.ID_EXPORT_FILE, "File Export", new RoutedEventHandler(IncidentViewer.LT_To_File_Click), true, true));
            return IncidentViewer;
        }

        public override List<ToolsMenuInfo> MenuInfoList
        {
            get { return ViewXMLMenuList; }
            set { ViewXMLMenuList = value; }
        }
    }
}
