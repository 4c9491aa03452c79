namespace ContentManager.UI
{
    partial class SettingsZalvatroCloudControl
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

        private void InitializeComponent()
        {
            this._groupAuthentication = new System.Windows.Forms.GroupBox();
            this._audienceLabel = new System.Windows.Forms.Label();
            this._audienceTextBox = new System.Windows.Forms.TextBox();
            this._clientIdTextBox = new System.Windows.Forms.TextBox();
            this._clientIdLabel = new System.Windows.Forms.Label();
            this._authServerTextBox = new System.Windows.Forms.TextBox();
            this._labelAuthenticationServer = new System.Windows.Forms.Label();
            this._groupBoxZalvatroCloudUrls = new System.Windows.Forms.GroupBox();
            this._zalvatroCloudTextBox = new System.Windows.Forms.TextBox();
            this._zalvatroCloudUrlLabel = new System.Windows.Forms.Label();
            this._defaultsButton = new System.Windows.Forms.Button();
            this._hostsGroupBox = new System.Windows.Forms.GroupBox();
            this._hostsComboBox = new System.Windows.Forms.ComboBox();
            this._hostsRemoveButton = new System.Windows.Forms.Button();
            this._hostsAddButton = new System.Windows.Forms.Button();
            this._groupAuthentication.SuspendLayout();
            this._groupBoxZalvatroCloudUrls.SuspendLayout();
            this._hostsGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // _groupAuthentication
            // 
            this._groupAuthentication.Controls.Add(this._audienceLabel);
            this._groupAuthentication.Controls.Add(this._audienceTextBox);
            this._groupAuthentication.Controls.Add(this._clientIdTextBox);
            this._groupAuthentication.Controls.Add(this._clientIdLabel);
            this._groupAuthentication.Controls.Add(this._authServerTextBox);
            this._groupAuthentication.Controls.Add(this._labelAuthenticationServer);
            this._groupAuthentication.Location = new System.Drawing.Point(4, 3);
            this._groupAuthentication.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this._groupAuthentication.Name = "_groupAuthentication";
            this._groupAuthentication.Padding = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this._groupAuthentication.Size = new System.Drawing.Size(440, 104);
            this._groupAuthentication.TabIndex = 0;
            this._groupAuthentication.TabStop = false;
            this._groupAuthentication.Text = "Authentication";
            // 
            // _audienceLabel
            // 
            this._audienceLabel.AutoSize = true;
            this._audienceLabel.Location = new System.Drawing.Point(12, 78);
            this._audienceLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this._audienceLabel.Name = "_audienceLabel";
            this._audienceLabel.Size = new System.Drawing.Size(60, 15);
            this._audienceLabel.TabIndex = 6;
            this._audienceLabel.Text = "&Audience:";
            // 
            // _audienceTextBox
            // 
            this._audienceTextBox.Location = new System.Drawing.Point(99, 75);
            this._audienceTextBox.Margin = new System.Windows.Forms.Padding(2);
            this._audienceTextBox.Name = "_audienceTextBox";
            this._audienceTextBox.Size = new System.Drawing.Size(333, 23);
            this._audienceTextBox.TabIndex = 7;
            // 
            // _clientIdTextBox
            // 
            this._clientIdTextBox.Location = new System.Drawing.Point(99, 47);
            this._clientIdTextBox.Margin = new System.Windows.Forms.Padding(2);
            this._clientIdTextBox.Name = "_clientIdTextBox";
            this._clientIdTextBox.Size = new System.Drawing.Size(333, 23);
            this._clientIdTextBox.TabIndex = 3;
            // 
            // _clientIdLabel
            // 
            this._clientIdLabel.AutoSize = true;
            this._clientIdLabel.Location = new System.Drawing.Point(12, 51);
            this._clientIdLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this._clientIdLabel.Name = "_clientIdLabel";
            this._clientIdLabel.Size = new System.Drawing.Size(54, 15);
            this._clientIdLabel.TabIndex = 2;
            this._clientIdLabel.Text = "&Client Id:";
            // 
            // _authServerTextBox
            // 
            this._authServerTextBox.Location = new System.Drawing.Point(99, 18);
            this._authServerTextBox.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this._authServerTextBox.Name = "_authServerTextBox";
            this._authServerTextBox.Size = new System.Drawing.Size(333, 23);
            this._authServerTextBox.TabIndex = 1;
            // 
            // _labelAuthenticationServer
            // 
            this._labelAuthenticationServer.AutoSize = true;
            this._labelAuthenticationServer.Location = new System.Drawing.Point(12, 22);
            this._labelAuthenticationServer.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this._labelAuthenticationServer.Name = "_labelAuthenticationServer";
            this._labelAuthenticationServer.Size = new System.Drawing.Size(42, 15);
            this._labelAuthenticationServer.TabIndex = 0;
            this._labelAuthenticationServer.Text = "&Server:";
            // 
            // _groupBoxZalvatroCloudUrls
            // 
            this._groupBoxZalvatroCloudUrls.Controls.Add(this._zalvatroCloudTextBox);
            this._groupBoxZalvatroCloudUrls.Controls.Add(this._zalvatroCloudUrlLabel);
            this._groupBoxZalvatroCloudUrls.Location = new System.Drawing.Point(4, 114);
            this._groupBoxZalvatroCloudUrls.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this._groupBoxZalvatroCloudUrls.Name = "_groupBoxZalvatroCloudUrls";
            this._groupBoxZalvatroCloudUrls.Padding = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this._groupBoxZalvatroCloudUrls.Size = new System.Drawing.Size(440, 47);
            this._groupBoxZalvatroCloudUrls.TabIndex = 1;
            this._groupBoxZalvatroCloudUrls.TabStop = false;
            this._groupBoxZalvatroCloudUrls.Text = "ZALVATRO Cloud Connections";
            // 
            // _zalvatroCloudTextBox
            // 
            this._zalvatroCloudTextBox.Location = new System.Drawing.Point(99, 18);
            this._zalvatroCloudTextBox.Margin = new System.Windows.Forms.Padding(2);
            this._zalvatroCloudTextBox.Name = "_zalvatroCloudTextBox";
            this._zalvatroCloudTextBox.Size = new System.Drawing.Size(333, 23);
            this._zalvatroCloudTextBox.TabIndex = 1;
            this._zalvatroCloudTextBox.TextChanged += new System.EventHandler(this.ZalvatroCloudTextBox_TextChanged);
            // 
            // _zalvatroCloudUrlLabel
            // 
            this._zalvatroCloudUrlLabel.AutoSize = true;
            this._zalvatroCloudUrlLabel.Location = new System.Drawing.Point(12, 22);
            this._zalvatroCloudUrlLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this._zalvatroCloudUrlLabel.Name = "_zalvatroCloudUrlLabel";
            this._zalvatroCloudUrlLabel.Size = new System.Drawing.Size(65, 15);
            this._zalvatroCloudUrlLabel.TabIndex = 0;
            this._zalvatroCloudUrlLabel.Text = "&ZALVATRO Cloud:";
            // 
            // _defaultsButton
            // 
            this._defaultsButton.Location = new System.Drawing.Point(4, 230);
            this._defaultsButton.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this._defaultsButton.Name = "_defaultsButton";
            this._defaultsButton.Size = new System.Drawing.Size(117, 27);
            this._defaultsButton.TabIndex = 2;
            this._defaultsButton.Text = "&Reset Defaults";
            this._defaultsButton.UseVisualStyleBackColor = true;
            this._defaultsButton.Click += new System.EventHandler(this.DefaultsButton_Click);
            // 
            // _hostsGroupBox
            // 
            this._hostsGroupBox.Controls.Add(this._hostsComboBox);
            this._hostsGroupBox.Controls.Add(this._hostsRemoveButton);
            this._hostsGroupBox.Controls.Add(this._hostsAddButton);
            this._hostsGroupBox.Location = new System.Drawing.Point(4, 168);
            this._hostsGroupBox.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this._hostsGroupBox.Name = "_hostsGroupBox";
            this._hostsGroupBox.Padding = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this._hostsGroupBox.Size = new System.Drawing.Size(440, 54);
            this._hostsGroupBox.TabIndex = 5;
            this._hostsGroupBox.TabStop = false;
            this._hostsGroupBox.Text = "ZALVATRO Cloud Hosts";
            // 
            // _hostsComboBox
            // 
            this._hostsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._hostsComboBox.FormattingEnabled = true;
            this._hostsComboBox.Location = new System.Drawing.Point(12, 18);
            this._hostsComboBox.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this._hostsComboBox.Name = "_hostsComboBox";
            this._hostsComboBox.Size = new System.Drawing.Size(350, 23);
            this._hostsComboBox.TabIndex = 0;
            // 
            // _hostsRemoveButton
            // 
            this._hostsRemoveButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this._hostsRemoveButton.Image = ContentManager.UI.Properties.Resources.removeIcon;
            this._hostsRemoveButton.Location = new System.Drawing.Point(396, 16);
            this._hostsRemoveButton.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this._hostsRemoveButton.Name = "_hostsRemoveButton";
            this._hostsRemoveButton.Size = new System.Drawing.Size(28, 28);
            this._hostsRemoveButton.TabIndex = 2;
            this._hostsRemoveButton.UseVisualStyleBackColor = true;
            this._hostsRemoveButton.Click += new System.EventHandler(this.HostsRemoveButton_Click);
            // 
            // _hostsAddButton
            // 
            this._hostsAddButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this._hostsAddButton.Image = ContentManager.UI.Properties.Resources.addIcon;
            this._hostsAddButton.Location = new System.Drawing.Point(366, 16);
            this._hostsAddButton.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this._hostsAddButton.Name = "_hostsAddButton";
            this._hostsAddButton.Size = new System.Drawing.Size(28, 28);
            this._hostsAddButton.TabIndex = 1;
            this._hostsAddButton.UseVisualStyleBackColor = true;
            this._hostsAddButton.Click += new System.EventHandler(this.HostsAddButton_Click);
            // 
            // SettingsZalvatroCloudControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._hostsGroupBox);
            this.Controls.Add(this._defaultsButton);
            this.Controls.Add(this._groupBoxZalvatroCloudUrls);
            this.Controls.Add(this._groupAuthentication);
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "SettingsZalvatroCloudControl";
            this.Size = new System.Drawing.Size(457, 458);
            this._groupAuthentication.ResumeLayout(false);
            this._groupAuthentication.PerformLayout();
            this._groupBoxZalvatroCloudUrls.ResumeLayout(false);
            this._groupBoxZalvatroCloudUrls.PerformLayout();
            this._hostsGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox _groupAuthentication;
        private System.Windows.Forms.TextBox _clientIdTextBox;
        private System.Windows.Forms.Label _clientIdLabel;
        private System.Windows.Forms.TextBox _authServerTextBox;
        private System.Windows.Forms.Label _labelAuthenticationServer;
        private System.Windows.Forms.GroupBox _groupBoxZalvatroCloudUrls;
        private System.Windows.Forms.Label _audienceLabel;
        private System.Windows.Forms.TextBox _audienceTextBox;
        private System.Windows.Forms.TextBox _zalvatroCloudTextBox;
        private System.Windows.Forms.Label _zalvatroCloudUrlLabel;
        private System.Windows.Forms.Button _defaultsButton;
        private System.Windows.Forms.GroupBox _hostsGroupBox;
        private System.Windows.Forms.ComboBox _hostsComboBox;
        private System.Windows.Forms.Button _hostsRemoveButton;
        private System.Windows.Forms.Button _hostsAddButton;
    }
}
