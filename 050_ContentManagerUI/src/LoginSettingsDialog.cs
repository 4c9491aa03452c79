/*
 * Hosts the login settings editor: a cloud settings control, an optional feature options control,
 * a proxy group and OK/Cancel buttons, all tied to one LoginSettingsViewModel. Read fills the
 * child controls from the view model, and Write copies their values back into it. A caller
 * therefore runs Read before showing the dialog and Write after it closes with OK. The proxy
 * button only launches a system settings window and changes no view-model state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.UI.Settings;
using System.Diagnostics;
using System.IO;

namespace ContentManager.UI
{
    public class LoginSettingsDialog : Form
    {
        private readonly LoginSettingsViewModel _viewModel;

        #region Construction
        public LoginSettingsDialog(LoginSettingsViewModel viewModel)
        {
            InitializeComponent();

            _viewModel = viewModel;
        }
        #endregion

        #region Methods
        public void Read()
        {
            // The cloud control is loaded every time. The options control is loaded only when the
            // view model has feature visibility settings; otherwise it is hidden.
            _settingsZalvatroCloudControl.Read(_viewModel);
            if (_viewModel.ShowFeatureOptions)
            {
                _settingsOptionsControl.Read(_viewModel);
            }
            else
            {
                _settingsOptionsControl.Visible = false;
            }
        }

        public void Write()
        {
            _settingsZalvatroCloudControl.Write(_viewModel);
            // Uses the same test as Read, so a hidden options control never writes into the view
            // model.
            if (_viewModel.ShowFeatureOptions)
            {
                _settingsOptionsControl.Write(_viewModel);
            }
        }
        #endregion

        #region EventHandlers
        private void ProxySettingsButton_Click(object sender, EventArgs e)
        {
            // Starts control.exe from the Windows system folder with the applet argument below.
            // UseShellExecute hands the launch to the shell, and the returned process is neither
            // awaited nor kept.
            var startInfo = new ProcessStartInfo {
                FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "control.exe"),
                Arguments = "inetcpl.cpl,,4",
                UseShellExecute = true };
            Process.Start(startInfo);
        }
        #endregion

        #region Designer Code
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

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            _settingsZalvatroCloudControl = new SettingsZalvatroCloudControl();
            _okButton = new Button();
            _cancelButton = new Button();
            _settingsOptionsControl = new SettingsOptionsControl();
            _proxyGroupBox = new GroupBox();
            _proxySettingsButton = new Button();
            _proxyLabel = new Label();
            _proxyGroupBox.SuspendLayout();
            SuspendLayout();
            // 
            // _settingsZalvatroCloudControl
            // 
            _settingsZalvatroCloudControl.Location = new Point(0, 13);
            _settingsZalvatroCloudControl.Margin = new Padding(5, 4, 5, 4);
            _settingsZalvatroCloudControl.Name = "_settingsZalvatroCloudControl";
            _settingsZalvatroCloudControl.Size = new Size(522, 361);
            _settingsZalvatroCloudControl.TabIndex = 0;
            // 
            // _okButton
            // 
            _okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _okButton.DialogResult = DialogResult.OK;
            _okButton.Location = new Point(327, 620);
            _okButton.Margin = new Padding(3, 4, 3, 4);
            _okButton.Name = "_okButton";
            _okButton.Size = new Size(86, 31);
            _okButton.TabIndex = 5;
            _okButton.Text = "OK";
            _okButton.UseVisualStyleBackColor = true;
            // 
            // _cancelButton
            // 
            _cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _cancelButton.DialogResult = DialogResult.Cancel;
            _cancelButton.Location = new Point(419, 620);
            _cancelButton.Margin = new Padding(3, 4, 3, 4);
            _cancelButton.Name = "_cancelButton";
            _cancelButton.Size = new Size(86, 31);
            _cancelButton.TabIndex = 6;
            _cancelButton.Text = "Cancel";
            _cancelButton.UseVisualStyleBackColor = true;
            // 
            // _settingsOptionsControl
            // 
            _settingsOptionsControl.Location = new Point(5, 380);
            _settingsOptionsControl.Margin = new Padding(5, 4, 5, 4);
            _settingsOptionsControl.Name = "_settingsOptionsControl";
            _settingsOptionsControl.Size = new Size(503, 145);
            _settingsOptionsControl.TabIndex = 1;
            // 
            // _proxyGroupBox
            // 
            _proxyGroupBox.Controls.Add(_proxySettingsButton);
            _proxyGroupBox.Controls.Add(_proxyLabel);
            _proxyGroupBox.Location = new Point(5, 528);
            _proxyGroupBox.Margin = new Padding(3, 4, 3, 4);
            _proxyGroupBox.Name = "_proxyGroupBox";
            _proxyGroupBox.Padding = new Padding(3, 4, 3, 4);
            _proxyGroupBox.Size = new Size(503, 63);
            _proxyGroupBox.TabIndex = 2;
            _proxyGroupBox.TabStop = false;
            _proxyGroupBox.Text = "Proxy";
            // 
            // _proxySettingsButton
            // 
            _proxySettingsButton.Image = Properties.Resources.PopOutIcon;
            _proxySettingsButton.Location = new Point(463, 20);
            _proxySettingsButton.Margin = new Padding(3, 4, 3, 4);
            _proxySettingsButton.Name = "_proxySettingsButton";
            _proxySettingsButton.Size = new Size(27, 32);
            _proxySettingsButton.TabIndex = 4;
            _proxySettingsButton.UseVisualStyleBackColor = true;
            _proxySettingsButton.Click += ProxySettingsButton_Click;
            // 
            // _proxyLabel
            // 
            _proxyLabel.AutoSize = true;
            _proxyLabel.Location = new Point(9, 27);
            _proxyLabel.Name = "_proxyLabel";
            _proxyLabel.Size = new Size(251, 20);
            _proxyLabel.TabIndex = 3;
            _proxyLabel.Text = "Open your computer's proxy settings";
            // 
            // LoginSettingsDialog
            // 
            AcceptButton = _okButton;
            AutoScaleDimensions = new SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = _cancelButton;
            ClientSize = new Size(519, 667);
            Controls.Add(_proxyGroupBox);
            Controls.Add(_settingsOptionsControl);
            Controls.Add(_cancelButton);
            Controls.Add(_okButton);
            Controls.Add(_settingsZalvatroCloudControl);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = Properties.Resources.ContentManagerClient;
            Margin = new Padding(3, 4, 3, 4);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "LoginSettingsDialog";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Login Settings";
            _proxyGroupBox.ResumeLayout(false);
            _proxyGroupBox.PerformLayout();
            ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components;
        private SettingsZalvatroCloudControl _settingsZalvatroCloudControl;
        private Button _okButton;
        private Button _cancelButton;
        private SettingsOptionsControl _settingsOptionsControl;
        private GroupBox _proxyGroupBox;
        private Button _proxySettingsButton;
        private Label _proxyLabel;
        #endregion
    }
}
