namespace ContentManager.UI.Wayfinding
{
    partial class TransformCoordinatesDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TransformCoordinatesDialog));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.yLabel = new System.Windows.Forms.Label();
            this.yTranslationTextBox = new System.Windows.Forms.TextBox();
            this.yTranslationLabel = new System.Windows.Forms.Label();
            this.yScaleFactorTextBox = new System.Windows.Forms.TextBox();
            this.yScaleFactorLabel = new System.Windows.Forms.Label();
            this.xLabel = new System.Windows.Forms.Label();
            this.xTranslationTextBox = new System.Windows.Forms.TextBox();
            this.xTranslationLabel = new System.Windows.Forms.Label();
            this.xScaleFactorTextBox = new System.Windows.Forms.TextBox();
            this.xScaleFactorLabel = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.yLabel);
            this.groupBox1.Controls.Add(this.yTranslationTextBox);
            this.groupBox1.Controls.Add(this.yTranslationLabel);
            this.groupBox1.Controls.Add(this.yScaleFactorTextBox);
            this.groupBox1.Controls.Add(this.yScaleFactorLabel);
            this.groupBox1.Controls.Add(this.xLabel);
            this.groupBox1.Controls.Add(this.xTranslationTextBox);
            this.groupBox1.Controls.Add(this.xTranslationLabel);
            this.groupBox1.Controls.Add(this.xScaleFactorTextBox);
            this.groupBox1.Controls.Add(this.xScaleFactorLabel);
            this.groupBox1.Location = new System.Drawing.Point(12, 13);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(268, 184);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // 
            // yLabel
            // 
            this.yLabel.AutoSize = true;
            this.yLabel.Location = new System.Drawing.Point(6, 99);
            this.yLabel.Name = "yLabel";
            this.yLabel.Size = new System.Drawing.Size(17, 13);
            this.yLabel.TabIndex = 5;
            this.yLabel.Text = "Y:";
            // 
            // yTranslationTextBox
            // 
            this.yTranslationTextBox.Location = new System.Drawing.Point(99, 151);
            this.yTranslationTextBox.Name = "yTranslationTextBox";
            this.yTranslationTextBox.Size = new System.Drawing.Size(108, 20);
            this.yTranslationTextBox.TabIndex = 8;
            this.yTranslationTextBox.Text = "0.0";
            this.yTranslationTextBox.TextChanged += new System.EventHandler(this.yTranslationTextBox_TextChanged);
            this.yTranslationTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.yTranslationTextBox_KeyPress);
            // 
            // yTranslationLabel
            // 
            this.yTranslationLabel.AutoSize = true;
            this.yTranslationLabel.Location = new System.Drawing.Point(26, 154);
            this.yTranslationLabel.Name = "yTranslationLabel";
            this.yTranslationLabel.Size = new System.Drawing.Size(62, 13);
            this.yTranslationLabel.TabIndex = 7;
            this.yTranslationLabel.Text = "&Translation:";
            // 
            // yScaleFactorTextBox
            // 
            this.yScaleFactorTextBox.Location = new System.Drawing.Point(99, 119);
            this.yScaleFactorTextBox.Name = "yScaleFactorTextBox";
            this.yScaleFactorTextBox.Size = new System.Drawing.Size(108, 20);
            this.yScaleFactorTextBox.TabIndex = 6;
            this.yScaleFactorTextBox.Text = "1.0";
            this.yScaleFactorTextBox.TextChanged += new System.EventHandler(this.yScaleFactorTextBox_TextChanged);
            this.yScaleFactorTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.yScaleFactorTextBox_KeyPress);
            // 
            // yScaleFactorLabel
            // 
            this.yScaleFactorLabel.AutoSize = true;
            this.yScaleFactorLabel.Location = new System.Drawing.Point(26, 122);
            this.yScaleFactorLabel.Name = "yScaleFactorLabel";
            this.yScaleFactorLabel.Size = new System.Drawing.Size(67, 13);
            this.yScaleFactorLabel.TabIndex = 4;
            this.yScaleFactorLabel.Text = "&Scale factor:";
            // 
            // xLabel
            // 
            this.xLabel.AutoSize = true;
            this.xLabel.Location = new System.Drawing.Point(6, 16);
            this.xLabel.Name = "xLabel";
            this.xLabel.Size = new System.Drawing.Size(17, 13);
            this.xLabel.TabIndex = 0;
            this.xLabel.Text = "X:";
            // 
            // xTranslationTextBox
            // 
            this.xTranslationTextBox.Location = new System.Drawing.Point(99, 68);
            this.xTranslationTextBox.Name = "xTranslationTextBox";
            this.xTranslationTextBox.Size = new System.Drawing.Size(108, 20);
            this.xTranslationTextBox.TabIndex = 3;
            this.xTranslationTextBox.Text = "0.0";
            this.xTranslationTextBox.TextChanged += new System.EventHandler(this.translationTextBox_TextChanged);
            this.xTranslationTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.translationTextBox_KeyPress);
            // 
            // xTranslationLabel
            // 
            this.xTranslationLabel.AutoSize = true;
            this.xTranslationLabel.Location = new System.Drawing.Point(26, 71);
            this.xTranslationLabel.Name = "xTranslationLabel";
            this.xTranslationLabel.Size = new System.Drawing.Size(62, 13);
            this.xTranslationLabel.TabIndex = 2;
            this.xTranslationLabel.Text = "&Translation:";
            // 
            // xScaleFactorTextBox
            // 
            this.xScaleFactorTextBox.Location = new System.Drawing.Point(99, 36);
            this.xScaleFactorTextBox.Name = "xScaleFactorTextBox";
            this.xScaleFactorTextBox.Size = new System.Drawing.Size(108, 20);
            this.xScaleFactorTextBox.TabIndex = 1;
            this.xScaleFactorTextBox.Text = "1.0";
            this.xScaleFactorTextBox.TextChanged += new System.EventHandler(this.scaleFactorTextBox_TextChanged);
            this.xScaleFactorTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.scaleFactorTextBox_KeyPress);
            // 
            // xScaleFactorLabel
            // 
            this.xScaleFactorLabel.AutoSize = true;
            this.xScaleFactorLabel.Location = new System.Drawing.Point(26, 39);
            this.xScaleFactorLabel.Name = "xScaleFactorLabel";
            this.xScaleFactorLabel.Size = new System.Drawing.Size(67, 13);
            this.xScaleFactorLabel.TabIndex = 0;
            this.xScaleFactorLabel.Text = "&Scale factor:";
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(124, 203);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(205, 203);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // TransformCoordinatesDialog
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(292, 238);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = global::ContentManager.UI.Properties.Resources.ContentManagerClient;
            this.Name = "TransformCoordinatesDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Transform Coordinates";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.TextBox xTranslationTextBox;
        private System.Windows.Forms.Label xTranslationLabel;
        private System.Windows.Forms.TextBox xScaleFactorTextBox;
        private System.Windows.Forms.Label xScaleFactorLabel;
        private System.Windows.Forms.Label xLabel;
        private System.Windows.Forms.Label yLabel;
        private System.Windows.Forms.TextBox yTranslationTextBox;
        private System.Windows.Forms.Label yTranslationLabel;
        private System.Windows.Forms.TextBox yScaleFactorTextBox;
        private System.Windows.Forms.Label yScaleFactorLabel;
    }
}
