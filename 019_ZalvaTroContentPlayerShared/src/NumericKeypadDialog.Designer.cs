namespace ZalvaTro.ContentPlayerShared
{
    partial class NumericKeypadDialog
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.onScreenNumericKeypad1 = new ZalvaTro.ContentPlayerShared.OnScreenNumericKeypad();
            this.keypadTextBox = new System.Windows.Forms.TextBox();
            this.captionLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 16.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            this.cancelButton.Location = new System.Drawing.Point(217, 278);
            this.cancelButton.Margin = new System.Windows.Forms.Padding(2);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(96, 72);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 16.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            this.okButton.Location = new System.Drawing.Point(11, 278);
            this.okButton.Margin = new System.Windows.Forms.Padding(2);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(96, 72);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // timer1
            // 
            this.timer1.Interval = 10000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // onScreenNumericKeypad1
            // 
            this.onScreenNumericKeypad1.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.onScreenNumericKeypad1.Location = new System.Drawing.Point(9, 41);
            this.onScreenNumericKeypad1.Margin = new System.Windows.Forms.Padding(2);
            this.onScreenNumericKeypad1.Name = "onScreenNumericKeypad1";
            this.onScreenNumericKeypad1.NumberBackColor = System.Drawing.SystemColors.ActiveCaption;
            this.onScreenNumericKeypad1.NumberFont = new System.Drawing.Font("Trebuchet MS", 36F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            this.onScreenNumericKeypad1.NumberForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.onScreenNumericKeypad1.NumberSpacing = 8;
            this.onScreenNumericKeypad1.Size = new System.Drawing.Size(304, 309);
            this.onScreenNumericKeypad1.TabIndex = 0;
            this.onScreenNumericKeypad1.Text = "onScreenNumericKeypad1";
            this.onScreenNumericKeypad1.NumberPressed += new System.EventHandler<ZalvaTro.ContentPlayerShared.NumericKeypressEventArgs>(this.onScreenNumericKeypad1_NumberPressed);
            // 
            // keypadTextBox
            // 
            this.keypadTextBox.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.keypadTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.keypadTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            this.keypadTextBox.Location = new System.Drawing.Point(9, 355);
            this.keypadTextBox.Name = "keypadTextBox";
            this.keypadTextBox.ReadOnly = true;
            this.keypadTextBox.Size = new System.Drawing.Size(304, 44);
            this.keypadTextBox.TabIndex = 3;
            this.keypadTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.keypadTextBox.UseSystemPasswordChar = true;
            // 
            // captionLabel
            // 
            this.captionLabel.AutoSize = true;
            this.captionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            this.captionLabel.Location = new System.Drawing.Point(5, 9);
            this.captionLabel.Name = "captionLabel";
            this.captionLabel.Size = new System.Drawing.Size(74, 24);
            this.captionLabel.TabIndex = 4;
            this.captionLabel.Text = "Caption";
            // 
            // NumericKeypadDialog
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(322, 402);
            this.Controls.Add(this.captionLabel);
            this.Controls.Add(this.keypadTextBox);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.onScreenNumericKeypad1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "NumericKeypadDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Enter PIN";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private OnScreenNumericKeypad onScreenNumericKeypad1;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.TextBox keypadTextBox;
        private System.Windows.Forms.Label captionLabel;
    }
}
