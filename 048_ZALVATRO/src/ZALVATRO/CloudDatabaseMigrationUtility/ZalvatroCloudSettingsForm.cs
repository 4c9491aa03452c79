/*
 * Lets the user view and edit the cloud authentication values and the Active Directory auto-logon
 * option. Read fills the controls from the saved settings through CmSettingsFactory and remembers
 * the saved region. Write copies the control values back into Settings.Default. Reset Defaults
 * reloads the four text boxes for the remembered region without changing saved settings.
 */
using System;
using System.Windows.Forms;
using ContentManager.UI;
using ContentManager.UI.Shared;
using ZALVATRO.CloudDatabaseMigrationUtility.Properties;

namespace ZALVATRO.CloudDatabaseMigrationUtility
{
    public partial class ZalvatroCloudSettingsForm : Form
    {
        /// <summary>
        /// This holds the enum's default value until Read runs, so Read should come before Reset
        /// Defaults is used.
        /// </summary>
        private LoginRegion _zalvatroCloudRegion;
        public ZalvatroCloudSettingsForm()
        {
            InitializeComponent();
        }

        public void Read()
        {
            ICmSettingFactory factory = new CmSettingsFactory();
            var cloudAuthSettings = factory.CreateCloudAuthSettings();
            var settings = Settings.Default;

            LoadCloudAuthSettings(cloudAuthSettings);

            _disableADAutoLogonCheckbox.Checked = settings.DisableADAutoLogon;
            _zalvatroCloudRegion = factory.GetZalvatroCloudRegion();
        }

        private void LoadCloudAuthSettings(ISsoSettings ssoSettings)
        {
            _zalvatroCloudTextBox.Text = ssoSettings.ZalvatroCloudUrl;
            _authServerTextBox.Text = ssoSettings.Url;
            _clientIdTextBox.Text = ssoSettings.ClientId;
            _audienceTextBox.Text = ssoSettings.Audience;
        }

        /// <summary>
        /// The region is not written back, so it stays whatever was saved.
        /// </summary>
        public void Write()
        {
            var settings = Settings.Default;

            settings.ZalvatroCloudUrl = _zalvatroCloudTextBox.Text;
            settings.AuthServer = _authServerTextBox.Text;
            settings.AuthClientId = _clientIdTextBox.Text;
            settings.AuthAudience = _audienceTextBox.Text;

            settings.DisableADAutoLogon = _disableADAutoLogonCheckbox.Checked;
        }

        /// <summary>
        /// The auto-logon checkbox is left unchanged, and only the four text boxes are reset.
        /// </summary>
        private void DefaultsButton_Click(Object sender, EventArgs e)
        {
            var factory = new CmSettingsFactory();
            // Using existing but not writing to Settings file to allow New Setup to be canceled
            var cloudAuthSettings = factory.CreateCloudAuthSettingsWithDefaultValues(_zalvatroCloudRegion);
            LoadCloudAuthSettings(cloudAuthSettings);
        }
    }
}
