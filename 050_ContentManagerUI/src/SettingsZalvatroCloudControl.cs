/*
 * Binds the cloud sign-in settings to this control's text boxes and host list. Read takes a
 * setting factory, fills the fields from its cloud auth settings, and keeps the factory and region
 * for later. Write packs the fields back into an SsoUserSettings for a settings writer. The add
 * and remove buttons edit the list of host regular expressions, and the reset button reloads
 * regional defaults through the kept factory, so Read must run before it.
 * IsZalvatroCloudHostsDirty records edits to the host list or cloud URL since the last Read.
 */
using InputBox = ContentManager.UI.Forms.InputBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ContentManager.UI.Properties;
using ContentManager.UI.Shared;

namespace ContentManager.UI
{
    public partial class SettingsZalvatroCloudControl : UserControl
    {
        /// <summary>
        /// Set by Read and used by DefaultsButton_Click, so it stays null until Read has run.
        /// </summary>
        private ICmSettingFactory _settingFactory;

        private LoginRegion _zalvatroCloudRegion;

        public SettingsZalvatroCloudControl()
        {
            InitializeComponent();
        }

        public void Read(ICmSettingFactory settingFactory)
        {
            _settingFactory = settingFactory;

            var ssoSettings = settingFactory.CreateCloudAuthSettings();
            LoadSettings(ssoSettings);

            // Cleared after LoadSettings because setting the cloud URL text box there can raise
            // TextChanged, which sets the flag; in the other order a freshly read control would
            // look edited.
            IsZalvatroCloudHostsDirty = false;

            _zalvatroCloudRegion = settingFactory.GetZalvatroCloudRegion();
        }

        private void LoadSettings(ISsoSettings ssoSettings)
        {
            _zalvatroCloudTextBox.Text = ssoSettings.ZalvatroCloudUrl;

            _authServerTextBox.Text = ssoSettings.Url;

            _clientIdTextBox.Text = ssoSettings.ClientId;
            _audienceTextBox.Text = ssoSettings.Audience;

            // Clearing first makes repeated loads, such as from the reset button, replace the
            // hosts rather than append them; with no hosts nothing is selected.
            _hostsComboBox.Items.Clear();
            foreach (string host in ssoSettings.ZalvatroCloudHosts)
            {
                _hostsComboBox.Items.Add(host);
            }
            if (ssoSettings.ZalvatroCloudHosts.Any())
            {
                _hostsComboBox.SelectedIndex = 0;
            }
        }

        public void Write(ISettingsWriter settingsWriter)
        {
            var zalvatroCloudHosts = new List<string>();
            // Only string items are written, in their list order.
            foreach (object item in _hostsComboBox.Items)
            {
                string host = item as string;
                if (host != null)
                {
                    zalvatroCloudHosts.Add(host);
                }
            }

            var ssoUserSettings = new SsoUserSettings(_audienceTextBox.Text, _clientIdTextBox.Text,
                _zalvatroCloudTextBox.Text, _authServerTextBox.Text, zalvatroCloudHosts);
            settingsWriter.WriteZalvatroCloudSettings(ssoUserSettings);
        }

        private void DefaultsButton_Click(object sender, EventArgs e)
        {
            var defaultSettings = _settingFactory.CreateCloudAuthSettingsWithDefaultValues(_zalvatroCloudRegion);
            LoadSettings(defaultSettings);
        }

        private void HostsAddButton_Click(object sender, EventArgs e)
        {
            var hostPattern = InputBox.Query("ZALVATRO Cloud Host", "Enter regular expression for ZALVATRO Cloud host:", string.Empty, true, null);

            // Null, empty or whitespace-only input adds nothing.
            if (!string.IsNullOrWhiteSpace(hostPattern))
            {
                try
                {
                    // Building the Regex throws on an invalid pattern, and the catch below turns
                    // that into an error box; the pattern is then not added and the flag stays as
                    // it was.
                    Regex regex = new Regex(hostPattern);
                    regex.IsMatch(""); // Just to test for exception

                    var index = _hostsComboBox.Items.Add(hostPattern);
                    _hostsComboBox.SelectedIndex = index;

                    IsZalvatroCloudHostsDirty = true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "Invalid regular expression: " + ex.Message, "Regular Expression Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void HostsRemoveButton_Click(object sender, EventArgs e)
        {
            var selectedIndex = _hostsComboBox.SelectedIndex;
            if (selectedIndex >= 0)
            {
                _hostsComboBox.Items.RemoveAt(selectedIndex);
                if (_hostsComboBox.Items.Count > 0)
                {
                    // Selects the item before the removed one, or the new first item when index 0
                    // went: removing index 2 of three selects 1, and removing index 0 selects 0.
                    _hostsComboBox.SelectedIndex = (selectedIndex > 0) ? selectedIndex - 1 : selectedIndex;
                }
                IsZalvatroCloudHostsDirty = true;
            }
        }


        /// <summary>
        /// Note that this flag is cleared after a read anytime.
        /// </summary>
        public bool IsZalvatroCloudHostsDirty { get; private set; }

        private void ZalvatroCloudTextBox_TextChanged(object sender, EventArgs e)
        {
            IsZalvatroCloudHostsDirty = true;
        }
    }
}
