/*
 * Shows a list of string-keyed rows as an editable grid, where grid column i always pairs with
 * _columnNames[i], so every add, rename and delete changes both lists at the same index. Value
 * converts between grid rows and dictionaries keyed by column name, and drops rows whose cells are
 * all null or empty, both when reading and when loading. Right-clicking a column or row header
 * opens a context menu and stores the clicked index in the menu's Tag for the item handlers to
 * read back. The Can* flags decide which menus open and which items are enabled, and only
 * CanAddColumns raises a change event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;

namespace ContentManager.UI.Forms.Variables
{
	public partial class TableControl : UserControl
	{
		/// <summary>
		/// Holds the data key for each grid column, by position; header text can differ from the
		/// key when Translations is set.
		/// </summary>
		private readonly IList<string> _columnNames = new List<string>();

		/// <summary>
		/// Defaults leave columns fixed and row deletion on.
		/// </summary>
		public TableControl()
		{
			InitializeComponent();

			CanDeleteRows = true;
			// This matches the field's default of false, so no CanAddColumnsChanged event fires
			// here.
			CanAddColumns = false;
			CanRenameColumns = false;
			CanDeleteColumns = false;
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IEnumerable<string> ColumnNames
		{
			get
			{
				return _columnNames;
			}
			set
			{
				// Both lists are cleared together to keep their positions paired; a null value
				// leaves the table with no columns.
				_grid.Columns.Clear();
				_columnNames.Clear();

				if(value != null)
				{
					foreach(string columnName in value)
					{
						AddColumn(columnName);
					}
				}
			}
		}

		internal Translations Translations
		{
			get; set;
		}

		public void AddColumn(string name)
		{
			_columnNames.Add(name);

			// The header shows the default-culture translation, but the key stored above stays the
			// untranslated name; headers are not re-translated if Translations changes later.
			string headerText = (Translations != null) ? Translations.GetValue(name, Translations.DefaultCulture) : name;
			// The grid column name comes from the current count, so a third column is named
			// "valueColumn2"; MaxInputLength removes the text box's default length limit.
			DataGridViewColumn col = new DataGridViewTextBoxColumn
			{
				HeaderText = headerText,
				MaxInputLength = int.MaxValue,
				Name = $"valueColumn{_grid.ColumnCount}"
			};
			_grid.Columns.Add(col);
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool CanAddColumns
		{
			get
			{
				return _canAddColumns;
			}
			set
			{
				if(_canAddColumns != value)
				{
					_canAddColumns = value;
					OnCanAddColumnsChanged(EventArgs.Empty);
				}
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool CanDeleteColumns
		{
			get; set;
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool CanRenameColumns
		{
			get; set;
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool CanDeleteRows
		{
			get; set;
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public event EventHandler CanAddColumnsChanged;
		protected virtual void OnCanAddColumnsChanged(EventArgs e)
		{
			CanAddColumnsChanged?.Invoke(this, e);
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public List<IDictionary<string, string>> Value
		{
			get
			{
				List<IDictionary<string, string>> value = new List<IDictionary<string, string>>();
				// RowCount includes the grid's new-row placeholder, whose cells are null, so the
				// emptiness check below drops it.
				for(int index = 0;index < _grid.RowCount;++index)
				{
					DataGridViewRow row = _grid.Rows[index];
					var kvp = new Dictionary<string, string>();
					bool isNonemptyRow = false;
					for(int columnIndex = 0;columnIndex < _grid.ColumnCount;++columnIndex)
					{
						string str = row.Cells[columnIndex].Value?.ToString();
						if(!string.IsNullOrEmpty(str)) isNonemptyRow = true;
						// Null cells are stored as null rather than omitted, so each returned
						// dictionary has a key for every column; if two columns share a name, the
						// later column's cell wins.
						kvp[_columnNames[columnIndex]] = str;
					}
					// For example, a row with cells "" and null is skipped, while a row with ""
					// and "x" is kept with both keys.
					if(isNonemptyRow)
					{
						value.Add(kvp);
					}
				}
				return value;
			}
			set
			{
				// Keys that are not column names are ignored and missing keys become null cells,
				// so ColumnNames must be set first; with zero columns every row counts as empty
				// and is dropped.
				_grid.Rows.Clear();
				foreach(var kvp in value)
				{
					bool isNonemptyRow = false;
					string[] row = new string[_grid.ColumnCount];
					for(int index = 0;index < _grid.ColumnCount;++index)
					{
						if(!kvp.TryGetValue(_columnNames[index], out string str))
						{
							str = null;
						}
						if(!string.IsNullOrEmpty(str)) isNonemptyRow = true;
						row[index] = str;
					}
					if(isNonemptyRow)
					{
						_grid.Rows.Add(row);
					}
				}
			}
		}

		/// <summary>
		/// Ends any pending cell edit so the typed text is in the cell before Value reads it.
		/// </summary>
		public void CommitCurrentCell()
		{
			if(_grid.IsCurrentCellInEditMode)
			{
				_grid.EndEdit();
			}
		}

		public static IEnumerable<string> ColumnNamesFromTable(IEnumerable<IEnumerable<KeyValuePair<string, string>>> table)
		{
			if(table == null)
			{
				throw new ArgumentNullException(nameof(table));
			}
			// Returns each key once across all rows, so rows with keys {a,b} and {b,c} yield a, b
			// and c.
			return table.SelectMany((row) => row.Select((kv) => kv.Key)).Distinct();
		}

		private void Grid_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			// The menu opens when at least one column action is allowed; each item's enabled state
			// is set in ColumnContextMenuStrip_Opening.
			if(e.Button == MouseButtons.Right && (CanDeleteColumns || CanAddColumns || CanRenameColumns))
			{
				Rectangle cellRect = _grid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);
				Point pt = cellRect.Location;
				pt.Offset(e.Location);
				// If the column is frozen, the cell location is to the left of the **scrolled** column; offset horizontally if so
				if(e.ColumnIndex == _grid.FirstDisplayedScrollingColumnIndex)
				{
					// The display rectangle is clipped, so for a column 100 wide with 30 visible
					// this shifts the point 70 pixels left.
					pt.Offset(cellRect.Width - _grid.Columns[e.ColumnIndex].Width, 0);
				}
				// The Rename and Delete handlers cast this Tag back to int to find the column.
				_columnContextMenuStrip.Tag = e.ColumnIndex;
				_columnContextMenuStrip.Show(_grid, pt);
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
			// The new column is always appended at the end, whichever header was clicked; an empty
			// or null answer adds nothing.
			string name = InputBox.Query("Add Column", "Name for new column:", string.Empty);
			if(!string.IsNullOrEmpty(name))
			{
				AddColumn(name);
			}
		}


		private void RenameColumnMenuItem_Click(object sender, EventArgs e)
		{
			int index = (int)_columnContextMenuStrip.Tag;
			DataGridViewColumn column = _grid.Columns[index];
			string newText = InputBox.Query("Rename Column", "New name for column:", column.HeaderText);
			if(!string.IsNullOrEmpty(newText))
			{
				// The key and header both become the entered text, replacing any translated
				// header; cell values stay and appear under the new key in Value.
				_columnNames[index] = newText;
				column.HeaderText = newText;
			}
		}

		private void DeleteColumnMenuItem_Click(object sender, EventArgs e)
		{
			int index = (int)_columnContextMenuStrip.Tag;
			DataGridViewColumn column = _grid.Columns[index];
			// No is the default button, so pressing Enter does not delete.
			if(MessageBox.Show($"Delete column \"{column.HeaderText}\"?", "Confirm Column Deletion", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
			{
				// The cell data in that column is discarded along with its key.
				_grid.Columns.RemoveAt(index);
				_columnNames.RemoveAt(index);
			}
		}

		private void Grid_RowHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			// The new-row placeholder gets no menu, since it has nothing to delete.
			if(e.Button == MouseButtons.Right && e.RowIndex != _grid.NewRowIndex && CanDeleteRows)
			{
				_rowContextMenuStrip.Tag = e.RowIndex;
				Point pt = e.Location;
				int rowTop = _grid.GetRowDisplayRectangle(e.RowIndex, false).Top;
				// e.Location is relative to the header cell, so the row's top turns it into grid
				// coordinates.
				pt.Offset(0, rowTop);
				_rowContextMenuStrip.Show(_grid, pt);
			}
		}

		private void DeleteRowMenuItem_Click(object sender, EventArgs e)
		{
			int index = (int)_rowContextMenuStrip.Tag;
			_grid.Rows.RemoveAt(index);
		}

		private bool _canAddColumns;
	}
}
