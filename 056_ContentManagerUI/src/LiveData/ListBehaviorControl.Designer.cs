namespace ContentManager.UI.LiveData
{
    partial class ListBehaviorControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this._targetRegionComboBox = new System.Windows.Forms.ComboBox();
            this._labelTextBox = new System.Windows.Forms.TextBox();
            this._labelLabel = new System.Windows.Forms.Label();
            this._listFromDirectoryBrowseButton = new System.Windows.Forms.Button();
            this._listFromDirectoryRadioButton = new System.Windows.Forms.RadioButton();
            this._targetContentListBox = new System.Windows.Forms.ListBox();
            this._listFromDirectoryTextBox = new System.Windows.Forms.TextBox();
            this._listFromRegionRadioButton = new System.Windows.Forms.RadioButton();
            this._formatItemsLikeThisLabel = new System.Windows.Forms.Label();
            this._theClickedRegionLabel = new System.Windows.Forms.Label();
            this._listOrientationComboBox = new System.Windows.Forms.ComboBox();
            this._listDirectionComboBox = new System.Windows.Forms.ComboBox();
            this._showListLabel = new System.Windows.Forms.Label();
            this._targetRegionLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // _targetRegionComboBox
            // 
            this._targetRegionComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._targetRegionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._targetRegionComboBox.FormattingEnabled = true;
            this._targetRegionComboBox.Location = new System.Drawing.Point(77, 0);
            this._targetRegionComboBox.Margin = new System.Windows.Forms.Padding(2, 2, 0, 2);
            this._targetRegionComboBox.Name = "_targetRegionComboBox";
            this._targetRegionComboBox.Size = new System.Drawing.Size(319, 21);
            this._targetRegionComboBox.TabIndex = 1;
            // 
            // _labelTextBox
            // 
            this._labelTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._labelTextBox.Location = new System.Drawing.Point(77, 58);
            this._labelTextBox.Margin = new System.Windows.Forms.Padding(2, 2, 0, 2);
            this._labelTextBox.MaxLength = 50;
            this._labelTextBox.Name = "_labelTextBox";
            this._labelTextBox.Size = new System.Drawing.Size(319, 20);
            this._labelTextBox.TabIndex = 7;
            // 
            // _labelLabel
            // 
            this._labelLabel.AutoSize = true;
            this._labelLabel.Location = new System.Drawing.Point(0, 61);
            this._labelLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this._labelLabel.Name = "_labelLabel";
            this._labelLabel.Size = new System.Drawing.Size(36, 13);
            this._labelLabel.TabIndex = 6;
            this._labelLabel.Text = "&Label:";
            // 
            // _listFromDirectoryBrowseButton
            // 
            this._listFromDirectoryBrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._listFromDirectoryBrowseButton.Location = new System.Drawing.Point(366, 279);
            this._listFromDirectoryBrowseButton.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this._listFromDirectoryBrowseButton.Name = "_listFromDirectoryBrowseButton";
            this._listFromDirectoryBrowseButton.Size = new System.Drawing.Size(30, 23);
            this._listFromDirectoryBrowseButton.TabIndex = 13;
            this._listFromDirectoryBrowseButton.Text = "...";
            this._listFromDirectoryBrowseButton.UseVisualStyleBackColor = true;
            // 
            // _listFromDirectoryRadioButton
            // 
            this._listFromDirectoryRadioButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._listFromDirectoryRadioButton.AutoSize = true;
            this._listFromDirectoryRadioButton.Checked = true;
            this._listFromDirectoryRadioButton.Location = new System.Drawing.Point(0, 259);
            this._listFromDirectoryRadioButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 2);
            this._listFromDirectoryRadioButton.Name = "_listFromDirectoryRadioButton";
            this._listFromDirectoryRadioButton.Size = new System.Drawing.Size(144, 17);
            this._listFromDirectoryRadioButton.TabIndex = 11;
            this._listFromDirectoryRadioButton.TabStop = true;
            this._listFromDirectoryRadioButton.Text = "Get items from a &directory";
            this._listFromDirectoryRadioButton.UseVisualStyleBackColor = true;
            // 
            // _targetContentListBox
            // 
            this._targetContentListBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this._targetContentListBox.FormattingEnabled = true;
            this._targetContentListBox.Location = new System.Drawing.Point(18, 103);
            this._targetContentListBox.Margin = new System.Windows.Forms.Padding(0, 2, 0, 0);
            this._targetContentListBox.Name = "_targetContentListBox";
            this._targetContentListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this._targetContentListBox.Size = new System.Drawing.Size(170, 147);
            this._targetContentListBox.TabIndex = 10;
            // 
            // _listFromDirectoryTextBox
            // 
            this._listFromDirectoryTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._listFromDirectoryTextBox.Location = new System.Drawing.Point(18, 280);
            this._listFromDirectoryTextBox.Margin = new System.Windows.Forms.Padding(2);
            this._listFromDirectoryTextBox.Name = "_listFromDirectoryTextBox";
            this._listFromDirectoryTextBox.Size = new System.Drawing.Size(343, 20);
            this._listFromDirectoryTextBox.TabIndex = 12;
            // 
            // _listFromRegionRadioButton
            // 
            this._listFromRegionRadioButton.AutoSize = true;
            this._listFromRegionRadioButton.Location = new System.Drawing.Point(0, 80);
            this._listFromRegionRadioButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 2);
            this._listFromRegionRadioButton.Name = "_listFromRegionRadioButton";
            this._listFromRegionRadioButton.Size = new System.Drawing.Size(188, 17);
            this._listFromRegionRadioButton.TabIndex = 8;
            this._listFromRegionRadioButton.Text = "&Use these items from target region:";
            this._listFromRegionRadioButton.UseVisualStyleBackColor = true;
            // 
            // _formatItemsLikeThisLabel
            // 
            this._formatItemsLikeThisLabel.AutoSize = true;
            this._formatItemsLikeThisLabel.Location = new System.Drawing.Point(213, 82);
            this._formatItemsLikeThisLabel.Margin = new System.Windows.Forms.Padding(0);
            this._formatItemsLikeThisLabel.Name = "_formatItemsLikeThisLabel";
            this._formatItemsLikeThisLabel.Size = new System.Drawing.Size(107, 13);
            this._formatItemsLikeThisLabel.TabIndex = 9;
            this._formatItemsLikeThisLabel.Text = "&Format items like this:";
            // 
            // _theClickedRegionLabel
            // 
            this._theClickedRegionLabel.AutoSize = true;
            this._theClickedRegionLabel.Location = new System.Drawing.Point(261, 33);
            this._theClickedRegionLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this._theClickedRegionLabel.Name = "_theClickedRegionLabel";
            this._theClickedRegionLabel.Size = new System.Drawing.Size(91, 13);
            this._theClickedRegionLabel.TabIndex = 5;
            this._theClickedRegionLabel.Text = "the clicked region";
            // 
            // _listOrientationComboBox
            // 
            this._listOrientationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._listOrientationComboBox.FormattingEnabled = true;
            this._listOrientationComboBox.Location = new System.Drawing.Point(161, 30);
            this._listOrientationComboBox.Margin = new System.Windows.Forms.Padding(2);
            this._listOrientationComboBox.Name = "_listOrientationComboBox";
            this._listOrientationComboBox.Size = new System.Drawing.Size(96, 21);
            this._listOrientationComboBox.TabIndex = 4;
            // 
            // _listDirectionComboBox
            // 
            this._listDirectionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._listDirectionComboBox.FormattingEnabled = true;
            this._listDirectionComboBox.Location = new System.Drawing.Point(53, 30);
            this._listDirectionComboBox.Margin = new System.Windows.Forms.Padding(2);
            this._listDirectionComboBox.Name = "_listDirectionComboBox";
            this._listDirectionComboBox.Size = new System.Drawing.Size(104, 21);
            this._listDirectionComboBox.TabIndex = 3;
            // 
            // _showListLabel
            // 
            this._showListLabel.AutoSize = true;
            this._showListLabel.Location = new System.Drawing.Point(0, 33);
            this._showListLabel.Margin = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this._showListLabel.Name = "_showListLabel";
            this._showListLabel.Size = new System.Drawing.Size(49, 13);
            this._showListLabel.TabIndex = 2;
            this._showListLabel.Text = "&Show list";
            // 
            // _targetRegionLabel
            // 
            this._targetRegionLabel.AutoSize = true;
            this._targetRegionLabel.Location = new System.Drawing.Point(0, 3);
            this._targetRegionLabel.Margin = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this._targetRegionLabel.Name = "_targetRegionLabel";
            this._targetRegionLabel.Size = new System.Drawing.Size(73, 13);
            this._targetRegionLabel.TabIndex = 0;
            this._targetRegionLabel.Text = "&Target region:";
            // 
            // ListBehaviorControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._targetRegionLabel);
            this.Controls.Add(this._targetRegionComboBox);
            this.Controls.Add(this._labelTextBox);
            this.Controls.Add(this._formatItemsLikeThisLabel);
            this.Controls.Add(this._labelLabel);
            this.Controls.Add(this._theClickedRegionLabel);
            this.Controls.Add(this._listFromDirectoryBrowseButton);
            this.Controls.Add(this._listOrientationComboBox);
            this.Controls.Add(this._listDirectionComboBox);
            this.Controls.Add(this._listFromDirectoryRadioButton);
            this.Controls.Add(this._showListLabel);
            this.Controls.Add(this._targetContentListBox);
            this.Controls.Add(this._listFromDirectoryTextBox);
            this.Controls.Add(this._listFromRegionRadioButton);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "ListBehaviorControl";
            this.Size = new System.Drawing.Size(396, 305);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox _labelTextBox;
        private System.Windows.Forms.Label _labelLabel;
        private System.Windows.Forms.Button _listFromDirectoryBrowseButton;
        private System.Windows.Forms.RadioButton _listFromDirectoryRadioButton;
        private System.Windows.Forms.ListBox _targetContentListBox;
        private System.Windows.Forms.TextBox _listFromDirectoryTextBox;
        private System.Windows.Forms.RadioButton _listFromRegionRadioButton;
        private System.Windows.Forms.Label _formatItemsLikeThisLabel;
        private System.Windows.Forms.Label _theClickedRegionLabel;
        private System.Windows.Forms.ComboBox _listOrientationComboBox;
        private System.Windows.Forms.ComboBox _listDirectionComboBox;
        private System.Windows.Forms.Label _showListLabel;
        private System.Windows.Forms.ComboBox _targetRegionComboBox;
        private System.Windows.Forms.Label _targetRegionLabel;
    }
}
