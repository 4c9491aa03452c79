using System.ComponentModel;
using System.Windows.Forms;
using ZALVATRO.CloudDatabaseMigrationUtility.Properties;

namespace ZALVATRO.CloudDatabaseMigrationUtility
{
    public partial class ZalvatroCloudSettingsForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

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
            _audienceTextBox = new TextBox();
            _groupAuthentication = new GroupBox();
            _audienceLabel = new Label();
            _clientIdTextBox = new TextBox();
            _clientIdLabel = new Label();
            _authServerTextBox = new TextBox();
            _labelAuthenticationServer = new Label();
            _groupBoxZalvatroCloudUrls = new GroupBox();
            _zalvatroCloudTextBox = new TextBox();
            _zalvatroCloudUrlLabel = new Label();
            _defaultsButton = new Button();
            _okButton = new Button();
            _cancelButton = new Button();
            _groupBoxDatabaseConnection = new GroupBox();
            _disableADAutoLogonCheckbox = new CheckBox();
            _groupAuthentication.SuspendLayout();
            _groupBoxZalvatroCloudUrls.SuspendLayout();
            _groupBoxDatabaseConnection.SuspendLayout();
            SuspendLayout();
            // 
            // _audienceTextBox
            // 
            _audienceTextBox.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
            _audienceTextBox.Location = new System.Drawing.Point(85, 65);
            _audienceTextBox.Margin = new Padding(2);
            _audienceTextBox.Name = "_audienceTextBox";
            _audienceTextBox.Size = new System.Drawing.Size(350, 20);
            _audienceTextBox.TabIndex = 7;
            // 
            // _groupAuthentication
            // 
            _groupAuthentication.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
            _groupAuthentication.Controls.Add(_audienceLabel);
            _groupAuthentication.Controls.Add(_audienceTextBox);
            _groupAuthentication.Controls.Add(_clientIdTextBox);
            _groupAuthentication.Controls.Add(_clientIdLabel);
            _groupAuthentication.Controls.Add(_authServerTextBox);
            _groupAuthentication.Controls.Add(_labelAuthenticationServer);
            _groupAuthentication.Location = new System.Drawing.Point(12, 12);
            _groupAuthentication.Name = "_groupAuthentication";
            _groupAuthentication.Size = new System.Drawing.Size(441, 90);
            _groupAuthentication.TabIndex = 3;
            _groupAuthentication.TabStop = false;
            _groupAuthentication.Text = "Authentication";
            // 
            // _audienceLabel
            // 
            _audienceLabel.AutoSize = true;
            _audienceLabel.Location = new System.Drawing.Point(10, 68);
            _audienceLabel.Margin = new Padding(2, 0, 2, 0);
            _audienceLabel.Name = "_audienceLabel";
            _audienceLabel.Size = new System.Drawing.Size(55, 13);
            _audienceLabel.TabIndex = 6;
            _audienceLabel.Text = "&Audience:";
            // 
            // _clientIdTextBox
            // 
            _clientIdTextBox.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
            _clientIdTextBox.Location = new System.Drawing.Point(85, 41);
            _clientIdTextBox.Margin = new Padding(2);
            _clientIdTextBox.Name = "_clientIdTextBox";
            _clientIdTextBox.Size = new System.Drawing.Size(350, 20);
            _clientIdTextBox.TabIndex = 3;
            // 
            // _clientIdLabel
            // 
            _clientIdLabel.AutoSize = true;
            _clientIdLabel.Location = new System.Drawing.Point(10, 44);
            _clientIdLabel.Margin = new Padding(2, 0, 2, 0);
            _clientIdLabel.Name = "_clientIdLabel";
            _clientIdLabel.Size = new System.Drawing.Size(48, 13);
            _clientIdLabel.TabIndex = 2;
            _clientIdLabel.Text = "&Client Id:";
            // 
            // _authServerTextBox
            // 
            _authServerTextBox.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
            _authServerTextBox.Location = new System.Drawing.Point(85, 16);
            _authServerTextBox.Name = "_authServerTextBox";
            _authServerTextBox.Size = new System.Drawing.Size(350, 20);
            _authServerTextBox.TabIndex = 1;
            // 
            // _labelAuthenticationServer
            // 
            _labelAuthenticationServer.AutoSize = true;
            _labelAuthenticationServer.Location = new System.Drawing.Point(10, 19);
            _labelAuthenticationServer.Name = "_labelAuthenticationServer";
            _labelAuthenticationServer.Size = new System.Drawing.Size(41, 13);
            _labelAuthenticationServer.TabIndex = 0;
            _labelAuthenticationServer.Text = "&Server:";
            // 
            // _groupBoxZalvatroCloudUrls
            // 
            _groupBoxZalvatroCloudUrls.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
            _groupBoxZalvatroCloudUrls.Controls.Add(_zalvatroCloudTextBox);
            _groupBoxZalvatroCloudUrls.Controls.Add(_zalvatroCloudUrlLabel);
            _groupBoxZalvatroCloudUrls.Location = new System.Drawing.Point(12, 108);
            _groupBoxZalvatroCloudUrls.Name = "_groupBoxZalvatroCloudUrls";
            _groupBoxZalvatroCloudUrls.Size = new System.Drawing.Size(441, 41);
            _groupBoxZalvatroCloudUrls.TabIndex = 4;
            _groupBoxZalvatroCloudUrls.TabStop = false;
            _groupBoxZalvatroCloudUrls.Text = "ZALVATRO Cloud Connections";
            // 
            // _zalvatroCloudTextBox
            // 
            _zalvatroCloudTextBox.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
            _zalvatroCloudTextBox.Location = new System.Drawing.Point(85, 16);
            _zalvatroCloudTextBox.Margin = new Padding(2);
            _zalvatroCloudTextBox.Name = "_zalvatroCloudTextBox";
            _zalvatroCloudTextBox.Size = new System.Drawing.Size(350, 20);
            _zalvatroCloudTextBox.TabIndex = 1;
            // 
            // _zalvatroCloudUrlLabel
            // 
            _zalvatroCloudUrlLabel.AutoSize = true;
            _zalvatroCloudUrlLabel.Location = new System.Drawing.Point(10, 19);
            _zalvatroCloudUrlLabel.Margin = new Padding(2, 0, 2, 0);
            _zalvatroCloudUrlLabel.Name = "_zalvatroCloudUrlLabel";
            _zalvatroCloudUrlLabel.Size = new System.Drawing.Size(60, 13);
            _zalvatroCloudUrlLabel.TabIndex = 0;
            _zalvatroCloudUrlLabel.Text = "&ZALVATRO Cloud:";
            // 
            // _defaultsButton
            // 
            _defaultsButton.Location = new System.Drawing.Point(12, 208);
            _defaultsButton.Name = "_defaultsButton";
            _defaultsButton.Size = new System.Drawing.Size(100, 23);
            _defaultsButton.TabIndex = 5;
            _defaultsButton.Text = "&Reset Defaults";
            _defaultsButton.UseVisualStyleBackColor = true;
            _defaultsButton.Click += new System.EventHandler(DefaultsButton_Click);
            // 
            // _okButton
            // 
            _okButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            _okButton.DialogResult = DialogResult.OK;
            _okButton.Location = new System.Drawing.Point(291, 244);
            _okButton.Name = "_okButton";
            _okButton.Size = new System.Drawing.Size(75, 23);
            _okButton.TabIndex = 6;
            _okButton.Text = "OK";
            _okButton.UseVisualStyleBackColor = true;
            // 
            // _cancelButton
            // 
            _cancelButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            _cancelButton.DialogResult = DialogResult.Cancel;
            _cancelButton.Location = new System.Drawing.Point(372, 244);
            _cancelButton.Name = "_cancelButton";
            _cancelButton.Size = new System.Drawing.Size(75, 23);
            _cancelButton.TabIndex = 7;
            _cancelButton.Text = "Cancel";
            _cancelButton.UseVisualStyleBackColor = true;
            // 
            // _groupBoxDatabaseConnection
            // 
            _groupBoxDatabaseConnection.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
            _groupBoxDatabaseConnection.Controls.Add(_disableADAutoLogonCheckbox);
            _groupBoxDatabaseConnection.Location = new System.Drawing.Point(14, 155);
            _groupBoxDatabaseConnection.Name = "_groupBoxDatabaseConnection";
            _groupBoxDatabaseConnection.Size = new System.Drawing.Size(441, 41);
            _groupBoxDatabaseConnection.TabIndex = 5;
            _groupBoxDatabaseConnection.TabStop = false;
            _groupBoxDatabaseConnection.Text = "Database Connection";
            // 
            // _disableADAutoLogonCheckbox
            // 
            _disableADAutoLogonCheckbox.AutoSize = true;
            _disableADAutoLogonCheckbox.Location = new System.Drawing.Point(11, 18);
            _disableADAutoLogonCheckbox.Name = "_disableADAutoLogonCheckbox";
            _disableADAutoLogonCheckbox.Size = new System.Drawing.Size(192, 17);
            _disableADAutoLogonCheckbox.TabIndex = 0;
            _disableADAutoLogonCheckbox.Text = "&Disable Active Directory auto-logon";
            _disableADAutoLogonCheckbox.UseVisualStyleBackColor = true;
            // 
            // ZalvatroCloudSettingsForm
            // 
            AcceptButton = _okButton;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = _cancelButton;
            ClientSize = new System.Drawing.Size(467, 279);
            Controls.Add(_groupBoxDatabaseConnection);
            Controls.Add(_cancelButton);
            Controls.Add(_okButton);
            Controls.Add(_groupAuthentication);
            Controls.Add(_groupBoxZalvatroCloudUrls);
            Controls.Add(_defaultsButton);
            Icon = Resources.DatabaseMigrationUtility;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ZalvatroCloudSettingsForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "ZALVATRO Cloud Settings";
            _groupAuthentication.ResumeLayout(false);
            _groupAuthentication.PerformLayout();
            _groupBoxZalvatroCloudUrls.ResumeLayout(false);
            _groupBoxZalvatroCloudUrls.PerformLayout();
            _groupBoxDatabaseConnection.ResumeLayout(false);
            _groupBoxDatabaseConnection.PerformLayout();
            ResumeLayout(false);
        }

        #endregion

        private TextBox _audienceTextBox;
        private GroupBox _groupAuthentication;
        private TextBox _clientIdTextBox;
        private Label _clientIdLabel;
        private TextBox _authServerTextBox;
        private Label _labelAuthenticationServer;
        private GroupBox _groupBoxZalvatroCloudUrls;
        private TextBox _zalvatroCloudTextBox;
        private Label _zalvatroCloudUrlLabel;
        private Button _defaultsButton;
        private Button _okButton;
        private Button _cancelButton;
        private Label _audienceLabel;
        private GroupBox _groupBoxDatabaseConnection;
        private CheckBox _disableADAutoLogonCheckbox;
    }
}
