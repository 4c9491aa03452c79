namespace ContentManager.UI.DataFormats
{
    partial class SqlDataFormatPropertiesDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SqlDataFormatPropertiesDialog));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this._editButton = new System.Windows.Forms.Button();
            this._connectionButton = new System.Windows.Forms.Button();
            this.commandTextTextBox = new System.Windows.Forms.TextBox();
            this.commandTextLabel = new System.Windows.Forms.Label();
            this.connectionStringTextBox = new System.Windows.Forms.TextBox();
            this.connectionStringLabel = new System.Windows.Forms.Label();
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
            this.groupBox1.Controls.Add(this._editButton);
            this.groupBox1.Controls.Add(this._connectionButton);
            this.groupBox1.Controls.Add(this.commandTextTextBox);
            this.groupBox1.Controls.Add(this.commandTextLabel);
            this.groupBox1.Controls.Add(this.connectionStringTextBox);
            this.groupBox1.Controls.Add(this.connectionStringLabel);
            this.groupBox1.Location = new System.Drawing.Point(12, 13);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(373, 152);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // 
            // _editButton
            // 
            this._editButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._editButton.Image = Properties.Resources.cm_ico_16x16_edit;
            this._editButton.Location = new System.Drawing.Point(340, 18);
            this._editButton.Name = "_editButton";
            this._editButton.Size = new System.Drawing.Size(27, 21);
            this._editButton.TabIndex = 3;
            this._editButton.UseVisualStyleBackColor = true;
            this._editButton.Click += new System.EventHandler(this.EditButton_Click);
            // 
            // _connectionButton
            // 
            this._connectionButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._connectionButton.Location = new System.Drawing.Point(307, 18);
            this._connectionButton.Name = "_connectionButton";
            this._connectionButton.Size = new System.Drawing.Size(27, 21);
            this._connectionButton.TabIndex = 2;
            this._connectionButton.Text = "...";
            this._connectionButton.UseVisualStyleBackColor = true;
            this._connectionButton.Click += new System.EventHandler(this.ConnectionButton_Click);
            // 
            // commandTextTextBox
            // 
            this.commandTextTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.commandTextTextBox.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.commandTextTextBox.Location = new System.Drawing.Point(104, 48);
            this.commandTextTextBox.Multiline = true;
            this.commandTextTextBox.Name = "commandTextTextBox";
            this.commandTextTextBox.Size = new System.Drawing.Size(263, 98);
            this.commandTextTextBox.TabIndex = 5;
            this.commandTextTextBox.TextChanged += new System.EventHandler(this.CommandTextBox_TextChanged);
            this.commandTextTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CommandTextTextBox_KeyDown);
            // 
            // commandTextLabel
            // 
            this.commandTextLabel.AutoSize = true;
            this.commandTextLabel.Location = new System.Drawing.Point(6, 51);
            this.commandTextLabel.Name = "commandTextLabel";
            this.commandTextLabel.Size = new System.Drawing.Size(31, 13);
            this.commandTextLabel.TabIndex = 4;
            this.commandTextLabel.Text = "&SQL:";
            // 
            // connectionStringTextBox
            // 
            this.connectionStringTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.connectionStringTextBox.Location = new System.Drawing.Point(104, 19);
            this.connectionStringTextBox.Name = "connectionStringTextBox";
            this.connectionStringTextBox.ReadOnly = true;
            this.connectionStringTextBox.Size = new System.Drawing.Size(197, 20);
            this.connectionStringTextBox.TabIndex = 1;
            this.connectionStringTextBox.TextChanged += new System.EventHandler(this.ConnectionStringTextBox_TextChanged);
            // 
            // connectionStringLabel
            // 
            this.connectionStringLabel.AutoSize = true;
            this.connectionStringLabel.Location = new System.Drawing.Point(6, 22);
            this.connectionStringLabel.Name = "connectionStringLabel";
            this.connectionStringLabel.Size = new System.Drawing.Size(64, 13);
            this.connectionStringLabel.TabIndex = 0;
            this.connectionStringLabel.Text = "&Connection:";
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(229, 171);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 6;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(310, 171);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 7;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // SqlDataFormatPropertiesDialog
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(397, 206);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.groupBox1);
            this.Icon = Properties.Resources.ContentManagerClient;
            this.Name = "SqlDataFormatPropertiesDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "SQL Properties";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Label connectionStringLabel;
        private System.Windows.Forms.TextBox commandTextTextBox;
        private System.Windows.Forms.Label commandTextLabel;
        private System.Windows.Forms.TextBox connectionStringTextBox;
        private System.Windows.Forms.Button _connectionButton;
        private System.Windows.Forms.Button _editButton;
    }
}
