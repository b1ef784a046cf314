using System;
using System.Collections.Generic;
using Alvovio.Diag.Ui.Net3;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// This class use to mange all tabs in viewer.
    /// </summary>
    public class DataViewerTab
    {
        /// <summary>
        /// One shared instance for the whole viewer; the private constructor stops any other copy
        /// from being made.
        /// </summary>
        private static readonly DataViewerTab _Instance = new DataViewerTab();

        // The tab control that contains the tab frames.
        public DockingPanel DocumentContainer { get; set; }

        // View List
        Dictionary<Type, List<IStvUserControl>> _ViewList = new Dictionary<Type, List<IStvUserControl>>();

        private DataViewerTab() { }

        /// <summary>
        /// Instance of DataViewerTab.
        /// </summary>
        public static DataViewerTab Instance
        {
            get { return _Instance; }
        }

        /// <summary>
        /// Add a Tab
        /// </summary>
        /// <param name="tab"></param>
        /// <param name="viewpath"></param>
        /// <returns></returns>
        public DockingTabItem Add(SdvTabView tab, String viewpath = null)
        {
            // The frame takes the view path from the tab view when none is given. "View" is only a
            // starting name, and callers such as AddView bind the real name over it.
            DockingTabItem newTab = new DockingTabItem() { TabContent = new DataViewerTabFrame(tab, viewpath), TabName = "View" };
            // DocumentContainer must be set before the first Add, or this line throws.
            DocumentContainer.AddTab(newTab);

            return newTab;
        }

        /// <summary>
        /// New a view object.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T New<T>()
        {
            // The cast through IStvUserControl makes the call throw at runtime for any T that does
            // not implement it. T also needs a public parameterless constructor.
            return (T)(IStvUserControl)Activator.CreateInstance(typeof(T));
        }

        /// <summary>
        /// Desrialize datavalue of view from xml string.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static T DeserializeFromXml<T>(String xml)
        {
            var serializer = new XmlSerializer(typeof(T));
            // DTDs are prohibited and no resolver is set, so the XML cannot pull in entity
            // expansions or external files while it is read.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (var sr = new StringReader(xml))
            using (var reader = XmlReader.Create(sr, settings))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Desrialize datavalue of view from xml string.
        /// </summary>
        /// <param name="objType"></param>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static Object DeserializeFromXml(Type objType, String xml)
        {
            // This is the same as the generic overload, for callers that only know the type at
            // runtime.
            var serializer = new XmlSerializer(objType);
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (var sr = new StringReader(xml))
            using (var reader = XmlReader.Create(sr, settings))
            {
                return serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Get the view path of current visible tab.
        /// </summary>
        /// <returns></returns>
        public string GetCurrentViewPath()
        {
            string viewPath = null;
            try
            {
                var tab = DocumentContainer.ActiveTab;
                if (tab != null)
                {
                    // Any failure along this chain, such as content that is not a
                    // DataViewerTabFrame or a missing tree item, is swallowed, and the method
                    // returns null just as it does when no tab is active.
                    viewPath = (tab.TabContent as DataViewerTabFrame).TabView.ViewTreeItem.TabLTIDPath;
                }
            }
            catch (Exception)
            {
            }

            return viewPath;
        }
    }
}
