/*
 * Lets the user pick an incident XML file and shows it two ways: as a tree of node names with leaf
 * XML, and as plain text in a rich text box. Picking a file enables the load button. Loading
 * parses the file, rebuilds the tree through the recursive AddNode, then saves a normalized copy
 * under TempLocation and reads that copy back into the text view. The same saved copy is what the
 * export handler copies to a user-chosen path. Search and clear walk the tree recursively to set
 * or reset highlight colors below the top-level node.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;
using System.Drawing;

namespace ViewIncidentXML
{
    /// <summary>
    /// Displays an incident XML file as a tree and as text.
    /// </summary>
    public partial class IncidentXMLViewer : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Specifies the path to store the temporary files.
        /// </summary>
        private string TempLocation;
        public IncidentXMLViewer()
        {
            InitializeComponent();
        }

        private void ViewXML_Load(object sender, EventArgs e)
        {
            // CreateDirectory does not fail when the folder already exists, so calling this again
            // is harmless.
            TempLocation = System.Environment.GetEnvironmentVariable("TEMP") + "\\ViewIncident\\";
            System.IO.Directory.CreateDirectory(TempLocation);
        }

        private void SelectIncidentXML_Click(object sender, EventArgs e)
        {
            //Prompt the user to select the incident xml file to load. 
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            // One file per load, and CheckFileExists below means the dialog only returns paths
            // that exist.
            dlg.Multiselect = false;
            dlg.ReadOnlyChecked = true;
            dlg.Title = "Select Incident XML file";

            dlg.CheckFileExists = true;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                IncidentXMLFileName.Text = dlg.FileName;
                // The load button stays disabled until a file has been picked here.
                ButtonLoadIncidentXML.IsEnabled = true;
            }
        }

        private void ButtonLoadIncidentXML_Click(object sender, EventArgs e)
        {
            //Load the incident .xml file 
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, no external DTDs or entities are fetched while the document loads.
            xmlDoc.XmlResolver = null;

            try
            {
                // The path comes from the textbox text, so whatever that box holds is what gets
                // loaded.
                xmlDoc.Load(IncidentXMLFileName.Text);
            }
            catch (XmlException xmlError)
            {
                Alvovio.Diag.Ui.SdMessageBox.Show(xmlError.Message, "Unable to load XML");
                // Returning here leaves the tree and text view showing whatever they held before.
                return;
            }
            catch (Exception generalError)
            {
                Alvovio.Diag.Ui.SdMessageBox.Show(generalError.Message, "Unable to load XML");
                return;
            }

            //Build the tree with the incident XML. 
            try
            {

                // Clearing first makes a reload replace the tree rather than append a second root.
                treeIncidentXML.Nodes.Clear();

                treeIncidentXML.Nodes.Add(new System.Windows.Forms.TreeNode(xmlDoc.DocumentElement.Name));

                // The root is at index 0 because the collection was just cleared and given one
                // node.
                System.Windows.Forms.TreeNode tNode = treeIncidentXML.Nodes[0];
            

                // BeginUpdate/EndUpdate wrap the recursive build so the tree is filled in one batch.
                treeIncidentXML.BeginUpdate();
                AddNode(xmlDoc.DocumentElement, tNode);
                treeIncidentXML.EndUpdate();
                treeIncidentXML.Refresh();
            }
            catch (XmlException xmlError)
            {
                Alvovio.Diag.Ui.SdMessageBox.Show(xmlError.Message);
            }
            catch (Exception generalError)
            {
                Alvovio.Diag.Ui.SdMessageBox.Show(generalError.Message);
            }
            //Save the XmlDocument and add it to the 'Text' tab. 

            try
            {
                richTextXml.Document.Blocks.Clear();

                // Normalize merges adjacent text nodes, so the saved copy and the text view show
                // each run of text as one piece.
                xmlDoc.Normalize();
                // This saved copy feeds both the Text tab below and the File Export handler.
                xmlDoc.Save(TempLocation + "\\xml_test_sfc.xml");
                
                // Create a TextRange over the whole document. 

                TextRange documentTextRange = new TextRange(richTextXml.Document.ContentStart, richTextXml.Document.ContentEnd);

                // Open a file stream for reading.

                FileStream fileStream = new FileStream(System.IO.Path.Combine(TempLocation, "xml_test_sfc.xml"),
                    FileMode.Open
                    );

                // Load the file into the TextRange. ;
                try
                {
                    // DataFormats.Text puts the raw markup in as plain text rather than
                    // interpreting it as rich content.
                    documentTextRange.Load(fileStream, System.Windows.DataFormats.Text);
                }
                finally
                {
                    // Close the file stream, also when the load fails.

                    fileStream.Close();
                }
            }
            catch(XmlException xmlError)
            {
                Alvovio.Diag.Ui.SdMessageBox.Show(xmlError.Message);
            }
            catch (Exception generalError)
            {
                Alvovio.Diag.Ui.SdMessageBox.Show(generalError.Message);
            }
            

            
           
        }

        /// <summary>
        /// Each XML child gets a tree node labeled with its Name, such as "#text" for a text node.
        /// A node with no children instead has its own label replaced by its trimmed OuterXml, so a
        /// text node "  5 " ends up shown as "5".
        /// </summary>
        private void AddNode(XmlNode inXmlNode, TreeNode inTreeNode)
        {
            if (inXmlNode.HasChildNodes)
            {
                XmlNode xNode;
                System.Windows.Forms.TreeNode tNode;
                XmlNodeList nodeList;
                nodeList = inXmlNode.ChildNodes;
                for (int i = 0; i <= (nodeList.Count - 1); i++)
                {
                    xNode = inXmlNode.ChildNodes[i];
                    inTreeNode.Nodes.Add(new System.Windows.Forms.TreeNode(xNode.Name));
                    // Index i finds the node just added because children are appended in order to
                    // a tree node that starts empty.
                    tNode = inTreeNode.Nodes[i];
                    AddNode(xNode, tNode);
                }

            }
            else
                inTreeNode.Text = inXmlNode.OuterXml.Trim();
        }

        /// <summary>
        /// Public so the plugin can bind it to its "File Export" menu entry.
        /// </summary>
        public void LT_To_File_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // File Export: the loaded file, as shown in the Text tab, saved where the user picks.
            string shown = System.IO.Path.Combine(TempLocation ?? string.Empty, "xml_test_sfc.xml");
            var dlg = new System.Windows.Forms.SaveFileDialog { Title = "File Export", Filter = "XML (*.xml)|*.xml", FileName = System.IO.Path.GetFileName(IncidentXMLFileName.Text) };
            // The temp copy existing is taken to mean a file has been loaded; File.Copy with true
            // overwrites an existing target.
            if (!File.Exists(shown)) SdMessageBox.Show("Load an incident XML file first.");
            else if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK) File.Copy(shown, dlg.FileName, true);
        }

        private void buttonSearch_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            foreach (TreeNode treeNode in treeIncidentXML.Nodes)
            {
                FindRecursive(treeNode);
            }
        }

        private void FindRecursive(System.Windows.Forms.TreeNode treeNode)
        {
            foreach (System.Windows.Forms.TreeNode tn in treeNode.Nodes)
            {
                // A match must equal the whole node text, ignoring case through ToUpper on both
                // sides. For example, "Id" matches a node "ID" but not "IDs". The top-level node
                // is never compared because only children are checked.
                if (tn.Text.ToUpper() == textSearchString.Text.ToUpper())
                {
                    // Highlights from earlier searches stay until Clear resets them.
                    tn.BackColor = System.Drawing.Color.Yellow;
                }
                FindRecursive(tn);
            }
        }

        private void buttonClear_Click(object sender, RoutedEventArgs e)
        {
            ClearBackColor();
        }
        private void ClearBackColor()
        {
            foreach (TreeNode treeNode in treeIncidentXML.Nodes)
            {
                ClearRecursive(treeNode);
            }
        }

        private void ClearRecursive(System.Windows.Forms.TreeNode treeNode)
        {
            foreach (System.Windows.Forms.TreeNode tn in treeNode.Nodes)
            {
                // Every node below the top level is set to white, whatever color it had.
                tn.BackColor = System.Drawing.Color.White;
                ClearRecursive(tn);
            }
        }
        
    }
}
