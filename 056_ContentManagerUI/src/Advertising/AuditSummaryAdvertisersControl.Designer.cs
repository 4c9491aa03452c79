namespace ContentManager.UI.Advertising
{
    partial class AuditSummaryAdvertisersControl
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
            this.listboxAdvertisers = new System.Windows.Forms.CheckedListBox();
            this.btnAllAdvertisers = new System.Windows.Forms.Button();
            this.btnReset = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listboxAdvertisers
            // 
            this.listboxAdvertisers.CheckOnClick = true;
            this.listboxAdvertisers.FormattingEnabled = true;
            this.listboxAdvertisers.Location = new System.Drawing.Point(15, 0);
            this.listboxAdvertisers.Name = "listboxAdvertisers";
            this.listboxAdvertisers.Size = new System.Drawing.Size(377, 139);
            this.listboxAdvertisers.Sorted = true;
            this.listboxAdvertisers.TabIndex = 1;
            this.listboxAdvertisers.ThreeDCheckBoxes = true;
            this.listboxAdvertisers.SelectedIndexChanged += new System.EventHandler(this.listboxAdvertisers_SelectedIndexChanged);
            // 
            // btnAllAdvertisers
            // 
            this.btnAllAdvertisers.Location = new System.Drawing.Point(15, 150);
            this.btnAllAdvertisers.Name = "btnAllAdvertisers";
            this.btnAllAdvertisers.Size = new System.Drawing.Size(135, 23);
            this.btnAllAdvertisers.TabIndex = 3;
            this.btnAllAdvertisers.Text = "Select All Advertisers";
            this.btnAllAdvertisers.UseVisualStyleBackColor = true;
            this.btnAllAdvertisers.Click += new System.EventHandler(this.btnAllAdvertisers_Click);
            // 
            // btnReset
            // 
            this.btnReset.Location = new System.Drawing.Point(156, 150);
            this.btnReset.Name = "btnReset";
            this.btnReset.Size = new System.Drawing.Size(135, 23);
            this.btnReset.TabIndex = 4;
            this.btnReset.Text = "Reset Selections";
            this.btnReset.UseVisualStyleBackColor = true;
            this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
            // 
            // AuditSummaryAdvertisersControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnReset);
            this.Controls.Add(this.btnAllAdvertisers);
            this.Controls.Add(this.listboxAdvertisers);
            this.Name = "AuditSummaryAdvertisersControl";
            this.Size = new System.Drawing.Size(400, 176);
            this.Enter += new System.EventHandler(this.AuditSummaryAdvertisersControl_Enter);
            this.Leave += new System.EventHandler(this.AuditSummaryAdvertisersControl_Leave);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btnAllAdvertisers;
        private System.Windows.Forms.Button btnReset;
        public System.Windows.Forms.CheckedListBox listboxAdvertisers;
    }
}
