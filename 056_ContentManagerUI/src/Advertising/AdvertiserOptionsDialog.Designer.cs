namespace ContentManager.UI.Advertising
{
    using ContentManager.UI.Forms;
    partial class AdvertiserOptionsDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdvertiserOptionsDialog));
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.chkUseCustomXsltFile = new System.Windows.Forms.CheckBox();
            this.lblCustomXsltFile = new System.Windows.Forms.Label();
            this.txtCustomXsltFile = new System.Windows.Forms.TextBox();
            this.btnSearchXsltFile = new System.Windows.Forms.Button();
            this.lblPreferredCalendar = new System.Windows.Forms.Label();
            this.btnCalendarMonth = new System.Windows.Forms.RadioButton();
            this.btnStandardBroadcastMonth = new System.Windows.Forms.RadioButton();
            this.lblFolderForReports = new System.Windows.Forms.Label();
            this.txtFolderForReports = new System.Windows.Forms.TextBox();
            this.btnSearchReportsFolder = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.txtFolderForExports = new System.Windows.Forms.TextBox();
            this.btnSearchFolderForExports = new System.Windows.Forms.Button();
            this.lblAllowableVariance = new System.Windows.Forms.Label();
            this.txtAllowableVariance = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.Location = new System.Drawing.Point(313, 199);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 0;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(394, 199);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // chkUseCustomXsltFile
            // 
            this.chkUseCustomXsltFile.AutoSize = true;
            this.chkUseCustomXsltFile.Location = new System.Drawing.Point(13, 13);
            this.chkUseCustomXsltFile.Name = "chkUseCustomXsltFile";
            this.chkUseCustomXsltFile.Size = new System.Drawing.Size(184, 17);
            this.chkUseCustomXsltFile.TabIndex = 2;
            this.chkUseCustomXsltFile.Text = "Use a custom XSL transform file";
            this.chkUseCustomXsltFile.UseVisualStyleBackColor = true;
            this.chkUseCustomXsltFile.CheckedChanged += new System.EventHandler(this.chkUseCustomXsltFile_CheckedChanged);
            // 
            // lblCustomXsltFile
            // 
            this.lblCustomXsltFile.AutoSize = true;
            this.lblCustomXsltFile.Location = new System.Drawing.Point(35, 38);
            this.lblCustomXsltFile.Name = "lblCustomXsltFile";
            this.lblCustomXsltFile.Size = new System.Drawing.Size(94, 13);
            this.lblCustomXsltFile.TabIndex = 3;
            this.lblCustomXsltFile.Text = "Custom XSLT file:";
            // 
            // txtCustomXsltFile
            // 
            this.txtCustomXsltFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtCustomXsltFile.Location = new System.Drawing.Point(152, 35);
            this.txtCustomXsltFile.Name = "txtCustomXsltFile";
            this.txtCustomXsltFile.Size = new System.Drawing.Size(282, 20);
            this.txtCustomXsltFile.TabIndex = 4;
            // 
            // btnSearchXsltFile
            // 
            this.btnSearchXsltFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSearchXsltFile.Location = new System.Drawing.Point(441, 33);
            this.btnSearchXsltFile.Name = "btnSearchXsltFile";
            this.btnSearchXsltFile.Size = new System.Drawing.Size(28, 23);
            this.btnSearchXsltFile.TabIndex = 5;
            this.btnSearchXsltFile.Text = "...";
            this.btnSearchXsltFile.UseVisualStyleBackColor = true;
            this.btnSearchXsltFile.Click += new System.EventHandler(this.btnSearchXsltFile_Click);
            // 
            // lblPreferredCalendar
            // 
            this.lblPreferredCalendar.AutoSize = true;
            this.lblPreferredCalendar.Location = new System.Drawing.Point(10, 72);
            this.lblPreferredCalendar.Name = "lblPreferredCalendar";
            this.lblPreferredCalendar.Size = new System.Drawing.Size(101, 13);
            this.lblPreferredCalendar.TabIndex = 6;
            this.lblPreferredCalendar.Text = "Preferred calendar: ";
            // 
            // btnCalendarMonth
            // 
            this.btnCalendarMonth.AutoSize = true;
            this.btnCalendarMonth.Location = new System.Drawing.Point(152, 70);
            this.btnCalendarMonth.Name = "btnCalendarMonth";
            this.btnCalendarMonth.Size = new System.Drawing.Size(100, 17);
            this.btnCalendarMonth.TabIndex = 7;
            this.btnCalendarMonth.TabStop = true;
            this.btnCalendarMonth.Text = "Calendar month";
            this.btnCalendarMonth.UseVisualStyleBackColor = true;
            // 
            // btnStandardBroadcastMonth
            // 
            this.btnStandardBroadcastMonth.AutoSize = true;
            this.btnStandardBroadcastMonth.Location = new System.Drawing.Point(273, 70);
            this.btnStandardBroadcastMonth.Name = "btnStandardBroadcastMonth";
            this.btnStandardBroadcastMonth.Size = new System.Drawing.Size(152, 17);
            this.btnStandardBroadcastMonth.TabIndex = 8;
            this.btnStandardBroadcastMonth.TabStop = true;
            this.btnStandardBroadcastMonth.Text = "Standard broadcast month";
            this.btnStandardBroadcastMonth.UseVisualStyleBackColor = true;
            // 
            // lblFolderForReports
            // 
            this.lblFolderForReports.AutoSize = true;
            this.lblFolderForReports.Location = new System.Drawing.Point(10, 104);
            this.lblFolderForReports.Name = "lblFolderForReports";
            this.lblFolderForReports.Size = new System.Drawing.Size(94, 13);
            this.lblFolderForReports.TabIndex = 9;
            this.lblFolderForReports.Text = "Folder for reports:";
            // 
            // txtFolderForReports
            // 
            this.txtFolderForReports.Location = new System.Drawing.Point(152, 101);
            this.txtFolderForReports.Name = "txtFolderForReports";
            this.txtFolderForReports.Size = new System.Drawing.Size(282, 20);
            this.txtFolderForReports.TabIndex = 10;
            // 
            // btnSearchReportsFolder
            // 
            this.btnSearchReportsFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSearchReportsFolder.Location = new System.Drawing.Point(441, 99);
            this.btnSearchReportsFolder.Name = "btnSearchReportsFolder";
            this.btnSearchReportsFolder.Size = new System.Drawing.Size(28, 23);
            this.btnSearchReportsFolder.TabIndex = 11;
            this.btnSearchReportsFolder.Text = "...";
            this.btnSearchReportsFolder.UseVisualStyleBackColor = true;
            this.btnSearchReportsFolder.Click += new System.EventHandler(this.btnSearchReportsFolder_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 136);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(92, 13);
            this.label1.TabIndex = 12;
            this.label1.Text = "Folder for exports:";
            // 
            // txtFolderForExports
            // 
            this.txtFolderForExports.Location = new System.Drawing.Point(152, 133);
            this.txtFolderForExports.Name = "txtFolderForExports";
            this.txtFolderForExports.Size = new System.Drawing.Size(282, 20);
            this.txtFolderForExports.TabIndex = 13;
            // 
            // btnSearchFolderForExports
            // 
            this.btnSearchFolderForExports.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSearchFolderForExports.Location = new System.Drawing.Point(441, 131);
            this.btnSearchFolderForExports.Name = "btnSearchFolderForExports";
            this.btnSearchFolderForExports.Size = new System.Drawing.Size(28, 23);
            this.btnSearchFolderForExports.TabIndex = 14;
            this.btnSearchFolderForExports.Text = "...";
            this.btnSearchFolderForExports.UseVisualStyleBackColor = true;
            this.btnSearchFolderForExports.Click += new System.EventHandler(this.btnSearchFolderForExports_Click);
            // 
            // lblAllowableVariance
            // 
            this.lblAllowableVariance.AutoSize = true;
            this.lblAllowableVariance.Location = new System.Drawing.Point(10, 170);
            this.lblAllowableVariance.Name = "lblAllowableVariance";
            this.lblAllowableVariance.Size = new System.Drawing.Size(126, 13);
            this.lblAllowableVariance.TabIndex = 15;
            this.lblAllowableVariance.Text = "Allowable variance ( ±%):";
            // 
            // txtAllowableVariance
            // 
            this.txtAllowableVariance.Location = new System.Drawing.Point(152, 167);
            this.txtAllowableVariance.Name = "txtAllowableVariance";
            this.txtAllowableVariance.Size = new System.Drawing.Size(81, 20);
            this.txtAllowableVariance.TabIndex = 16;
            this.txtAllowableVariance.TextChanged += new System.EventHandler(this.txtAllowableVariance_TextChanged);
            // 
            // AdvertiserOptionsDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(482, 234);
            this.Controls.Add(this.txtAllowableVariance);
            this.Controls.Add(this.lblAllowableVariance);
            this.Controls.Add(this.btnSearchFolderForExports);
            this.Controls.Add(this.txtFolderForExports);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnSearchReportsFolder);
            this.Controls.Add(this.txtFolderForReports);
            this.Controls.Add(this.lblFolderForReports);
            this.Controls.Add(this.btnStandardBroadcastMonth);
            this.Controls.Add(this.btnCalendarMonth);
            this.Controls.Add(this.lblPreferredCalendar);
            this.Controls.Add(this.btnSearchXsltFile);
            this.Controls.Add(this.txtCustomXsltFile);
            this.Controls.Add(this.lblCustomXsltFile);
            this.Controls.Add(this.chkUseCustomXsltFile);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Icon = global::ContentManager.UI.Properties.Resources.ContentManagerClient;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AdvertiserOptionsDialog";
            this.ShowInTaskbar = false;
            this.Text = "Advertising Options";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.CheckBox chkUseCustomXsltFile;
        private System.Windows.Forms.Label lblCustomXsltFile;
        private System.Windows.Forms.TextBox txtCustomXsltFile;
        private System.Windows.Forms.Button btnSearchXsltFile;
        private System.Windows.Forms.Label lblPreferredCalendar;
        private System.Windows.Forms.RadioButton btnCalendarMonth;
        private System.Windows.Forms.RadioButton btnStandardBroadcastMonth;
        private System.Windows.Forms.Label lblFolderForReports;
        private System.Windows.Forms.TextBox txtFolderForReports;
        private System.Windows.Forms.Button btnSearchReportsFolder;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtFolderForExports;
        private System.Windows.Forms.Button btnSearchFolderForExports;
        private System.Windows.Forms.Label lblAllowableVariance;
        private System.Windows.Forms.TextBox txtAllowableVariance;

        #endregion
    }
}
