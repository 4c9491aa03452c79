using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using ContentManager.DataModel;

namespace ContentManager.UI.Forms.Controls
{
    /// <summary>
    /// A two-column grid for editing name/value pairs, such as the arguments of a behavior.
    /// </summary>
    public class NameValueControl : UserControl
    {
        private readonly DataGridView _grid;

        public NameValueControl()
        {
            _grid = new DataGridView
            {
                Name = "_grid",
                Dock = DockStyle.Fill,
                AllowUserToAddRows = true,
                AllowUserToDeleteRows = true,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                RowHeadersVisible = false,
            };
            _grid.Columns.Add("NameColumn", "Name");
            _grid.Columns.Add("ValueColumn", "Value");
            Controls.Add(_grid);
        }

        /// <summary>
        /// The pairs in the grid. Rows with a blank name are left out; when a name appears twice
        /// (names compare as <see cref="Event.Comparer"/> does), the lower row wins. A null value
        /// reads as an empty string. Setting null empties the grid.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDictionary<string, string> NameValues
        {
            get
            {
                var result = new Dictionary<string, string>(Event.Comparer);
                foreach (DataGridViewRow row in _grid.Rows)
                {
                    if (row.IsNewRow)
                        continue;
                    var name = row.Cells[0].Value as string;
                    if (string.IsNullOrWhiteSpace(name))
                        continue;
                    result[name] = row.Cells[1].Value as string ?? string.Empty;
                }
                return result;
            }
            set
            {
                _grid.Rows.Clear();
                if (value != null)
                {
                    foreach (var pair in value)
                        _grid.Rows.Add(pair.Key, pair.Value);
                }
            }
        }
    }
}
