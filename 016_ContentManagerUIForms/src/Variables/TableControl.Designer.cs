namespace ContentManager.UI.Forms.Variables
{
	partial class TableControl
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
			if(disposing && (components != null))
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
			this.components = new System.ComponentModel.Container();
			this._grid = new System.Windows.Forms.DataGridView();
			this._rowContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this._deleteRowMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this._columnContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this._addColumnMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this._deleteColumnMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this._renameColumnMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			((System.ComponentModel.ISupportInitialize)(this._grid)).BeginInit();
			this._rowContextMenuStrip.SuspendLayout();
			this._columnContextMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// _grid
			// 
			this._grid.AllowUserToResizeRows = false;
			this._grid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this._grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this._grid.Dock = System.Windows.Forms.DockStyle.Fill;
			this._grid.Location = new System.Drawing.Point(0, 0);
			this._grid.MultiSelect = false;
			this._grid.Name = "_grid";
			this._grid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
			this._grid.Size = new System.Drawing.Size(150, 150);
			this._grid.TabIndex = 0;
			this._grid.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.Grid_ColumnHeaderMouseClick);
			this._grid.RowHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.Grid_RowHeaderMouseClick);
			// 
			// _rowContextMenuStrip
			// 
			this._rowContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._deleteRowMenuItem});
			this._rowContextMenuStrip.Name = "_rowContextMenuStrip";
			this._rowContextMenuStrip.Size = new System.Drawing.Size(153, 48);
			this._rowContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.RowContextMenuStrip_Opening);
			// 
			// _deleteRowMenuItem
			// 
			this._deleteRowMenuItem.Name = "_deleteRowMenuItem";
			this._deleteRowMenuItem.Size = new System.Drawing.Size(152, 22);
			this._deleteRowMenuItem.Text = "&Delete";
			this._deleteRowMenuItem.Click += new System.EventHandler(this.DeleteRowMenuItem_Click);
			// 
			// _columnContextMenuStrip
			// 
			this._columnContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._addColumnMenuItem,
            this._renameColumnMenuItem,
            this._deleteColumnMenuItem});
			this._columnContextMenuStrip.Name = "_columnContextMenuStrip";
			this._columnContextMenuStrip.Size = new System.Drawing.Size(118, 70);
			this._columnContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.ColumnContextMenuStrip_Opening);
			// 
			// _addColumnMenuItem
			// 
			this._addColumnMenuItem.Name = "_addColumnMenuItem";
			this._addColumnMenuItem.Size = new System.Drawing.Size(152, 22);
			this._addColumnMenuItem.Text = "&Add...";
			this._addColumnMenuItem.Click += new System.EventHandler(this.AddColumnMenuItem_Click);
			// 
			// _deleteColumnMenuItem
			// 
			this._deleteColumnMenuItem.Name = "_deleteColumnMenuItem";
			this._deleteColumnMenuItem.Size = new System.Drawing.Size(152, 22);
			this._deleteColumnMenuItem.Text = "&Delete";
			this._deleteColumnMenuItem.Click += new System.EventHandler(this.DeleteColumnMenuItem_Click);
			// 
			// _renameColumnMenuItem
			// 
			this._renameColumnMenuItem.Name = "_renameColumnMenuItem";
			this._renameColumnMenuItem.Size = new System.Drawing.Size(152, 22);
			this._renameColumnMenuItem.Text = "&Rename";
			this._renameColumnMenuItem.Click += new System.EventHandler(this.RenameColumnMenuItem_Click);
			// 
			// TableControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this._grid);
			this.Name = "TableControl";
			((System.ComponentModel.ISupportInitialize)(this._grid)).EndInit();
			this._rowContextMenuStrip.ResumeLayout(false);
			this._columnContextMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.DataGridView _grid;
		private System.Windows.Forms.ContextMenuStrip _rowContextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem _deleteRowMenuItem;
		private System.Windows.Forms.ContextMenuStrip _columnContextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem _deleteColumnMenuItem;
		private System.Windows.Forms.ToolStripMenuItem _addColumnMenuItem;
		private System.Windows.Forms.ToolStripMenuItem _renameColumnMenuItem;
	}
}
