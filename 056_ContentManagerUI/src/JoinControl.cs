using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;

namespace ContentManager.UI
{
	/// <summary>
	/// Edits a join: its kind (inner, lookup, outer, union) and the pairs of master and detail field names it
	/// matches records on. The master names come from the owner, the detail names from the data the owner fetches.
	/// </summary>
	public class JoinControl : UserControl
	{
		static readonly string[] JoinKinds = { "Inner join", "Lookup join", "Outer join", "Union join" };

		readonly ComboBox _kindComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Top };
		readonly DataGridView _grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToResizeRows = false, RowHeadersVisible = false };
		readonly DataGridViewComboBoxColumn _masterColumn = new DataGridViewComboBoxColumn { HeaderText = "Master field", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill };
		readonly DataGridViewComboBoxColumn _detailColumn = new DataGridViewComboBoxColumn { HeaderText = "Detail field", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill };
		readonly Label _statusLabel = new Label { Dock = DockStyle.Bottom, AutoSize = false, Height = 40 };

		public JoinControl()
		{
			_kindComboBox.Items.AddRange(JoinKinds);
			_kindComboBox.SelectedIndex = 0;
			_grid.Columns.Add(_masterColumn);
			_grid.Columns.Add(_detailColumn);
			_grid.DataError += (s, e) => e.ThrowException = false;
			Controls.Add(_grid);
			Controls.Add(_kindComboBox);
			Controls.Add(_statusLabel);
		}

		/// <summary>The join as edited: a mapping for each row with both field names set.</summary>
		public Join Join
		{
			get
			{
				Join join;
				switch (_kindComboBox.SelectedIndex)
				{
					case 1: join = new LookupJoin(); break;
					case 2: join = new OuterJoin(); break;
					case 3: join = new UnionJoin(); break;
					default: join = new Join(); break;
				}
				join.FieldMappings = _grid.Rows.Cast<DataGridViewRow>()
					.Where(r => !r.IsNewRow && r.Cells[0].Value is string && r.Cells[1].Value is string)
					.Select(r => new FieldMapping { MasterFieldName = (string)r.Cells[0].Value, DetailFieldName = (string)r.Cells[1].Value })
					.ToList();
				return join;
			}
			set
			{
				_kindComboBox.SelectedIndex = value is LookupJoin ? 1 : value is OuterJoin ? 2 : value is UnionJoin ? 3 : 0;
				_grid.Rows.Clear();
				if (value == null)
					return;
				foreach (var mapping in value.FieldMappings)
				{
					AddName(_masterColumn, mapping.MasterFieldName);
					AddName(_detailColumn, mapping.DetailFieldName);
					_grid.Rows.Add(mapping.MasterFieldName, mapping.DetailFieldName);
				}
			}
		}

		public IEnumerable<string> MasterFieldNames
		{
			set { SetNames(_masterColumn, value); }
		}

		/// <summary>Shows that the detail field names are being fetched.</summary>
		public void BeginUpdateDetailFieldNames()
		{
			_statusLabel.Text = "Retrieving the data...";
			_grid.Enabled = false;
		}

		public void SetDetailFieldNames(IEnumerable<string> names)
		{
			SetNames(_detailColumn, names);
			_statusLabel.Text = string.Empty;
			_grid.Enabled = true;
		}

		public void ShowDetailFieldNameError(string message)
		{
			_statusLabel.Text = message;
			_grid.Enabled = true;
		}

		/// <summary>The names offered, keeping those the mappings already name.</summary>
		void SetNames(DataGridViewComboBoxColumn column, IEnumerable<string> names)
		{
			int index = column.Index;
			var used = _grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[index].Value as string).Where(n => n != null);
			var all = (names ?? Enumerable.Empty<string>()).Concat(used).Distinct().ToArray();
			column.Items.Clear();
			column.Items.AddRange(all);
		}

		static void AddName(DataGridViewComboBoxColumn column, string name)
		{
			if (name != null && !column.Items.Contains(name))
				column.Items.Add(name);
		}
	}
}
