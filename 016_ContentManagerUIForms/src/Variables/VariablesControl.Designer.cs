namespace ContentManager.UI.Forms.Variables
{
    partial class VariablesControl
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.variableGrid = new System.Windows.Forms.DataGridView();
            this.nameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.valueColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addValueToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteValueToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.duplicateValueToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.valueBuilderContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.dynamicUrlVariableToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.textFormatVariableToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tableVariableToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.colorValueToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.variableGrid)).BeginInit();
            this.contextMenu.SuspendLayout();
            this.valueBuilderContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // variableGrid
            // 
            this.variableGrid.AllowUserToResizeRows = false;
            this.variableGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.variableGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.variableGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.variableGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.nameColumn,
            this.valueColumn});
            this.variableGrid.Location = new System.Drawing.Point(0, 0);
            this.variableGrid.Margin = new System.Windows.Forms.Padding(0, 2, 0, 0);
            this.variableGrid.MultiSelect = false;
            this.variableGrid.Name = "variableGrid";
            this.variableGrid.RowTemplate.Height = 24;
            this.variableGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.variableGrid.Size = new System.Drawing.Size(271, 223);
            this.variableGrid.TabIndex = 1;
            this.variableGrid.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.VariableGrid_CellFormatting);
            this.variableGrid.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.VariableGrid_CellMouseClick);
            this.variableGrid.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.VariableGrid_EditingControlShowing);
            this.variableGrid.RowHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.VariableGrid_RowHeaderMouseClick);
            // 
            // nameColumn
            // 
            this.nameColumn.HeaderText = "Name";
            this.nameColumn.Name = "nameColumn";
            // 
            // valueColumn
            // 
            this.valueColumn.HeaderText = "Value";
            this.valueColumn.MaxInputLength = int.MaxValue;
            this.valueColumn.Name = "valueColumn";
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addValueToolStripMenuItem,
            this.deleteValueToolStripMenuItem,
            this.duplicateValueToolStripMenuItem});
            this.contextMenu.Name = "contextMenu";
            this.contextMenu.Size = new System.Drawing.Size(156, 70);
            // 
            // addValueToolStripMenuItem
            // 
            this.addValueToolStripMenuItem.Name = "addValueToolStripMenuItem";
            this.addValueToolStripMenuItem.Size = new System.Drawing.Size(155, 22);
            this.addValueToolStripMenuItem.Text = "&Add Value";
            this.addValueToolStripMenuItem.Click += new System.EventHandler(this.AddValueToolStripMenuItem_Click);
            // 
            // deleteValueToolStripMenuItem
            // 
            this.deleteValueToolStripMenuItem.Name = "deleteValueToolStripMenuItem";
            this.deleteValueToolStripMenuItem.Size = new System.Drawing.Size(155, 22);
            this.deleteValueToolStripMenuItem.Text = "&Delete Value";
            this.deleteValueToolStripMenuItem.Click += new System.EventHandler(this.DeleteValueToolStripMenuItem_Click);
            // 
            // duplicateValueToolStripMenuItem
            // 
            this.duplicateValueToolStripMenuItem.Name = "duplicateValueToolStripMenuItem";
            this.duplicateValueToolStripMenuItem.Size = new System.Drawing.Size(155, 22);
            this.duplicateValueToolStripMenuItem.Text = "D&uplicate Value";
            this.duplicateValueToolStripMenuItem.Click += new System.EventHandler(this.DuplicateValueToolStripMenuItem_Click);
            // 
            // valueBuilderContextMenu
            // 
            this.valueBuilderContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.colorValueToolStripMenuItem,
            this.dynamicUrlVariableToolStripMenuItem,
            this.textFormatVariableToolStripMenuItem,
            this.tableVariableToolStripMenuItem});
            this.valueBuilderContextMenu.Name = "valueBuilderContextMenu";
            this.valueBuilderContextMenu.Size = new System.Drawing.Size(168, 92);
            this.valueBuilderContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.ValueBuilderContextMenu_Opening);
            // 
            // dynamicUrlVariableToolStripMenuItem
            // 
            this.dynamicUrlVariableToolStripMenuItem.Name = "dynamicUrlVariableToolStripMenuItem";
            this.dynamicUrlVariableToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.dynamicUrlVariableToolStripMenuItem.Text = "&Dynamic URL Value";
            this.dynamicUrlVariableToolStripMenuItem.Click += new System.EventHandler(this.DynamicUrlVariableToolStripMenuItem_Click);
            // 
            // textFormatVariableToolStripMenuItem
            // 
            this.textFormatVariableToolStripMenuItem.Name = "textFormatVariableToolStripMenuItem";
            this.textFormatVariableToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.textFormatVariableToolStripMenuItem.Text = "&Text Format Value";
            this.textFormatVariableToolStripMenuItem.Click += new System.EventHandler(this.TextFormatVariableToolStripMenuItem_Click);
            // 
            // tableVariableToolStripMenuItem
            // 
            this.tableVariableToolStripMenuItem.Name = "tableVariableToolStripMenuItem";
            this.tableVariableToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.tableVariableToolStripMenuItem.Text = "Ta&ble Value";
            this.tableVariableToolStripMenuItem.Click += new System.EventHandler(this.TableVariableToolStripMenuItem_Click);
            // 
            // colorValueToolStripMenuItem
            // 
            this.colorValueToolStripMenuItem.Name = "colorValueToolStripMenuItem";
            this.colorValueToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.colorValueToolStripMenuItem.Text = "&Color Value";
            this.colorValueToolStripMenuItem.Click += new System.EventHandler(this.ColorValueToolStripMenuItem_Click);
            // 
            // VariablesControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.variableGrid);
            this.Name = "VariablesControl";
            this.Size = new System.Drawing.Size(271, 223);
            ((System.ComponentModel.ISupportInitialize)(this.variableGrid)).EndInit();
            this.contextMenu.ResumeLayout(false);
            this.valueBuilderContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataGridView variableGrid;
        private System.Windows.Forms.DataGridViewTextBoxColumn nameColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn valueColumn;
        private System.Windows.Forms.ContextMenuStrip contextMenu;
        private System.Windows.Forms.ToolStripMenuItem addValueToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem duplicateValueToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteValueToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip valueBuilderContextMenu;
        private System.Windows.Forms.ToolStripMenuItem dynamicUrlVariableToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem textFormatVariableToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem tableVariableToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem colorValueToolStripMenuItem;
    }
}
