/*
 * A Windows Forms dialog that collects a file name, directory, export format and export option,
 * has the supplied model write the export file, and for the Application destination opens that
 * file in a chosen program. The constructor stores the destination type, model and base name,
 * InitializeComponent builds the controls, and Init then fits them to the destination and model
 * type. The radio buttons update _ExportOption and rebuild the format list. The Export button
 * checks the selections, builds the path with an extension taken from the format, calls
 * _Model.ExportFile, may launch a program, and then closes the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net4
{
    public class GridExport : Form
    {
        public enum ExportDestinationTypes
        {
            File,
            Application
        };

        /// <summary>
        /// Member names must match the format list strings exactly, because btnExport_Click turns
        /// the selected item text into a value with Enum.Parse.
        /// </summary>
        public enum ExportFormats
        {
            Text,
            CSV,
            Excel,
            REG
        };

        /// <summary>
        /// Member names match the application list strings, which are both parsed into this enum
        /// and passed to Process.Start as the program to run.
        /// </summary>
        public enum ExportApps
        {
            Notepad,
            Wordpad,
            Textpad,
            Excel
        };

        /// <summary>
        /// Member names equal the radio buttons' Name values, so radioButton_CheckedChanged can
        /// parse the checked button's Name straight into this enum.
        /// </summary>
        public enum ExportOptions
        {
            Option1,
            Option2
        };

        /// <summary>
        /// Fixed at construction; it decides which groups are shown and whether a program is
        /// launched after export.
        /// </summary>
        ExportDestinationTypes _ExportType;
        /// <summary>
        /// May be trimmed by Init when it ends with a drive root.
        /// </summary>
        string _FileName;
        ExpModelBase _Model;
        /// <summary>
        /// Starts as Option1 in Init and is changed only by radioButton_CheckedChanged.
        /// </summary>
        ExportOptions _ExportOption;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblFilename;
        private System.Windows.Forms.TextBox txtFilename;
        private System.Windows.Forms.Label lblDir;
        private System.Windows.Forms.Button btnDirPick;
        private System.Windows.Forms.TextBox txtDir;
        private System.Windows.Forms.GroupBox grpFormat;
        private System.Windows.Forms.ListBox listFormat;
        private System.Windows.Forms.GroupBox ToAppGroupBox;
        private System.Windows.Forms.ListBox listApplication;
        private System.Windows.Forms.Button btnExport;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.GroupBox grpGroupOption;
        private System.Windows.Forms.RadioButton Option2;
        private System.Windows.Forms.RadioButton Option1;

        public GridExport(ExportDestinationTypes exportType, ExpModelBase model, string filename)
        {
            _ExportType = exportType;
            _Model = model;
            _FileName = filename;
            // Must run before Init, which reads and changes the controls and appends to the
            // "Export to " caption set here.
            InitializeComponent();
            Init();
        }

        /// <summary>
        /// Export types are different based on what is selected
        /// For App, only options are the App type and format
        /// For file, base option is the file name, format and to be saved location
        /// </summary>
        private void Init()
        {
            if (_ExportType == ExportDestinationTypes.File)
            {
                Text = Text + "file";
                this.ToAppGroupBox.Visible = false;
                // Stays disabled until txtDir gets text, either typed (txtDir_TextChanged) or
                // picked (btnDirPick_Click).
                this.btnExport.Enabled = false;
            }
            else
            {
                // Setting txtDir.Text below raises txtDir_TextChanged, which enables Export
                // because the temp path is not empty.
                Text = Text + "application";
                // Setting the Dir location to temporary location
                this.txtDir.Text = Path.GetTempPath();
                // Disabling the location pick directory since we are not going to
                // be saving the file to disk
                this.btnDirPick.Visible = false;

                // The App is for viewing the export colloumns
                // Hardcoding the apps for each format (notepad for TXT/CSV, Excel for .xls)
                this.listApplication.Items.Add("Notepad");
                this.listApplication.Items.Add("Wordpad");
                this.listApplication.Items.Add("Textpad");
                this.listApplication.Items.Add("Excel");
                // Preselecting the first entry makes sure an application is already chosen when
                // Export is pressed.
                this.listApplication.SelectedIndex = 0;
            }

            // Set the export option as directory listing by default
            _ExportOption = ExportOptions.Option1;

            // Trim the file name if the directory list has "C:" option which ibecomes C:_List
            if (_FileName.EndsWith(@":\"))
            {
                // Example: "C:\" gives IndexOf = 1, Remove(1) leaves "C", and the box shows
                // "C_List".
                _FileName = _FileName.Remove(_FileName.IndexOf(@":\"));
                this.txtFilename.Text = _FileName + "_List";
            }
            else
            {
                this.txtFilename.Text = _FileName;
            }

            // Hard code the list box of export formats
            this.listFormat.Items.Add("Text");
            this.listFormat.Items.Add("CSV");
            this.listFormat.Items.Add("Excel");
            this.listFormat.SelectedIndex = 0;

            // If the model type is Registry, export to Registry format (.reg)
            if (_Model is RegExpModel)
            {
                this.Option1.Text = "Only Values";
                this.Option2.Text = "Include Subkeys";
                // REG is added after SelectedIndex is set, so Text stays the default format for
                // registry models.
                this.listFormat.Items.Add("REG");
            }
            else
            {
                this.Option1.Text = "Directory Listing";
                this.Option2.Text = "Subdiarectory Listing";
                this.Option2.Visible = true;
            }
        }

        /// <summary>
        /// Callback for the browse button
        /// </summary>
        private void btnDirPick_Click(object sender, EventArgs e)
        {
            string dir;

            // A null or empty result leaves the directory text and the Export button as they were.
            dir = SdFolderBrowserDialog.ShowDialog();

            if (!String.IsNullOrEmpty(dir))
            {
                this.txtDir.Text = dir;
                this.btnExport.Enabled = true;
            }
        }
        
        /// <summary>
        /// Callback for the export option radio buttons
        /// </summary>
        private void radioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (sender is RadioButton)
            {
                RadioButton b = sender as RadioButton;
                // Switching buttons raises CheckedChanged on both of them; only the newly checked
                // one updates the option.
                if (b.Checked)
                {
                    _ExportOption = (ExportOptions)Enum.Parse(typeof(ExportOptions), b.Name);
                    // Rebuilding the list resets the selected format to its first entry.
                    UpdateFormatList();
                }
                // If the type of the model is directory, then do not allow
                // export to any application, but yo saving the file to the folder
                if (_ExportType == ExportDestinationTypes.Application)
                {
                    // Hiding the groups does not clear their selections; the format list still
                    // holds the CSV entry that UpdateFormatList adds for this model.
                    if (_Model is DirFileExpModel)
                    {
                        if (Option2.Checked == true)
                        {
                            this.grpFormat.Visible = false;
                            this.ToAppGroupBox.Visible = false;
                        }
                        else
                        {
                            this.grpFormat.Visible = true;
                            this.ToAppGroupBox.Visible = true;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Update the export formats list to display the export formats by export options
        /// </summary>
        private void UpdateFormatList()
        {
            // Clear drops the selection (SelectedIndex becomes -1), so each branch below reselects
            // index 0 when it adds items.
            this.listFormat.Items.Clear();

            if (_ExportOption == ExportOptions.Option1)
            {
                this.listFormat.Items.Add("Text");
                this.listFormat.Items.Add("CSV");
                this.listFormat.Items.Add("Excel");
                if (_Model is RegExpModel)
                {
                    this.listFormat.Items.Add("REG");
                }
                this.listFormat.SelectedIndex = 0;
            }
            else if (_ExportOption == ExportOptions.Option2)
            {
                // For Option2 with a model of neither type the list stays empty, so
                // btnExport_Click stops with the "select a format" message.
                if (_Model is DirFileExpModel)
                {
                    this.listFormat.Items.Add("CSV");
                    this.listFormat.SelectedIndex = 0;
                }
                else if (_Model is RegExpModel)
                {
                    this.listFormat.Items.Add("REG");
                    this.listFormat.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// This makes sure the format and the app selected for export matches
        /// If the formats are not matching, then the select app opens an irrelevant file
        /// </summary>
        private bool CheckFormatApplicationMatch(ExportFormats Format, ExportApps Application)
        {
            // Text and REG open in any program except Excel, CSV opens in all of them, and Excel
            // format opens only in Excel.
            switch (Format)
            {
                case ExportFormats.Text:
                case ExportFormats.REG:
                    if (Application == ExportApps.Excel)
                        return false;
                    else
                        return true;
                case ExportFormats.CSV:
                    return true;
                case ExportFormats.Excel:
                    if (Application == ExportApps.Excel)
                        return true;
                    else
                        return false;
            }
            // Reached only for a value outside the four defined formats.
            return false;
        }

        /// <summary>
        /// Callback for the Export button
        /// </summary>
        private void btnExport_Click(object sender, EventArgs e)
        {
            ExportFormats Format;
            string DestFile;

            // Check for formate and export app during export to applications
            if (listFormat.SelectedIndex == -1)
            {
                SdMessageBox.Show("Please select atleast one format for export");
                return;
            }
            if ((_ExportType == ExportDestinationTypes.Application) && 
                (listApplication.SelectedIndex == -1))
            {
                SdMessageBox.Show("Please select atleast one application for export");
                return;
            }

            // Check if format/app match when grid export is to application
            Format = (ExportFormats)Enum.Parse(typeof(ExportFormats), (string)listFormat.Items[listFormat.SelectedIndex]);
            if (_ExportType == ExportDestinationTypes.Application)
            {
                ExportApps App;
                App = (ExportApps)Enum.Parse(typeof(ExportApps), (string)listApplication.Items[listApplication.SelectedIndex]);
                if (_ExportType == ExportDestinationTypes.Application)
                {
                    if (CheckFormatApplicationMatch(Format, App) == false)
                    {
                        SdMessageBox.Show("Selected format cannot be opened with the selected application");
                        return;
                    }
                }
            }

            // Build the destination file path
            // If dirname does not end with a backslash, add it
            DestFile = null;
            // Example: directory "C:\Temp", name "C_List" and format CSV give
            // "C:\Temp\C_List.csv".
            if (this.txtDir.Text.EndsWith(@"\"))
            {
                DestFile = this.txtDir.Text + this.txtFilename.Text;
            }
            else
            {
                DestFile = this.txtDir.Text + @"\" + this.txtFilename.Text;
            }
            // Add the extension to the file name based on the format
            switch (Format)
            {
                case ExportFormats.Text:
                    DestFile += ".txt";
                    break;
                case ExportFormats.CSV:
                    DestFile += ".csv";
                    break;
                case ExportFormats.Excel:
                    DestFile += ".xls";
                    break;
                case ExportFormats.REG:
                    DestFile += ".reg";
                    break;
            }

            // The file is written before any program is launched. If ExportFile throws, the
            // exception leaves this handler and the form stays open.
            _Model.ExportFile(Format, _ExportOption, DestFile);
            if (_ExportType == ExportDestinationTypes.Application)
            {
                string application;
                string file;

                try
                {
                    application = (string)listApplication.Items[listApplication.SelectedIndex];
                    // In case the path contains space, the string needs to be quoted
                    file = "\"" + DestFile + "\"";
                    // The list text, such as "Notepad", is used as the program name. When it
                    // cannot be started, the Win32Exception is reported and the form still closes.
                    Process.Start(application, file);
                }
                catch (Win32Exception)
                {
                    SdMessageBox.Show("Application " + (string)listApplication.Items[listApplication.SelectedIndex] + " Not found.");
                }
            }
            // Closes after every completed export, whether or not the program launch succeeded.
            this.Close();
        }

        /// <summary>
        /// There needs to be some way to Cancel and go back
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void txtDir_TextChanged(object sender, EventArgs e)
        {
            // Keeps the Export button in step with whether a directory is entered; clearing the
            // box disables it again.
            if (this.txtDir.Text.Length > 0)
            {
                this.btnExport.Enabled = true;
            }
            else
            {
                this.btnExport.Enabled = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout and wires the Browse, Export and Cancel clicks, the directory
        /// TextChanged and both radio buttons' CheckedChanged. Option1 is checked before its
        /// handler is attached, so no event fires during construction, which is why Init sets
        /// _ExportOption to Option1 itself.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblFilename = new System.Windows.Forms.Label();
            this.txtFilename = new System.Windows.Forms.TextBox();
            this.lblDir = new System.Windows.Forms.Label();
            this.btnDirPick = new System.Windows.Forms.Button();
            this.txtDir = new System.Windows.Forms.TextBox();
            this.grpFormat = new System.Windows.Forms.GroupBox();
            this.listFormat = new System.Windows.Forms.ListBox();
            this.ToAppGroupBox = new System.Windows.Forms.GroupBox();
            this.listApplication = new System.Windows.Forms.ListBox();
            this.btnExport = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.grpGroupOption = new System.Windows.Forms.GroupBox();
            this.Option2 = new System.Windows.Forms.RadioButton();
            this.Option1 = new System.Windows.Forms.RadioButton();
            this.grpFormat.SuspendLayout();
            this.ToAppGroupBox.SuspendLayout();
            this.grpGroupOption.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblFilename
            // 
            this.lblFilename.AutoSize = true;
            this.lblFilename.Location = new System.Drawing.Point(33, 15);
            this.lblFilename.Name = "lblFilename";
            this.lblFilename.Size = new System.Drawing.Size(49, 13);
            this.lblFilename.TabIndex = 0;
            this.lblFilename.Text = "Filename";
            // 
            // txtFilename
            // 
            this.txtFilename.Location = new System.Drawing.Point(88, 12);
            this.txtFilename.Name = "txtFilename";
            this.txtFilename.Size = new System.Drawing.Size(395, 20);
            this.txtFilename.TabIndex = 1;
            // 
            // lblDir
            // 
            this.lblDir.AutoSize = true;
            this.lblDir.Location = new System.Drawing.Point(33, 51);
            this.lblDir.Name = "lblDir";
            this.lblDir.Size = new System.Drawing.Size(49, 13);
            this.lblDir.TabIndex = 2;
            this.lblDir.Text = "Directory";
            // 
            // btnDirPick
            // 
            this.btnDirPick.Location = new System.Drawing.Point(431, 44);
            this.btnDirPick.Name = "btnDirPick";
            this.btnDirPick.Size = new System.Drawing.Size(52, 20);
            this.btnDirPick.TabIndex = 3;
            this.btnDirPick.Text = "Browse";
            this.btnDirPick.UseVisualStyleBackColor = true;
            this.btnDirPick.Click += new System.EventHandler(this.btnDirPick_Click);
            // 
            // txtDir
            // 
            this.txtDir.Location = new System.Drawing.Point(88, 44);
            this.txtDir.Name = "txtDir";
            this.txtDir.Size = new System.Drawing.Size(336, 20);
            this.txtDir.TabIndex = 4;
            this.txtDir.TextChanged += new System.EventHandler(this.txtDir_TextChanged);
            // 
            // grpFormat
            // 
            this.grpFormat.Controls.Add(this.listFormat);
            this.grpFormat.Location = new System.Drawing.Point(197, 95);
            this.grpFormat.Name = "grpFormat";
            this.grpFormat.Size = new System.Drawing.Size(121, 114);
            this.grpFormat.TabIndex = 5;
            this.grpFormat.TabStop = false;
            this.grpFormat.Text = "Export Format";
            // 
            // listFormat
            // 
            this.listFormat.FormattingEnabled = true;
            this.listFormat.Location = new System.Drawing.Point(7, 20);
            this.listFormat.Name = "listFormat";
            this.listFormat.Size = new System.Drawing.Size(100, 82);
            this.listFormat.TabIndex = 0;
            // 
            // ToAppGroupBox
            // 
            this.ToAppGroupBox.Controls.Add(this.listApplication);
            this.ToAppGroupBox.Location = new System.Drawing.Point(367, 95);
            this.ToAppGroupBox.Name = "ToAppGroupBox";
            this.ToAppGroupBox.Size = new System.Drawing.Size(116, 114);
            this.ToAppGroupBox.TabIndex = 6;
            this.ToAppGroupBox.TabStop = false;
            this.ToAppGroupBox.Text = "To Application";
            // 
            // listApplication
            // 
            this.listApplication.FormattingEnabled = true;
            this.listApplication.Location = new System.Drawing.Point(10, 20);
            this.listApplication.Name = "listApplication";
            this.listApplication.Size = new System.Drawing.Size(100, 82);
            this.listApplication.TabIndex = 1;
            // 
            // btnExport
            // 
            this.btnExport.Location = new System.Drawing.Point(120, 227);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(75, 23);
            this.btnExport.TabIndex = 7;
            this.btnExport.Text = "Export";
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(270, 227);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 8;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // grpGroupOption
            // 
            this.grpGroupOption.Controls.Add(this.Option2);
            this.grpGroupOption.Controls.Add(this.Option1);
            this.grpGroupOption.Location = new System.Drawing.Point(36, 106);
            this.grpGroupOption.Name = "grpGroupOption";
            this.grpGroupOption.Size = new System.Drawing.Size(143, 73);
            this.grpGroupOption.TabIndex = 9;
            this.grpGroupOption.TabStop = false;
            this.grpGroupOption.Text = "Export Option";
            // 
            // Option2
            // 
            this.Option2.AutoSize = true;
            this.Option2.Location = new System.Drawing.Point(6, 42);
            this.Option2.Name = "Option2";
            this.Option2.Size = new System.Drawing.Size(46, 17);
            this.Option2.TabIndex = 1;
            this.Option2.Text = "Files";
            this.Option2.UseVisualStyleBackColor = true;
            this.Option2.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // Option1
            // 
            this.Option1.AutoSize = true;
            this.Option1.Checked = true;
            this.Option1.Location = new System.Drawing.Point(6, 19);
            this.Option1.Name = "Option1";
            this.Option1.Size = new System.Drawing.Size(100, 17);
            this.Option1.TabIndex = 0;
            this.Option1.TabStop = true;
            this.Option1.Text = "Directory Listing";
            this.Option1.UseVisualStyleBackColor = true;
            this.Option1.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // GridExport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(511, 273);
            this.Controls.Add(this.grpGroupOption);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnExport);
            this.Controls.Add(this.ToAppGroupBox);
            this.Controls.Add(this.grpFormat);
            this.Controls.Add(this.txtDir);
            this.Controls.Add(this.btnDirPick);
            this.Controls.Add(this.lblDir);
            this.Controls.Add(this.txtFilename);
            this.Controls.Add(this.lblFilename);
            this.Name = "GridExport";
            this.Text = "Export to ";
            this.grpFormat.ResumeLayout(false);
            this.ToAppGroupBox.ResumeLayout(false);
            this.grpGroupOption.ResumeLayout(false);
            this.grpGroupOption.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
