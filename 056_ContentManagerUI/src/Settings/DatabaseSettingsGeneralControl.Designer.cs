namespace ContentManager.UI.Settings {
    partial class DatabaseSettingsGeneralControl {
        private System.ComponentModel.IContainer? components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            _reportVariablesGroupBox = new System.Windows.Forms.GroupBox();
            _reportVariablesComboBox = new System.Windows.Forms.ComboBox();
            _reportVariablesRemoveButton = new System.Windows.Forms.Button();
            _reportVariablesAddButton = new System.Windows.Forms.Button();
            _workflowGroupBox = new System.Windows.Forms.GroupBox();
            _workflowEnabledLabel = new System.Windows.Forms.Label();
            _workflowEmailSettings = new System.Windows.Forms.Button();
            _workflowSettingsButton = new System.Windows.Forms.Button();
            _resourcesButton = new System.Windows.Forms.Button();
            _variablesButton = new System.Windows.Forms.Button();
            _zalvatroServicesGroupBox = new System.Windows.Forms.GroupBox();
            _automaticallyUploadCheckbox = new System.Windows.Forms.CheckBox();
            _webPlayerUrlHost = new System.Windows.Forms.Integration.ElementHost();
            _webPlayerUrlControl = new ContentManager.UI.Wpf.Controls.WebPlayerUrl();
            _reportVariablesGroupBox.SuspendLayout();
            _workflowGroupBox.SuspendLayout();
            _zalvatroServicesGroupBox.SuspendLayout();
            SuspendLayout();
            // 
            // _reportVariablesGroupBox
            // 
            _reportVariablesGroupBox.Controls.Add(_reportVariablesComboBox);
            _reportVariablesGroupBox.Controls.Add(_reportVariablesRemoveButton);
            _reportVariablesGroupBox.Controls.Add(_reportVariablesAddButton);
            _reportVariablesGroupBox.Location = new System.Drawing.Point(4, 210);
            _reportVariablesGroupBox.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            _reportVariablesGroupBox.Name = "_reportVariablesGroupBox";
            _reportVariablesGroupBox.Padding = new System.Windows.Forms.Padding(4, 3, 4, 3);
            _reportVariablesGroupBox.Size = new System.Drawing.Size(443, 54);
            _reportVariablesGroupBox.TabIndex = 4;
            _reportVariablesGroupBox.TabStop = false;
            _reportVariablesGroupBox.Text = "Reporting Variables";
            // 
            // _reportVariablesComboBox
            // 
            _reportVariablesComboBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            _reportVariablesComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            _reportVariablesComboBox.FormattingEnabled = true;
            _reportVariablesComboBox.Location = new System.Drawing.Point(12, 18);
            _reportVariablesComboBox.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            _reportVariablesComboBox.Name = "_reportVariablesComboBox";
            _reportVariablesComboBox.Size = new System.Drawing.Size(354, 23);
            _reportVariablesComboBox.TabIndex = 0;
            // 
            // _reportVariablesRemoveButton
            // 
            _reportVariablesRemoveButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            _reportVariablesRemoveButton.Image = Properties.Resources.removeIcon;
            _reportVariablesRemoveButton.Location = new System.Drawing.Point(399, 16);
            _reportVariablesRemoveButton.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            _reportVariablesRemoveButton.Name = "_reportVariablesRemoveButton";
            _reportVariablesRemoveButton.Size = new System.Drawing.Size(28, 28);
            _reportVariablesRemoveButton.TabIndex = 2;
            _reportVariablesRemoveButton.UseVisualStyleBackColor = true;
            _reportVariablesRemoveButton.Click += ReportVariableRemoveButton_Click;
            // 
            // _reportVariablesAddButton
            // 
            _reportVariablesAddButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            _reportVariablesAddButton.Image = Properties.Resources.addIcon;
            _reportVariablesAddButton.Location = new System.Drawing.Point(370, 16);
            _reportVariablesAddButton.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            _reportVariablesAddButton.Name = "_reportVariablesAddButton";
            _reportVariablesAddButton.Size = new System.Drawing.Size(28, 28);
            _reportVariablesAddButton.TabIndex = 1;
            _reportVariablesAddButton.UseVisualStyleBackColor = true;
            _reportVariablesAddButton.Click += ReportVariablesAddButton_Click;
            // 
            // _workflowGroupBox
            // 
            _workflowGroupBox.Controls.Add(_workflowEnabledLabel);
            _workflowGroupBox.Controls.Add(_workflowEmailSettings);
            _workflowGroupBox.Controls.Add(_workflowSettingsButton);
            _workflowGroupBox.Location = new System.Drawing.Point(4, 151);
            _workflowGroupBox.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            _workflowGroupBox.Name = "_workflowGroupBox";
            _workflowGroupBox.Padding = new System.Windows.Forms.Padding(4, 3, 4, 3);
            _workflowGroupBox.Size = new System.Drawing.Size(442, 52);
            _workflowGroupBox.TabIndex = 3;
            _workflowGroupBox.TabStop = false;
            _workflowGroupBox.Text = "Workflow";
            // 
            // _workflowEnabledLabel
            // 
            _workflowEnabledLabel.AutoSize = true;
            _workflowEnabledLabel.Location = new System.Drawing.Point(12, 22);
            _workflowEnabledLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            _workflowEnabledLabel.Name = "_workflowEnabledLabel";
            _workflowEnabledLabel.Size = new System.Drawing.Size(48, 15);
            _workflowEnabledLabel.TabIndex = 0;
            _workflowEnabledLabel.Text = "Inactive";
            // 
            // _workflowEmailSettings
            // 
            _workflowEmailSettings.Anchor = System.Windows.Forms.AnchorStyles.Right;
            _workflowEmailSettings.Location = new System.Drawing.Point(214, 16);
            _workflowEmailSettings.Margin = new System.Windows.Forms.Padding(2);
            _workflowEmailSettings.Name = "_workflowEmailSettings";
            _workflowEmailSettings.Size = new System.Drawing.Size(111, 27);
            _workflowEmailSettings.TabIndex = 1;
            _workflowEmailSettings.Text = "E-&mail";
            _workflowEmailSettings.UseVisualStyleBackColor = true;
            _workflowEmailSettings.Click += WorkflowEmailSettings_Click;
            // 
            // _workflowSettingsButton
            // 
            _workflowSettingsButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            _workflowSettingsButton.Location = new System.Drawing.Point(326, 16);
            _workflowSettingsButton.Margin = new System.Windows.Forms.Padding(2);
            _workflowSettingsButton.Name = "_workflowSettingsButton";
            _workflowSettingsButton.Size = new System.Drawing.Size(111, 27);
            _workflowSettingsButton.TabIndex = 2;
            _workflowSettingsButton.Text = "&Configurations";
            _workflowSettingsButton.UseVisualStyleBackColor = true;
            _workflowSettingsButton.Click += WorkflowSettingsButton_Click;
            // 
            // _resourcesButton
            // 
            _resourcesButton.Location = new System.Drawing.Point(91, 270);
            _resourcesButton.Margin = new System.Windows.Forms.Padding(2);
            _resourcesButton.Name = "_resourcesButton";
            _resourcesButton.Size = new System.Drawing.Size(80, 27);
            _resourcesButton.TabIndex = 6;
            _resourcesButton.Text = "&Resources";
            _resourcesButton.UseVisualStyleBackColor = true;
            _resourcesButton.Click += ResourcesButton_Click;
            // 
            // _variablesButton
            // 
            _variablesButton.Location = new System.Drawing.Point(4, 270);
            _variablesButton.Margin = new System.Windows.Forms.Padding(2);
            _variablesButton.Name = "_variablesButton";
            _variablesButton.Size = new System.Drawing.Size(80, 27);
            _variablesButton.TabIndex = 5;
            _variablesButton.Text = "&Variables";
            _variablesButton.UseVisualStyleBackColor = true;
            _variablesButton.Click += VariablesButton_Click;
            // 
            // _zalvatroServicesGroupBox
            // 
            _zalvatroServicesGroupBox.Controls.Add(_automaticallyUploadCheckbox);
            _zalvatroServicesGroupBox.Location = new System.Drawing.Point(4, 3);
            _zalvatroServicesGroupBox.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            _zalvatroServicesGroupBox.Name = "_zalvatroServicesGroupBox";
            _zalvatroServicesGroupBox.Padding = new System.Windows.Forms.Padding(4, 3, 4, 3);
            _zalvatroServicesGroupBox.Size = new System.Drawing.Size(442, 55);
            _zalvatroServicesGroupBox.TabIndex = 1;
            _zalvatroServicesGroupBox.TabStop = false;
            _zalvatroServicesGroupBox.Text = "Default Connections";
            // 
            // _automaticallyUploadCheckbox
            // 
            _automaticallyUploadCheckbox.AutoSize = true;
            _automaticallyUploadCheckbox.Location = new System.Drawing.Point(12, 24);
            _automaticallyUploadCheckbox.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            _automaticallyUploadCheckbox.Name = "_automaticallyUploadCheckbox";
            _automaticallyUploadCheckbox.Size = new System.Drawing.Size(220, 19);
            _automaticallyUploadCheckbox.TabIndex = 2;
            _automaticallyUploadCheckbox.Text = "&Automatically upload imported apps";
            _automaticallyUploadCheckbox.UseVisualStyleBackColor = true;
            // 
            // _webPlayerUrlHost
            // 
            _webPlayerUrlHost.Location = new System.Drawing.Point(4, 67);
            _webPlayerUrlHost.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            _webPlayerUrlHost.Name = "_webPlayerUrlHost";
            _webPlayerUrlHost.Size = new System.Drawing.Size(442, 66);
            _webPlayerUrlHost.TabIndex = 7;
            _webPlayerUrlHost.Text = "elementHost1";
            _webPlayerUrlHost.Child = _webPlayerUrlControl;
            // 
            // DatabaseSettingsGeneralControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(_webPlayerUrlHost);
            Controls.Add(_reportVariablesGroupBox);
            Controls.Add(_workflowGroupBox);
            Controls.Add(_resourcesButton);
            Controls.Add(_variablesButton);
            Controls.Add(_zalvatroServicesGroupBox);
            Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            Name = "DatabaseSettingsGeneralControl";
            Size = new System.Drawing.Size(450, 302);
            _reportVariablesGroupBox.ResumeLayout(false);
            _workflowGroupBox.ResumeLayout(false);
            _workflowGroupBox.PerformLayout();
            _zalvatroServicesGroupBox.ResumeLayout(false);
            _zalvatroServicesGroupBox.PerformLayout();
            ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox _reportVariablesGroupBox = null!;
        private System.Windows.Forms.ComboBox _reportVariablesComboBox = null!;
        private System.Windows.Forms.Button _reportVariablesRemoveButton = null!;
        private System.Windows.Forms.Button _reportVariablesAddButton = null!;
        private System.Windows.Forms.GroupBox _workflowGroupBox = null!;
        private System.Windows.Forms.Label _workflowEnabledLabel = null!;
        private System.Windows.Forms.Button _workflowEmailSettings = null!;
        private System.Windows.Forms.Button _workflowSettingsButton = null!;
        private System.Windows.Forms.Button _resourcesButton = null!;
        private System.Windows.Forms.Button _variablesButton = null!;
        private System.Windows.Forms.GroupBox _zalvatroServicesGroupBox = null!;
        private System.Windows.Forms.CheckBox _automaticallyUploadCheckbox = null!;
        private System.Windows.Forms.Integration.ElementHost _webPlayerUrlHost = null!;
        private ContentManager.UI.Wpf.Controls.WebPlayerUrl _webPlayerUrlControl = null!;
    }
}
