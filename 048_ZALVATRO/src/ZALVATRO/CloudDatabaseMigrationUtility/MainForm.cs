/*
 * Connects the designer's controls to a MainFormViewModel, which gets callbacks for message boxes,
 * status text, progress ticks and closing the window. Text boxes and button Enabled states are
 * bound to view-model properties, so the view model's Can* flags decide which steps the user can
 * take. The two grids show the view model's Users and Groups lists, and every list change
 * recolours the rows and locks or unlocks their Migrate check boxes. Button handlers confirm with
 * the user where needed, then hand the work to the view model's async methods. Closing is blocked
 * while a migration or finalize is running.
 */
using ContentManager.UI;
using ContentManager.UI.Shared;
using ZALVATRO.CloudDatabaseMigrationUtility.Properties;
using static Logging;
using System.ComponentModel;
using System.Linq;

namespace ZALVATRO.CloudDatabaseMigrationUtility
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Set only while a migration is running and reset to null afterwards, so SetProgressBar
        /// does nothing outside a migration.
        /// </summary>
        private MigrationProgressForm _progressForm;

        public MainForm()
        {
            this.InitializeComponent();
            // This must come after InitializeComponent, because the callbacks passed here and the
            // bindings below use controls that method creates.
            this.ViewModel = new MainFormViewModel(this, this.ShowMessageBoxRequested, this.SetStatusMessage, this.SetProgressBar, this.ExitApplicationRequested);
            // OnPropertyChanged sends each change in a bound control to the view model at once,
            // not only when focus leaves the control.
            this.DatabaseConnectionTextBox.DataBindings.Add("Text", this.ViewModel, nameof(MainFormViewModel.ConnectionName), false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);
            this.ZalvatroCloudCompanyTextBox.DataBindings.Add("Text", this.ViewModel, nameof(MainFormViewModel.ZalvatroCloudCompanyId), false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);
            this.ZalvatroCloudUserTextBox.DataBindings.Add("Text", this.ViewModel, nameof(MainFormViewModel.ZalvatroCloudUserName), false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);
            this.ZalvatroCloudLoginButton.DataBindings.Add("Enabled", this.ViewModel, nameof(MainFormViewModel.CanLoginZalvatroCloud), false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);
            this.AnalyzeButton.DataBindings.Add("Enabled", this.ViewModel, nameof(MainFormViewModel.CanAnalyze), false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);
            this.MigrateButton.DataBindings.Add("Enabled", this.ViewModel, nameof(MainFormViewModel.CanMigrate), false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);
            this.SaveButton.DataBindings.Add("Enabled", this.ViewModel, nameof(MainFormViewModel.CanSave), false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);
            this.FinalizeButton.DataBindings.Add("Enabled", this.ViewModel, nameof(MainFormViewModel.CanFinalize), false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);

            // Turning off auto-generation keeps just the designer's columns, which match
            // view-model properties through their DataPropertyName.
            this.UserStatusDataGrid.AutoGenerateColumns = false;
            this.UserStatusDataGrid.DataSource = this.ViewModel.Users;

            this.GroupStatusDataGrid.AutoGenerateColumns = false;
            this.GroupStatusDataGrid.DataSource = this.ViewModel.Groups;
            // Any change to either list restyles all rows of its grid, so colours and check-box
            // locks follow the latest status.
            this.ViewModel.Users.ListChanged += this.Users_ListChanged;
            this.ViewModel.Groups.ListChanged += this.Groups_ListChanged;

            this.UserStatusDataGrid.CellEndEdit += this.UserStatusDataGrid_CellEndEdit;
            this.UserStatusDataGrid.RowsAdded += this.UserStatusDataGrid_RowsAdded;

            this.FormClosing += this.MainForm_FormClosing;
        }

        /// <summary>
        /// Rows arrive as a block, RowCount rows starting at RowIndex. For example, RowIndex 3 with
        /// RowCount 2 handles rows 3 and 4.
        /// </summary>
        private void UserStatusDataGrid_RowsAdded(object? sender, System.Windows.Forms.DataGridViewRowsAddedEventArgs e)
        {
            for (int i = 0; i < e.RowCount; i++)
            {
                System.Windows.Forms.DataGridViewRow row = this.UserStatusDataGrid.Rows[e.RowIndex + i];
                MigrateUserRow? user = row.DataBoundItem as MigrateUserRow;

                // The cell is looked up by column name, and only this row's own Items list is
                // changed, so other rows keep all three licences.
                System.Windows.Forms.DataGridViewComboBoxCell? cell = row.Cells[nameof(this.LicenseColumn)] as System.Windows.Forms.DataGridViewComboBoxCell;
                if (user.User.IsAdministrator)
                {
                    // Admins can't be Viewers or Contributors
                    cell.Items.Remove("Viewer");
                    cell.Items.Remove("Contributor");
                }
                // Every new row starts as Author, which for administrators is the only choice
                // left.
                cell.Value = "Author";
            }
        }

        /// <summary>
        /// Sets MessageBoxResult to true only when the user picks OK. Any other button leaves the
        /// value the view model set.
        /// </summary>
        private void ShowMessageBoxRequested(object? sender, ShowMessageBoxEventArgs e)
        {
            if (System.Windows.Forms.MessageBox.Show(this, e.Message, e.Caption, e.MessageBoxButtons) == System.Windows.Forms.DialogResult.OK)
            {
                e.MessageBoxResult = true;
            }
        }

        private void ExitApplicationRequested()
        {
            this.Close();
        }

        /// <summary>
        /// Stops every kind of close, the title-bar button and ExitApplicationRequested included,
        /// while the view model reports a migration or finalize in progress.
        /// </summary>
        private void MainForm_FormClosing(object? sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            e.Cancel = this.ViewModel.IsMigrating || this.ViewModel.IsFinalizing;
        }

        /// <summary>
        /// Only edits to the email column trigger revalidation of the users. Edits to other columns
        /// do not.
        /// </summary>
        private void UserStatusDataGrid_CellEndEdit(object? sender, System.Windows.Forms.DataGridViewCellEventArgs e)
        {
            if (this.UserStatusDataGrid.Columns[e.ColumnIndex].Name == "userEmailAddress")
            {
                this.ViewModel.ValidateUsers();
            }
        }

        /// <summary>
        /// AlreadyExists is checked before CanMigrate, so a user who already exists shows green
        /// even if they also can't migrate. In both cases Migrate is cleared and cell 0, the
        /// check-box column, is made read-only.
        /// </summary>
        private void Users_ListChanged(object? sender, ListChangedEventArgs e)
        {
            foreach (System.Windows.Forms.DataGridViewRow row in this.UserStatusDataGrid.Rows)
            {
                MigrateUserRow? user = row.DataBoundItem as MigrateUserRow;
                System.Windows.Forms.DataGridViewCell checkBoxCell = row.Cells[0];
                if (user != null && user.AlreadyExists)
                {
                    row.DefaultCellStyle.BackColor = System.Drawing.Color.LightGreen;
                    user.Migrate = false;
                    checkBoxCell.ReadOnly = true;
                }
                else if (user != null && !user.CanMigrate)
                {
                    row.DefaultCellStyle.BackColor = System.Drawing.Color.Salmon;
                    user.Migrate = false;
                    checkBoxCell.ReadOnly = true;
                }
                else
                {
                    // Eligible rows get their colour and check box back, but Migrate keeps
                    // whatever value it had.
                    row.DefaultCellStyle.BackColor = default(System.Drawing.Color);
                    checkBoxCell.ReadOnly = false;
                }
            }
        }

        /// <summary>
        /// The order is the reverse of the user grid: an unmappable group is salmon even if it
        /// already exists. Rows with no bound group are skipped rather than reset.
        /// </summary>
        private void Groups_ListChanged(object? sender, ListChangedEventArgs e)
        {
            foreach (System.Windows.Forms.DataGridViewRow row in this.GroupStatusDataGrid.Rows)
            {
                System.Windows.Forms.DataGridViewCell checkBoxCell = row.Cells[0];
                MigrateGroupRow? group = row.DataBoundItem as MigrateGroupRow;
                if (group != null)
                {
                    if (!group.Mappable)
                    {
                        row.DefaultCellStyle.BackColor = System.Drawing.Color.Salmon;
                        group.Migrate = false;
                        checkBoxCell.ReadOnly = true;
                    }
                    else if (group.AlreadyExists)
                    {
                        row.DefaultCellStyle.BackColor = System.Drawing.Color.LightGreen;
                        group.Migrate = false;
                        checkBoxCell.ReadOnly = true;
                    }
                    else
                    {
                        row.DefaultCellStyle.BackColor = default(System.Drawing.Color);
                        checkBoxCell.ReadOnly = false;
                    }
                }
            }
        }

        /// <summary>
        /// Settings are saved after the window has closed. A failure is logged and swallowed, so
        /// shutdown continues.
        /// </summary>
        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            try
            {
                Properties.Settings.Default.Save();
            }
            catch (System.Exception ex)
            {
                Logging.Logger.Error("Unexpected exception while saving properties.", ex);
            }
        }

        /// <summary>
        /// The dialog starts from the current connection and sign-in state. Only OK passes the
        /// chosen connection to SetConnection; cancelling changes nothing.
        /// </summary>
        private void OpenConnectionButton_Click(object? sender, System.EventArgs e)
        {
            using (var connectDialog = new ContentManager.UI.HostedConnectionPropertiesDialog(this.ViewModel.ClientFactory)
            {
                ConnectionInfo = this.ViewModel.Connection,
                Icon = Resources.DatabaseMigrationUtility,
                UserInfo = this.ViewModel.UserInfo,
                OpenIdConnectSession = this.ViewModel.OidcUserSession,
            })
            {
                if (connectDialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                {
                    this.ViewModel.SetConnection(connectDialog.ConnectionInfo);
                }
            }
        }

        /// <summary>
        /// Assigned once in the constructor. Every binding and handler shares this instance.
        /// </summary>
        private MainFormViewModel ViewModel { get; }

        /// <summary>
        /// Clicks are ignored while a migration or finalize is running, matching the check in
        /// MainForm_FormClosing.
        /// </summary>
        private void CloseButton_Click(object? sender, System.EventArgs e)
        {
            if (!this.ViewModel.IsFinalizing && !this.ViewModel.IsMigrating)
            {
                this.Close();
            }
        }

        private async void ZalvatroCloudLoginButton_Click(object? sender, System.EventArgs e)
        {
            await this.ViewModel.LoginZalvatroCloudAsync();
        }

        private async void AnalyzeButton_Click(object? sender, System.EventArgs e)
        {
            await this.ViewModel.AnalyzeAsync();
        }

        /// <summary>
        /// Current settings are loaded into the dialog before it opens, and are written back only
        /// when the user confirms with OK.
        /// </summary>
        private void _settingsButton_Click(object? sender, System.EventArgs e)
        {
            using (var settings = new ZalvatroCloudSettingsForm())
            {
                settings.Read();
                if (System.Windows.Forms.DialogResult.OK == settings.ShowDialog(this))
                {
                    settings.Write();
                }
            }
        }

        private void SetStatusMessage(string message)
        {
            this.statusLabel.Text = message;
        }

        /// <summary>
        /// The view model calls this once per migrated item to move the progress form forward.
        /// </summary>
        private void SetProgressBar()
        {
            if (_progressForm != null)
                _progressForm.IncrementProgress();
        }

        /// <summary>
        /// At least one user or group must be ticked. The progress form is sized by MigrationCount
        /// and holds the token source, so cancelling there ends MigrateAsync with
        /// OperationCanceledException.
        /// </summary>
        private async void MigrateButton_Click(object? sender, System.EventArgs e)
        {
            using (var cts = new System.Threading.CancellationTokenSource())
            {
                try
                {
                    if (this.ViewModel.Users.Any(u => u.Migrate) ||
                       this.ViewModel.Groups.Any(g => g.Migrate))
                    {
                        _progressForm = new MigrationProgressForm(cts, this.ViewModel.MigrationCount);

                        _progressForm.Show(this);

                        int results = await this.ViewModel.MigrateAsync(cts.Token);
                        _progressForm.Close();

                        // The pop-up appears only if at least one item was migrated, but the
                        // Finalize hint is shown either way.
                        if (results > 0)
                            System.Windows.Forms.MessageBox.Show(this, "Migration complete. Press Finalize to commit changes to the database.");
                        SetStatusMessage("Press Finalize to commit changes.");
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show(this, "No users or groups were selected.",
                            "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    }
                }
                catch (System.OperationCanceledException)
                {
                    SetStatusMessage("Migration cancelled.");
                }
                catch (System.Exception ex)
                {
                    SetStatusMessage("Error migrating: " + ex.Message);
                }
                finally
                {
                    // This runs on success, cancel and error alike, so the progress form never
                    // stays open and later progress calls are ignored.
                    _progressForm?.Close();
                    _progressForm = null;
                }
            }
        }

        private void SaveButton_Click(object? sender, System.EventArgs e)
        {
            if (System.Windows.Forms.MessageBox.Show(this, "Are you sure you want to save your changes to Users and Groups?", "Save",
                System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.OK)
            {
                this.ViewModel.SaveChanges();
            }
        }

        /// <summary>
        /// The prompt warns that finalizing deletes users who were not migrated. The view model
        /// does the work only after the user confirms with OK.
        /// </summary>
        private async void FinalizeButton_Click(object? sender, System.EventArgs e)
        {
            if (System.Windows.Forms.MessageBox.Show(this, "Are you sure you want to finalize your changes? Any users that have not been migrated will be deleted.", "Finalize",
                System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.OK)
            {
                await this.ViewModel.FinalizeDatabase();
            }
        }
    }
}
