/*
 * Shows a stored flow document in the viewer when the view is created. OnViewCreated opens a
 * database, asks GetFlowDoc for XAML markup and parses it with XamlReader into the scroll viewer
 * the FlowDoc control supplied. Any exception during lookup or parsing is reported to the user.
 * GetFlowDoc reads the view row's stored object: a FlowDocSerialize names a FlowDoc row, which is
 * rebuilt first if it has no markup but has a creating class; a FlowDocFileSerialize names a file
 * in the user's reports folder.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Alvovio.Help.DC;
using Alvovio.Diag.Os;
using System.Windows.Controls.Primitives;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using System.Xml;

namespace Alvovio.Diag.Ui.Net4
{
    internal class FlowDocViewModel : SdvTabViewModel<FlowDoc>
    {
        #region constructor
        /// <summary>
        /// Create default ctor
        /// </summary>
        public FlowDocViewModel(FlowDoc view, ViewTreeItem viewTreeItem)
            : base(view, null)
        {
            // The base receives no tab view, so the view item is set here; GetFlowDoc reads its
            // ViewRowId.
            this.ViewTreeItem = viewTreeItem;
        }

        /// <summary>
        /// Props
        /// </summary>
        public FlowDocumentScrollViewer FlowDocumentScrollViewer { get; set; }
        #endregion

        #region View
        /// <summary>
        /// View instance has just been created, but initial state
        /// is not yet applied.
        /// </summary>
        protected override void OnViewCreated()
        {
            // The try sits inside the using block, so the database is disposed whether parsing
            // succeeds or fails.
            using (Db db = App.Current.Sdb.OpenDb())
            {
                try
                {
                    XmlReader reader = XmlReader.Create(new System.IO.StringReader(GetFlowDoc(db)));
                    this.FlowDocumentScrollViewer.Document = (System.Windows.Documents.FlowDocument)System.Windows.Markup.XamlReader.Load(reader);
                }
                catch (Exception ex)
                {
                    ex.ReportToUser("Unable to load the document:", true);
                }
            }
        }
        #endregion

        /// <summary>
        /// Get the flow document markup for this view
        /// </summary>
        /// <param name="db">Open database</param>
        private string GetFlowDoc(Db db)
        {
            SdView sdView = SdView.Lookup(db, ViewTreeItem.ViewRowId);
            object s = sdView.GetObject(App.Current.ExecutionDir);

            // GetType().Equals matches only the exact type; an object of a derived type falls
            // through to the empty result.
            if (s.GetType().Equals(typeof(FlowDocSerialize)))
            {
                Alvovio.Diag.Tables.FlowDoc originalDoc = Alvovio.Diag.Tables.FlowDoc.Lookup(
                    db, (s as FlowDocSerialize).RowId);

                if (originalDoc != null)
                {
                    // Build needed, update it now:
                    if (originalDoc.Doc == null && !String.IsNullOrEmpty(originalDoc.CreateClass))
                    {
                        // Fix for empty dox:
                        FlowDoc3.UpdateEmptyDoc(db, (s as FlowDocSerialize).RowId);
                    }

                    // Looked up again so that markup written by UpdateEmptyDoc is read instead of
                    // the stale instance fetched above.
                    originalDoc = Alvovio.Diag.Tables.FlowDoc.Lookup(db, (s as FlowDocSerialize).RowId);

                    if (originalDoc != null)
                    {
                        return originalDoc.Doc;
                    }
                }
            }
            else if (s.GetType().Equals(typeof(FlowDocFileSerialize)))
            {
                StringBuilder messageText = new StringBuilder();
                string path = ((UserSettings)AppUi.Current.Settings).UserDataReportsFolder;
                // A file that cannot be read throws; the caller reports the cause to the user.
                using (StreamReader sr = new StreamReader(Path.Combine(path, (s as FlowDocFileSerialize).FileName)))
                {
                    String line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // AppendLine rejoins the lines with the platform line ending, whatever
                        // ending the file used.
                        messageText.AppendLine(line);
                    }
                }
                return messageText.ToString();
            }

            // Reached for other stored types, or when the FlowDoc row is not found.
            return string.Empty;
        }
    }
}
