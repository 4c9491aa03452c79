namespace ContentManager.UI {
    public partial class ZipCodePropertiesControl : EntityPropertiesControl {
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.label1 = new System.Windows.Forms.Label();
            this.zipCodeTextBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.zipCodeVariableNameTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 2);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(52, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "&Zip code:";
            // 
            // zipCodeTextBox
            // 
            this.zipCodeTextBox.Location = new System.Drawing.Point(139, 0);
            this.zipCodeTextBox.MaxLength = 20;
            this.zipCodeTextBox.Name = "zipCodeTextBox";
            this.zipCodeTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.zipCodeTextBox.Size = new System.Drawing.Size(233, 20);
            this.zipCodeTextBox.TabIndex = 1;
            this.zipCodeTextBox.TextChanged += new System.EventHandler(this.zipCodeTextBox_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 26);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(92, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Zip code &variable:";
            // 
            // zipCodeVariableNameTextBox
            // 
            this.zipCodeVariableNameTextBox.Location = new System.Drawing.Point(139, 24);
            this.zipCodeVariableNameTextBox.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.zipCodeVariableNameTextBox.Name = "zipCodeVariableNameTextBox";
            this.zipCodeVariableNameTextBox.Size = new System.Drawing.Size(233, 20);
            this.zipCodeVariableNameTextBox.TabIndex = 3;
            this.zipCodeVariableNameTextBox.TextChanged += new System.EventHandler(this.zipCodeVariableNameTextBox_TextChanged);
            // 
            // ZipCodePropertiesControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.zipCodeVariableNameTextBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.zipCodeTextBox);
            this.Controls.Add(this.label1);
            this.Name = "ZipCodePropertiesControl";
            this.Size = new System.Drawing.Size(376, 46);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox zipCodeVariableNameTextBox;
        private System.Windows.Forms.TextBox zipCodeTextBox;
        private System.Windows.Forms.Label label1;

    }
}
