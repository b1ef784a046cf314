namespace Alvovio.Diag.Ui.Net4
{
    partial class TextEditorExport
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.txtFilename = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.btnDirPick = new System.Windows.Forms.Button();
            this.txtDir = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnFormat5 = new System.Windows.Forms.RadioButton();
            this.btnFormat4 = new System.Windows.Forms.RadioButton();
            this.btnFormat3 = new System.Windows.Forms.RadioButton();
            this.btnFormat2 = new System.Windows.Forms.RadioButton();
            this.btnFormat1 = new System.Windows.Forms.RadioButton();
            this.ToAppGroupBox = new System.Windows.Forms.GroupBox();
            this.btnApp4 = new System.Windows.Forms.RadioButton();
            this.btnApp3 = new System.Windows.Forms.RadioButton();
            this.btnApp2 = new System.Windows.Forms.RadioButton();
            this.btnApp1 = new System.Windows.Forms.RadioButton();
            this.btnExport = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.ToAppGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(49, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Filename";
            // 
            // txtFilename
            // 
            this.txtFilename.Location = new System.Drawing.Point(67, 12);
            this.txtFilename.Name = "txtFilename";
            this.txtFilename.Size = new System.Drawing.Size(357, 20);
            this.txtFilename.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 51);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(49, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Directory";
            // 
            // btnDirPick
            // 
            this.btnDirPick.Location = new System.Drawing.Point(373, 44);
            this.btnDirPick.Name = "btnDirPick";
            this.btnDirPick.Size = new System.Drawing.Size(52, 20);
            this.btnDirPick.TabIndex = 3;
            this.btnDirPick.Text = "Browse";
            this.btnDirPick.UseVisualStyleBackColor = true;
            this.btnDirPick.Click += new System.EventHandler(this.btnDirPick_Click);
            // 
            // txtDir
            // 
            this.txtDir.Location = new System.Drawing.Point(67, 44);
            this.txtDir.Name = "txtDir";
            this.txtDir.Size = new System.Drawing.Size(300, 20);
            this.txtDir.TabIndex = 4;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnFormat5);
            this.groupBox1.Controls.Add(this.btnFormat4);
            this.groupBox1.Controls.Add(this.btnFormat3);
            this.groupBox1.Controls.Add(this.btnFormat2);
            this.groupBox1.Controls.Add(this.btnFormat1);
            this.groupBox1.Location = new System.Drawing.Point(45, 86);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(121, 135);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Export Format";
            // 
            // btnFormat5
            // 
            this.btnFormat5.AutoSize = true;
            this.btnFormat5.Location = new System.Drawing.Point(7, 116);
            this.btnFormat5.Name = "btnFormat5";
            this.btnFormat5.Size = new System.Drawing.Size(99, 17);
            this.btnFormat5.TabIndex = 4;
            this.btnFormat5.TabStop = true;
            this.btnFormat5.Text = "XML from editor";
            this.btnFormat5.UseVisualStyleBackColor = true;
            // 
            // btnFormat4
            // 
            this.btnFormat4.AutoSize = true;
            this.btnFormat4.Location = new System.Drawing.Point(7, 92);
            this.btnFormat4.Name = "btnFormat4";
            this.btnFormat4.Size = new System.Drawing.Size(107, 17);
            this.btnFormat4.TabIndex = 3;
            this.btnFormat4.TabStop = true;
            this.btnFormat4.Text = "HTML from editor";
            this.btnFormat4.UseVisualStyleBackColor = true;
            // 
            // btnFormat3
            // 
            this.btnFormat3.AutoSize = true;
            this.btnFormat3.Location = new System.Drawing.Point(7, 68);
            this.btnFormat3.Name = "btnFormat3";
            this.btnFormat3.Size = new System.Drawing.Size(98, 17);
            this.btnFormat3.TabIndex = 2;
            this.btnFormat3.TabStop = true;
            this.btnFormat3.Text = "RTF from editor";
            this.btnFormat3.UseVisualStyleBackColor = true;
            // 
            // btnFormat2
            // 
            this.btnFormat2.AutoSize = true;
            this.btnFormat2.Location = new System.Drawing.Point(7, 44);
            this.btnFormat2.Name = "btnFormat2";
            this.btnFormat2.Size = new System.Drawing.Size(102, 17);
            this.btnFormat2.TabIndex = 1;
            this.btnFormat2.TabStop = true;
            this.btnFormat2.Text = "Text From Editor";
            this.btnFormat2.UseVisualStyleBackColor = true;
            // 
            // btnFormat1
            // 
            this.btnFormat1.AutoSize = true;
            this.btnFormat1.Location = new System.Drawing.Point(7, 20);
            this.btnFormat1.Name = "btnFormat1";
            this.btnFormat1.Size = new System.Drawing.Size(86, 17);
            this.btnFormat1.TabIndex = 0;
            this.btnFormat1.TabStop = true;
            this.btnFormat1.Text = "Original Data";
            this.btnFormat1.UseVisualStyleBackColor = true;
            // 
            // ToAppGroupBox
            // 
            this.ToAppGroupBox.Controls.Add(this.btnApp4);
            this.ToAppGroupBox.Controls.Add(this.btnApp3);
            this.ToAppGroupBox.Controls.Add(this.btnApp2);
            this.ToAppGroupBox.Controls.Add(this.btnApp1);
            this.ToAppGroupBox.Location = new System.Drawing.Point(215, 86);
            this.ToAppGroupBox.Name = "ToAppGroupBox";
            this.ToAppGroupBox.Size = new System.Drawing.Size(116, 135);
            this.ToAppGroupBox.TabIndex = 6;
            this.ToAppGroupBox.TabStop = false;
            this.ToAppGroupBox.Text = "To Application";
            // 
            // btnApp4
            // 
            this.btnApp4.AutoSize = true;
            this.btnApp4.Location = new System.Drawing.Point(13, 91);
            this.btnApp4.Name = "btnApp4";
            this.btnApp4.Size = new System.Drawing.Size(64, 17);
            this.btnApp4.TabIndex = 8;
            this.btnApp4.TabStop = true;
            this.btnApp4.Text = "Textpad";
            this.btnApp4.UseVisualStyleBackColor = true;
            // 
            // btnApp3
            // 
            this.btnApp3.AutoSize = true;
            this.btnApp3.Location = new System.Drawing.Point(13, 67);
            this.btnApp3.Name = "btnApp3";
            this.btnApp3.Size = new System.Drawing.Size(51, 17);
            this.btnApp3.TabIndex = 7;
            this.btnApp3.TabStop = true;
            this.btnApp3.Text = "Word";
            this.btnApp3.UseVisualStyleBackColor = true;
            // 
            // btnApp2
            // 
            this.btnApp2.AutoSize = true;
            this.btnApp2.Location = new System.Drawing.Point(13, 43);
            this.btnApp2.Name = "btnApp2";
            this.btnApp2.Size = new System.Drawing.Size(69, 17);
            this.btnApp2.TabIndex = 6;
            this.btnApp2.TabStop = true;
            this.btnApp2.Text = "Wordpad";
            this.btnApp2.UseVisualStyleBackColor = true;
            // 
            // btnApp1
            // 
            this.btnApp1.AutoSize = true;
            this.btnApp1.Location = new System.Drawing.Point(13, 19);
            this.btnApp1.Name = "btnApp1";
            this.btnApp1.Size = new System.Drawing.Size(66, 17);
            this.btnApp1.TabIndex = 5;
            this.btnApp1.TabStop = true;
            this.btnApp1.Text = "Notepad";
            this.btnApp1.UseVisualStyleBackColor = true;
            // 
            // btnExport
            // 
            this.btnExport.Location = new System.Drawing.Point(78, 233);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(75, 23);
            this.btnExport.TabIndex = 7;
            this.btnExport.Text = "Export";
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(228, 233);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 8;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // TextEditorExport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(456, 273);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnExport);
            this.Controls.Add(this.ToAppGroupBox);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.txtDir);
            this.Controls.Add(this.btnDirPick);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtFilename);
            this.Controls.Add(this.label1);
            this.Name = "TextEditorExport";
            this.Text = "Export to ";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ToAppGroupBox.ResumeLayout(false);
            this.ToAppGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtFilename;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnDirPick;
        private System.Windows.Forms.TextBox txtDir;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox ToAppGroupBox;
        private System.Windows.Forms.Button btnExport;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.RadioButton btnFormat5;
        private System.Windows.Forms.RadioButton btnFormat4;
        private System.Windows.Forms.RadioButton btnFormat3;
        private System.Windows.Forms.RadioButton btnFormat2;
        private System.Windows.Forms.RadioButton btnFormat1;
        private System.Windows.Forms.RadioButton btnApp4;
        private System.Windows.Forms.RadioButton btnApp3;
        private System.Windows.Forms.RadioButton btnApp2;
        private System.Windows.Forms.RadioButton btnApp1;
    }
}
