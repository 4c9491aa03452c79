/*
 * Edits a table of string cells in a DataGridView while keeping a list of column names whose order
 * matches the grid columns index for index. Callers set ColumnNames first, which rebuilds one text
 * column per name. They then assign Value to fill rows and read Value back as one dictionary per
 * non-empty row, keyed by those names. Right-clicking a column or row header opens a context menu
 * whose items are enabled from the CanAdd/CanRename/CanDelete flags, and the clicked index reaches
 * the menu handlers through the strip's Tag. CommitCurrentCell pushes an in-progress edit into the
 * grid so a later read of Value includes it.
 */
using InputBox = ContentManager.UI.Forms.InputBox;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.UI.Forms.Controls;

namespace ContentManager.UI.Variables
{
	public class TableControl : UserControl
	{
		public TableControl()
		{
			InitializeComponent();

			// By default only row deletion is allowed; column editing stays off until a caller
			// opts in. Assigning false to CanAddColumns here raises no event because the field is
			// already false.
			CanDeleteRows = true;
			CanAddColumns = false;
			CanRenameColumns = false;
			CanDeleteColumns = false;
		}

		#region Public Properties

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IEnumerable<string> ColumnNames
		{
			get { return _columnNames; }
			set
			{
				// Grid columns and _columnNames are cleared together so that grid column c always
				// matches _columnNames[c]; a null value leaves a table with no columns.
				_grid.Columns.Clear();
				_columnNames.Clear();
				if (value != null)
					foreach (string columnName in value)
						AddColumn(columnName);
			}
		}

		internal Translations Translations { get; set; }

