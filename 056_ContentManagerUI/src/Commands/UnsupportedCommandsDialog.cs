using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CmData = ContentManager.DataModel;

namespace ContentManager.UI.Commands
{
    /// <summary>
    /// Lists the players a command send skips, each with the commands it does not support.
    /// </summary>
    public class UnsupportedCommandsDialog : Form
    {
        public UnsupportedCommandsDialog(IDictionary<CmData.Machine, HashSet<string>> machinesUnsupportedCommands)
        {
            Text = "Unsupported Commands";
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            ClientSize = new System.Drawing.Size(480, 260);
            var grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
            };
            grid.Columns.Add("player", "Player");
            grid.Columns.Add("commands", "Unsupported commands");
            foreach (var entry in machinesUnsupportedCommands)
            {
                grid.Rows.Add(entry.Key.Name, string.Join(", ", entry.Value.OrderBy(c => c)));
            }
            var label = new Label { Dock = DockStyle.Top, Height = 30, Text = "These players do not support the commands listed and will not be sent them:" };
            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(grid);
            Controls.Add(label);
            Controls.Add(okButton);
            AcceptButton = CancelButton = okButton;
        }
    }
}
