namespace ContentManager.UI.Search
{
    public partial class FindResultsControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel _panel;
        private System.Windows.Forms.DataGridView _resultsGridView;
        private System.Windows.Forms.DataGridViewCheckBoxColumn _resultsColumnCheckbox;
        private System.Windows.Forms.DataGridViewLinkColumn _resultsColumnItem;
        private System.Windows.Forms.DataGridViewTextBoxColumn _resultsColumnType;
        private System.Windows.Forms.DataGridViewTextBoxColumn _resultsColumnLocation;
        private System.Windows.Forms.Button _deleteButton;
        private System.Windows.Forms.Button _checkNoneButton;
        private System.Windows.Forms.Button _checkAllButton;

        #region Component Designer generated code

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

        private void InitializeComponent()
        {
            this._panel = new System.Windows.Forms.Panel();
            this._resultsGridView = new System.Windows.Forms.DataGridView();
            this._resultsColumnCheckbox = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this._resultsColumnItem = new System.Windows.Forms.DataGridViewLinkColumn();
            this._resultsColumnType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._resultsColumnLocation = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._deleteButton = new System.Windows.Forms.Button();
            this._checkNoneButton = new System.Windows.Forms.Button();
            this._checkAllButton = new System.Windows.Forms.Button();
            this._panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._resultsGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // _panel
            // 
            this._panel.Controls.Add(this._resultsGridView);
            this._panel.Controls.Add(this._deleteButton);
            this._panel.Controls.Add(this._checkNoneButton);
            this._panel.Controls.Add(this._checkAllButton);
            this._panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._panel.Location = new System.Drawing.Point(0, 0);
            this._panel.Name = "_panel";
            this._panel.Size = new System.Drawing.Size(420, 204);
            this._panel.TabIndex = 0;
            // 
            // _resultsGridView
            // 
            this._resultsGridView.AllowUserToAddRows = false;
            this._resultsGridView.AllowUserToDeleteRows = false;
            this._resultsGridView.AllowUserToResizeRows = false;
            this._resultsGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this._resultsGridView.BackgroundColor = System.Drawing.SystemColors.Window;
            this._resultsGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this._resultsGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this._resultsColumnCheckbox,
            this._resultsColumnItem,
            this._resultsColumnType,
            this._resultsColumnLocation});
            this._resultsGridView.Location = new System.Drawing.Point(0, 0);
            this._resultsGridView.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this._resultsGridView.MultiSelect = false;
            this._resultsGridView.Name = "_resultsGridView";
            this._resultsGridView.RowHeadersVisible = false;
            this._resultsGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this._resultsGridView.Size = new System.Drawing.Size(420, 171);
            this._resultsGridView.TabIndex = 16;
            this._resultsGridView.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.ResultsGridView_CellContentClick);
            this._resultsGridView.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.ResultsGridView_CellValueChanged);
            this._resultsGridView.CurrentCellDirtyStateChanged += new System.EventHandler(this.ResultsGridView_CurrentCellDirtyStateChanged);
            // 
            // _resultsColumnCheckbox
            // 
            this._resultsColumnCheckbox.DataPropertyName = "Selected";
            this._resultsColumnCheckbox.FalseValue = "false";
            this._resultsColumnCheckbox.HeaderText = "";
            this._resultsColumnCheckbox.Name = "_resultsColumnCheckbox";
            this._resultsColumnCheckbox.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this._resultsColumnCheckbox.TrueValue = "true";
            this._resultsColumnCheckbox.Width = 20;
            // 
            // _resultsColumnItem
            // 
            this._resultsColumnItem.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this._resultsColumnItem.DataPropertyName = "Item";
            this._resultsColumnItem.FillWeight = 130F;
            this._resultsColumnItem.HeaderText = "Item";
            this._resultsColumnItem.Name = "_resultsColumnItem";
            // 
            // _resultsColumnType
            // 
            this._resultsColumnType.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this._resultsColumnType.DataPropertyName = "Type";
            this._resultsColumnType.HeaderText = "Type";
            this._resultsColumnType.Name = "_resultsColumnType";
            // 
            // _resultsColumnLocation
            // 
            this._resultsColumnLocation.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this._resultsColumnLocation.DataPropertyName = "Location";
            this._resultsColumnLocation.HeaderText = "Location";
            this._resultsColumnLocation.Name = "_resultsColumnLocation";
            // 
            // deleteButton
            // 
            this._deleteButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._deleteButton.Location = new System.Drawing.Point(322, 178);
            this._deleteButton.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this._deleteButton.Name = "_deleteButton";
            this._deleteButton.Size = new System.Drawing.Size(98, 27);
            this._deleteButton.TabIndex = 19;
            this._deleteButton.Text = "&Delete";
            this._deleteButton.UseVisualStyleBackColor = true;
            this._deleteButton.Click += new System.EventHandler(this.DeleteButton_Click);
            // 
            // _checkNoneButton
            // 
            this._checkNoneButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._checkNoneButton.Location = new System.Drawing.Point(106, 178);
            this._checkNoneButton.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this._checkNoneButton.Name = "_checkNoneButton";
            this._checkNoneButton.Size = new System.Drawing.Size(98, 27);
            this._checkNoneButton.TabIndex = 18;
            this._checkNoneButton.Text = "Select &None";
            this._checkNoneButton.UseVisualStyleBackColor = true;
            this._checkNoneButton.Click += new System.EventHandler(this.CheckNoneButton_Click);
            // 
            // _checkAllButton
            // 
            this._checkAllButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._checkAllButton.Location = new System.Drawing.Point(0, 178);
            this._checkAllButton.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this._checkAllButton.Name = "_checkAllButton";
            this._checkAllButton.Size = new System.Drawing.Size(98, 27);
            this._checkAllButton.TabIndex = 17;
            this._checkAllButton.Text = "&Select All";
            this._checkAllButton.UseVisualStyleBackColor = true;
            this._checkAllButton.Click += new System.EventHandler(this.CheckAllButton_Click);
            // 
            // FindResultsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._panel);
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "FindResultsControl";
            this.Size = new System.Drawing.Size(420, 204);
            this._panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._resultsGridView)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
