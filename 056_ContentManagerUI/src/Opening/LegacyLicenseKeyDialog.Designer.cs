using GalaSoft.MvvmLight.Messaging;

namespace ContentManager.UI.Opening
{
    partial class LegacyLicenseKeyDialog
    {
        System.ComponentModel.IContainer components = null;
        System.Windows.Forms.Label _licenseKeyLabel;
        System.Windows.Forms.Button _okButton;
        System.Windows.Forms.Button _cancelButton;
        System.Windows.Forms.Label _descriptionLabel;
        LegacyLicenseKeyControl _licenseKeyControl;
        System.Windows.Forms.Button _pasteButton;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Messenger.Default.Unregister(this);
                _viewModel.Cleanup();
            }
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            _licenseKeyLabel = new System.Windows.Forms.Label();
            _okButton = new System.Windows.Forms.Button();
            _cancelButton = new System.Windows.Forms.Button();
            _descriptionLabel = new System.Windows.Forms.Label();
            _pasteButton = new System.Windows.Forms.Button();
            _licenseKeyControl = new LegacyLicenseKeyControl();
            SuspendLayout();
            // 
            // _licenseKeyLabel
            // 
            _licenseKeyLabel.AutoSize = true;
            _licenseKeyLabel.Location = new System.Drawing.Point(12, 9);
            _licenseKeyLabel.Name = "_licenseKeyLabel";
            _licenseKeyLabel.Size = new System.Drawing.Size(67, 13);
            _licenseKeyLabel.TabIndex = 0;
            _licenseKeyLabel.Text = "&License key:";
            // 
            // _okButton
            // 
            _okButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom |
                               System.Windows.Forms.AnchorStyles.Right;
            _okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            _okButton.Location = new System.Drawing.Point(320, 295);
            _okButton.Name = "_okButton";
            _okButton.Size = new System.Drawing.Size(75, 23);
            _okButton.TabIndex = 9;
            _okButton.Text = "OK";
            _okButton.UseVisualStyleBackColor = true;
            // 
            // _cancelButton
            // 
            _cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom |
                                   System.Windows.Forms.AnchorStyles.Right;
            _cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            _cancelButton.Location = new System.Drawing.Point(401, 295);
            _cancelButton.Name = "_cancelButton";
            _cancelButton.Size = new System.Drawing.Size(75, 23);
            _cancelButton.TabIndex = 10;
            _cancelButton.Text = "Cancel";
            _cancelButton.UseVisualStyleBackColor = true;
            // 
            // _descriptionLabel
            // 
            _descriptionLabel.AutoSize = true;
            _descriptionLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            _descriptionLabel.Location = new System.Drawing.Point(9, 35);
            _descriptionLabel.MaximumSize = new System.Drawing.Size(466, 800);
            _descriptionLabel.MinimumSize = new System.Drawing.Size(466, 15);
            _descriptionLabel.Name = "_descriptionLabel";
            _descriptionLabel.Size = new System.Drawing.Size(466, 15);
            _descriptionLabel.TabIndex = 3;
            _descriptionLabel.Text = "<Description>";
            // 
            // _pasteButton
            // 
            _pasteButton.Location = new System.Drawing.Point(401, 4);
            _pasteButton.Name = "_pasteButton";
            _pasteButton.Size = new System.Drawing.Size(75, 23);
            _pasteButton.TabIndex = 2;
            _pasteButton.Text = "&Paste Key";
            _pasteButton.UseVisualStyleBackColor = true;
            _pasteButton.Click += PasteButton_Click;
            // 
            // _licenseKeyControl
            // 
            _licenseKeyControl.Location = new System.Drawing.Point(85, 2);
            _licenseKeyControl.Name = "_licenseKeyControl";
            _licenseKeyControl.Size = new System.Drawing.Size(310, 27);
            _licenseKeyControl.TabIndex = 1;
            // 
            // LegacyLicenseKeyDialog
            // 
            AcceptButton = _okButton;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = _cancelButton;
            ClientSize = new System.Drawing.Size(483, 330);
            Controls.Add(_pasteButton);
            Controls.Add(_licenseKeyControl);
            Controls.Add(_descriptionLabel);
            Controls.Add(_cancelButton);
            Controls.Add(_okButton);
            Controls.Add(_licenseKeyLabel);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            Name = "LicenseKeyDialog";
            ShowIcon = false;
            SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "License Key";
            TopMost = true;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