		public void AddColumn(string name)
		{
			_columnNames.Add(name);

			// The header shows translated text when Translations is set, but _columnNames keeps
			// the untranslated name, so Value keys always use the raw name.
			string columnHeader = Translations != null ? Translations.GetValue(name, Translations.DefaultCulture) : name;

			// The column's Name comes from the current count, e.g. adding to a grid with two
			// columns gives "valueColumn2".
			var column = new DataGridViewTextBoxColumn
			{
				HeaderText = columnHeader,
				MaxInputLength = Int32.MaxValue,
				Name = "valueColumn" + _grid.ColumnCount.ToString()
			};
			_grid.Columns.Add(column);
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool CanAddColumns
		{
			get { return _canAddColumns; }
			set
			{
				// The event fires only on an actual change, so setting the same value again
				// notifies nobody.
				if (_canAddColumns != value)
				{
					_canAddColumns = value;
					OnCanAddColumnsChanged(EventArgs.Empty);
				}
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool CanDeleteColumns { get; set; }

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool CanRenameColumns { get; set; }

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool CanDeleteRows { get; set; }

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public event EventHandler CanAddColumnsChanged;

		protected virtual void OnCanAddColumnsChanged(EventArgs e)
		{
			if (CanAddColumnsChanged != null)
				CanAddColumnsChanged(this, e);
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public List<IDictionary<string, string>> Value
		{
			get
			{
				var table = new List<IDictionary<string, string>>();
				// RowCount can include the grid's new-row placeholder; its cells hold no value, so
				// rowHasData stays false and it is skipped.
				for (int r = 0; r < _grid.RowCount; r++)
				{
					var row = _grid.Rows[r];
					var table_row = new Dictionary<string, string>();
					bool rowHasData = false;
					for (int c = 0; c < _grid.ColumnCount; c++)
					{
						// Empty cells are still stored, as null, so every returned dictionary has
						// a key for every column.
						string value = row.Cells[c].Value?.ToString();
						if (!String.IsNullOrEmpty(value))
							rowHasData = true;
						table_row[_columnNames[c]] = value;
					}
					// Rows whose cells are all null or empty are dropped, e.g. rows ["a",""] and
					// ["",""] yield a single dictionary.
					if (rowHasData)
						table.Add(table_row);
				}
				return table;
			}
			set
			{
				// Columns must already be set, because only keys present in _columnNames are read
				// from each row.
				_grid.Rows.Clear();
				foreach (var row in value)
				{
					bool rowHasData = false;
					// Cells are ordered by column index. A key missing from the row dictionary
					// becomes null, and dictionary keys with no matching column are ignored.
					string[] cell_values = new string[_grid.ColumnCount];
					for (int c = 0; c < _grid.ColumnCount; c++)
					{
						if (!row.TryGetValue(_columnNames[c], out string cell_value))
							cell_value = null;
						if (!String.IsNullOrEmpty(cell_value))
							rowHasData = true;
						cell_values[c] = cell_value;
					}
					// Mirrors the getter: a row with no non-empty value is not added.
					if (rowHasData)
						_grid.Rows.Add(cell_values);
				}
			}
		}

		/// <summary>
		/// Gathers every key across all rows with duplicates removed, e.g. rows {a,b} and {b,c}
		/// give a, b, c. The null check runs at call time, but the returned sequence is evaluated
		/// lazily.
		/// </summary>
		public static IEnumerable<string> ColumnNamesFromTable(IEnumerable<IEnumerable<KeyValuePair<string, string>>> table)
		{
			if (table == null)
				throw new ArgumentNullException(nameof(table));

			return table
				.SelectMany(row => row.Select(kv => kv.Key))
				.Distinct();
		}

		#endregion

		#region Private Data and Methods

		/// <summary>
		/// Parallel to _grid.Columns by index; every add, rename and delete must update both.
		/// </summary>
		private readonly IList<string> _columnNames = new List<string>();
		private bool _canAddColumns;

		public void CommitCurrentCell()
		{
			// commit current edit to the underlying data
			if (_grid.IsCurrentCellInEditMode)
			{
				_grid.EndEdit();
			}
		}

		#region Event Handlers
		private void Grid_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			// The menu opens only on a right click and only when at least one column operation is
			// allowed; each item is then enabled separately in the Opening handler.
			if (e.Button == MouseButtons.Right && (CanDeleteColumns || CanAddColumns || CanRenameColumns))
			{
				// e.Location is relative to the clicked header cell, so the cell's top-left is
				// added to get grid coordinates. For a partly scrolled-off first column the
				// clipped rectangle is narrower than the column, so the difference shifts back.
				// For example, a visible width of 60 and a column width of 100 moves the point 40
				// pixels left.
				Rectangle headerCellBounds = _grid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, cutOverflow: true);
				Point location = headerCellBounds.Location;
				location.Offset(e.Location);
				if (e.ColumnIndex == _grid.FirstDisplayedScrollingColumnIndex)
					location.Offset(headerCellBounds.Width - _grid.Columns[e.ColumnIndex].Width, 0);

				// The Tag carries the clicked column index to the rename and delete handlers,
				// which cast it back to int.
				_columnContextMenuStrip.Tag = e.ColumnIndex;
				_columnContextMenuStrip.Show(_grid, location);
			}
		}

		private void ColumnContextMenuStrip_Opening(object sender, CancelEventArgs e)
		{
			_deleteColumnMenuItem.Enabled = CanDeleteColumns;
			_addColumnMenuItem.Enabled = CanAddColumns;
			_renameColumnMenuItem.Enabled = CanRenameColumns;
		}

		private void RowContextMenuStrip_Opening(object sender, CancelEventArgs e)
		{
			_deleteRowMenuItem.Enabled = CanDeleteRows;
		}

		private void AddColumnMenuItem_Click(object sender, EventArgs e)
		{
			// The Tag is not used; a new column is always appended at the end. A null or empty
			// answer cancels.
			string name = InputBox.Query("Add Column", "Name for new column:");
			if (!String.IsNullOrEmpty(name))
				AddColumn(name);
		}

		private void RenameColumnMenuItem_Click(object sender, EventArgs e)
		{
			int columnIndex = (int) _columnContextMenuStrip.Tag;
			var column = _grid.Columns[columnIndex];
			string name = InputBox.Query("Rename Column", "New name for column:", column.HeaderText);
			if (!String.IsNullOrEmpty(name))
			{
				// Renaming changes the key used by later Value reads; the header shows the raw
				// name, not a translation.
				_columnNames[columnIndex] = name;
				column.HeaderText = name;
			}
		}

		private void DeleteColumnMenuItem_Click(object sender, EventArgs e)
		{
			int columnIndex = (int) _columnContextMenuStrip.Tag;
			var column = _grid.Columns[columnIndex];
			// The default button is No, so pressing Enter does not delete.
			if (MessageBox.Show($"Delete column \"{column.HeaderText}\"?", "Confirm Column Deletion",
				MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
			{
				// Both lists are removed at the same index to keep them parallel.
				_grid.Columns.RemoveAt(columnIndex);
				_columnNames.RemoveAt(columnIndex);
			}
		}

		private void Grid_RowHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			// The new-row placeholder is excluded because Rows.RemoveAt cannot remove it.
			if (e.Button == MouseButtons.Right && e.RowIndex != _grid.NewRowIndex && CanDeleteRows)
			{
				_rowContextMenuStrip.Tag = e.RowIndex;
				Point location = e.Location;
				// e.Location is relative to the row header cell, so the row's top is added to
				// place the menu in grid coordinates.
				int rowDisplayTop = _grid.GetRowDisplayRectangle(e.RowIndex, cutOverflow: false).Top;
				location.Offset(0, rowDisplayTop);

				_rowContextMenuStrip.Show(_grid, location);
			}
		}

		private void DeleteRowMenuItem_Click(object sender, EventArgs e)
		{
			// The index was stored when the row header was right-clicked.
			int rowIndex = (int) _rowContextMenuStrip.Tag;
			_grid.Rows.RemoveAt(rowIndex);
		}
		#endregion

		#endregion

		[SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Designer")]
		private System.ComponentModel.IContainer components = null;

		#region Component Designer generated code

		///<summary>
		/// Clean up any resources being used.
		///</summary>
		protected override void Dispose(bool disposing)
		{
			// components owns both context menu strips, which were created with it as their
			// container.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		[SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Designer")]
		private System.Windows.Forms.DataGridView _grid;
		[SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Designer")]
		private System.Windows.Forms.ContextMenuStrip _rowContextMenuStrip;
		[SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Designer")]
		private System.Windows.Forms.ToolStripMenuItem _deleteRowMenuItem;
		[SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Designer")]
		private System.Windows.Forms.ContextMenuStrip _columnContextMenuStrip;
		[SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Designer")]
		private System.Windows.Forms.ToolStripMenuItem _deleteColumnMenuItem;
		[SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Designer")]
		private System.Windows.Forms.ToolStripMenuItem _addColumnMenuItem;
		[SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Designer")]
		private System.Windows.Forms.ToolStripMenuItem _renameColumnMenuItem;

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Designer")]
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
	}
}
