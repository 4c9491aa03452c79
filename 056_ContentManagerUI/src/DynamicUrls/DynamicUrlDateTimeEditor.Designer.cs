namespace ContentManager.UI.DynamicUrls
{
    partial class DynamicUrlDateTimeEditor
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            offsetControl = new Forms.Controls.SimpleTimeSpanControl();
            offsetCheckBox = new System.Windows.Forms.CheckBox();
            formatLabel = new System.Windows.Forms.Label();
            formatTextBox = new System.Windows.Forms.TextBox();
            formatButton = new System.Windows.Forms.Button();
            formatContextMenu = new System.Windows.Forms.ContextMenuStrip(components);
            SuspendLayout();
            // 
            // offsetControl
            // 
            offsetControl.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            offsetControl.Location = new System.Drawing.Point(49, 55);
            offsetControl.Margin = new System.Windows.Forms.Padding(4);
            offsetControl.Name = "offsetControl";
            offsetControl.Size = new System.Drawing.Size(254, 32);
            offsetControl.TabIndex = 5;
            // 
            // offsetCheckBox
            // 
            offsetCheckBox.AutoSize = true;
            offsetCheckBox.Location = new System.Drawing.Point(5, 31);
            offsetCheckBox.Name = "offsetCheckBox";
            offsetCheckBox.Size = new System.Drawing.Size(128, 17);
            offsetCheckBox.TabIndex = 4;
            offsetCheckBox.Text = "&Offset current date by";
            offsetCheckBox.UseVisualStyleBackColor = true;
            offsetCheckBox.CheckedChanged += OffsetCheckBox_CheckedChanged;
            // 
            // formatLabel
            // 
            formatLabel.AutoSize = true;
            formatLabel.Location = new System.Drawing.Point(2, 7);
            formatLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            formatLabel.Name = "formatLabel";
            formatLabel.Size = new System.Drawing.Size(42, 13);
            formatLabel.TabIndex = 0;
            formatLabel.Text = "&Format:";
            // 
            // formatTextBox
            // 
            formatTextBox.Location = new System.Drawing.Point(49, 5);
            formatTextBox.Margin = new System.Windows.Forms.Padding(2);
            formatTextBox.Name = "formatTextBox";
            formatTextBox.Size = new System.Drawing.Size(254, 20);
            formatTextBox.TabIndex = 1;
            // 
            // formatButton
            // 
            formatButton.Image = Properties.Resources.RightArrow;
            formatButton.Location = new System.Drawing.Point(302, 5);
            formatButton.Margin = new System.Windows.Forms.Padding(2);
            formatButton.Name = "formatButton";
            formatButton.Size = new System.Drawing.Size(18, 19);
            formatButton.TabIndex = 6;
            formatButton.UseVisualStyleBackColor = true;
            formatButton.Click += FormatButton_Click;
            // 
            // formatContextMenu
            // 
            formatContextMenu.Name = "formatContextMenu";
            formatContextMenu.ShowItemToolTips = false;
            formatContextMenu.Size = new System.Drawing.Size(61, 4);
            formatContextMenu.ItemClicked += FormatContextMenu_ItemClicked;
            // 
            // DynamicUrlDateTimeEditor
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(formatButton);
            Controls.Add(formatTextBox);
            Controls.Add(formatLabel);
            Controls.Add(offsetControl);
            Controls.Add(offsetCheckBox);
            Margin = new System.Windows.Forms.Padding(2);
            Name = "DynamicUrlDateTimeEditor";
            Size = new System.Drawing.Size(325, 91);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
        private Forms.Controls.SimpleTimeSpanControl offsetControl;
        private System.Windows.Forms.CheckBox offsetCheckBox;
        private System.Windows.Forms.Label formatLabel;
        private System.Windows.Forms.TextBox formatTextBox;
        private System.Windows.Forms.Button formatButton;
        private System.Windows.Forms.ContextMenuStrip formatContextMenu;
    }
}
