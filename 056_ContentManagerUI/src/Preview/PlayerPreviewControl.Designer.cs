namespace ContentManager.UI.Preview
{
    partial class PlayerPreviewControl
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._previewContainer = new System.Windows.Forms.Panel();
            this._previewControlPanel = new System.Windows.Forms.Panel();
            this.updateLabelsLabel = new System.Windows.Forms.Label();
            this.deviceLabel = new System.Windows.Forms.Label();
            this.deviceLinkLabel = new System.Windows.Forms.LinkLabel();
            this.effectiveLocalTimeLabel = new System.Windows.Forms.Label();
            this.effectiveLocalTimeLinkLabel = new System.Windows.Forms.LinkLabel();
            this._previewToolStrip = new ContentManager.UI.Controls.SystemToolStrip();
            this._previewAdvanceButton = new System.Windows.Forms.ToolStripButton();
            this._previewDetachButton = new System.Windows.Forms.ToolStripButton();
            this._previewErrorButton = new System.Windows.Forms.ToolStripButton();
            this._previewActualSizeCheckBox = new System.Windows.Forms.CheckBox();
            this.previewAdvanceContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this._previewContainer.SuspendLayout();
            this._previewControlPanel.SuspendLayout();
            this._previewToolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // _previewContainer
            // 
            this._previewContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._previewContainer.BackColor = System.Drawing.Color.FromArgb(245, 246, 246);
            this._previewContainer.Controls.Add(this._previewControlPanel);
            this._previewContainer.Location = new System.Drawing.Point(0, 0);
            this._previewContainer.Margin = new System.Windows.Forms.Padding(0);
            this._previewContainer.Name = "_previewContainer";
            this._previewContainer.Size = new System.Drawing.Size(536, 347);
            this._previewContainer.TabIndex = 3;
            // 
            // _previewControlPanel
            // 
            this._previewControlPanel.BackColor = System.Drawing.SystemColors.Control;
            this._previewControlPanel.Controls.Add(this.updateLabelsLabel);
            this._previewControlPanel.Controls.Add(this.deviceLabel);
            this._previewControlPanel.Controls.Add(this.deviceLinkLabel);
            this._previewControlPanel.Controls.Add(this.effectiveLocalTimeLabel);
            this._previewControlPanel.Controls.Add(this.effectiveLocalTimeLinkLabel);
            this._previewControlPanel.Controls.Add(this._previewToolStrip);
            this._previewControlPanel.Controls.Add(this._previewActualSizeCheckBox);
            this._previewControlPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this._previewControlPanel.Location = new System.Drawing.Point(0, 0);
            this._previewControlPanel.Margin = new System.Windows.Forms.Padding(0);
            this._previewControlPanel.Name = "_previewControlPanel";
            this._previewControlPanel.Size = new System.Drawing.Size(536, 36);
            this._previewControlPanel.TabIndex = 0;
            // 
            // updateLabelsLabel
            // 
            this.updateLabelsLabel.AutoSize = true;
            this.updateLabelsLabel.Location = new System.Drawing.Point(196, 10);
            this.updateLabelsLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.updateLabelsLabel.Name = "updateLabelsLabel";
            this.updateLabelsLabel.Size = new System.Drawing.Size(101, 15);
            this.updateLabelsLabel.TabIndex = 2;
            this.updateLabelsLabel.Text = "Updating Labels...";
            // 
            // deviceLabel
            // 
            this.deviceLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.deviceLabel.AutoSize = true;
            this.deviceLabel.Location = new System.Drawing.Point(303, 10);
            this.deviceLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.deviceLabel.Name = "deviceLabel";
            this.deviceLabel.Size = new System.Drawing.Size(45, 15);
            this.deviceLabel.TabIndex = 3;
            this.deviceLabel.Text = "Device:";
            // 
            // deviceLinkLabel
            // 
            this.deviceLinkLabel.ActiveLinkColor = System.Drawing.Color.Blue;
            this.deviceLinkLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.deviceLinkLabel.AutoSize = true;
            this.deviceLinkLabel.Location = new System.Drawing.Point(350, 10);
            this.deviceLinkLabel.Margin = new System.Windows.Forms.Padding(4, 0, 10, 0);
            this.deviceLinkLabel.Name = "deviceLinkLabel";
            this.deviceLinkLabel.Size = new System.Drawing.Size(42, 15);
            this.deviceLinkLabel.TabIndex = 4;
            this.deviceLinkLabel.TabStop = true;
            this.deviceLinkLabel.Text = "Device";
            this.deviceLinkLabel.VisitedLinkColor = System.Drawing.Color.Blue;
            this.deviceLinkLabel.Click += new System.EventHandler(this.DeviceLinkLabel_Click);
            // 
            // effectiveLocalTimeLabel
            // 
            this.effectiveLocalTimeLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.effectiveLocalTimeLabel.AutoSize = true;
            this.effectiveLocalTimeLabel.Location = new System.Drawing.Point(435, 10);
            this.effectiveLocalTimeLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.effectiveLocalTimeLabel.Name = "effectiveLocalTimeLabel";
            this.effectiveLocalTimeLabel.Size = new System.Drawing.Size(27, 15);
            this.effectiveLocalTimeLabel.TabIndex = 5;
            this.effectiveLocalTimeLabel.Text = "ELT:";
            // 
            // effectiveLocalTimeLinkLabel
            // 
            this.effectiveLocalTimeLinkLabel.ActiveLinkColor = System.Drawing.Color.Blue;
            this.effectiveLocalTimeLinkLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.effectiveLocalTimeLinkLabel.AutoSize = true;
            this.effectiveLocalTimeLinkLabel.Location = new System.Drawing.Point(467, 10);
            this.effectiveLocalTimeLinkLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.effectiveLocalTimeLinkLabel.Name = "effectiveLocalTimeLinkLabel";
            this.effectiveLocalTimeLinkLabel.Size = new System.Drawing.Size(24, 15);
            this.effectiveLocalTimeLinkLabel.TabIndex = 6;
            this.effectiveLocalTimeLinkLabel.TabStop = true;
            this.effectiveLocalTimeLinkLabel.Text = "ELT";
            this.effectiveLocalTimeLinkLabel.VisitedLinkColor = System.Drawing.Color.Blue;
            this.effectiveLocalTimeLinkLabel.Click += new System.EventHandler(this.EffectiveLocalTimeLinkLabel_Click);
            // 
            // _previewToolStrip
            // 
            this._previewToolStrip.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
            this._previewToolStrip.BackColor = System.Drawing.SystemColors.Control;
            this._previewToolStrip.Dock = System.Windows.Forms.DockStyle.None;
            this._previewToolStrip.GripMargin = new System.Windows.Forms.Padding(0);
            this._previewToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this._previewToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._previewAdvanceButton,
            this._previewDetachButton,
            this._previewErrorButton});
            this._previewToolStrip.Location = new System.Drawing.Point(5, 0);
            this._previewToolStrip.Name = "_previewToolStrip";
            this._previewToolStrip.Size = new System.Drawing.Size(103, 25);
            this._previewToolStrip.TabIndex = 0;
            // 
            // _previewAdvanceButton
            // 
            this._previewAdvanceButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._previewAdvanceButton.Image = global::ContentManager.UI.Properties.Resources.FastForwardIcon;
            this._previewAdvanceButton.ImageTransparentColor = System.Drawing.Color.White;
            this._previewAdvanceButton.Name = "_previewAdvanceButton";
            this._previewAdvanceButton.Size = new System.Drawing.Size(23, 22);
            this._previewAdvanceButton.ToolTipText = "Advance";
            this._previewAdvanceButton.Click += new System.EventHandler(this.PreviewAdvanceButton_Click);
            // 
            // _previewDetachButton
            // 
            this._previewDetachButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._previewDetachButton.Image = global::ContentManager.UI.Properties.Resources.DetachIcon;
            this._previewDetachButton.ImageTransparentColor = System.Drawing.Color.White;
            this._previewDetachButton.Name = "_previewDetachButton";
            this._previewDetachButton.Size = new System.Drawing.Size(23, 22);
            this._previewDetachButton.ToolTipText = "Detach";
            this._previewDetachButton.Click += new System.EventHandler(this.PreviewDetachButton_Click);
            // 
            // _previewErrorButton
            // 
            this._previewErrorButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._previewErrorButton.Image = global::ContentManager.UI.Properties.Resources.WarningHS;
            this._previewErrorButton.ImageTransparentColor = System.Drawing.Color.White;
            this._previewErrorButton.Name = "_previewErrorButton";
            this._previewErrorButton.Size = new System.Drawing.Size(23, 22);
            this._previewErrorButton.ToolTipText = "Error";
            this._previewErrorButton.Click += new System.EventHandler(this.PreviewErrorButton_Click);
            // 
            // _previewActualSizeCheckBox
            // 
            this._previewActualSizeCheckBox.AutoSize = true;
            this._previewActualSizeCheckBox.Location = new System.Drawing.Point(105, 11);
            this._previewActualSizeCheckBox.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this._previewActualSizeCheckBox.Name = "_previewActualSizeCheckBox";
            this._previewActualSizeCheckBox.Size = new System.Drawing.Size(83, 19);
            this._previewActualSizeCheckBox.TabIndex = 1;
            this._previewActualSizeCheckBox.Text = "&Actual Size";
            this._previewActualSizeCheckBox.UseVisualStyleBackColor = true;
            this._previewActualSizeCheckBox.CheckedChanged += new System.EventHandler(this.PreviewActualSizeCheckBox_CheckedChanged);
            // 
            // previewAdvanceContextMenu
            // 
            this.previewAdvanceContextMenu.Name = "previewContextMenu";
            this.previewAdvanceContextMenu.Size = new System.Drawing.Size(61, 4);
            // 
            // PlayerPreviewControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._previewContainer);
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "PlayerPreviewControl";
            this.Size = new System.Drawing.Size(536, 347);
            this._previewContainer.ResumeLayout(false);
            this._previewControlPanel.ResumeLayout(false);
            this._previewControlPanel.PerformLayout();
            this._previewToolStrip.ResumeLayout(false);
            this._previewToolStrip.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel _previewContainer;
        private System.Windows.Forms.Panel _previewControlPanel;
        private ContentManager.UI.Controls.SystemToolStrip _previewToolStrip;
        private System.Windows.Forms.ToolStripButton _previewAdvanceButton;
        private System.Windows.Forms.ToolStripButton _previewDetachButton;
        private System.Windows.Forms.ToolStripButton _previewErrorButton;
        private System.Windows.Forms.CheckBox _previewActualSizeCheckBox;
        private System.Windows.Forms.ContextMenuStrip previewAdvanceContextMenu;
        private System.Windows.Forms.LinkLabel effectiveLocalTimeLinkLabel;
        private System.Windows.Forms.Label effectiveLocalTimeLabel;
        private System.Windows.Forms.Label deviceLabel;
        private System.Windows.Forms.LinkLabel deviceLinkLabel;
        private System.Windows.Forms.Label updateLabelsLabel;
    }
}
