namespace ContentManager.UI
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using ContentManager.UI.Properties;

    /// <summary>
    /// Represents a dialog that asks for the user's username (email address)
    /// </summary>
    public partial class SsoUsernameDialog : Form
    {
        /// <summary>
        /// The view model.
        /// </summary>
        private readonly LoginSettingsViewModel _viewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="SsoUsernameDialog"/> class.
        /// </summary>
        public SsoUsernameDialog(
            string connectionName,
            ICmSettingFactory cmSettingFactory,
            ISettingsWriter settingsWriter)
        {
            // Controls must exist before the text box and region combo box are filled below.
            this.InitializeComponent();

            // Display the username from the settings by default
            this._inputTextBox.Text = cmSettingFactory.GetZalvatroCloudUsername();

            // Get model from settings
            this._viewModel = new LoginSettingsViewModel(
                cmSettingFactory,
                settingsWriter,
                this._inputTextBox.Text);

            // Region Setup
            var bindingSource = new BindingSource { DataSource = this._viewModel.Regions };
            // The list itself is bound, not the binding source; the combo box reads "Name" for
            // display and "RegionId" as the value.
            this._regionComboBox.DataSource = bindingSource.DataSource;
            this._regionComboBox.DisplayMember = "Name";
            this._regionComboBox.ValueMember = "RegionId";
            // Set after DisplayMember and ValueMember so the stored region is matched by its
            // RegionId.
            this._regionComboBox.SelectedValue = this._viewModel.GetZalvatroCloudRegion();
            // Subscribed after the initial selection so setting SelectedValue does not write a
            // region back to the view model; only a user's choice fires this.
            this._regionComboBox.SelectionChangeCommitted += this.RegionComboBox_SelectionChangeCommitted;

            // The title gains the connection name only when one is given; null or empty leaves
            // "Login".
            if (!string.IsNullOrEmpty(connectionName))
            {
                this.Text = $"{this.Text} ({connectionName})";
            }
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="T:SsoUsernameDialog"/> class from being created.
        /// </summary>
        private SsoUsernameDialog()
            : this(null, null, null)
        {
        }

        /// <inheritdoc/>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Focus goes to the email box so the user can type at once; the region list is reached
            // by tab.
            this.ActiveControl = this._inputTextBox;
        }

        /// <summary>
        /// Gets the username specified by the user.
        /// </summary>
        public string Username => this._inputTextBox.Text;

        /// <summary>
        /// Writes to settings.
        /// </summary>
        public void WriteToSettings()
        {
            this._viewModel.WriteToSettings(this._inputTextBox.Text);
        }

        /// <summary>
        /// Handles the Click event of the SettingsButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void SettingsButton_Click(object sender, EventArgs e)
        {
            var dialog = new LoginSettingsDialog(this._viewModel);
            // The settings dialog is filled from the shared view model before it is shown.
            dialog.Read();

            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                // Changes are written back only on OK; Cancel leaves the view model as it was.
                dialog.Write();
            }
        }

        /// <summary>
        /// Fires when the region combo box selection is changed (via mouse)
        /// </summary>
        private void RegionComboBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // SelectedItem is cast with "as", so a non-Region item passes null to the view model.
            this._viewModel.UpdateLoginRegion(this._regionComboBox.SelectedItem as LoginSettingsViewModel.Region);
        }
    }
}
