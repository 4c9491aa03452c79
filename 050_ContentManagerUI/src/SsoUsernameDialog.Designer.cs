namespace ContentManager.UI
{
    using System.CodeDom.Compiler;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Forms;

    /// <summary>
    /// Class SsoUsernameDialog.
    /// Implements the <see cref="System.Windows.Forms.Form"/>.
    /// </summary>
    /// <seealso cref="System.Windows.Forms.Form"/>
    [GeneratedCode("System.Windows.Forms.Design", "17.0.0.0")]
    public partial class SsoUsernameDialog
    {
        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="System.Windows.Forms.UserControl"/> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// This method is required for Windows Forms designer support. Do not change the method contents inside the source
        /// code editor. The Forms designer might not be able to load this method if it was changed manually.
        /// </summary>
        [MemberNotNull(nameof(_nextButton))]
        [MemberNotNull(nameof(_cancelButton))]
        [MemberNotNull(nameof(_emailAddressLabel))]
        [MemberNotNull(nameof(_inputTextBox))]
        [MemberNotNull(nameof(_regionComboBox))]
        [MemberNotNull(nameof(_regionLabel))]
        [MemberNotNull(nameof(imagePanel))]
        [MemberNotNull(nameof(_settingsButton))]
        [MemberNotNull(nameof(buttonPanel))]
        private void InitializeComponent()
        {
            this._nextButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this._emailAddressLabel = new System.Windows.Forms.Label();
            this._inputTextBox = new System.Windows.Forms.TextBox();
            this._regionComboBox = new System.Windows.Forms.ComboBox();
            this._regionLabel = new System.Windows.Forms.Label();
            this.imagePanel = new System.Windows.Forms.Panel();
            this._settingsButton = new System.Windows.Forms.LinkLabel();
            this.buttonPanel = new System.Windows.Forms.Panel();
            this.buttonPanel.SuspendLayout();
            this.SuspendLayout();

            // _nextButton
            //
            this._nextButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._nextButton.Location = new System.Drawing.Point(78, 0);
            this._nextButton.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this._nextButton.Name = "_nextButton";
            this._nextButton.Size = new System.Drawing.Size(70, 25);
            this._nextButton.TabIndex = 7;
            this._nextButton.Text = "Next";
            this._nextButton.UseVisualStyleBackColor = true;

            // _cancelButton
            //
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Location = new System.Drawing.Point(0, 0);
            this._cancelButton.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.Size = new System.Drawing.Size(70, 25);
            this._cancelButton.TabIndex = 6;
            this._cancelButton.Text = "Cancel";
            this._cancelButton.UseVisualStyleBackColor = true;

            // _emailAddressLabel
            //
            this._emailAddressLabel.AutoSize = true;
            this._emailAddressLabel.Location = new System.Drawing.Point(267, 20);
            this._emailAddressLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this._emailAddressLabel.Name = "_emailAddressLabel";
            this._emailAddressLabel.Size = new System.Drawing.Size(81, 15);
            this._emailAddressLabel.TabIndex = 0;
            this._emailAddressLabel.Text = "Email Address";

            // _inputTextBox
            //
            this._inputTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this._inputTextBox.Location = new System.Drawing.Point(267, 38);
            this._inputTextBox.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this._inputTextBox.Name = "_inputTextBox";
            this._inputTextBox.Size = new System.Drawing.Size(250, 23);
            this._inputTextBox.TabIndex = 1;

            // _regionComboBox
            //
            this._regionComboBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this._regionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._regionComboBox.FormattingEnabled = true;
            this._regionComboBox.Location = new System.Drawing.Point(267, 93);
            this._regionComboBox.Name = "_regionComboBox";
            this._regionComboBox.Size = new System.Drawing.Size(250, 23);
            this._regionComboBox.TabIndex = 3;

            // _regionLabel
            //
            this._regionLabel.AutoSize = true;
            this._regionLabel.Location = new System.Drawing.Point(267, 75);
            this._regionLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this._regionLabel.Name = "_regionLabel";
            this._regionLabel.Size = new System.Drawing.Size(44, 15);
            this._regionLabel.TabIndex = 2;
            this._regionLabel.Text = "Region";

            // imagePanel
            //
            this.imagePanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.imagePanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(236)))), ((int)(((byte)(237)))));
            this.imagePanel.BackgroundImage = global::ContentManager.UI.Properties.Resources.LoginUsernameDialogImage;
            this.imagePanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.imagePanel.Location = new System.Drawing.Point(0, 0);
            this.imagePanel.Name = "imagePanel";
            this.imagePanel.Size = new System.Drawing.Size(250, 211);
            this.imagePanel.TabIndex = 7;

            // _settingsButton
            //
            this._settingsButton.ActiveLinkColor = System.Drawing.Color.Blue;
            this._settingsButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this._settingsButton.AutoSize = true;
            this._settingsButton.Location = new System.Drawing.Point(267, 170);
            this._settingsButton.Name = "_settingsButton";
            this._settingsButton.Size = new System.Drawing.Size(49, 15);
            this._settingsButton.TabIndex = 4;
            this._settingsButton.TabStop = true;
            this._settingsButton.Text = "Settings";
            this._settingsButton.VisitedLinkColor = System.Drawing.Color.Blue;
            this._settingsButton.Click += this.SettingsButton_Click;

            // buttonPanel
            //
            this.buttonPanel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.buttonPanel.Controls.Add(this._nextButton);
            this.buttonPanel.Controls.Add(this._cancelButton);
            this.buttonPanel.Location = new System.Drawing.Point(370, 165);
            this.buttonPanel.Name = "buttonPanel";
            this.buttonPanel.Size = new System.Drawing.Size(147, 25);
            this.buttonPanel.TabIndex = 5;

            // SsoUsernameDialog
            //
            this.AcceptButton = this._nextButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancelButton;
            this.ClientSize = new System.Drawing.Size(534, 211);
            this.Controls.Add(this.buttonPanel);
            this.Controls.Add(this._settingsButton);
            this.Controls.Add(this.imagePanel);
            this.Controls.Add(this._regionLabel);
            this.Controls.Add(this._regionComboBox);
            this.Controls.Add(this._inputTextBox);
            this.Controls.Add(this._emailAddressLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = global::ContentManager.UI.Properties.Resources.ContentManagerClient;
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(464, 150);
            this.Name = "SsoUsernameDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Login";
            this.buttonPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// The designer components container.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The next button.
        /// </summary>
        private Button _nextButton;

        /// <summary>
        /// The cancel button.
        /// </summary>
        private Button _cancelButton;

        /// <summary>
        /// The email address label.
        /// </summary>
        private Label _emailAddressLabel;

        /// <summary>
        /// The input text box.
        /// </summary>
        private TextBox _inputTextBox;

        /// <summary>
        /// The region dropdown
        /// </summary>
        private ComboBox _regionComboBox;

        /// <summary>
        /// The region label
        /// </summary>
        private Label _regionLabel;

        /// <summary>
        /// An image panel
        /// </summary>
        private Panel imagePanel;

        /// <summary>
        /// Login settings button
        /// </summary>
        private LinkLabel _settingsButton;

        /// <summary>
        /// The panel containing the next and back buttons
        /// </summary>
        private Panel buttonPanel;
    }
}
