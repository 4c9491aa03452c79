namespace ContentManager.UI
{
    partial class LoopPropertiesControl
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._loopCheckBox = new System.Windows.Forms.CheckBox();
            this._foreverRadioButton = new System.Windows.Forms.RadioButton();
            this._loopCountRadioButton = new System.Windows.Forms.RadioButton();
            this._loopCountUpDown = new System.Windows.Forms.NumericUpDown();
            this._loopCountLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this._loopCountUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // _loopCheckBox
            // 
            this._loopCheckBox.AutoSize = true;
            this._loopCheckBox.Location = new System.Drawing.Point(5, 1);
            this._loopCheckBox.Name = "_loopCheckBox";
            this._loopCheckBox.Size = new System.Drawing.Size(89, 17);
            this._loopCheckBox.TabIndex = 2;
            this._loopCheckBox.Text = "L&oop content";
            this._loopCheckBox.UseVisualStyleBackColor = true;
            // 
            // _foreverRadioButton
            // 
            this._foreverRadioButton.AutoSize = true;
            this._foreverRadioButton.Checked = true;
            this._foreverRadioButton.Location = new System.Drawing.Point(139, 0);
            this._foreverRadioButton.Name = "_foreverRadioButton";
            this._foreverRadioButton.Size = new System.Drawing.Size(61, 17);
            this._foreverRadioButton.TabIndex = 3;
            this._foreverRadioButton.TabStop = true;
            this._foreverRadioButton.Text = "&Forever";
            this._foreverRadioButton.UseVisualStyleBackColor = true;
            this._foreverRadioButton.CheckedChanged += new System.EventHandler(this.ForeverRadioButton_CheckedChanged);
            // 
            // _loopCountRadioButton
            // 
            this._loopCountRadioButton.AutoSize = true;
            this._loopCountRadioButton.Location = new System.Drawing.Point(206, 2);
            this._loopCountRadioButton.Name = "_loopCountRadioButton";
            this._loopCountRadioButton.Size = new System.Drawing.Size(14, 13);
            this._loopCountRadioButton.TabIndex = 4;
            this._loopCountRadioButton.UseVisualStyleBackColor = true;
            this._loopCountRadioButton.CheckedChanged += new System.EventHandler(this.LoopCountRadioButton_CheckedChanged);
            // 
            // _loopCountUpDown
            // 
            this._loopCountUpDown.Location = new System.Drawing.Point(226, 0);
            this._loopCountUpDown.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this._loopCountUpDown.Name = "_loopCountUpDown";
            this._loopCountUpDown.Size = new System.Drawing.Size(42, 20);
            this._loopCountUpDown.TabIndex = 5;
            this._loopCountUpDown.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
            // 
            // _loopCountLabel
            // 
            this._loopCountLabel.AutoSize = true;
            this._loopCountLabel.Location = new System.Drawing.Point(274, 2);
            this._loopCountLabel.Name = "_loopCountLabel";
            this._loopCountLabel.Size = new System.Drawing.Size(31, 13);
            this._loopCountLabel.TabIndex = 6;
            this._loopCountLabel.Text = "times";
            // 
            // LoopPropertiesControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._loopCountLabel);
            this.Controls.Add(this._loopCountUpDown);
            this.Controls.Add(this._loopCountRadioButton);
            this.Controls.Add(this._foreverRadioButton);
            this.Controls.Add(this._loopCheckBox);
            this.Name = "LoopPropertiesControl";
            this.Size = new System.Drawing.Size(376, 20);
            ((System.ComponentModel.ISupportInitialize)(this._loopCountUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.CheckBox _loopCheckBox;
        private System.Windows.Forms.RadioButton _foreverRadioButton;
        private System.Windows.Forms.RadioButton _loopCountRadioButton;
        private System.Windows.Forms.NumericUpDown _loopCountUpDown;
        private System.Windows.Forms.Label _loopCountLabel;
    }
}
