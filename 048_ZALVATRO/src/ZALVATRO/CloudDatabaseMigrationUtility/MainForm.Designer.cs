namespace ZALVATRO.CloudDatabaseMigrationUtility
{
    partial class MainForm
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

        private void InitializeComponent()
        {
            this.DatabaseConnectionTextBox = new System.Windows.Forms.TextBox();
            this.DatabaseConnectionLabel = new System.Windows.Forms.Label();
            this.OpenConnectionButton = new System.Windows.Forms.Button();
            this.ZalvatroCloudCompanyLabel = new System.Windows.Forms.Label();
            this.ZalvatroCloudCompanyTextBox = new System.Windows.Forms.TextBox();
            this.ZalvatroCloudUserLabel = new System.Windows.Forms.Label();
            this.ZalvatroCloudUserTextBox = new System.Windows.Forms.TextBox();
            this.UserStatusDataGrid = new System.Windows.Forms.DataGridView();
            this.ZalvatroCloudLoginButton = new System.Windows.Forms.Button();
            this.AnalyzeButton = new System.Windows.Forms.Button();
            this.MigrateButton = new System.Windows.Forms.Button();
            this.CloseButton = new System.Windows.Forms.Button();
            this.ZalvatroCloudGroupBox = new System.Windows.Forms.GroupBox();
            this._settingsButton = new System.Windows.Forms.Button();
            this.DatabaseConnGroupBox = new System.Windows.Forms.GroupBox();
            this.statusLabel = new System.Windows.Forms.Label();
            this.userDataGridLabel = new System.Windows.Forms.Label();
            this.GroupStatusDataGrid = new System.Windows.Forms.DataGridView();
            this.migrateGroup = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.groupName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.groupStatus = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.groupDescription = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.groupDataGridLabel = new System.Windows.Forms.Label();
            this.SaveButton = new System.Windows.Forms.Button();
            this.FinalizeButton = new System.Windows.Forms.Button();
            this.migrateUser = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.LicenseColumn = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.Username = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.userStatus = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.userEmailAddress = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.userFirstName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.userLastName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.UserStatusDataGrid)).BeginInit();
            this.ZalvatroCloudGroupBox.SuspendLayout();
            this.DatabaseConnGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GroupStatusDataGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // DatabaseConnectionTextBox
            // 
            this.DatabaseConnectionTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.DatabaseConnectionTextBox.Location = new System.Drawing.Point(131, 19);
            this.DatabaseConnectionTextBox.Name = "DatabaseConnectionTextBox";
            this.DatabaseConnectionTextBox.ReadOnly = true;
            this.DatabaseConnectionTextBox.Size = new System.Drawing.Size(621, 20);
            this.DatabaseConnectionTextBox.TabIndex = 1;
            // 
            // DatabaseConnectionLabel
            // 
            this.DatabaseConnectionLabel.AutoSize = true;
            this.DatabaseConnectionLabel.Location = new System.Drawing.Point(6, 22);
            this.DatabaseConnectionLabel.Name = "DatabaseConnectionLabel";
            this.DatabaseConnectionLabel.Size = new System.Drawing.Size(113, 13);
            this.DatabaseConnectionLabel.TabIndex = 0;
            this.DatabaseConnectionLabel.Text = "Database Connection:";
            // 
            // OpenConnectionButton
            // 
            this.OpenConnectionButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.OpenConnectionButton.Location = new System.Drawing.Point(758, 17);
            this.OpenConnectionButton.Name = "OpenConnectionButton";
            this.OpenConnectionButton.Size = new System.Drawing.Size(32, 23);
            this.OpenConnectionButton.TabIndex = 2;
            this.OpenConnectionButton.Text = "...";
            this.OpenConnectionButton.UseVisualStyleBackColor = true;
            this.OpenConnectionButton.Click += new System.EventHandler(this.OpenConnectionButton_Click);
            // 
            // ZalvatroCloudCompanyLabel
            // 
            this.ZalvatroCloudCompanyLabel.AutoSize = true;
            this.ZalvatroCloudCompanyLabel.Location = new System.Drawing.Point(6, 22);
            this.ZalvatroCloudCompanyLabel.Name = "ZalvatroCloudCompanyLabel";
            this.ZalvatroCloudCompanyLabel.Size = new System.Drawing.Size(119, 13);
            this.ZalvatroCloudCompanyLabel.TabIndex = 0;
            this.ZalvatroCloudCompanyLabel.Text = "ZALVATRO Cloud Company Id:";
            // 
            // ZalvatroCloudCompanyTextBox
            // 
            this.ZalvatroCloudCompanyTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ZalvatroCloudCompanyTextBox.Location = new System.Drawing.Point(131, 19);
            this.ZalvatroCloudCompanyTextBox.Name = "ZalvatroCloudCompanyTextBox";
            this.ZalvatroCloudCompanyTextBox.Size = new System.Drawing.Size(621, 20);
            this.ZalvatroCloudCompanyTextBox.TabIndex = 3;
            // 
            // ZalvatroCloudUserLabel
            // 
            this.ZalvatroCloudUserLabel.AutoSize = true;
            this.ZalvatroCloudUserLabel.Location = new System.Drawing.Point(6, 48);
            this.ZalvatroCloudUserLabel.Name = "ZalvatroCloudUserLabel";
            this.ZalvatroCloudUserLabel.Size = new System.Drawing.Size(85, 13);
            this.ZalvatroCloudUserLabel.TabIndex = 2;
            this.ZalvatroCloudUserLabel.Text = "ZALVATRO Cloud User:";
            // 
            // ZalvatroCloudUserTextBox
            // 
            this.ZalvatroCloudUserTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ZalvatroCloudUserTextBox.Location = new System.Drawing.Point(131, 45);
            this.ZalvatroCloudUserTextBox.Name = "ZalvatroCloudUserTextBox";
            this.ZalvatroCloudUserTextBox.ReadOnly = true;
            this.ZalvatroCloudUserTextBox.Size = new System.Drawing.Size(621, 20);
            this.ZalvatroCloudUserTextBox.TabIndex = 4;
            // 
            // UserStatusDataGrid
            // 
            this.UserStatusDataGrid.AllowUserToAddRows = false;
            this.UserStatusDataGrid.AllowUserToDeleteRows = false;
            this.UserStatusDataGrid.AllowUserToResizeRows = false;
            this.UserStatusDataGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.UserStatusDataGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.UserStatusDataGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.migrateUser,
            this.LicenseColumn,
            this.Username,
            this.userStatus,
            this.userEmailAddress,
            this.userFirstName,
            this.userLastName});
            this.UserStatusDataGrid.Location = new System.Drawing.Point(16, 230);
            this.UserStatusDataGrid.Name = "UserStatusDataGrid";
            this.UserStatusDataGrid.RowHeadersVisible = false;
            this.UserStatusDataGrid.Size = new System.Drawing.Size(801, 173);
            this.UserStatusDataGrid.TabIndex = 7;
            // 
            // ZalvatroCloudLoginButton
            // 
            this.ZalvatroCloudLoginButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ZalvatroCloudLoginButton.Location = new System.Drawing.Point(758, 43);
            this.ZalvatroCloudLoginButton.Name = "ZalvatroCloudLoginButton";
            this.ZalvatroCloudLoginButton.Size = new System.Drawing.Size(32, 23);
            this.ZalvatroCloudLoginButton.TabIndex = 5;
            this.ZalvatroCloudLoginButton.Text = "...";
            this.ZalvatroCloudLoginButton.UseVisualStyleBackColor = true;
            this.ZalvatroCloudLoginButton.Click += new System.EventHandler(this.ZalvatroCloudLoginButton_Click);
            // 
            // AnalyzeButton
            // 
            this.AnalyzeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.AnalyzeButton.Location = new System.Drawing.Point(499, 601);
            this.AnalyzeButton.Name = "AnalyzeButton";
            this.AnalyzeButton.Size = new System.Drawing.Size(75, 23);
            this.AnalyzeButton.TabIndex = 10;
            this.AnalyzeButton.Text = "&Analyze";
            this.AnalyzeButton.UseVisualStyleBackColor = true;
            this.AnalyzeButton.Click += new System.EventHandler(this.AnalyzeButton_Click);
            // 
            // MigrateButton
            // 
            this.MigrateButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.MigrateButton.Location = new System.Drawing.Point(580, 601);
            this.MigrateButton.Name = "MigrateButton";
            this.MigrateButton.Size = new System.Drawing.Size(75, 23);
            this.MigrateButton.TabIndex = 11;
            this.MigrateButton.Text = "&Migrate";
            this.MigrateButton.UseVisualStyleBackColor = true;
            this.MigrateButton.Click += new System.EventHandler(this.MigrateButton_Click);
            // 
            // CloseButton
            // 
            this.CloseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.CloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CloseButton.Location = new System.Drawing.Point(742, 601);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new System.Drawing.Size(75, 23);
            this.CloseButton.TabIndex = 13;
            this.CloseButton.Text = "Close";
            this.CloseButton.UseVisualStyleBackColor = true;
            this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
            // 
            // ZalvatroCloudGroupBox
            // 
            this.ZalvatroCloudGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ZalvatroCloudGroupBox.Controls.Add(this._settingsButton);
            this.ZalvatroCloudGroupBox.Controls.Add(this.ZalvatroCloudUserTextBox);
            this.ZalvatroCloudGroupBox.Controls.Add(this.ZalvatroCloudCompanyTextBox);
            this.ZalvatroCloudGroupBox.Controls.Add(this.ZalvatroCloudCompanyLabel);
            this.ZalvatroCloudGroupBox.Controls.Add(this.ZalvatroCloudUserLabel);
            this.ZalvatroCloudGroupBox.Controls.Add(this.ZalvatroCloudLoginButton);
            this.ZalvatroCloudGroupBox.Location = new System.Drawing.Point(16, 96);
            this.ZalvatroCloudGroupBox.Name = "ZalvatroCloudGroupBox";
            this.ZalvatroCloudGroupBox.Size = new System.Drawing.Size(801, 106);
            this.ZalvatroCloudGroupBox.TabIndex = 1;
            this.ZalvatroCloudGroupBox.TabStop = false;
            this.ZalvatroCloudGroupBox.Text = "ZALVATRO Cloud";
            // 
            // _settingsButton
            // 
            this._settingsButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._settingsButton.Location = new System.Drawing.Point(715, 72);
            this._settingsButton.Name = "_settingsButton";
            this._settingsButton.Size = new System.Drawing.Size(75, 23);
            this._settingsButton.TabIndex = 6;
            this._settingsButton.Text = "&Settings";
            this._settingsButton.UseVisualStyleBackColor = true;
            this._settingsButton.Click += new System.EventHandler(this._settingsButton_Click);
            // 
            // DatabaseConnGroupBox
            // 
            this.DatabaseConnGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.DatabaseConnGroupBox.Controls.Add(this.DatabaseConnectionTextBox);
            this.DatabaseConnGroupBox.Controls.Add(this.DatabaseConnectionLabel);
            this.DatabaseConnGroupBox.Controls.Add(this.OpenConnectionButton);
            this.DatabaseConnGroupBox.Location = new System.Drawing.Point(16, 20);
            this.DatabaseConnGroupBox.Name = "DatabaseConnGroupBox";
            this.DatabaseConnGroupBox.Size = new System.Drawing.Size(801, 54);
            this.DatabaseConnGroupBox.TabIndex = 0;
            this.DatabaseConnGroupBox.TabStop = false;
            this.DatabaseConnGroupBox.Text = "Database Connection";
            // 
            // statusLabel
            // 
            this.statusLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.statusLabel.AutoSize = true;
            this.statusLabel.Location = new System.Drawing.Point(16, 607);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(147, 13);
            this.statusLabel.TabIndex = 6;
            this.statusLabel.Text = "Select a database to analyze.";
            // 
            // userDataGridLabel
            // 
            this.userDataGridLabel.AutoSize = true;
            this.userDataGridLabel.Location = new System.Drawing.Point(15, 211);
            this.userDataGridLabel.Name = "userDataGridLabel";
            this.userDataGridLabel.Size = new System.Drawing.Size(34, 13);
            this.userDataGridLabel.TabIndex = 7;
            this.userDataGridLabel.Text = "Users";
            // 
            // GroupStatusDataGrid
            // 
            this.GroupStatusDataGrid.AllowUserToAddRows = false;
            this.GroupStatusDataGrid.AllowUserToDeleteRows = false;
            this.GroupStatusDataGrid.AllowUserToResizeRows = false;
            this.GroupStatusDataGrid.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.GroupStatusDataGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.GroupStatusDataGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.migrateGroup,
            this.groupName,
            this.groupStatus,
            this.groupDescription});
            this.GroupStatusDataGrid.Location = new System.Drawing.Point(17, 451);
            this.GroupStatusDataGrid.Name = "GroupStatusDataGrid";
            this.GroupStatusDataGrid.RowHeadersVisible = false;
            this.GroupStatusDataGrid.Size = new System.Drawing.Size(801, 140);
            this.GroupStatusDataGrid.TabIndex = 9;
            // 
            // migrateGroup
            // 
            this.migrateGroup.DataPropertyName = "Migrate";
            this.migrateGroup.HeaderText = " ";
            this.migrateGroup.Name = "migrateGroup";
            this.migrateGroup.Width = 25;
            // 
            // groupName
            // 
            this.groupName.DataPropertyName = "Name";
            this.groupName.HeaderText = "Name";
            this.groupName.Name = "groupName";
            // 
            // groupStatus
            // 
            this.groupStatus.DataPropertyName = "Status";
            this.groupStatus.HeaderText = "Status";
            this.groupStatus.Name = "groupStatus";
            this.groupStatus.ReadOnly = true;
            // 
            // groupDescription
            // 
            this.groupDescription.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.groupDescription.DataPropertyName = "Description";
            this.groupDescription.HeaderText = "Description";
            this.groupDescription.Name = "groupDescription";
            // 
            // groupDataGridLabel
            // 
            this.groupDataGridLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.groupDataGridLabel.AutoSize = true;
            this.groupDataGridLabel.Location = new System.Drawing.Point(15, 432);
            this.groupDataGridLabel.Name = "groupDataGridLabel";
            this.groupDataGridLabel.Size = new System.Drawing.Size(41, 13);
            this.groupDataGridLabel.TabIndex = 9;
            this.groupDataGridLabel.Text = "Groups";
            // 
            // SaveButton
            // 
            this.SaveButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.SaveButton.Location = new System.Drawing.Point(740, 409);
            this.SaveButton.Name = "SaveButton";
            this.SaveButton.Size = new System.Drawing.Size(75, 23);
            this.SaveButton.TabIndex = 8;
            this.SaveButton.Text = "Save";
            this.SaveButton.UseVisualStyleBackColor = true;
            this.SaveButton.Click += new System.EventHandler(this.SaveButton_Click);
            // 
            // FinalizeButton
            // 
            this.FinalizeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.FinalizeButton.Location = new System.Drawing.Point(661, 601);
            this.FinalizeButton.Name = "FinalizeButton";
            this.FinalizeButton.Size = new System.Drawing.Size(75, 23);
            this.FinalizeButton.TabIndex = 12;
            this.FinalizeButton.Text = "&Finalize";
            this.FinalizeButton.UseVisualStyleBackColor = true;
            this.FinalizeButton.Click += new System.EventHandler(this.FinalizeButton_Click);
            // 
            // migrateUser
            // 
            this.migrateUser.DataPropertyName = "Migrate";
            this.migrateUser.HeaderText = " ";
            this.migrateUser.Name = "migrateUser";
            this.migrateUser.Width = 25;
            // 
            // LicenseColumn
            // 
            this.LicenseColumn.DataPropertyName = "License";
            this.LicenseColumn.HeaderText = "License";
            this.LicenseColumn.Items.AddRange(new object[] {
            "Author",
            "Viewer",
            "Contributor"});
            this.LicenseColumn.Name = "LicenseColumn";
            // 
            // Username
            // 
            this.Username.DataPropertyName = "Username";
            this.Username.HeaderText = "Username";
            this.Username.Name = "Username";
            this.Username.ReadOnly = true;
            // 
            // userStatus
            // 
            this.userStatus.DataPropertyName = "Status";
            this.userStatus.HeaderText = "Status";
            this.userStatus.Name = "userStatus";
            this.userStatus.ReadOnly = true;
            this.userStatus.Width = 150;
            // 
            // userEmailAddress
            // 
            this.userEmailAddress.DataPropertyName = "EmailAddress";
            this.userEmailAddress.HeaderText = "Email";
            this.userEmailAddress.Name = "userEmailAddress";
            this.userEmailAddress.Width = 150;
            // 
            // userFirstName
            // 
            this.userFirstName.DataPropertyName = "FirstName";
            this.userFirstName.HeaderText = "First Name";
            this.userFirstName.Name = "userFirstName";
            // 
            // userLastName
            // 
            this.userLastName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.userLastName.DataPropertyName = "LastName";
            this.userLastName.HeaderText = "LastName";
            this.userLastName.Name = "userLastName";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.CloseButton;
            this.ClientSize = new System.Drawing.Size(834, 642);
            this.Controls.Add(this.FinalizeButton);
            this.Controls.Add(this.SaveButton);
            this.Controls.Add(this.groupDataGridLabel);
            this.Controls.Add(this.GroupStatusDataGrid);
            this.Controls.Add(this.userDataGridLabel);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.DatabaseConnGroupBox);
            this.Controls.Add(this.ZalvatroCloudGroupBox);
            this.Controls.Add(this.CloseButton);
            this.Controls.Add(this.MigrateButton);
            this.Controls.Add(this.AnalyzeButton);
            this.Controls.Add(this.UserStatusDataGrid);
            this.Icon = global::ZALVATRO.CloudDatabaseMigrationUtility.Properties.Resources.DatabaseMigrationUtility;
            this.MinimumSize = new System.Drawing.Size(800, 680);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ZALVATRO Cloud Database User Migration Tool";
            ((System.ComponentModel.ISupportInitialize)(this.UserStatusDataGrid)).EndInit();
            this.ZalvatroCloudGroupBox.ResumeLayout(false);
            this.ZalvatroCloudGroupBox.PerformLayout();
            this.DatabaseConnGroupBox.ResumeLayout(false);
            this.DatabaseConnGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GroupStatusDataGrid)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox DatabaseConnectionTextBox;
        private System.Windows.Forms.Label DatabaseConnectionLabel;
        private System.Windows.Forms.Button OpenConnectionButton;
        private System.Windows.Forms.Label ZalvatroCloudCompanyLabel;
        private System.Windows.Forms.TextBox ZalvatroCloudCompanyTextBox;
        private System.Windows.Forms.Label ZalvatroCloudUserLabel;
        private System.Windows.Forms.TextBox ZalvatroCloudUserTextBox;
        private System.Windows.Forms.DataGridView UserStatusDataGrid;
        private System.Windows.Forms.Button ZalvatroCloudLoginButton;
        private System.Windows.Forms.Button AnalyzeButton;
        private System.Windows.Forms.Button MigrateButton;
        private System.Windows.Forms.Button CloseButton;
        private System.Windows.Forms.GroupBox ZalvatroCloudGroupBox;
        private System.Windows.Forms.GroupBox DatabaseConnGroupBox;
        private System.Windows.Forms.Button _settingsButton;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.Label userDataGridLabel;
        private System.Windows.Forms.DataGridView GroupStatusDataGrid;
        private System.Windows.Forms.Label groupDataGridLabel;
        private System.Windows.Forms.Button SaveButton;
        private System.Windows.Forms.DataGridViewCheckBoxColumn migrateGroup;
        private System.Windows.Forms.DataGridViewTextBoxColumn groupName;
        private System.Windows.Forms.DataGridViewTextBoxColumn groupStatus;
        private System.Windows.Forms.DataGridViewTextBoxColumn groupDescription;
        private System.Windows.Forms.Button FinalizeButton;
        private System.Windows.Forms.DataGridViewCheckBoxColumn migrateUser;
        private System.Windows.Forms.DataGridViewComboBoxColumn LicenseColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn Username;
        private System.Windows.Forms.DataGridViewTextBoxColumn userStatus;
        private System.Windows.Forms.DataGridViewTextBoxColumn userEmailAddress;
        private System.Windows.Forms.DataGridViewTextBoxColumn userFirstName;
        private System.Windows.Forms.DataGridViewTextBoxColumn userLastName;
    }
}
