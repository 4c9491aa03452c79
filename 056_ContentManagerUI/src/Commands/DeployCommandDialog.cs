/*
 * Sends a set of player commands to machines and shows per-machine progress in a modeless WinForms
 * dialog. SendAsync decides which machines get the commands: from a Location or a single Machine
 * it drops cloud-managed machines, and it sets aside any whose platform lacks one of the commands,
 * listing those in a separate dialog. OnLoad centers the form and calls Start, which fills the
 * grid with "Queued" rows, creates a CommandSender and subscribes to its events. Those events are
 * re-posted to the UI thread, where they update the row whose Tag is the machine. _lock guards
 * _commandSender and the grid, and Dispose releases the sender.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using ZalvaTro.Download.Commands;
using Layers = ZalvaTro.Download.Layers;
using CmData = ContentManager.DataModel;
using ContentManager.UI.Utilities;

namespace ContentManager.UI.Commands
{
	public class DeployCommandDialog : Form
	{
		private readonly Layers.ILayerFactory _layerFactory;
		/// <summary>
		/// The cell indexes match the order in which Start adds cells to each row: machine name
		/// first, then status.
		/// </summary>
		const int MachineCellIndex = 0;
		const int StatusCellIndex = 1;
		/// <summary>
		/// Filled by the constructor with AddRange, so later changes to the caller's collections do
		/// not change what this dialog sends.
		/// </summary>
		readonly List<CmData.PlayerCommand> _commands = new List<CmData.PlayerCommand>();
		readonly List<CmData.Machine> _machines = new List<CmData.Machine>();
		private Form _centerParent;
		private CommandSender _commandSender;
		private IContainer components;
		private System.Windows.Forms.Label _statusLabel;
		private Button _cancelButton;
		private DataGridView _statusGrid;
		private DataGridViewTextBoxColumn _playerColumn;
		private DataGridViewTextBoxColumn _statusColumn;
		/// <summary>
		/// Serializes Start, the UI-thread event handlers and DisposeCommandSender around
		/// _commandSender and the grid rows.
		/// </summary>
		private readonly object _lock = new object();

		private DeployCommandDialog(Layers.ILayerFactory layerFactory)
		{
			InitializeComponent();

			_layerFactory = layerFactory;

			_statusLabel.Font = new Font(_statusLabel.Font, System.Drawing.FontStyle.Bold);
		}

		/// <summary>
		/// Private, so SendAsync is the only way callers create the dialog, and it passes only
		/// machines that survived filtering.
		/// </summary>
		private DeployCommandDialog(IList<CmData.PlayerCommand> commands, ICollection<CmData.Machine> machines, Layers.ILayerFactory layerFactory)
			: this(layerFactory)
		{
			if (commands == null)
				throw new ArgumentNullException("commands");
			if (machines == null)
				throw new ArgumentNullException("machines");

			_commands.AddRange(commands);
			_machines.AddRange(machines);
		}

		public Form CenterParent
		{
			get { return _centerParent; }
			set { _centerParent = value; }
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// center on parent form
			if (_centerParent != null)
			{
				// Integer division centers the dialog, e.g. parent Left 100, Width 800 and dialog
				// Width 435 give x = 100 + 365 / 2 = 282. Manual centering is needed because
				// SendAsync uses Show, and WinForms honors StartPosition.CenterParent only for
				// ShowDialog.
				int x = _centerParent.Left + (_centerParent.Width - Width) / 2;
				int y = _centerParent.Top + (_centerParent.Height - Height) / 2;
				this.Location = new System.Drawing.Point(x, y);
			}

			// Starting here, after the window handle exists, lets the event handlers use
			// BeginInvoke as soon as the sender raises its first event.
			this.Start();
		}

		private void Start()
		{
			lock (_lock)
			{
				// A non-null sender marks deployment as started, so a second Start throws instead
				// of creating a second sender.
				if (_commandSender != null)
					throw new InvalidOperationException("Command deployment already started.");

				// fill grid with machines and statuses
				_statusGrid.Rows.Clear();

				foreach (CmData.Machine machine in _machines)
				{
					DataGridViewRow row = new DataGridViewRow();
					// The Machine reference in Tag is the key RowFromMachine later matches
					// against.
					row.Tag = machine;

					DataGridViewTextBoxCell machineCell = new DataGridViewTextBoxCell();
					machineCell.Value = machine.Name;
					row.Cells.Add(machineCell);

					DataGridViewTextBoxCell statusCell = new DataGridViewTextBoxCell();
					statusCell.Value = "Queued";
					row.Cells.Add(statusCell);

					this._statusGrid.Rows.Add(row);
				}
				
				// All handlers are attached before UploadAsynchronously, so no early Sending or
				// Sent event is lost.
				_commandSender = new CommandSender(_machines, _commands, _layerFactory);

				// register callbacks
				_commandSender.Canceled += _commandSender_Canceled;
				_commandSender.Completed += _commandSender_Completed;
				_commandSender.Sending += _commandSender_Sending;
				_commandSender.Sent += _commandSender_Sent;
				_commandSender.UploadAsynchronously();

				_statusLabel.Text = "Sending commands...";
			}
		}

		/// <summary>
		/// Scans rows linearly and compares Tag to the machine by reference, since Tag is typed
		/// object. It returns the first match, or null if no row holds that exact instance.
		/// </summary>
		private DataGridViewRow RowFromMachine(CmData.Machine machine)
		{
			DataGridViewRow row = null;
			foreach (DataGridViewRow testRow in this._statusGrid.Rows)
			{
				if (testRow.Tag == machine)
				{
					row = testRow;
					break;
				}
			}
			return row;
		}

		private void _commandSender_Sending(object sender, ContentManager.Util.FieldEventArgs<CommandSendInfo> e)
		{
			HandleCommandSenderSending(e.Value.Machine);
		}

		private void HandleCommandSenderSending(CmData.Machine machine)
		{
			// Events can still arrive after the form has closed, so they are dropped once it is
			// disposed or disposing.
			if (IsDisposed || Disposing)
				return;

			// Events raised on a worker thread re-post this method with the same machine to the UI
			// thread without blocking the sender.
			if (InvokeRequired)
				BeginInvoke(new Action<CmData.Machine>(HandleCommandSenderSending), machine);
			else
			{
				lock (_lock)
				{
					DataGridViewRow row = RowFromMachine(machine);

					if (row == null)
						global::Logging.Logger.Warn("Machine not found in _statusGrid: " + machine);
					else
					{
						DataGridViewCell statusCell = (DataGridViewTextBoxCell)row.Cells[StatusCellIndex];
						statusCell.Value = "Sending";
						statusCell.Style.ForeColor = UiUtil.InProcessTextColor;
					}
				}
			}
		}

		private void _commandSender_Sent(object sender, ContentManager.Util.FieldEventArgs<CmData.Machine> e)
		{
			HandleCommandSenderSent(e.Value);
		}

		/// <summary>
		/// Writes the final status for one machine, as either a success message or the text of the
		/// sender's problem.
		/// </summary>
		private void HandleCommandSenderSent(CmData.Machine machine)
		{
			if (IsDisposed || Disposing)
				return;

			if (InvokeRequired)
				BeginInvoke(new Action<CmData.Machine>(HandleCommandSenderSent), machine);
			else
			{
				lock (_lock)
				{
					DataGridViewRow row = RowFromMachine(machine);

					if (row == null)
						global::Logging.Logger.Warn("Machine not found in _statusGrid: " + machine);
					else
					{
						string msg;
						Color color;

						// A null problem from the sender means this machine's delivery succeeded.
						CommandProblem problem = this._commandSender.ProblemFor(machine);
                        if (problem == null)
                        {
                            msg = "Command sent successfully.";
                            // Sftp players get commands through the server at their next check, so "sent"
                            // here does not mean the player has run the command yet.
                            if (machine.DeploymentType == CmData.MachineDeploymentType.Sftp)
                                msg += " The player will receive the command at the next check.";
							color = UiUtil.OkTextColor;
                        }
						else
						{
							msg = problem.ToString();
							color = UiUtil.ErrorTextColor;
						}

						DataGridViewCell statusCell = (DataGridViewTextBoxCell)row.Cells[StatusCellIndex];
						statusCell.Value = msg;
						statusCell.Style.ForeColor = color;
					}
				}
			}
		}

		private void _commandSender_Completed(object sender, EventArgs e)
		{
			HandleCommandSenderCompleted();
		}

		/// <summary>
		/// On completion Cancel becomes Close, Enter activates it and its DialogResult becomes OK
		/// instead of Cancel.
		/// </summary>
		private void HandleCommandSenderCompleted()
		{
			if (IsDisposed || Disposing)
				return;

			if (InvokeRequired)
				BeginInvoke(new MethodInvoker(HandleCommandSenderCompleted));
			else
			{
				lock (_lock)
				{
					_statusLabel.Text = "Complete.";
					_cancelButton.Text = "Close";
					this.AcceptButton = _cancelButton;
					_cancelButton.DialogResult = DialogResult.OK;
				}
			}
		}

		private void _commandSender_Canceled(object sender, EventArgs e)
		{
			HandleCommandSenderCanceled();
		}

		private void HandleCommandSenderCanceled()
		{
			if (IsDisposed || Disposing)
				return;

			if (InvokeRequired)
				BeginInvoke(new MethodInvoker(HandleCommandSenderCanceled));
			else
			{
				lock (_lock)
				{
					// DisposeCommandSender clears the sender first, so a cancel arriving after
					// disposal has begun does not call Close again.
					if (_commandSender != null)
						this.Close();
				}
			}
		}

		private void DisposeCommandSender()
		{
			CommandSender snd;

			// The sender is taken and cleared under the lock, so later handlers see null, and its
			// Dispose then runs outside the lock.
			lock (_lock)
			{
				snd = _commandSender;
				_commandSender = null;
			}

			if (snd != null)
				snd.Dispose();
		}

		private void _cancelButton_Click(object sender, EventArgs e)
		{
			// Closing a form shown with Show disposes it, and Dispose in turn disposes the command
			// sender.
			this.Close();
		}

		/// <summary>
		/// Returns the shown dialog while sending continues in the background. Returns null if the
		/// user declines the auto-adjust warning or no machine supports every command. Also returns
		/// null if the dialog could not be created.
		/// </summary>
		public static DeployCommandDialog SendAsync(IList<CmData.PlayerCommand> commands, CmData.ILevel level, Form parent, Layers.ILayerFactory layerFactory)
		{
			if (commands == null)
				throw new ArgumentNullException("commands");
			if (level == null)
				throw new ArgumentNullException("level");
			if (commands.Count == 0)
				throw new ArgumentException("Command collection was empty.");

			bool isAutoCalibrate = false;
			// The loop does not break, so any PlayerCommandGeneral named AutoCalibrateDisplay
			// anywhere in the list triggers the confirmation.
			foreach (CmData.PlayerCommand c in commands)
			{
				var p = c as CmData.PlayerCommandGeneral;
				if (p != null)
				{
					if (p.CommandName == "AutoCalibrateDisplay")
					{
						isAutoCalibrate = true;
					}
				}
			}

			var result = true;
			if (isAutoCalibrate)
			{
				result = 
					MessageBox.Show("Are you sure you want to send an auto-adjust command?",
									"Warning",
									MessageBoxButtons.YesNo,
									MessageBoxIcon.Warning) == DialogResult.Yes;
			}
			if (!result)
				return null;

			// extract machines from level
			IList<CmData.Machine> machines = new List<CmData.Machine>();
			// Maps each skipped machine to the descriptions of the commands its platform does not
			// support.
			var machinesUnsupportedCommands = new Dictionary<ContentManager.DataModel.Machine, HashSet<string>>();
			if (level is CmData.Location)
			{
				CmData.Location loc = (CmData.Location)level;
				// keepGoing is always set to true, so every machine in the location is visited.
				loc.IterateMachines((CmData.Machine machine, out bool keepGoing) =>
				{
					// if machine is cloud-managed, we must exclude it because we can't send commands to it
					if (machine.DeploymentType != CmData.MachineDeploymentType.Cloud && !(machine is CmData.CloudApp) && !machine.IsCloudApp)
					{
						// Item1 of the effective platform selects the list of command names that
						// platform supports.
						var playerCommands = CmData.PlayerCommand.GetSupportedCommands(machine.GetEffectivePlayerPlatform().Item1);
						var unsupportedCommands = new HashSet<string>();

						foreach (CmData.PlayerCommand command in commands)
						{
							var commandTypes = CmData.PlayerCommand.AllCommands();
							// FindType maps the command instance to its type, whose CommandName is
							// checked and whose Description is shown to the user.
							CmData.PlayerCommandType commandType = CmData.PlayerCommand.FindType(commandTypes, command);

							if (!playerCommands.Contains(commandType.CommandName))
								unsupportedCommands.Add(commandType.Description);
						}

						// All-or-nothing per machine, e.g. with two commands of which one is
						// unsupported, the machine gets neither and is listed in the dictionary.
						if (!unsupportedCommands.Any())
							machines.Add(machine);
						else
						{
							machinesUnsupportedCommands.Add(machine, unsupportedCommands);
						}
					}
					keepGoing = true;
				});
			}
			else if (level is CmData.Machine && !((CmData.Machine)level).IsCloudApp && !(level is CmData.CloudApp))
			{
				// The single-machine path applies the same support check; a cloud-app machine
				// fails the test above and falls through to the exception.
				CmData.Machine machine = (CmData.Machine)level;
				var playerCommands = CmData.PlayerCommand.GetSupportedCommands(machine.GetEffectivePlayerPlatform().Item1);
				var unsupportedCommands = new HashSet<string>();
				
				foreach (CmData.PlayerCommand command in commands)
				{
					var commandTypes = CmData.PlayerCommand.AllCommands();
					CmData.PlayerCommandType commandType = CmData.PlayerCommand.FindType(commandTypes, command);

					if (!playerCommands.Contains(commandType.CommandName))
						unsupportedCommands.Add(commandType.Description);
				}

				if (!unsupportedCommands.Any())
					machines.Add(machine);
				else
				{
					machinesUnsupportedCommands.Add(machine, unsupportedCommands);
				}
            }
			else
			{
				// Any other level type, and any cloud-app machine, throws.
				throw new ArgumentException("Can't send commands to level of type \"" + level.GetType() + "\". Level must be a Company, Location, or Machine.", "level");
			}
			// Shown modally before the progress dialog, even when no machines remain to receive
			// commands.
			if (machinesUnsupportedCommands.Any())
			{
				var form = new UnsupportedCommandsDialog(machinesUnsupportedCommands);
				form.ShowDialog();
			}

			if (machines.Any())
			{
				try
				{
					var dlg = 
						new DeployCommandDialog(commands, machines, layerFactory)
							{
								CenterParent = parent,
								Owner = parent
							};
					// Shown modeless, and Owner keeps it above the parent window.
					dlg.Show();
					return dlg;
				}
				catch (Exception ex)
				{
					// A failure while creating or showing the dialog is logged and reported to the
					// user, and the method then returns null.
					global::Logging.Logger.Error("Unexpected error while sending command.", ex);
					MessageBox.Show("Unexpected error while sending command:\n\n" + ex.Message,
									"Error",
									MessageBoxButtons.OK,
									MessageBoxIcon.Error);
				}
			}
			return null;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			// Runs on both disposal paths, after the designer components are released.
			DisposeCommandSender();
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeployCommandDialog));
			this._statusLabel = new System.Windows.Forms.Label();
			this._cancelButton = new System.Windows.Forms.Button();
			this._statusGrid = new System.Windows.Forms.DataGridView();
			this._playerColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this._statusColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			((System.ComponentModel.ISupportInitialize)(this._statusGrid)).BeginInit();
			this.SuspendLayout();
			// 
			// _statusLabel
			// 
			this._statusLabel.AutoSize = true;
			this._statusLabel.Location = new System.Drawing.Point(13, 233);
			this._statusLabel.Name = "_statusLabel";
			this._statusLabel.Size = new System.Drawing.Size(128, 13);
			this._statusLabel.TabIndex = 10;
			this._statusLabel.Text = "Sending commands...";
			// 
			// _cancelButton
			// 
			this._cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._cancelButton.Location = new System.Drawing.Point(332, 228);
			this._cancelButton.Name = "_cancelButton";
			this._cancelButton.Size = new System.Drawing.Size(75, 23);
			this._cancelButton.TabIndex = 20;
			this._cancelButton.Text = "Cancel";
			this._cancelButton.UseVisualStyleBackColor = true;
			this._cancelButton.Click += new System.EventHandler(this._cancelButton_Click);
			// 
			// _statusGrid
			// 
			this._statusGrid.AllowUserToAddRows = false;
			this._statusGrid.AllowUserToDeleteRows = false;
			this._statusGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
						| System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this._statusGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this._statusGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this._playerColumn,
            this._statusColumn});
			this._statusGrid.Location = new System.Drawing.Point(16, 12);
			this._statusGrid.Name = "_statusGrid";
			this._statusGrid.ReadOnly = true;
			this._statusGrid.RowHeadersVisible = false;
			this._statusGrid.RowTemplate.ReadOnly = true;
			this._statusGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this._statusGrid.ShowEditingIcon = false;
			this._statusGrid.ShowRowErrors = false;
			this._statusGrid.Size = new System.Drawing.Size(391, 210);
			this._statusGrid.TabIndex = 0;
			// 
			// _playerColumn
			// 
			this._playerColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this._playerColumn.HeaderText = "Player";
			this._playerColumn.Name = "_playerColumn";
			this._playerColumn.ReadOnly = true;
			// 
			// _statusColumn
			// 
			this._statusColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this._statusColumn.HeaderText = "Status";
			this._statusColumn.Name = "_statusColumn";
			this._statusColumn.ReadOnly = true;
			// 
			// DeployCommandDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this._cancelButton;
			this.ClientSize = new System.Drawing.Size(419, 263);
			this.Controls.Add(this._statusGrid);
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._statusLabel);
			this.Icon = ContentManager.UI.Properties.Resources.ContentManagerClient;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DeployCommandDialog";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Send Command";
			((System.ComponentModel.ISupportInitialize)(this._statusGrid)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
