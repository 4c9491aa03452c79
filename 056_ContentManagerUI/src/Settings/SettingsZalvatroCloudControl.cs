/*
 * Edits the SSO server, client id, audience, cloud URL and the list of cloud host patterns in a
 * WinForms control. Read fills the controls from the stored settings, and Write copies them back
 * into Properties.Settings.Default. The reset button loads defaults into the controls only. Adding
 * or removing hosts and editing the cloud URL set a dirty flag, which Read clears.
 */
using ContentManager.UI.Shared;
using InputBox = ContentManager.UI.Forms.InputBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ContentManager.UI.Forms.Controls;

namespace ContentManager.UI.Settings
{
    public partial class SettingsZalvatroCloudControl : UserControl
    {
        public SettingsZalvatroCloudControl()
        {
            InitializeComponent();
        }

        public void Read()
        {
            var ssoFactory = new SsoSettingsFactory();
            var ssoSettings = ssoFactory.Create();
            LoadSettings(ssoSettings);
            // Cleared after loading because setting the cloud text box raises TextChanged, which
            // would otherwise mark a freshly read control as dirty.
            IsZalvatroCloudHostsDirty = false;
        }

        private void LoadSettings(ISsoSettings ssoSettings)
        {
            _zalvatroCloudTextBox.Text = ssoSettings.ZalvatroCloudUrl;
            _authServerTextBox.Text = ssoSettings.Url;
            _clientIdTextBox.Text = ssoSettings.ClientId;
            _audienceTextBox.Text = ssoSettings.Audience;
            // The list is cleared first so a reset or second read replaces the hosts instead of
            // appending them.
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

        public void Write()
        {
            var settings = Properties.Settings.Default;
            settings.ZalvatroCloudUrl = _zalvatroCloudTextBox.Text;
            settings.AuthServer = _authServerTextBox.Text;
            settings.AuthClientId = _clientIdTextBox.Text;
            settings.AuthAudience = _audienceTextBox.Text;
            var hostList = new List<string>();
            foreach (var item in _hostsComboBox.Items)
            {
                // Items that are not strings are skipped. Every item added here is a string.
                var host = item as string;
                if (host != null)
                {
                    hostList.Add(host);
                }
            }
            settings.ZalvatroCloudHosts = hostList;
        }

        private void DefaultsButton_Click(object sender, EventArgs e)
        {
            var ssoFactory = new SsoSettingsFactory();
            var ssoSettings = ssoFactory.CreateWithDefaultValues();
            // Only the controls change; nothing is stored until Write is called. The dirty flag is
            // set only if the cloud text actually changes.
            LoadSettings(ssoSettings);
        }

        private void HostsAddButton_Click(object sender, EventArgs e)
        {
            string host = InputBox.Query("ZALVATRO Cloud Host", "Enter regular expression for ZALVATRO Cloud host:");
            if (!String.IsNullOrWhiteSpace(host))
            {
                try
                {
                    // The constructor throws ArgumentException on a malformed pattern. The catch
                    // below reports it, and the host is not added.
                    var regex = new System.Text.RegularExpressions.Regex(host);
                    regex.IsMatch("");

                    int index = _hostsComboBox.Items.Add(host);
                    _hostsComboBox.SelectedIndex = index;

                    IsZalvatroCloudHostsDirty = true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "Invalid regular expression: " + ex.Message, "Regular Expression Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void HostsRemoveButton_Click(object sender, EventArgs e)
        {
            int index = _hostsComboBox.SelectedIndex;
            if (index >= 0)
            {
                _hostsComboBox.Items.RemoveAt(index);
                if (_hostsComboBox.Items.Count > 0)
                {
                    // Selects the item before the removed one. For example, removing index 2 of 4
                    // items selects index 1; removing index 0 selects the new first item.
                    _hostsComboBox.SelectedIndex = (index > 0 ? index - 1 : index);
                }
                IsZalvatroCloudHostsDirty = true;
            }
        }

        private void ZalvatroCloudTextBox_TextChanged(object sender, EventArgs e)
        {
            IsZalvatroCloudHostsDirty = true;
        }

        public bool IsZalvatroCloudHostsDirty { get; private set; }
    }
}
