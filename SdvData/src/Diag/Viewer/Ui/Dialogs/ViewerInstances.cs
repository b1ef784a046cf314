/*
 * Dialog that lists peer viewer pipes under readable names and returns the pipe behind the chosen
 * entry. Instances maps each display name back to its pipe name. Compare closes with OK only when
 * an entry is selected, which GetSelectedPipeName needs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Viewer.Ui.Dialogs
{
    public partial class ViewerInstances : Form
    {
        /// <summary>
        /// Keyed by display name; Add throws ArgumentException if two pipes give the same display
        /// name.
        /// </summary>
        private Dictionary<string, string> Instances = new Dictionary<string, string>();

        public ViewerInstances(List<string> pipenames)
        {
            InitializeComponent();
            UpdateDictionary(pipenames);
        }

        public string GetSelectedPipeName()
        {
            return Instances[lstViewerInstances.SelectedItem as string];
        }

        private void UpdateDictionary(List<string> Pipenames)
        {
            foreach (string pipename in Pipenames)
            {
                string displayName = GetDisplayName(pipename);
                Instances.Add(displayName, pipename);
                lstViewerInstances.Items.Add(displayName);
            }
        }

        /// <summary>
        /// Takes the text after SDV_ and splits it at the first underscore into instance number and
        /// file name. Example: SDV_2_data.sdbz gives "data.sdbz ( 2 )", while SDV_0_data.sdbz gives
        /// just "data.sdbz".
        /// </summary>
        private string GetDisplayName(string pipename)
        {
            int index = pipename.IndexOf("SDV_");
            string rest = pipename.Remove(0, index + 4);
            index = rest.IndexOf("_");
            string fileName = rest.Substring(index + 1);
            int instanceNumber = int.Parse(rest.Remove(index));
            if (instanceNumber == 0)
            {
                return fileName;
            }
            return String.Format("{0} ( {1} )", fileName, instanceNumber);
        }

        private void btnCompare_Click(object sender, EventArgs e)
        {
            // With nothing selected the dialog stays open after a notice, so an OK result always
            // comes with a selection.
            if (lstViewerInstances.SelectedItem == null)
            {
                LtMessageBox.Show("SelectBrileRoViewerInstance_LT");
                return;
            }
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btmCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}
