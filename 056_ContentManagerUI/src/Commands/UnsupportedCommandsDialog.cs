using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using CmData = ContentManager.DataModel;

namespace ContentManager.UI.Commands
{
	/// <summary>
	/// Lists the players left out of a command send because their platform does not support one or
	/// more of the commands, each with the commands it lacks.
	/// </summary>
	public class UnsupportedCommandsDialog : Form
	{
		public UnsupportedCommandsDialog(IDictionary<CmData.Machine, HashSet<string>> machinesUnsupportedCommands)
		{
			if (machinesUnsupportedCommands == null)
				throw new ArgumentNullException("machinesUnsupportedCommands");

			Text = "Unsupported Commands";
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			MinimizeBox = false;
			ClientSize = new Size(480, 300);

			var label = new Label
			{
				Text = "The commands will not be sent to these players, which do not support them:",
				Dock = DockStyle.Top,
				Height = 30,
				Padding = new Padding(6)
			};

			var grid = new DataGridView
			{
				Dock = DockStyle.Fill,
				ReadOnly = true,
				AllowUserToAddRows = false,
				AllowUserToDeleteRows = false,
				RowHeadersVisible = false,
				AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
				SelectionMode = DataGridViewSelectionMode.FullRowSelect
			};
			grid.Columns.Add("Player", "Player");
			grid.Columns.Add("Commands", "Unsupported Commands");
			foreach (var pair in machinesUnsupportedCommands)
			{
				grid.Rows.Add(pair.Key.Name, string.Join(", ", pair.Value.OrderBy(c => c).ToArray()));
			}

			var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Width = 75 };
			var buttonPanel = new Panel { Dock = DockStyle.Bottom, Height = 36 };
			okButton.Location = new Point(ClientSize.Width - okButton.Width - 8, 6);
			okButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			buttonPanel.Controls.Add(okButton);
			AcceptButton = okButton;
			CancelButton = okButton;

			Controls.Add(grid);
			Controls.Add(label);
			Controls.Add(buttonPanel);
		}
	}
}
