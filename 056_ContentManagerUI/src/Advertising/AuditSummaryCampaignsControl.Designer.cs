namespace ContentManager.UI.Advertising
{
    partial class AuditSummaryCampaignsControl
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnReset = new System.Windows.Forms.Button();
            this.btnSelectAll = new System.Windows.Forms.Button();
            this.listboxCampaigns = new System.Windows.Forms.CheckedListBox();
            this.SuspendLayout();
            // 
            // btnReset
            // 
            this.btnReset.Location = new System.Drawing.Point(156, 150);
            this.btnReset.Name = "btnReset";
            this.btnReset.Size = new System.Drawing.Size(135, 23);
            this.btnReset.TabIndex = 7;
            this.btnReset.Text = "Reset Selections";
            this.btnReset.UseVisualStyleBackColor = true;
            this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
            // 
            // btnSelectAll
            // 
            this.btnSelectAll.Location = new System.Drawing.Point(15, 150);
            this.btnSelectAll.Name = "btnSelectAll";
            this.btnSelectAll.Size = new System.Drawing.Size(135, 23);
            this.btnSelectAll.TabIndex = 6;
            this.btnSelectAll.Text = "Select All Campaigns";
            this.btnSelectAll.UseVisualStyleBackColor = true;
            this.btnSelectAll.Click += new System.EventHandler(this.btnSelectAll_Click);
            // 
            // listboxCampaigns
            // 
            this.listboxCampaigns.CheckOnClick = true;
            this.listboxCampaigns.FormattingEnabled = true;
            this.listboxCampaigns.Location = new System.Drawing.Point(15, 0);
            this.listboxCampaigns.Name = "listboxCampaigns";
            this.listboxCampaigns.Size = new System.Drawing.Size(377, 139);
            this.listboxCampaigns.TabIndex = 5;
            this.listboxCampaigns.SelectedIndexChanged += new System.EventHandler(this.listboxCampaigns_SelectedIndexChanged);
            // 
            // AuditSummaryCampaignsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnReset);
            this.Controls.Add(this.btnSelectAll);
            this.Controls.Add(this.listboxCampaigns);
            this.Name = "AuditSummaryCampaignsControl";
            this.Size = new System.Drawing.Size(400, 176);
            this.Enter += new System.EventHandler(this.AuditSummaryCampaignsControl_Enter);
            this.Leave += new System.EventHandler(this.AuditSummaryCampaignsControl_Leave);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btnReset;
        private System.Windows.Forms.Button btnSelectAll;
        private System.Windows.Forms.CheckedListBox listboxCampaigns;
    }
}
