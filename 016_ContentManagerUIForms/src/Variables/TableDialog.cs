/*
 * Wraps a TableControl in a modal form and forwards column names, translations, values and
 * permission flags to it. An Add Column button above the grid follows the control's CanAddColumns:
 * the constructor subscribes to the change event and sets the initial state, and the button's
 * panel is hidden whenever the button is disabled. Closing commits a cell that is still being
 * edited, so Value read after the dialog closes includes it.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System;
using ContentManager.DataModel;

namespace ContentManager.UI.Forms.Variables
{
	public partial class TableDialog : Form
	{
		public TableDialog(Translations translations) : this()
		{
			// Set this before ColumnNames, because AddColumn reads Translations only when each
			// header is created.
			Translations = translations;
		}

		private TableDialog()
		{
			InitializeComponent();

			_tableControl.CanAddColumnsChanged += TableControl_CanAddColumnsChanged;
			// The event fires only on changes, so the initial state is applied here; with the
			// default false the button panel starts hidden.
			CheckCanAddColumns();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Runs before the base call so closing handlers and later Value reads see the edit; it
			// also runs when the dialog is cancelled.
			_tableControl.CommitCurrentCell();
			base.OnFormClosing(e);
		}

		public IEnumerable<string> ColumnNames
		{
			get
			{
				return _tableControl.ColumnNames;
			}
			set
			{
				_tableControl.ColumnNames = value;
			}
		}

		public Translations Translations
		{
			get
			{
				return _tableControl.Translations;
			}
			set
			{
				_tableControl.Translations = value;
			}
		}

		public void SetColumnNamesFromTable(IEnumerable<IEnumerable<KeyValuePair<string, string>>> table)
		{
			// Replaces any existing columns; a null table throws ArgumentNullException.
			ColumnNames = TableControl.ColumnNamesFromTable(table);
		}

		public List<IDictionary<string, string>> Value
		{
			get
			{
				return _tableControl.Value;
			}
			set
			{
				_tableControl.Value = value;
			}
		}

		public bool CanAddColumns
		{
			get
			{
				return _tableControl.CanAddColumns;
			}
			set
			{
				_tableControl.CanAddColumns = value;
			}
		}

		public bool CanDeleteColumns
		{
			get
			{
				return _tableControl.CanDeleteColumns;
			}
			set
			{
				_tableControl.CanDeleteColumns = value;
			}
		}

		public bool CanRenameColumns
		{
			get
			{
				return _tableControl.CanRenameColumns;
			}
			set
			{
				_tableControl.CanRenameColumns = value;
			}
		}

		public bool CanDeleteRows
		{
			get
			{
				return _tableControl.CanDeleteRows;
			}
			set
			{
				_tableControl.CanDeleteRows = value;
			}
		}

		private void _addColumnButton_Click(object sender, EventArgs e)
		{
			string name = InputBox.Query("Add Column", "Name for new column:", string.Empty);
			if(!string.IsNullOrEmpty(name))
			{
				// No duplicate check is made, so an existing name adds a second column with the
				// same key.
				_tableControl.AddColumn(name);
			}
		}

		private void TableControl_CanAddColumnsChanged(object sender, EventArgs e)
		{
			CheckCanAddColumns();
		}

		private void CheckCanAddColumns()
		{
			_addColumnButton.Enabled = CanAddColumns;
			CheckButtonPanel();
		}

		private void CheckButtonPanel()
		{
			// The button panel should only be visible when there's a button in it
			_buttonPanel.Visible = _addColumnButton.Enabled;
		}
	}
}
