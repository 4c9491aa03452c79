namespace ContentManager.UI.Saving
{
    partial class SaveConflictForm
    {
        #region Fields

        ///<summary>
        /// Required designer variable.
        ///</summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label _labelMessage;

        /// <summary>
        /// The grid view containing save conflict information.
        /// </summary>
        private System.Windows.Forms.DataGridView _conflictsDataGridView;

        /// <summary>
        /// The button used to cancel the save operation.
        /// </summary>
        private System.Windows.Forms.Button _btCancel;
        private System.Windows.Forms.Button _btOK;

        /// <summary>
        /// The button used to discard pending changes.
        /// </summary>
        private System.Windows.Forms.Button _btDiscard;
        private System.Windows.Forms.DataGridViewImageColumn ImageColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn ItemColumn;
        private System.Windows.Forms.DataGridViewCheckBoxColumn DeletedColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn ModifiedDateTimeColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn UserColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn ExistingDataColumn;
        private System.Windows.Forms.DataGridViewComboBoxColumn ResolutionColumn;
        private System.Windows.Forms.Label _replaceDescriptionLabel;
        private System.Windows.Forms.Label _copyDescriptionLabel;
        private System.Windows.Forms.Label _ignoreDescriptionLabel;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this._labelMessage = new System.Windows.Forms.Label();
            this._conflictsDataGridView = new System.Windows.Forms.DataGridView();
            this.ImageColumn = new System.Windows.Forms.DataGridViewImageColumn();
            this.ItemColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DeletedColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.ModifiedDateTimeColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.UserColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ExistingDataColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ResolutionColumn = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this._btCancel = new System.Windows.Forms.Button();
            this._btOK = new System.Windows.Forms.Button();
            this._btDiscard = new System.Windows.Forms.Button();
            this._replaceDescriptionLabel = new System.Windows.Forms.Label();
            this._copyDescriptionLabel = new System.Windows.Forms.Label();
            this._ignoreDescriptionLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this._conflictsDataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // _labelMessage
            // 
            this._labelMessage.AutoSize = true;
            this._labelMessage.Location = new System.Drawing.Point(12, 9);
            this._labelMessage.Name = "_labelMessage";
            this._labelMessage.Size = new System.Drawing.Size(824, 13);
            this._labelMessage.TabIndex = 2;
            this._labelMessage.Text = "The following conflicts were detected.  Select resolution and click OK to continu" +
    "e with save.  Click Discard Changes to discard all changes - including changes n" +
    "ot in conflict.";
            // 
            // _conflictsDataGridView
            // 
            this._conflictsDataGridView.AllowUserToAddRows = false;
            this._conflictsDataGridView.AllowUserToDeleteRows = false;
            this._conflictsDataGridView.AllowUserToResizeRows = false;
            this._conflictsDataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._conflictsDataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this._conflictsDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this._conflictsDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ImageColumn,
            this.ItemColumn,
            this.DeletedColumn,
            this.ModifiedDateTimeColumn,
            this.UserColumn,
            this.ExistingDataColumn,
            this.ResolutionColumn});
            this._conflictsDataGridView.Location = new System.Drawing.Point(15, 39);
            this._conflictsDataGridView.Name = "_conflictsDataGridView";
            this._conflictsDataGridView.ReadOnly = true;
            this._conflictsDataGridView.RowHeadersVisible = false;
            this._conflictsDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this._conflictsDataGridView.ShowEditingIcon = false;
            this._conflictsDataGridView.Size = new System.Drawing.Size(872, 256);
            this._conflictsDataGridView.TabIndex = 3;
            // 
            // ImageColumn
            // 
            this.ImageColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.ImageColumn.HeaderText = "";
            this.ImageColumn.Name = "ImageColumn";
            this.ImageColumn.ReadOnly = true;
            this.ImageColumn.Width = 5;
            // 
            // ItemColumn
            // 
            this.ItemColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.ItemColumn.FillWeight = 2F;
            this.ItemColumn.HeaderText = "Item";
            this.ItemColumn.Name = "ItemColumn";
            this.ItemColumn.ReadOnly = true;
            // 
            // DeletedColumn
            // 
            this.DeletedColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.DeletedColumn.HeaderText = "Deleted";
            this.DeletedColumn.Name = "DeletedColumn";
            this.DeletedColumn.ReadOnly = true;
            this.DeletedColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.DeletedColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.DeletedColumn.Width = 69;
            // 
            // ModifiedDateTimeColumn
            // 
            this.ModifiedDateTimeColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            dataGridViewCellStyle1.Format = "G";
            dataGridViewCellStyle1.NullValue = null;
            this.ModifiedDateTimeColumn.DefaultCellStyle = dataGridViewCellStyle1;
            this.ModifiedDateTimeColumn.FillWeight = 1F;
            this.ModifiedDateTimeColumn.HeaderText = "Date";
            this.ModifiedDateTimeColumn.Name = "ModifiedDateTimeColumn";
            this.ModifiedDateTimeColumn.ReadOnly = true;
            this.ModifiedDateTimeColumn.Width = 55;
            // 
            // UserColumn
            // 
            this.UserColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.UserColumn.FillWeight = 1F;
            this.UserColumn.HeaderText = "Author";
            this.UserColumn.Name = "UserColumn";
            this.UserColumn.ReadOnly = true;
            // 
            // ExistingDataColumn
            // 
            this.ExistingDataColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.ExistingDataColumn.FillWeight = 3F;
            this.ExistingDataColumn.HeaderText = "Existing Data";
            this.ExistingDataColumn.Name = "ExistingDataColumn";
            this.ExistingDataColumn.ReadOnly = true;
            // 
            // ResolutionColumn
            // 
            this.ResolutionColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.ResolutionColumn.FillWeight = 1F;
            this.ResolutionColumn.HeaderText = "Resolution";
            this.ResolutionColumn.MinimumWidth = 10;
            this.ResolutionColumn.Name = "ResolutionColumn";
            this.ResolutionColumn.ReadOnly = true;
            this.ResolutionColumn.Width = 63;
            // 
            // _btCancel
            // 
            this._btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btCancel.Location = new System.Drawing.Point(790, 371);
            this._btCancel.Name = "_btCancel";
            this._btCancel.Size = new System.Drawing.Size(102, 23);
            this._btCancel.TabIndex = 8;
            this._btCancel.Text = "Cancel";
            this._btCancel.UseVisualStyleBackColor = true;
            // 
            // _btOK
            // 
            this._btOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._btOK.Location = new System.Drawing.Point(574, 371);
            this._btOK.Name = "_btOK";
            this._btOK.Size = new System.Drawing.Size(102, 23);
            this._btOK.TabIndex = 6;
            this._btOK.Text = "OK";
            this._btOK.UseVisualStyleBackColor = true;
            this._btOK.Click += new System.EventHandler(this._btOK_Click);
            // 
            // _btDiscard
            // 
            this._btDiscard.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._btDiscard.DialogResult = System.Windows.Forms.DialogResult.Abort;
            this._btDiscard.Location = new System.Drawing.Point(682, 371);
            this._btDiscard.Name = "_btDiscard";
            this._btDiscard.Size = new System.Drawing.Size(102, 23);
            this._btDiscard.TabIndex = 7;
            this._btDiscard.Text = "&Discard Changes";
            this._btDiscard.UseVisualStyleBackColor = true;
            // 
            // _replaceDescriptionLabel
            // 
            this._replaceDescriptionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._replaceDescriptionLabel.AutoSize = true;
            this._replaceDescriptionLabel.Location = new System.Drawing.Point(12, 298);
            this._replaceDescriptionLabel.Name = "_replaceDescriptionLabel";
            this._replaceDescriptionLabel.Size = new System.Drawing.Size(292, 13);
            this._replaceDescriptionLabel.TabIndex = 9;
            this._replaceDescriptionLabel.Text = "Replace - replace the item in the database with my changes.";
            // 
            // _copyDescriptionLabel
            // 
            this._copyDescriptionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._copyDescriptionLabel.AutoSize = true;
            this._copyDescriptionLabel.Location = new System.Drawing.Point(12, 321);
            this._copyDescriptionLabel.Name = "_copyDescriptionLabel";
            this._copyDescriptionLabel.Size = new System.Drawing.Size(659, 13);
            this._copyDescriptionLabel.TabIndex = 10;
            this._copyDescriptionLabel.Text = "Save As Copy - save my changes to the item as an independent copy.  Scheduling/Int" +
    "eractivity will still reference original items, not copies.";
            // 
            // _ignoreDescriptionLabel
            // 
            this._ignoreDescriptionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._ignoreDescriptionLabel.AutoSize = true;
            this._ignoreDescriptionLabel.Location = new System.Drawing.Point(12, 343);
            this._ignoreDescriptionLabel.Name = "_ignoreDescriptionLabel";
            this._ignoreDescriptionLabel.Size = new System.Drawing.Size(365, 13);
            this._ignoreDescriptionLabel.TabIndex = 11;
            this._ignoreDescriptionLabel.Text = "Discard - discard my changes to the item and keep the item in the database.";
            // 
            // SaveConflictForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._btCancel;
            this.ClientSize = new System.Drawing.Size(899, 406);
            this.Controls.Add(this._ignoreDescriptionLabel);
            this.Controls.Add(this._copyDescriptionLabel);
            this.Controls.Add(this._replaceDescriptionLabel);
            this.Controls.Add(this._btDiscard);
            this.Controls.Add(this._btCancel);
            this.Controls.Add(this._btOK);
            this.Controls.Add(this._conflictsDataGridView);
            this.Controls.Add(this._labelMessage);
            this.MinimumSize = new System.Drawing.Size(915, 444);
            this.Name = "SaveConflictForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Save Conflicts";
            ((System.ComponentModel.ISupportInitialize)(this._conflictsDataGridView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion Methods
    }
}
