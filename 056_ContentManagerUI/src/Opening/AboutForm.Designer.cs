namespace ContentManager.UI.Opening
{
    partial class AboutForm
    {
        System.ComponentModel.IContainer components = null;
        AboutControl _aboutControl;
        System.Windows.Forms.Button _okButton;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            _aboutControl = new AboutControl();
            _okButton = new System.Windows.Forms.Button();
            SuspendLayout();
            // 
            // _aboutControl
            // 
            _aboutControl.Anchor = System.Windows.Forms.AnchorStyles.Top |
                                   System.Windows.Forms.AnchorStyles.Left |
                                   System.Windows.Forms.AnchorStyles.Right;
            _aboutControl.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            _aboutControl.Font = new System.Drawing.Font("Tahoma", 8.25F,
                System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            _aboutControl.Location = new System.Drawing.Point(0, 0);
            _aboutControl.Margin = new System.Windows.Forms.Padding(0);
            _aboutControl.Name = "_aboutControl";
            _aboutControl.Size = new System.Drawing.Size(600, 400);
            _aboutControl.TabIndex = 0;
            // 
            // _okButton
            // 
            _okButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom |
                               System.Windows.Forms.AnchorStyles.Right;
            _okButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            _okButton.Location = new System.Drawing.Point(495, 400);
            _okButton.Name = "_okButton";
            _okButton.Size = new System.Drawing.Size(75, 23);
            _okButton.TabIndex = 1;
            _okButton.Text = "OK";
            _okButton.UseVisualStyleBackColor = true;
            // 
            // AboutForm
            // 
            AcceptButton = _okButton;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.Color.White;
            CancelButton = _okButton;
            ClientSize = new System.Drawing.Size(600, 429);
            Controls.Add(_okButton);
            Controls.Add(_aboutControl);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AboutForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "About";
            ResumeLayout(false);
        }
    }
}
