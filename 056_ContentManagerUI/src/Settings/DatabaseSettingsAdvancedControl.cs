/*
 * A WinForms settings panel that copies a DatabaseSettings object into its controls with Read and
 * copies the edits back with Write. It covers the sparse-hash options, a read-only company id, the
 * hosted WPF upload settings view model and a sorted name-to-URL map of RS-232 configurations.
 * That map is the working copy shared by the add, edit and remove handlers. Each handler changes
 * the map, rebuilds or adjusts the combo box from it, then calls UpdateState to set which controls
 * are enabled. Before an edit or a removal, a view model is asked which players use the
 * configuration: an edit then needs a Yes, and a removal is refused.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using ContentManager.DataModel;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.ViewModels.Settings;
using ContentManager.UI.Wpf.Settings;
using ZalvaTro.Download.Context;

using ContentManager.UI.Shared;

namespace ContentManager.UI.Settings
{
    public class DatabaseSettingsAdvancedControl : UserControl
    {
        public DatabaseSettingsAdvancedControl()
        {
            InitializeComponent();

            // Read clamps the incoming value only against Minimum, so raising Maximum here is what
            // lets large stored sizes be assigned to Value; NumericUpDown rejects any Value above
            // Maximum.
            _maxBytesToHashUpDown.Maximum = long.MaxValue;
        }

        /// <summary>
        /// Handed to every Rs232ConfigurationViewModel this control creates.
        /// </summary>
        public IPlayerContext Context { get; set; }
       
        public void Read(DatabaseSettings settings)
        {
            bool showAdvSettings = Properties.Settings.Default.ShowAllContentStorageOptions;

            _computeSparseHashValuesCheckBox.Checked = settings.ComputeSparseHashValues;
            // Settings hold bytes while the control shows thousands, and integer division
            // truncates: 1,500,000 shows as 1500, and 5,000 gives 5, which is raised to the
            // designer minimum of 20.
            _maxBytesToHashUpDown.Value = Math.Max(_maxBytesToHashUpDown.Minimum, settings.MaxBytesToHash/1000);
            _fullHashComputationExtensionsTextBox.Text = settings.FullHashComputationExtensions;
            // An empty Guid is shown as a blank box instead of zeros.
            _zalvatroCloudCompanyTextBox.Text = settings.ZalvatroCloudCompanyId != Guid.Empty
                ? settings.ZalvatroCloudCompanyId.ToString()
                : String.Empty;
            // The showAdvSettings flag comes from application user settings, not from the
            // DatabaseSettings object.
            _appUploadSettings.ViewModel.Read(settings, showAdvSettings);
            // Items are stored with the map indexer, so if two items share a name, the later one
            // wins.
            ReadDisplayConfigurations(settings);
        }

        public void Write(DatabaseSettings settings)
        {
            settings.ComputeSparseHashValues = _computeSparseHashValuesCheckBox.Checked;
            // Reverses the scaling in Read: a shown value of 20 is stored as 20,000 bytes.
            settings.MaxBytesToHash = (long)_maxBytesToHashUpDown.Value*1000;
            settings.FullHashComputationExtensions = _fullHashComputationExtensionsTextBox.Text;
            // The list follows the map's sorted key order, not the order Read received.
            settings.DisplayInfoItems = WriteDisplayConfigurations();
            _appUploadSettings.ViewModel.Write(settings);
        }

        private void ReadDisplayConfigurations(DatabaseSettings settings)
        {
            foreach (var item in settings.DisplayInfoItems)
            {
                _rs232Configs[item.DisplayConfigurationName] = item.DisplayConfigurationUrl;
            }
            PopulateComboBox();

            // Selects the alphabetically first name; with no entries, nothing is selected.
            if (_rs232Configs.Any())
            {
                _rs232ConfigsComboBox.SelectedIndex = 0;
            }
        }

        private List<DisplayConfigurationInfo> WriteDisplayConfigurations()
        {
            List<DisplayConfigurationInfo> items = new List<DisplayConfigurationInfo>();

            foreach (var item in _rs232Configs)
            {
                DisplayConfigurationInfo info = new DisplayConfigurationInfo()
                {
                    DisplayConfigurationName = item.Key,
                    DisplayConfigurationUrl  = item.Value
                };
                items.Add(info);
            }

            return items;
        }

        public void UpdateState()
        {
            // Both hashing inputs are enabled only while sparse hashing is checked.
            _fullHashComputationExtensionsTextBox.Enabled = 
            _maxBytesToHashUpDown.Enabled = _computeSparseHashValuesCheckBox.Checked;

            // Edit and remove are enabled whenever the map has at least one entry.
            _rs232ConfigEditButton.Enabled =
            _rs232ConfigRemoveButton.Enabled = _rs232Configs.Any();
        }

        /// <summary>
        /// Only the three hashing fields are compared. When the box is checked, size and extension
        /// edits count as changes; when it is unchecked, they are ignored. RS-232 and upload
        /// settings are not compared.
        /// </summary>
        public bool DataChanged(DatabaseSettings settings)
        {
            bool computeSparseHashValues = settings.ComputeSparseHashValues;
            long maxBytesToHash = settings.MaxBytesToHash;
            string fullHashComputationExtensions = settings.FullHashComputationExtensions;

            bool checkedValue = _computeSparseHashValuesCheckBox.Checked;
            long newMaxBytesToHash = (long)_maxBytesToHashUpDown.Value * 1000;
            string newFullHashComputationExtensions = _fullHashComputationExtensionsTextBox.Text;

            return
                computeSparseHashValues != checkedValue ||
                (checkedValue && maxBytesToHash != newMaxBytesToHash) ||
                (checkedValue && fullHashComputationExtensions != newFullHashComputationExtensions);
        }

        private void _computeSparseHashValuesCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            UpdateState();
        }

        private void _rs232ConfigAddButton_Click(object sender, EventArgs e)
        {
            // A new configuration starts with an empty name and a null URL.
            ViewModels.Settings.Rs232ConfigurationViewModel viewModel = new ViewModels.Settings.Rs232ConfigurationViewModel(string.Empty, null, Context, 
                Utilities.UiUtil.GetZalvatroCloudUrl(),
                MainFormControllerHost.HostedController);
            bool? dialogClosedOk = new Wpf.Settings.Rs232ConfigurationDialog(viewModel, new UserSettings()).ShowFromWinForms(this);
            // A null or false result means the dialog was cancelled, and nothing changes.
            if (dialogClosedOk.HasValue && dialogClosedOk.Value)
            {
                // Because the indexer is used, saving under an existing name replaces that entry.
                _rs232Configs[viewModel.ConfigurationName] = viewModel.ConfigurationUrl;
                PopulateComboBox();
                // PopulateComboBox clears the items, so the saved name is selected again by value.
                _rs232ConfigsComboBox.SelectedItem = viewModel.ConfigurationName;
                UpdateState();
            }
        }

        private void _rs232ConfigEditButton_Click(object sender, EventArgs e)
        {
            string       oldConfigName = (string)_rs232ConfigsComboBox.SelectedItem;
            DynamicUrl oldConfigUrl  =  _rs232Configs.ContainsKey(oldConfigName) ? _rs232Configs[oldConfigName] : null;

            ViewModels.Settings.Rs232ConfigurationViewModel viewModel = new ViewModels.Settings.Rs232ConfigurationViewModel(oldConfigName, oldConfigUrl, Context,
                Utilities.UiUtil.GetZalvatroCloudUrl(),
                MainFormControllerHost.HostedController);

            // The prompt comes before the dialog; answering No leaves without showing it.
            if (!CheckCanChangeConfiguration(viewModel))
            {
                return;
            }

            bool? dialogClosedOk = new Wpf.Settings.Rs232ConfigurationDialog(viewModel, new UserSettings()).ShowFromWinForms(this);
            
            if (dialogClosedOk.HasValue && dialogClosedOk.Value)
            {
                // Pushes the changes to the players that use this configuration before the local
                // map is updated.
                viewModel.ApplyChangesToPlayersUsingConfiguration();

                // On a rename, the old key is removed; otherwise the indexer below simply
                // overwrites the entry.
                if (oldConfigName != viewModel.ConfigurationName)
                {
                    _rs232Configs.Remove(oldConfigName);
                }

                _rs232Configs[viewModel.ConfigurationName] = viewModel.ConfigurationUrl;
                PopulateComboBox();
                _rs232ConfigsComboBox.SelectedItem = viewModel.ConfigurationName;
                UpdateState();
            }
        }

        private void _rs232ConfigRemoveButton_Click(object sender, EventArgs e)
        {
            int currentIndex = _rs232ConfigsComboBox.SelectedIndex;
            if (currentIndex >= 0)
            {
                string configName = (string)_rs232ConfigsComboBox.SelectedItem;
                if (CheckCanDeleteConfiguration(configName))
                {
                    // The item is removed in place instead of rebuilding the list. Indexes stay
                    // aligned because the combo box was filled in map key order.
                    _rs232ConfigsComboBox.Items.RemoveAt(currentIndex);
                    _rs232Configs.Remove(configName);
                    if (_rs232Configs.Any())
                    {
                        // Selects the previous entry, or index 0 when the first was removed:
                        // removing index 2 of 4 selects 1, and removing index 0 selects the former
                        // second item.
                        _rs232ConfigsComboBox.SelectedIndex = currentIndex > 0 ? currentIndex-1 : currentIndex;
                    }
                    UpdateState();
                }
            }
        }

        /// <summary>
        /// Returns true when no player uses the configuration; otherwise returns true only if the
        /// user answers Yes.
        /// </summary>
        private bool CheckCanChangeConfiguration(ViewModels.Settings.Rs232ConfigurationViewModel viewModel)
        {
            bool allow = true;
            IEnumerable<Machine> players = viewModel.FindPlayersUsingConfiguration();
            if (players.Any())
            {
                StringBuilder message = new StringBuilder("The following players use this RS-232 configuration:" + Environment.NewLine);
                message.Append(DialogHelper.LevelListMessage(players));
                message.Append(Environment.NewLine + Environment.NewLine);
                message.Append("Changes to this configuration will result in changes to those players.");
                message.Append(Environment.NewLine + Environment.NewLine);
                message.Append("Do you wish to continue?");

                allow = (System.Windows.Forms.MessageBox.Show(this, message.ToString(), "RS-232 Configuration in Use",
                    System.Windows.Forms.MessageBoxButtons.YesNo)
                    == System.Windows.Forms.DialogResult.Yes);
            }
            return allow;
        }

        /// <summary>
        /// Builds a view model only to ask which players use the name. If any do, the user is told
        /// and false is returned, so the entry stays.
        /// </summary>
        private bool CheckCanDeleteConfiguration(string configName)
        {
            bool allow = true;
            DynamicUrl url = _rs232Configs.ContainsKey(configName) ? _rs232Configs[configName] : null; 
            ViewModels.Settings.Rs232ConfigurationViewModel viewModel = new ViewModels.Settings.Rs232ConfigurationViewModel(configName, url, Context,
                Utilities.UiUtil.GetZalvatroCloudUrl(),
                MainFormControllerHost.HostedController);
            IEnumerable<Machine> players = viewModel.FindPlayersUsingConfiguration();
            if (players.Any())
            {
                StringBuilder message = new StringBuilder("The following players use this RS-232 configuration:" + Environment.NewLine);
                message.Append(DialogHelper.LevelListMessage(players));
                message.Append(Environment.NewLine + Environment.NewLine);
                message.Append("Remove the use of the configuration from those players before deleting it here.");

                System.Windows.Forms.MessageBox.Show(this, message.ToString(), "RS-232 Configuration in Use");
                allow = false;
            }
            return allow;
        } 

        /// <summary>
        /// Rebuilds the items from the map in sorted key order. Clearing drops the selection, so
        /// callers set it again.
        /// </summary>
        private void PopulateComboBox()
        {
            _rs232ConfigsComboBox.Items.Clear();
            foreach (var item in _rs232Configs)
            {
                _rs232ConfigsComboBox.Items.Add(item.Key);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the designer component container only on an explicit dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Keys are unique, sorted configuration names. The combo box indexes mirror this order,
        /// which the remove handler relies on.
        /// </summary>
        private readonly SortedDictionary<string, DynamicUrl> _rs232Configs = new SortedDictionary<string, DynamicUrl>();

        #region Windows Form Designer generated code

        /// <summary>
        /// Builds the controls, places the WPF upload settings inside an ElementHost, and wires the
        /// checkbox and three button handlers. The constructor overrides the up-down Maximum after
        /// this runs.
        /// </summary>
        private void InitializeComponent()
        {
            this._groupBoxDeployment = new System.Windows.Forms.GroupBox();
            this._fullHashComputationExtensionsExampleLabel = new System.Windows.Forms.Label();
            this._fullHashComputationExtensionsTextBox = new System.Windows.Forms.TextBox();
            this._fullHashComputationExtensionsLabel = new System.Windows.Forms.Label();
            this._sparseBytesLabel = new System.Windows.Forms.Label();
            this._maxBytesToHashUpDown = new System.Windows.Forms.NumericUpDown();
            this._computeSparseHashValuesCheckBox = new System.Windows.Forms.CheckBox();
            this._rs232GroupBox = new System.Windows.Forms.GroupBox();
            this._rs232ConfigEditButton = new System.Windows.Forms.Button();
            this._rs232ConfigsComboBox = new System.Windows.Forms.ComboBox();
            this._rs232ConfigRemoveButton = new System.Windows.Forms.Button();
            this._rs232ConfigAddButton = new System.Windows.Forms.Button();
            this._zalvatroCloudGroupBox = new System.Windows.Forms.GroupBox();
            this._zalvatroCloudCompanyTextBox = new System.Windows.Forms.TextBox();
            this._zalvatroCloudCompanyLabel = new System.Windows.Forms.Label();
            this._appUploadHost = new System.Windows.Forms.Integration.ElementHost();
            this._appUploadSettings = new ContentManager.UI.Wpf.ConnectionProperties.AppUploadSettings();
            this._groupBoxDeployment.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._maxBytesToHashUpDown)).BeginInit();
            this._rs232GroupBox.SuspendLayout();
            this._zalvatroCloudGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // _groupBoxDeployment
            // 
            this._groupBoxDeployment.Controls.Add(this._fullHashComputationExtensionsExampleLabel);
            this._groupBoxDeployment.Controls.Add(this._fullHashComputationExtensionsTextBox);
            this._groupBoxDeployment.Controls.Add(this._fullHashComputationExtensionsLabel);
            this._groupBoxDeployment.Controls.Add(this._sparseBytesLabel);
            this._groupBoxDeployment.Controls.Add(this._maxBytesToHashUpDown);
            this._groupBoxDeployment.Controls.Add(this._computeSparseHashValuesCheckBox);
            this._groupBoxDeployment.Location = new System.Drawing.Point(3, 7);
            this._groupBoxDeployment.Name = "_groupBoxDeployment";
            this._groupBoxDeployment.Size = new System.Drawing.Size(380, 104);
            this._groupBoxDeployment.TabIndex = 1;
            this._groupBoxDeployment.TabStop = false;
            this._groupBoxDeployment.Text = "Remote Deployment";
            // 
            // _fullHashComputationExtensionsExampleLabel
            // 
            this._fullHashComputationExtensionsExampleLabel.AutoSize = true;
            this._fullHashComputationExtensionsExampleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._fullHashComputationExtensionsExampleLabel.Location = new System.Drawing.Point(9, 82);
            this._fullHashComputationExtensionsExampleLabel.Name = "_fullHashComputationExtensionsExampleLabel";
            this._fullHashComputationExtensionsExampleLabel.Size = new System.Drawing.Size(288, 13);
            this._fullHashComputationExtensionsExampleLabel.TabIndex = 5;
            this._fullHashComputationExtensionsExampleLabel.Text = "Separate with commas and use dots. Example: .dsapp, .png";
            // 
            // _fullHashComputationExtensionsTextBox
            // 
            this._fullHashComputationExtensionsTextBox.Location = new System.Drawing.Point(11, 60);
            this._fullHashComputationExtensionsTextBox.Margin = new System.Windows.Forms.Padding(2);
            this._fullHashComputationExtensionsTextBox.Name = "_fullHashComputationExtensionsTextBox";
            this._fullHashComputationExtensionsTextBox.Size = new System.Drawing.Size(362, 20);
            this._fullHashComputationExtensionsTextBox.TabIndex = 4;
            // 
            // _fullHashComputationExtensionsLabel
            // 
            this._fullHashComputationExtensionsLabel.AutoSize = true;
            this._fullHashComputationExtensionsLabel.Location = new System.Drawing.Point(9, 45);
            this._fullHashComputationExtensionsLabel.Name = "_fullHashComputationExtensionsLabel";
            this._fullHashComputationExtensionsLabel.Size = new System.Drawing.Size(269, 13);
            this._fullHashComputationExtensionsLabel.TabIndex = 3;
            this._fullHashComputationExtensionsLabel.Text = "Always compute full hash for files with these extensions:";
            // 
            // _sparseBytesLabel
            // 
            this._sparseBytesLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._sparseBytesLabel.AutoSize = true;
            this._sparseBytesLabel.Location = new System.Drawing.Point(353, 21);
            this._sparseBytesLabel.Name = "_sparseBytesLabel";
            this._sparseBytesLabel.Size = new System.Drawing.Size(21, 13);
            this._sparseBytesLabel.TabIndex = 2;
            this._sparseBytesLabel.Text = "KB";
            // 
            // _maxBytesToHashUpDown
            // 
            this._maxBytesToHashUpDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._maxBytesToHashUpDown.Location = new System.Drawing.Point(305, 19);
            this._maxBytesToHashUpDown.Maximum = new decimal(new int[] {
            1410065408,
            2,
            0,
            0});
            this._maxBytesToHashUpDown.Minimum = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this._maxBytesToHashUpDown.Name = "_maxBytesToHashUpDown";
            this._maxBytesToHashUpDown.Size = new System.Drawing.Size(48, 20);
            this._maxBytesToHashUpDown.TabIndex = 1;
            this._maxBytesToHashUpDown.Value = new decimal(new int[] {
            20,
            0,
            0,
            0});
            // 
            // _computeSparseHashValuesCheckBox
            // 
            this._computeSparseHashValuesCheckBox.AutoSize = true;
            this._computeSparseHashValuesCheckBox.Location = new System.Drawing.Point(12, 20);
            this._computeSparseHashValuesCheckBox.Name = "_computeSparseHashValuesCheckBox";
            this._computeSparseHashValuesCheckBox.Size = new System.Drawing.Size(261, 17);
            this._computeSparseHashValuesCheckBox.TabIndex = 0;
            this._computeSparseHashValuesCheckBox.Text = "Compute sparse hash values for files greater than ";
            this._computeSparseHashValuesCheckBox.UseVisualStyleBackColor = true;
            this._computeSparseHashValuesCheckBox.CheckedChanged += new System.EventHandler(this._computeSparseHashValuesCheckBox_CheckedChanged);
            // 
            // _rs232GroupBox
            // 
            this._rs232GroupBox.Controls.Add(this._rs232ConfigEditButton);
            this._rs232GroupBox.Controls.Add(this._rs232ConfigsComboBox);
            this._rs232GroupBox.Controls.Add(this._rs232ConfigRemoveButton);
            this._rs232GroupBox.Controls.Add(this._rs232ConfigAddButton);
            this._rs232GroupBox.Location = new System.Drawing.Point(3, 117);
            this._rs232GroupBox.Name = "_rs232GroupBox";
            this._rs232GroupBox.Size = new System.Drawing.Size(380, 47);
            this._rs232GroupBox.TabIndex = 2;
            this._rs232GroupBox.TabStop = false;
            this._rs232GroupBox.Text = "RS-232 Configurations";
            // 
            // _rs232ConfigEditButton
            // 
            this._rs232ConfigEditButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._rs232ConfigEditButton.Image = global::ContentManager.UI.Properties.Resources.cm_ico_16x16_edit;
            this._rs232ConfigEditButton.Location = new System.Drawing.Point(304, 14);
            this._rs232ConfigEditButton.Name = "_rs232ConfigEditButton";
            this._rs232ConfigEditButton.Size = new System.Drawing.Size(24, 24);
            this._rs232ConfigEditButton.TabIndex = 2;
            this._rs232ConfigEditButton.UseVisualStyleBackColor = true;
            this._rs232ConfigEditButton.Click += new System.EventHandler(this._rs232ConfigEditButton_Click);
            // 
            // _rs232ConfigsComboBox
            // 
            this._rs232ConfigsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._rs232ConfigsComboBox.FormattingEnabled = true;
            this._rs232ConfigsComboBox.Location = new System.Drawing.Point(10, 16);
            this._rs232ConfigsComboBox.Name = "_rs232ConfigsComboBox";
            this._rs232ConfigsComboBox.Size = new System.Drawing.Size(263, 21);
            this._rs232ConfigsComboBox.TabIndex = 0;
            // 
            // _rs232ConfigRemoveButton
            // 
            this._rs232ConfigRemoveButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._rs232ConfigRemoveButton.Image = global::ContentManager.UI.Properties.Resources.removeIcon;
            this._rs232ConfigRemoveButton.Location = new System.Drawing.Point(329, 14);
            this._rs232ConfigRemoveButton.Name = "_rs232ConfigRemoveButton";
            this._rs232ConfigRemoveButton.Size = new System.Drawing.Size(24, 24);
            this._rs232ConfigRemoveButton.TabIndex = 3;
            this._rs232ConfigRemoveButton.UseVisualStyleBackColor = true;
            this._rs232ConfigRemoveButton.Click += new System.EventHandler(this._rs232ConfigRemoveButton_Click);
            // 
            // _rs232ConfigAddButton
            // 
            this._rs232ConfigAddButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._rs232ConfigAddButton.Image = global::ContentManager.UI.Properties.Resources.addIcon;
            this._rs232ConfigAddButton.Location = new System.Drawing.Point(279, 14);
            this._rs232ConfigAddButton.Name = "_rs232ConfigAddButton";
            this._rs232ConfigAddButton.Size = new System.Drawing.Size(24, 24);
            this._rs232ConfigAddButton.TabIndex = 1;
            this._rs232ConfigAddButton.UseVisualStyleBackColor = true;
            this._rs232ConfigAddButton.Click += new System.EventHandler(this._rs232ConfigAddButton_Click);
            // 
            // _zalvatroCloudGroupBox
            // 
            this._zalvatroCloudGroupBox.Controls.Add(this._zalvatroCloudCompanyTextBox);
            this._zalvatroCloudGroupBox.Controls.Add(this._zalvatroCloudCompanyLabel);
            this._zalvatroCloudGroupBox.Location = new System.Drawing.Point(3, 170);
            this._zalvatroCloudGroupBox.Name = "_zalvatroCloudGroupBox";
            this._zalvatroCloudGroupBox.Size = new System.Drawing.Size(380, 47);
            this._zalvatroCloudGroupBox.TabIndex = 3;
            this._zalvatroCloudGroupBox.TabStop = false;
            this._zalvatroCloudGroupBox.Text = "ZALVATRO Cloud";
            // 
            // _zalvatroCloudCompanyTextBox
            // 
            this._zalvatroCloudCompanyTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._zalvatroCloudCompanyTextBox.Location = new System.Drawing.Point(99, 18);
            this._zalvatroCloudCompanyTextBox.Margin = new System.Windows.Forms.Padding(2);
            this._zalvatroCloudCompanyTextBox.Name = "_zalvatroCloudCompanyTextBox";
            this._zalvatroCloudCompanyTextBox.ReadOnly = true;
            this._zalvatroCloudCompanyTextBox.Size = new System.Drawing.Size(274, 20);
            this._zalvatroCloudCompanyTextBox.TabIndex = 1;
            // 
            // _zalvatroCloudCompanyLabel
            // 
            this._zalvatroCloudCompanyLabel.AutoSize = true;
            this._zalvatroCloudCompanyLabel.Location = new System.Drawing.Point(10, 21);
            this._zalvatroCloudCompanyLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this._zalvatroCloudCompanyLabel.Name = "_zalvatroCloudCompanyLabel";
            this._zalvatroCloudCompanyLabel.Size = new System.Drawing.Size(66, 13);
            this._zalvatroCloudCompanyLabel.TabIndex = 0;
            this._zalvatroCloudCompanyLabel.Text = "Company Id:";
            // 
            // _appUploadHost
            // 
            this._appUploadHost.Location = new System.Drawing.Point(3, 223);
            this._appUploadHost.Name = "_appUploadHost";
            this._appUploadHost.Size = new System.Drawing.Size(380, 260);
            this._appUploadHost.TabIndex = 4;
            this._appUploadHost.Child = this._appUploadSettings;
            // 
            // DatabaseSettingsAdvancedControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._appUploadHost);
            this.Controls.Add(this._zalvatroCloudGroupBox);
            this.Controls.Add(this._rs232GroupBox);
            this.Controls.Add(this._groupBoxDeployment);
            this.Name = "DatabaseSettingsAdvancedControl";
            this.Size = new System.Drawing.Size(386, 488);
            this._groupBoxDeployment.ResumeLayout(false);
            this._groupBoxDeployment.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._maxBytesToHashUpDown)).EndInit();
            this._rs232GroupBox.ResumeLayout(false);
            this._zalvatroCloudGroupBox.ResumeLayout(false);
            this._zalvatroCloudGroupBox.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox _groupBoxDeployment;
        private System.Windows.Forms.TextBox _fullHashComputationExtensionsTextBox;
        private System.Windows.Forms.Label _fullHashComputationExtensionsLabel;
        private System.Windows.Forms.Label _sparseBytesLabel;
        /// <summary>
        /// Shows the hash size limit in thousands of bytes, matching the scaling in Read, Write and
        /// DataChanged.
        /// </summary>
        private System.Windows.Forms.NumericUpDown _maxBytesToHashUpDown;
        private System.Windows.Forms.CheckBox _computeSparseHashValuesCheckBox;
        private System.Windows.Forms.GroupBox _rs232GroupBox;
        private System.Windows.Forms.ComboBox _rs232ConfigsComboBox;
        private System.Windows.Forms.Button _rs232ConfigRemoveButton;
        private System.Windows.Forms.Button _rs232ConfigAddButton;
        private System.Windows.Forms.Button _rs232ConfigEditButton;
        private System.Windows.Forms.Label _fullHashComputationExtensionsExampleLabel;
        private System.Windows.Forms.GroupBox _zalvatroCloudGroupBox;
        private System.Windows.Forms.TextBox _zalvatroCloudCompanyTextBox;
        private System.Windows.Forms.Label _zalvatroCloudCompanyLabel;
        private System.Windows.Forms.Integration.ElementHost _appUploadHost;
        /// <summary>
        /// The hosted WPF control whose ViewModel takes part in Read and Write.
        /// </summary>
        private ContentManager.UI.Wpf.ConnectionProperties.AppUploadSettings _appUploadSettings;

    }
}
