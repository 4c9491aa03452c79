namespace ContentManager.UI
{
    public partial class RemoteConnectionPropertiesControl : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._usernameLabel = new System.Windows.Forms.Label();
            this._usernameTextBox = new System.Windows.Forms.TextBox();
            this._passwordLabel = new System.Windows.Forms.Label();
            this._passwordTextBox = new System.Windows.Forms.TextBox();
            this._hostnameLabel = new System.Windows.Forms.Label();
            this._hostnameTextBox = new System.Windows.Forms.TextBox();
            this._pathLabel = new System.Windows.Forms.Label();
            this._pathTextBox = new System.Windows.Forms.TextBox();
            this._portLabel = new System.Windows.Forms.Label();
            this._closeButton = new System.Windows.Forms.Button();
            this._protocolLabel = new System.Windows.Forms.Label();
            this._protocolComboBox = new System.Windows.Forms.ComboBox();
            this._portUpDown = new System.Windows.Forms.NumericUpDown();
            this._cloudBrowseButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this._portUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // _usernameLabel
            // 
            this._usernameLabel.AutoSize = true;
            this._usernameLabel.Location = new System.Drawing.Point(2, 52);
            this._usernameLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this._usernameLabel.Name = "_usernameLabel";
            this._usernameLabel.Size = new System.Drawing.Size(61, 13);
            this._usernameLabel.TabIndex = 4;
            this._usernameLabel.Text = "&User name:";
            // 
            // _usernameTextBox
            // 
            this._usernameTextBox.Location = new System.Drawing.Point(85, 49);
            this._usernameTextBox.Margin = new System.Windows.Forms.Padding(2);
            this._usernameTextBox.Name = "_usernameTextBox";
            this._usernameTextBox.Size = new System.Drawing.Size(133, 20);
            this._usernameTextBox.TabIndex = 5;
            // 
            // _passwordLabel
            // 
            this._passwordLabel.AutoSize = true;
            this._passwordLabel.Location = new System.Drawing.Point(2, 74);
            this._passwordLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this._passwordLabel.Name = "_passwordLabel";
            this._passwordLabel.Size = new System.Drawing.Size(56, 13);
            this._passwordLabel.TabIndex = 6;
            this._passwordLabel.Text = "Pa&ssword:";
            // 
            // _passwordTextBox
            // 
            this._passwordTextBox.Location = new System.Drawing.Point(85, 72);
            this._passwordTextBox.Margin = new System.Windows.Forms.Padding(2);
            this._passwordTextBox.Name = "_passwordTextBox";
            this._passwordTextBox.Size = new System.Drawing.Size(133, 20);
            this._passwordTextBox.TabIndex = 7;
            this._passwordTextBox.UseSystemPasswordChar = true;
            // 
            // _hostnameLabel
            // 
            this._hostnameLabel.AutoSize = true;
            this._hostnameLabel.Location = new System.Drawing.Point(2, 29);
            this._hostnameLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this._hostnameLabel.Name = "_hostnameLabel";
            this._hostnameLabel.Size = new System.Drawing.Size(61, 13);
            this._hostnameLabel.TabIndex = 2;
            this._hostnameLabel.Text = "&Host name:";
            // 
            // _hostnameTextBox
            // 
            this._hostnameTextBox.Location = new System.Drawing.Point(85, 26);
            this._hostnameTextBox.Margin = new System.Windows.Forms.Padding(2);
            this._hostnameTextBox.Name = "_hostnameTextBox";
            this._hostnameTextBox.Size = new System.Drawing.Size(133, 20);
            this._hostnameTextBox.TabIndex = 3;
            // 
            // _pathLabel
            // 
            this._pathLabel.AutoSize = true;
            this._pathLabel.Location = new System.Drawing.Point(2, 97);
            this._pathLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this._pathLabel.Name = "_pathLabel";
            this._pathLabel.Size = new System.Drawing.Size(32, 13);
            this._pathLabel.TabIndex = 8;
            this._pathLabel.Text = "P&ath:";
            // 
            // _pathTextBox
            // 
            this._pathTextBox.Location = new System.Drawing.Point(85, 95);
            this._pathTextBox.Margin = new System.Windows.Forms.Padding(2);
            this._pathTextBox.Name = "_pathTextBox";
            this._pathTextBox.Size = new System.Drawing.Size(133, 20);
            this._pathTextBox.TabIndex = 9;
            // 
            // _portLabel
            // 
            this._portLabel.AutoSize = true;
            this._portLabel.Location = new System.Drawing.Point(2, 119);
            this._portLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this._portLabel.Name = "_portLabel";
            this._portLabel.Size = new System.Drawing.Size(29, 13);
            this._portLabel.TabIndex = 11;
            this._portLabel.Text = "P&ort:";
            // 
            // _closeButton
            // 
            this._closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._closeButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this._closeButton.Image = global::ContentManager.UI.Properties.Resources.CloseButton;
            this._closeButton.Location = new System.Drawing.Point(225, 2);
            this._closeButton.Margin = new System.Windows.Forms.Padding(2);
            this._closeButton.Name = "_closeButton";
            this._closeButton.Size = new System.Drawing.Size(17, 19);
            this._closeButton.TabIndex = 12;
            this._closeButton.UseVisualStyleBackColor = true;
            this._closeButton.Click += new System.EventHandler(this.CloseButton_Click);
            // 
            // _protocolLabel
            // 
            this._protocolLabel.AutoSize = true;
            this._protocolLabel.Location = new System.Drawing.Point(2, 5);
            this._protocolLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this._protocolLabel.Name = "_protocolLabel";
            this._protocolLabel.Size = new System.Drawing.Size(49, 13);
            this._protocolLabel.TabIndex = 0;
            this._protocolLabel.Text = "&Protocol:";
            // 
            // _protocolComboBox
            // 
            this._protocolComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._protocolComboBox.FormattingEnabled = true;
            this._protocolComboBox.Location = new System.Drawing.Point(85, 2);
            this._protocolComboBox.Name = "_protocolComboBox";
            this._protocolComboBox.Size = new System.Drawing.Size(133, 21);
            this._protocolComboBox.TabIndex = 1;
            // 
            // _portUpDown
            // 
            this._portUpDown.Location = new System.Drawing.Point(85, 117);
            this._portUpDown.Maximum = new decimal(new int[] {
            65536,
            0,
            0,
            0});
            this._portUpDown.Name = "_portUpDown";
            this._portUpDown.Size = new System.Drawing.Size(133, 20);
            this._portUpDown.TabIndex = 12;
            // 
            // _cloudBrowseButton
            // 
            this._cloudBrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._cloudBrowseButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this._cloudBrowseButton.Location = new System.Drawing.Point(220, 95);
            this._cloudBrowseButton.Margin = new System.Windows.Forms.Padding(2);
            this._cloudBrowseButton.Name = "_cloudBrowseButton";
            this._cloudBrowseButton.Size = new System.Drawing.Size(22, 19);
            this._cloudBrowseButton.TabIndex = 10;
            this._cloudBrowseButton.Text = "...";
            this._cloudBrowseButton.UseVisualStyleBackColor = true;
            this._cloudBrowseButton.Click += new System.EventHandler(this.CloudBrowseButton_Click);
            // 
            // RemoteConnectionPropertiesControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._cloudBrowseButton);
            this.Controls.Add(this._portUpDown);
            this.Controls.Add(this._protocolComboBox);
            this.Controls.Add(this._protocolLabel);
            this.Controls.Add(this._closeButton);
            this.Controls.Add(this._portLabel);
            this.Controls.Add(this._pathTextBox);
            this.Controls.Add(this._pathLabel);
            this.Controls.Add(this._hostnameTextBox);
            this.Controls.Add(this._hostnameLabel);
            this.Controls.Add(this._passwordTextBox);
            this.Controls.Add(this._passwordLabel);
            this.Controls.Add(this._usernameTextBox);
            this.Controls.Add(this._usernameLabel);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "RemoteConnectionPropertiesControl";
            this.Size = new System.Drawing.Size(244, 141);
            ((System.ComponentModel.ISupportInitialize)(this._portUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label _usernameLabel;
        private System.Windows.Forms.TextBox _usernameTextBox;
        private System.Windows.Forms.Label _passwordLabel;
        private System.Windows.Forms.TextBox _passwordTextBox;
        private System.Windows.Forms.Label _hostnameLabel;
        private System.Windows.Forms.TextBox _hostnameTextBox;
        private System.Windows.Forms.Label _pathLabel;
        private System.Windows.Forms.TextBox _pathTextBox;
        private System.Windows.Forms.Label _portLabel;
        private System.Windows.Forms.Button _closeButton;
        private System.Windows.Forms.Label _protocolLabel;
        private System.Windows.Forms.ComboBox _protocolComboBox;
        private System.Windows.Forms.NumericUpDown _portUpDown;
        private System.Windows.Forms.Button _cloudBrowseButton;
    }
}
