namespace ContentManager.UI.Settings
{
    partial class DatabaseSettingsContentControl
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
            this.flowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this._groupBoxDefaults = new System.Windows.Forms.GroupBox();
            this.descriptionLayout = new System.Windows.Forms.FlowLayoutPanel();
            this.descriptionLabel1 = new System.Windows.Forms.Label();
            this.descriptionEditIcon = new System.Windows.Forms.PictureBox();
            this.descriptionLabel2 = new System.Windows.Forms.Label();
            this.descriptionLabel3 = new System.Windows.Forms.Label();
            this.descriptionLabel4 = new System.Windows.Forms.Label();
            this.descriptionResetIcon = new System.Windows.Forms.PictureBox();
            this.descriptionLabel5 = new System.Windows.Forms.Label();
            this._groupBoxDefaults.SuspendLayout();
            this.descriptionLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.descriptionEditIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.descriptionResetIcon)).BeginInit();
            this.SuspendLayout();
            //
            // flowLayoutPanel
            //
            this.flowLayoutPanel.AutoScroll = true;
            this.flowLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel.Location = new System.Drawing.Point(3, 16);
            this.flowLayoutPanel.Name = "flowLayoutPanel";
            this.flowLayoutPanel.Size = new System.Drawing.Size(374, 471);
            this.flowLayoutPanel.TabIndex = 2;
            this.flowLayoutPanel.WrapContents = false;
            //
            // _groupBoxDefaults
            //
            this._groupBoxDefaults.Controls.Add(this.flowLayoutPanel);
            this._groupBoxDefaults.Location = new System.Drawing.Point(3, 85);
            this._groupBoxDefaults.Name = "_groupBoxDefaults";
            this._groupBoxDefaults.Size = new System.Drawing.Size(380, 490);
            this._groupBoxDefaults.TabIndex = 3;
            this._groupBoxDefaults.TabStop = false;
            this._groupBoxDefaults.Text = "Content Defaults";
            //
            // descriptionLayout
            //
            this.descriptionLayout.Controls.Add(this.descriptionLabel1);
            this.descriptionLayout.Controls.Add(this.descriptionEditIcon);
            this.descriptionLayout.Controls.Add(this.descriptionLabel2);
            this.descriptionLayout.Controls.Add(this.descriptionLabel3);
            this.descriptionLayout.Controls.Add(this.descriptionLabel4);
            this.descriptionLayout.Controls.Add(this.descriptionResetIcon);
            this.descriptionLayout.Controls.Add(this.descriptionLabel5);
            this.descriptionLayout.Location = new System.Drawing.Point(9, 4);
            this.descriptionLayout.Name = "descriptionLayout";
            this.descriptionLayout.Size = new System.Drawing.Size(368, 75);
            this.descriptionLayout.TabIndex = 4;
            //
            // descriptionLabel1
            //
            this.descriptionLabel1.AutoSize = true;
            this.descriptionLabel1.Location = new System.Drawing.Point(0, 2);
            this.descriptionLabel1.Margin = new System.Windows.Forms.Padding(0, 2, 0, 0);
            this.descriptionLabel1.Name = "descriptionLabel1";
            this.descriptionLabel1.Size = new System.Drawing.Size(30, 13);
            this.descriptionLabel1.TabIndex = 0;
            this.descriptionLabel1.Text = "Click";
            //
            // descriptionEditIcon
            //
            this.descriptionEditIcon.Image = global::ContentManager.UI.Properties.Resources.cm_ico_16x16_edit;
            this.descriptionEditIcon.Location = new System.Drawing.Point(30, 0);
            this.descriptionEditIcon.Margin = new System.Windows.Forms.Padding(0);
            this.descriptionEditIcon.Name = "descriptionEditIcon";
            this.descriptionEditIcon.Size = new System.Drawing.Size(16, 16);
            this.descriptionEditIcon.TabIndex = 1;
            this.descriptionEditIcon.TabStop = false;
            //
            // descriptionLabel2
            //
            this.descriptionLabel2.AutoSize = true;
            this.descriptionLabel2.Location = new System.Drawing.Point(48, 2);
            this.descriptionLabel2.Margin = new System.Windows.Forms.Padding(2, 2, 0, 0);
            this.descriptionLabel2.Name = "descriptionLabel2";
            this.descriptionLabel2.Size = new System.Drawing.Size(233, 13);
            this.descriptionLabel2.TabIndex = 2;
            this.descriptionLabel2.Text = "to change the default settings of a content type.";
            //
            // descriptionLabel3
            //
            this.descriptionLabel3.AutoSize = true;
            this.descriptionLabel3.Location = new System.Drawing.Point(0, 18);
            this.descriptionLabel3.Margin = new System.Windows.Forms.Padding(0, 2, 0, 0);
            this.descriptionLabel3.Name = "descriptionLabel3";
            this.descriptionLabel3.Size = new System.Drawing.Size(364, 26);
            this.descriptionLabel3.TabIndex = 3;
            this.descriptionLabel3.Text = "Editing the default settings will not change the properties of existing content i" +
                "tems.";
            //
            // descriptionLabel4
            //
            this.descriptionLabel4.AutoSize = true;
            this.descriptionLabel4.Location = new System.Drawing.Point(0, 46);
            this.descriptionLabel4.Margin = new System.Windows.Forms.Padding(0, 2, 0, 0);
            this.descriptionLabel4.Name = "descriptionLabel4";
            this.descriptionLabel4.Size = new System.Drawing.Size(239, 13);
            this.descriptionLabel4.TabIndex = 4;
            this.descriptionLabel4.Text = "You may reset the defaults at any time by clicking";
            //
            // descriptionResetIcon
            //
            this.descriptionResetIcon.Image = global::ContentManager.UI.Properties.Resources.cm_ico_16x16_revert;
            this.descriptionResetIcon.Location = new System.Drawing.Point(239, 44);
            this.descriptionResetIcon.Margin = new System.Windows.Forms.Padding(0);
            this.descriptionResetIcon.Name = "descriptionResetIcon";
            this.descriptionResetIcon.Size = new System.Drawing.Size(16, 16);
            this.descriptionResetIcon.TabIndex = 5;
            this.descriptionResetIcon.TabStop = false;
            //
            // descriptionLabel5
            //
            this.descriptionLabel5.AutoSize = true;
            this.descriptionLabel5.Location = new System.Drawing.Point(255, 46);
            this.descriptionLabel5.Margin = new System.Windows.Forms.Padding(0, 2, 0, 0);
            this.descriptionLabel5.Name = "descriptionLabel5";
            this.descriptionLabel5.Size = new System.Drawing.Size(10, 13);
            this.descriptionLabel5.TabIndex = 6;
            this.descriptionLabel5.Text = ".";
            //
            // DatabaseSettingsContentControl
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.descriptionLayout);
            this.Controls.Add(this._groupBoxDefaults);
            this.Name = "DatabaseSettingsContentControl";
            this.Size = new System.Drawing.Size(386, 580);
            this._groupBoxDefaults.ResumeLayout(false);
            this.descriptionLayout.ResumeLayout(false);
            this.descriptionLayout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.descriptionEditIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.descriptionResetIcon)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel;
        private System.Windows.Forms.GroupBox _groupBoxDefaults;
        private System.Windows.Forms.FlowLayoutPanel descriptionLayout;
        private System.Windows.Forms.Label descriptionLabel1;
        private System.Windows.Forms.PictureBox descriptionEditIcon;
        private System.Windows.Forms.Label descriptionLabel2;
        private System.Windows.Forms.Label descriptionLabel3;
        private System.Windows.Forms.PictureBox descriptionResetIcon;
        private System.Windows.Forms.Label descriptionLabel5;
        private System.Windows.Forms.Label descriptionLabel4;
    }
}
