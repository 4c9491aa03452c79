namespace ContentManager.UI
{
    partial class LocationPropertiesControl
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
            this._resourcesButton = new System.Windows.Forms.Button();
            this._variablesButton = new System.Windows.Forms.Button();
            this.nameTextBox = new System.Windows.Forms.TextBox();
            this.nameLabel = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.platformComboBox = new ContentManager.UI.PropertyControls.PlayerPlatformDropDownControl();
            this.topPanel = new System.Windows.Forms.Panel();
            this.bottomPanel = new System.Windows.Forms.Panel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.topPanel.SuspendLayout();
            this.bottomPanel.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _resourcesButton
            // 
            this._resourcesButton.Location = new System.Drawing.Point(100, 0);
            this._resourcesButton.Name = "_resourcesButton";
            this._resourcesButton.Size = new System.Drawing.Size(80, 27);
            this._resourcesButton.TabIndex = 23;
            this._resourcesButton.Text = "&Resources";
            this._resourcesButton.UseVisualStyleBackColor = true;
            this._resourcesButton.Click += new System.EventHandler(this.ResourcesButton_Click);
            // 
            // _variablesButton
            // 
            this._variablesButton.Location = new System.Drawing.Point(13, 0);
            this._variablesButton.Name = "_variablesButton";
            this._variablesButton.Size = new System.Drawing.Size(80, 27);
            this._variablesButton.TabIndex = 22;
            this._variablesButton.Text = "&Variables";
            this._variablesButton.UseVisualStyleBackColor = true;
            this._variablesButton.Click += new System.EventHandler(this.VariablesButton_Click);
            // 
            // nameTextBox
            // 
            this.nameTextBox.Location = new System.Drawing.Point(103, 12);
            this.nameTextBox.MaxLength = 128;
            this.nameTextBox.Name = "nameTextBox";
            this.nameTextBox.Size = new System.Drawing.Size(249, 23);
            this.nameTextBox.TabIndex = 1;
            this.nameTextBox.TextChanged += new System.EventHandler(this.TextBox_TextChanged);
            // 
            // nameLabel
            // 
            this.nameLabel.AutoSize = true;
            this.nameLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.nameLabel.Location = new System.Drawing.Point(12, 15);
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.Size = new System.Drawing.Size(48, 15);
            this.nameLabel.TabIndex = 0;
            this.nameLabel.Text = "Na&me*:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 48);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(56, 15);
            this.label1.TabIndex = 2;
            this.label1.Text = "&Platform:";
            // 
            // platformComboBox
            // 
            this.platformComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.platformComboBox.FormattingEnabled = true;
            this.platformComboBox.Location = new System.Drawing.Point(103, 44);
            this.platformComboBox.Name = "platformComboBox";
            this.platformComboBox.Size = new System.Drawing.Size(249, 23);
            this.platformComboBox.TabIndex = 3;
            // 
            // topPanel
            // 
            this.topPanel.Controls.Add(this.nameLabel);
            this.topPanel.Controls.Add(this.platformComboBox);
            this.topPanel.Controls.Add(this.nameTextBox);
            this.topPanel.Controls.Add(this.label1);
            this.topPanel.Location = new System.Drawing.Point(3, 3);
            this.topPanel.Name = "topPanel";
            this.topPanel.Size = new System.Drawing.Size(400, 82);
            this.topPanel.TabIndex = 24;
            // 
            // bottomPanel
            // 
            this.bottomPanel.Controls.Add(this._variablesButton);
            this.bottomPanel.Controls.Add(this._resourcesButton);
            this.bottomPanel.Location = new System.Drawing.Point(0, 88);
            this.bottomPanel.Margin = new System.Windows.Forms.Padding(0);
            this.bottomPanel.Name = "bottomPanel";
            this.bottomPanel.Size = new System.Drawing.Size(399, 34);
            this.bottomPanel.TabIndex = 25;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.topPanel);
            this.flowLayoutPanel1.Controls.Add(this.bottomPanel);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(425, 130);
            this.flowLayoutPanel1.TabIndex = 26;
            // 
            // LocationPropertiesControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.flowLayoutPanel1);
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "LocationPropertiesControl";
            this.Size = new System.Drawing.Size(425, 130);
            this.topPanel.ResumeLayout(false);
            this.topPanel.PerformLayout();
            this.bottomPanel.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label nameLabel;
        
        private System.Windows.Forms.TextBox nameTextBox;
        private System.Windows.Forms.Button _variablesButton;
        private System.Windows.Forms.Button _resourcesButton;
        private System.Windows.Forms.Label label1;
        private PropertyControls.PlayerPlatformDropDownControl platformComboBox;
        private System.Windows.Forms.Panel topPanel;
        private System.Windows.Forms.Panel bottomPanel;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
    }
}
