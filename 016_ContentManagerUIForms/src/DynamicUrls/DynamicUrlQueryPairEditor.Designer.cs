namespace ContentManager.UI.Forms.DynamicUrls
{
    partial class DynamicUrlQueryPairEditor
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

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
            nameTextBox = new System.Windows.Forms.TextBox();
            typeComboBox = new System.Windows.Forms.ComboBox();
            valueTextBox = new System.Windows.Forms.TextBox();
            optionsButton = new System.Windows.Forms.Button();
            SuspendLayout();
            // 
            // nameTextBox
            // 
            nameTextBox.Location = new System.Drawing.Point(0, 1);
            nameTextBox.Margin = new System.Windows.Forms.Padding(2);
            nameTextBox.Name = "nameTextBox";
            nameTextBox.Size = new System.Drawing.Size(109, 20);
            nameTextBox.TabIndex = 0;
            nameTextBox.TextChanged += NameTextBox_TextChanged;
            // 
            // typeComboBox
            // 
            typeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            typeComboBox.FormattingEnabled = true;
            typeComboBox.ItemHeight = 13;
            typeComboBox.Location = new System.Drawing.Point(113, 1);
            typeComboBox.Margin = new System.Windows.Forms.Padding(2);
            typeComboBox.Name = "typeComboBox";
            typeComboBox.Size = new System.Drawing.Size(114, 21);
            typeComboBox.TabIndex = 1;
            typeComboBox.SelectedIndexChanged += TypeComboBox_SelectedIndexChanged;
            // 
            // valueTextBox
            // 
            valueTextBox.Location = new System.Drawing.Point(231, 1);
            valueTextBox.Margin = new System.Windows.Forms.Padding(2);
            valueTextBox.Name = "valueTextBox";
            valueTextBox.Size = new System.Drawing.Size(150, 20);
            valueTextBox.TabIndex = 2;
            valueTextBox.TextChanged += ValueTextBox_TextChanged;
            // 
            // optionsButton
            // 
            optionsButton.FlatAppearance.BorderSize = 0;
            optionsButton.Image = Properties.Resources.RightArrow;
            optionsButton.Location = new System.Drawing.Point(385, 1);
            optionsButton.Margin = new System.Windows.Forms.Padding(2);
            optionsButton.Name = "optionsButton";
            optionsButton.Size = new System.Drawing.Size(17, 19);
            optionsButton.TabIndex = 3;
            optionsButton.UseVisualStyleBackColor = true;
            optionsButton.Click += OptionsButton_Click;
            // 
            // DynamicUrlQueryPairEditor
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.SystemColors.Control;
            Controls.Add(optionsButton);
            Controls.Add(valueTextBox);
            Controls.Add(typeComboBox);
            Controls.Add(nameTextBox);
            Margin = new System.Windows.Forms.Padding(0);
            MinimumSize = new System.Drawing.Size(0, 20);
            Name = "DynamicUrlQueryPairEditor";
            Size = new System.Drawing.Size(405, 24);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private const int InterControlPadding = 1;

        #region Designer Variables

        private System.Windows.Forms.TextBox nameTextBox;
        private System.Windows.Forms.ComboBox typeComboBox;
        private System.Windows.Forms.TextBox valueTextBox;
        private System.Windows.Forms.Button optionsButton;
        #endregion
    }
}
