namespace ContentManager.UI.Subjects
{
    partial class UserGridControl
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle headerCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle defaultCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
            this.userGridHeaderContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addUserContextItem = new System.Windows.Forms.ToolStripMenuItem();
            this.userGridContextMenuItem = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.userGridContextMenuItemEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.userGridContextMenuItemDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.userMenuSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.userGridContextMenuItemShowPermissions = new System.Windows.Forms.ToolStripMenuItem();
            this.userGridContextMenuItemActivity = new System.Windows.Forms.ToolStripMenuItem();
            this.userGridContextMenuItemHistory = new System.Windows.Forms.ToolStripMenuItem();
            this._userGrid = new System.Windows.Forms.DataGridView();
            this._usersUserNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._usersFullNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._usersEmailAddressColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._usersMemberOfColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._usersUniqueIdColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.userPanel = new System.Windows.Forms.TableLayoutPanel();
            this.userNewButton = new ContentManager.UI.Controls.BlueMenuButton();
            this.userGridHeaderContextMenu.SuspendLayout();
            this.userGridContextMenuItem.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._userGrid)).BeginInit();
            this.userPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // userGridHeaderContextMenu
            // 
            this.userGridHeaderContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addUserContextItem});
            this.userGridHeaderContextMenu.Name = "userGridHeaderContextMenu";
            this.userGridHeaderContextMenu.ShowImageMargin = false;
            this.userGridHeaderContextMenu.Size = new System.Drawing.Size(109, 26);
            // 
            // addUserContextItem
            // 
            this.addUserContextItem.Name = "addUserContextItem";
            this.addUserContextItem.Size = new System.Drawing.Size(108, 22);
            this.addUserContextItem.Text = "&New User...";
            this.addUserContextItem.Click += new System.EventHandler(this.AddUserContextItem_Click);
            // 
            // userGridContextMenuItem
            // 
            this.userGridContextMenuItem.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.userGridContextMenuItemEdit,
            this.userGridContextMenuItemDelete,
            this.userMenuSeparator,
            this.userGridContextMenuItemShowPermissions,
            this.userGridContextMenuItemActivity,
            this.userGridContextMenuItemHistory});
            this.userGridContextMenuItem.Name = "userGridContextMenuItem";
            this.userGridContextMenuItem.ShowImageMargin = false;
            this.userGridContextMenuItem.Size = new System.Drawing.Size(113, 120);
            // 
            // userGridContextMenuItemEdit
            // 
            this.userGridContextMenuItemEdit.Name = "userGridContextMenuItemEdit";
            this.userGridContextMenuItemEdit.Size = new System.Drawing.Size(112, 22);
            this.userGridContextMenuItemEdit.Text = "&Edit...";
            this.userGridContextMenuItemEdit.Click += new System.EventHandler(this.UserGridContextMenuItemEdit_Click);
            // 
            // userGridContextMenuItemDelete
            // 
            this.userGridContextMenuItemDelete.Name = "userGridContextMenuItemDelete";
            this.userGridContextMenuItemDelete.Size = new System.Drawing.Size(112, 22);
            this.userGridContextMenuItemDelete.Text = "&Delete";
            this.userGridContextMenuItemDelete.Click += new System.EventHandler(this.UserGridContextMenuItemDelete_Click);
            // 
            // userMenuSeparator
            // 
            this.userMenuSeparator.Name = "userMenuSeparator";
            this.userMenuSeparator.Size = new System.Drawing.Size(109, 6);
            // 
            // userGridContextMenuItemShowPermissions
            // 
            this.userGridContextMenuItemShowPermissions.Name = "userGridContextMenuItemShowPermissions";
            this.userGridContextMenuItemShowPermissions.Size = new System.Drawing.Size(112, 22);
            this.userGridContextMenuItemShowPermissions.Text = "&Permissions";
            this.userGridContextMenuItemShowPermissions.Click += new System.EventHandler(this.UserGridContextMenuItemShowPermissions_Click);
            // 
            // userGridContextMenuItemActivity
            // 
            this.userGridContextMenuItemActivity.Name = "userGridContextMenuItemActivity";
            this.userGridContextMenuItemActivity.Size = new System.Drawing.Size(112, 22);
            this.userGridContextMenuItemActivity.Text = "&Activity";
            this.userGridContextMenuItemActivity.Click += new System.EventHandler(this.UserGridContextMenuItemActivity_Click);
            // 
            // userGridContextMenuItemHistory
            // 
            this.userGridContextMenuItemHistory.Name = "userGridContextMenuItemHistory";
            this.userGridContextMenuItemHistory.Size = new System.Drawing.Size(112, 22);
            this.userGridContextMenuItemHistory.Text = "&History";
            this.userGridContextMenuItemHistory.Click += new System.EventHandler(this.UserGridContextMenuItemHistory_Click);
            // 
            // _userGrid
            // 
            this._userGrid.AllowUserToAddRows = false;
            this._userGrid.AllowUserToDeleteRows = false;
            this._userGrid.AllowUserToOrderColumns = true;
            this._userGrid.AllowUserToResizeRows = false;
            this._userGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCellsExceptHeader;
            this._userGrid.BackgroundColor = System.Drawing.Color.White;
            this._userGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._userGrid.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            headerCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            headerCellStyle.BackColor = System.Drawing.Color.FromArgb(234, 236, 237);
            headerCellStyle.ForeColor = System.Drawing.SystemColors.WindowText;
            headerCellStyle.Padding = new System.Windows.Forms.Padding(4, 0, 4, 0);
            headerCellStyle.SelectionBackColor = System.Drawing.Color.Gainsboro;
            headerCellStyle.SelectionForeColor = System.Drawing.SystemColors.WindowText;
            headerCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this._userGrid.ColumnHeadersDefaultCellStyle = headerCellStyle;
            this._userGrid.ColumnHeadersHeight = 30;
            this._userGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this._userGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this._usersUserNameColumn,
            this._usersFullNameColumn,
            this._usersEmailAddressColumn,
            this._usersMemberOfColumn,
            this._usersUniqueIdColumn});
            defaultCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            defaultCellStyle.BackColor = System.Drawing.SystemColors.Window;
            defaultCellStyle.ForeColor = System.Drawing.SystemColors.ControlText;
            defaultCellStyle.Padding = new System.Windows.Forms.Padding(5, 0, 5, 0);
            defaultCellStyle.SelectionBackColor = System.Drawing.Color.Gainsboro;
            defaultCellStyle.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            defaultCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this._userGrid.DefaultCellStyle = defaultCellStyle;
            this._userGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this._userGrid.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this._userGrid.EnableHeadersVisualStyles = false;
            this._userGrid.GridColor = System.Drawing.Color.FromArgb(234, 236, 237);
            this._userGrid.Location = new System.Drawing.Point(0, 36);
            this._userGrid.Margin = new System.Windows.Forms.Padding(0);
            this._userGrid.MultiSelect = false;
            this._userGrid.Name = "_userGrid";
            this._userGrid.RowHeadersVisible = false;
            this._userGrid.RowTemplate.Height = 30;
            this._userGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this._userGrid.Size = new System.Drawing.Size(807, 416);
            this._userGrid.TabIndex = 4;
            this._userGrid.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.UserGrid_MouseDoubleClick);
            this._userGrid.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.UserGrid_CellMouseDown);
            this._userGrid.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.UserGrid_ColumnHeaderMouseClick);
            this._userGrid.DataBindingComplete += new System.Windows.Forms.DataGridViewBindingCompleteEventHandler(this.UserGrid_DataBindingComplete);
            this._userGrid.KeyUp += new System.Windows.Forms.KeyEventHandler(this.UserGrid_KeyUp);
            this._userGrid.MouseClick += new System.Windows.Forms.MouseEventHandler(this.UserGrid_MouseClick);
            // 
            // _usersUserNameColumn
            // 
            this._usersUserNameColumn.DataPropertyName = "UserName";
            this._usersUserNameColumn.HeaderText = "User Name";
            this._usersUserNameColumn.MinimumWidth = 100;
            this._usersUserNameColumn.Name = "_usersUserNameColumn";
            // 
            // _usersFullNameColumn
            // 
            this._usersFullNameColumn.DataPropertyName = "FullName";
            this._usersFullNameColumn.HeaderText = "Full Name";
            this._usersFullNameColumn.MinimumWidth = 100;
            this._usersFullNameColumn.Name = "_usersFullNameColumn";
            // 
            // _usersEmailAddressColumn
            // 
            this._usersEmailAddressColumn.DataPropertyName = "EmailAddress";
            this._usersEmailAddressColumn.HeaderText = "E-mail Address";
            this._usersEmailAddressColumn.MinimumWidth = 116;
            this._usersEmailAddressColumn.Name = "_usersEmailAddressColumn";
            this._usersEmailAddressColumn.Width = 116;
            // 
            // _usersMemberOfColumn
            // 
            this._usersMemberOfColumn.DataPropertyName = "MemberOf";
            this._usersMemberOfColumn.HeaderText = "Member Of";
            this._usersMemberOfColumn.MinimumWidth = 100;
            this._usersMemberOfColumn.Name = "_usersMemberOfColumn";
            // 
            // _usersUniqueIdColumn
            // 
            this._usersUniqueIdColumn.DataPropertyName = "UniqueId";
            this._usersUniqueIdColumn.HeaderText = "UniqueId";
            this._usersUniqueIdColumn.Name = "_usersUniqueIdColumn";
            this._usersUniqueIdColumn.Visible = false;
            // 
            // userPanel
            // 
            this.userPanel.BackColor = System.Drawing.Color.White;
            this.userPanel.ColumnCount = 1;
            this.userPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.userPanel.Controls.Add(this._userGrid, 0, 1);
            this.userPanel.Controls.Add(this.userNewButton, 0, 0);
            this.userPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.userPanel.Location = new System.Drawing.Point(0, 0);
            this.userPanel.Margin = new System.Windows.Forms.Padding(0);
            this.userPanel.Name = "userPanel";
            this.userPanel.RowCount = 2;
            this.userPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.userPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.userPanel.Size = new System.Drawing.Size(807, 452);
            this.userPanel.TabIndex = 5;
            // 
            // userNewButton
            // 
            this.userNewButton.Location = new System.Drawing.Point(10, 0);
            this.userNewButton.Margin = new System.Windows.Forms.Padding(10, 5, 0, 5);
            this.userNewButton.Name = "userNewButton";
            this.userNewButton.Size = new System.Drawing.Size(79, 31);
            this.userNewButton.TabIndex = 5;
            this.userNewButton.Text = "New User";
            this.userNewButton.Click += new System.EventHandler(this.UserNewButton_Click);
            // 
            // UserGridControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.userPanel);
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "UserGridControl";
            this.Size = new System.Drawing.Size(807, 452);
            this.userGridHeaderContextMenu.ResumeLayout(false);
            this.userGridContextMenuItem.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._userGrid)).EndInit();
            this.userPanel.ResumeLayout(false);
            this.userPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ContextMenuStrip userGridHeaderContextMenu;
        private System.Windows.Forms.ToolStripMenuItem addUserContextItem;
        private System.Windows.Forms.ContextMenuStrip userGridContextMenuItem;
        private System.Windows.Forms.ToolStripMenuItem userGridContextMenuItemEdit;
        private System.Windows.Forms.ToolStripMenuItem userGridContextMenuItemDelete;
        private System.Windows.Forms.ToolStripSeparator userMenuSeparator;
        private System.Windows.Forms.ToolStripMenuItem userGridContextMenuItemShowPermissions;
        private System.Windows.Forms.ToolStripMenuItem userGridContextMenuItemActivity;
        private System.Windows.Forms.ToolStripMenuItem userGridContextMenuItemHistory;
        private System.Windows.Forms.DataGridView _userGrid;
        private System.Windows.Forms.DataGridViewTextBoxColumn _usersUserNameColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn _usersFullNameColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn _usersEmailAddressColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn _usersMemberOfColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn _usersUniqueIdColumn;
        private System.Windows.Forms.TableLayoutPanel userPanel;
        private ContentManager.UI.Controls.BlueMenuButton userNewButton;
    }
}
