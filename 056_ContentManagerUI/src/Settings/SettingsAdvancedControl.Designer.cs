namespace ContentManager.UI.Settings
{
	partial class SettingsAdvancedControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.GroupBox _groupBoxAuthentication;
        private System.Windows.Forms.RadioButton _radioButtonCloseApp;
        private System.Windows.Forms.RadioButton _radioButtonDefault;
        private System.Windows.Forms.GroupBox _proxyGroupBox;
        private System.Windows.Forms.CheckBox _proxyCheckBox;
        private System.Windows.Forms.Label _proxyUseSemicolonsLabel;
        private ContentManager.UI.CustomDropDownControl _proxySettingsDropDown;
        private System.Windows.Forms.Label _proxyExceptionsLabel;
        private System.Windows.Forms.TextBox _proxyExceptionsTextBox;
        private System.Windows.Forms.GroupBox _groupBoxActiveDirectory;
        private System.Windows.Forms.CheckBox _checkBoxDisableAuto;
        private System.Windows.Forms.GroupBox _groupBoxChromium;
        private System.Windows.Forms.CheckBox _checkBoxEnableDebugging;
        private System.Windows.Forms.GroupBox groupBoxEdge;
        private System.Windows.Forms.CheckBox _checkBoxEnableDebuggingEdge;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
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
            this._groupBoxAuthentication = new System.Windows.Forms.GroupBox();
            this._radioButtonCloseApp = new System.Windows.Forms.RadioButton();
            this._radioButtonDefault = new System.Windows.Forms.RadioButton();
            this._proxyGroupBox = new System.Windows.Forms.GroupBox();
            this._proxyCheckBox = new System.Windows.Forms.CheckBox();
            this._proxyUseSemicolonsLabel = new System.Windows.Forms.Label();
            this._proxySettingsDropDown = new ContentManager.UI.CustomDropDownControl();
            this._proxyExceptionsLabel = new System.Windows.Forms.Label();
            this._proxyExceptionsTextBox = new System.Windows.Forms.TextBox();
            this._groupBoxActiveDirectory = new System.Windows.Forms.GroupBox();
            this._checkBoxDisableAuto = new System.Windows.Forms.CheckBox();
            this._groupBoxChromium = new System.Windows.Forms.GroupBox();
            this._checkBoxEnableDebugging = new System.Windows.Forms.CheckBox();
            this.groupBoxEdge = new System.Windows.Forms.GroupBox();
            this._checkBoxEnableDebuggingEdge = new System.Windows.Forms.CheckBox();
            this._groupBoxAuthentication.SuspendLayout();
            this._proxyGroupBox.SuspendLayout();
            this._groupBoxActiveDirectory.SuspendLayout();
            this._groupBoxChromium.SuspendLayout();
            this.groupBoxEdge.SuspendLayout();
            this.SuspendLayout();
            // 
            // _groupBoxAuthentication
            // 
            this._groupBoxAuthentication.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._groupBoxAuthentication.Controls.Add(this._radioButtonCloseApp);
            this._groupBoxAuthentication.Controls.Add(this._radioButtonDefault);
            this._groupBoxAuthentication.Location = new System.Drawing.Point(3, 6);
            this._groupBoxAuthentication.Name = "_groupBoxAuthentication";
            this._groupBoxAuthentication.Size = new System.Drawing.Size(377, 64);
            this._groupBoxAuthentication.TabIndex = 4;
            this._groupBoxAuthentication.TabStop = false;
            this._groupBoxAuthentication.Text = "When Authentication Fails";
            // 
            // _radioButtonCloseApp
            // 
            this._radioButtonCloseApp.AutoSize = true;
            this._radioButtonCloseApp.Location = new System.Drawing.Point(10, 42);
            this._radioButtonCloseApp.Name = "_radioButtonCloseApp";
            this._radioButtonCloseApp.Size = new System.Drawing.Size(105, 17);
            this._radioButtonCloseApp.TabIndex = 1;
            this._radioButtonCloseApp.TabStop = true;
            this._radioButtonCloseApp.Text = "&Close application";
            this._radioButtonCloseApp.UseVisualStyleBackColor = true;
            this._radioButtonCloseApp.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
            // 
            // _radioButtonDefault
            // 
            this._radioButtonDefault.AutoSize = true;
            this._radioButtonDefault.Location = new System.Drawing.Point(10, 19);
            this._radioButtonDefault.Name = "_radioButtonDefault";
            this._radioButtonDefault.Size = new System.Drawing.Size(248, 17);
            this._radioButtonDefault.TabIndex = 0;
            this._radioButtonDefault.TabStop = true;
            this._radioButtonDefault.Text = "A&llow user to open another connection (default)";
            this._radioButtonDefault.UseVisualStyleBackColor = true;
            this._radioButtonDefault.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
            // 
            // _proxyGroupBox
            // 
            this._proxyGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right))); 
            this._proxyGroupBox.Controls.Add(this._proxyCheckBox);
            this._proxyGroupBox.Controls.Add(this._proxyUseSemicolonsLabel);
            this._proxyGroupBox.Controls.Add(this._proxySettingsDropDown);
            this._proxyGroupBox.Controls.Add(this._proxyExceptionsLabel);
            this._proxyGroupBox.Controls.Add(this._proxyExceptionsTextBox);
            this._proxyGroupBox.Location = new System.Drawing.Point(3, 225);
            this._proxyGroupBox.Name = "_proxyGroupBox";
            this._proxyGroupBox.Size = new System.Drawing.Size(377, 86);
            this._proxyGroupBox.TabIndex = 5;
            this._proxyGroupBox.TabStop = false;
            this._proxyGroupBox.Text = "Proxy";
            // 
            // _proxyCheckBox
            // 
            this._proxyCheckBox.AutoSize = true;
            this._proxyCheckBox.Location = new System.Drawing.Point(15, 19);
            this._proxyCheckBox.Name = "_proxyCheckBox";
            this._proxyCheckBox.Size = new System.Drawing.Size(73, 17);
            this._proxyCheckBox.TabIndex = 0;
            this._proxyCheckBox.Text = "Use &proxy";
            this._proxyCheckBox.UseVisualStyleBackColor = true;
            this._proxyCheckBox.CheckedChanged += new System.EventHandler(this._proxyCheckBox_CheckedChanged);
            // 
            // _proxyUseSemicolonsLabel
            // 
            this._proxyUseSemicolonsLabel.AutoSize = true;
            this._proxyUseSemicolonsLabel.Location = new System.Drawing.Point(98, 65);
            this._proxyUseSemicolonsLabel.Name = "_proxyUseSemicolonsLabel";
            this._proxyUseSemicolonsLabel.Size = new System.Drawing.Size(171, 13);
            this._proxyUseSemicolonsLabel.TabIndex = 4;
            this._proxyUseSemicolonsLabel.Text = "Use semicolons to separate entries";
            // 
            // _proxySettingsDropDown
            // 
            this._proxySettingsDropDown.DropDownStyle = ContentManager.UI.CustomDropDownStyle.LinkLabel;
            this._proxySettingsDropDown.Location = new System.Drawing.Point(98, 20);
            this._proxySettingsDropDown.Name = "_proxySettingsDropDown";
            this._proxySettingsDropDown.Size = new System.Drawing.Size(158, 21);
            this._proxySettingsDropDown.TabIndex = 1;
            this._proxySettingsDropDown.Text = "_proxySettingsDropDown";
            // 
            // _proxyExceptionsLabel
            // 
            this._proxyExceptionsLabel.AutoSize = true;
            this._proxyExceptionsLabel.Location = new System.Drawing.Point(15, 45);
            this._proxyExceptionsLabel.Name = "_proxyExceptionsLabel";
            this._proxyExceptionsLabel.Size = new System.Drawing.Size(62, 13);
            this._proxyExceptionsLabel.TabIndex = 2;
            this._proxyExceptionsLabel.Text = "E&xceptions:";
            // 
            // _proxyExceptionsTextBox
            // 
            this._proxyExceptionsTextBox.Anchor = ((System.Windows.Forms.AnchorStyles) 
                        (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._proxyExceptionsTextBox.Location = new System.Drawing.Point(98, 42);
            this._proxyExceptionsTextBox.Name = "_proxyExceptionsTextBox";
            this._proxyExceptionsTextBox.Size = new System.Drawing.Size(272, 20);
            this._proxyExceptionsTextBox.TabIndex = 3;
            // 
            // _groupBoxActiveDirectory
            // 
            this._groupBoxActiveDirectory.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));             
            this._groupBoxActiveDirectory.Controls.Add(this._checkBoxDisableAuto);
            this._groupBoxActiveDirectory.Location = new System.Drawing.Point(3, 76);
            this._groupBoxActiveDirectory.Name = "_groupBoxActiveDirectory";
            this._groupBoxActiveDirectory.Size = new System.Drawing.Size(377, 43);
            this._groupBoxActiveDirectory.TabIndex = 5;
            this._groupBoxActiveDirectory.TabStop = false;
            this._groupBoxActiveDirectory.Text = "Active Directory";
            // 
            // _checkBoxDisableAuto
            // 
            this._checkBoxDisableAuto.AutoSize = true;
            this._checkBoxDisableAuto.Location = new System.Drawing.Point(15, 20);
            this._checkBoxDisableAuto.Name = "_checkBoxDisableAuto";
            this._checkBoxDisableAuto.Size = new System.Drawing.Size(110, 17);
            this._checkBoxDisableAuto.TabIndex = 0;
            this._checkBoxDisableAuto.Text = "Disable auto-login";
            this._checkBoxDisableAuto.UseVisualStyleBackColor = true;
            // 
            // _groupBoxChromium
            // 
            this._groupBoxChromium.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._groupBoxChromium.Controls.Add(this._checkBoxEnableDebugging);
            this._groupBoxChromium.Location = new System.Drawing.Point(3, 125);
            this._groupBoxChromium.Name = "_groupBoxChromium";
            this._groupBoxChromium.Size = new System.Drawing.Size(377, 43);
            this._groupBoxChromium.TabIndex = 5;
            this._groupBoxChromium.TabStop = false;
            this._groupBoxChromium.Text = "Chromium";
            // 
            // _checkBoxEnableDebugging
            // 
            this._checkBoxEnableDebugging.AutoSize = true;
            this._checkBoxEnableDebugging.Location = new System.Drawing.Point(15, 20);
            this._checkBoxEnableDebugging.Name = "_checkBoxEnableDebugging";
            this._checkBoxEnableDebugging.Size = new System.Drawing.Size(175, 17);
            this._checkBoxEnableDebugging.TabIndex = 0;
            this._checkBoxEnableDebugging.Text = "Enable debugging on port 8080";
            this._checkBoxEnableDebugging.UseVisualStyleBackColor = true;
            // 
            // groupBoxEdge
            // 
            this.groupBoxEdge.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxEdge.Controls.Add(this._checkBoxEnableDebuggingEdge);
            this.groupBoxEdge.Location = new System.Drawing.Point(4, 175);
            this.groupBoxEdge.Name = "groupBoxEdge";
            this.groupBoxEdge.Size = new System.Drawing.Size(377, 43);
            this.groupBoxEdge.TabIndex = 6;
            this.groupBoxEdge.TabStop = false;
            this.groupBoxEdge.Text = "Edge";
            // 
            // _checkBoxEnableDebuggingEdge
            // 
            this._checkBoxEnableDebuggingEdge.AutoSize = true;
            this._checkBoxEnableDebuggingEdge.Location = new System.Drawing.Point(15, 20);
            this._checkBoxEnableDebuggingEdge.Name = "_checkBoxEnableDebuggingEdge";
            this._checkBoxEnableDebuggingEdge.Size = new System.Drawing.Size(175, 17);
            this._checkBoxEnableDebuggingEdge.TabIndex = 0;
            this._checkBoxEnableDebuggingEdge.Text = "Enable debugging on port 8081";
            this._checkBoxEnableDebuggingEdge.UseVisualStyleBackColor = true;
            // 
            // SettingsAdvancedControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxEdge);
            this.Controls.Add(this._groupBoxChromium);
            this.Controls.Add(this._groupBoxActiveDirectory);
            this.Controls.Add(this._proxyGroupBox);
            this.Controls.Add(this._groupBoxAuthentication);
            this.Name = "SettingsAdvancedControl";
            this.Size = new System.Drawing.Size(392, 320);
            this._groupBoxAuthentication.ResumeLayout(false);
            this._groupBoxAuthentication.PerformLayout();
            this._proxyGroupBox.ResumeLayout(false);
            this._proxyGroupBox.PerformLayout();
            this._groupBoxActiveDirectory.ResumeLayout(false);
            this._groupBoxActiveDirectory.PerformLayout();
            this._groupBoxChromium.ResumeLayout(false);
            this._groupBoxChromium.PerformLayout();
            this.groupBoxEdge.ResumeLayout(false);
            this.groupBoxEdge.PerformLayout();
            this.ResumeLayout(false);
        }

		#endregion //Component Designer generated code
	}//class
}//namespace
