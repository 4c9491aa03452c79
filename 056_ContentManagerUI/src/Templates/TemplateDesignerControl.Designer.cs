namespace ContentManager.UI.Templates {
    partial class TemplateDesignerControl {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            _designContainer = new System.Windows.Forms.Panel();
            _designPanel = new System.Windows.Forms.Panel();
            _designControlPanel = new System.Windows.Forms.Panel();
            _designerCloseButton = new System.Windows.Forms.Button();
            designActualSizeCheckBox = new System.Windows.Forms.CheckBox();
            _designContainer.SuspendLayout();
            _designControlPanel.SuspendLayout();
            SuspendLayout();
            // 
            // _designContainer
            // 
            _designContainer.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            _designContainer.Controls.Add(_designPanel);
            _designContainer.Controls.Add(_designControlPanel);
            _designContainer.Location = new System.Drawing.Point(0, 0);
            _designContainer.Margin = new System.Windows.Forms.Padding(0);
            _designContainer.Name = "_designContainer";
            _designContainer.Size = new System.Drawing.Size(560, 250);
            _designContainer.TabIndex = 3;
            _designContainer.Resize += DesignContainer_Resize;
            // 
            // _designPanel
            // 
            _designPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            _designPanel.BackColor = System.Drawing.Color.Black;
            _designPanel.Location = new System.Drawing.Point(0, 37);
            _designPanel.Margin = new System.Windows.Forms.Padding(0);
            _designPanel.Name = "_designPanel";
            _designPanel.Size = new System.Drawing.Size(560, 213);
            _designPanel.TabIndex = 2;
            // 
            // _designControlPanel
            // 
            _designControlPanel.BackColor = System.Drawing.Color.FromArgb(245, 246, 246);
            _designControlPanel.Controls.Add(_designerCloseButton);
            _designControlPanel.Controls.Add(designActualSizeCheckBox);
            _designControlPanel.Dock = System.Windows.Forms.DockStyle.Top;
            _designControlPanel.Location = new System.Drawing.Point(0, 0);
            _designControlPanel.Margin = new System.Windows.Forms.Padding(0);
            _designControlPanel.Name = "_designControlPanel";
            _designControlPanel.Size = new System.Drawing.Size(560, 36);
            _designControlPanel.TabIndex = 1;
            // 
            // _designerCloseButton
            // 
            _designerCloseButton.FlatAppearance.BorderSize = 0;
            _designerCloseButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            _designerCloseButton.Image = UI.Properties.Resources.CloseButton;
            _designerCloseButton.Location = new System.Drawing.Point(4, 5);
            _designerCloseButton.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            _designerCloseButton.Name = "_designerCloseButton";
            _designerCloseButton.Size = new System.Drawing.Size(27, 27);
            _designerCloseButton.TabIndex = 3;
            _designerCloseButton.UseVisualStyleBackColor = false;
            _designerCloseButton.Click += DesignerCloseButton_Click;
            // 
            // designActualSizeCheckBox
            // 
            designActualSizeCheckBox.AutoSize = true;
            designActualSizeCheckBox.Location = new System.Drawing.Point(37, 11);
            designActualSizeCheckBox.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            designActualSizeCheckBox.Name = "designActualSizeCheckBox";
            designActualSizeCheckBox.Size = new System.Drawing.Size(83, 19);
            designActualSizeCheckBox.TabIndex = 2;
            designActualSizeCheckBox.Text = "&Actual Size";
            designActualSizeCheckBox.UseVisualStyleBackColor = true;
            designActualSizeCheckBox.CheckedChanged += DesignActualSizeCheckBox_CheckedChanged;
            // 
            // TemplateDesignerControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(_designContainer);
            Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            Name = "TemplateDesignerControl";
            Size = new System.Drawing.Size(560, 250);
            _designContainer.ResumeLayout(false);
            _designControlPanel.ResumeLayout(false);
            _designControlPanel.PerformLayout();
            ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel _designContainer;
        private System.Windows.Forms.Panel _designControlPanel;
        private System.Windows.Forms.CheckBox designActualSizeCheckBox;
        private System.Windows.Forms.Button _designerCloseButton;
        private System.Windows.Forms.Panel _designPanel;
    }
}
