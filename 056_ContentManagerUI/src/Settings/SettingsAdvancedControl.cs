/*
 * Copies the advanced settings between two stores (Properties.Settings.Default and
 * ContentManagerSettings.CurrentSettings) and the designer controls. Read fills the controls, then
 * UpdateState selects a radio button and sets which proxy controls are enabled. Write copies the
 * controls back and persists the proxy data through WriteSettings. The failed-authentication
 * choice lives in _failedAuthBehavior, which the radio handler keeps current, so Write stores
 * whatever Read or the user last set.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace ContentManager.UI.Settings
{
	public partial class SettingsAdvancedControl : UserControl
	{
		#region Constants and Fields

        /// <summary>
        /// Write splits on this character, while Read joins with "; "; trimming makes the round
        /// trip stable, e.g. "a; b" splits to "a" and " b", then trims to "a" and "b".
        /// </summary>
        const char ProxyExceptionsSeparator = ';';

        RemoteConnectionPropertiesControl _proxyPropertiesControl;
        /// <summary>
        /// Holds the choice between Read and Write, because the radio buttons are only a view of
        /// it.
        /// </summary>
        private FailedAuthBehavior _failedAuthBehavior;

		#endregion //Constants and Fields

		#region Constructor

		public SettingsAdvancedControl()
		{
			InitializeComponent();

            // The proxy editor offers only the Socks5 protocol and opens from the drop-down link.
            _proxyPropertiesControl = new RemoteConnectionPropertiesControl();
            _proxyPropertiesControl.DropDownText = "Settings";
            var proxyViewModel = _proxyPropertiesControl.ViewModel;
            proxyViewModel.SetAvailableProtocols(ContentManager.DataModel.Protocol.Socks5);
            proxyViewModel.IsCloseButtonVisible = true;
            _proxySettingsDropDown.DropDownControl = _proxyPropertiesControl;

            // The proxy checkbox starts unchecked, so the proxy inputs stay disabled until Read
            // runs.
            UpdateProxySettingsControls();
		}//constructor

		#endregion //Constructor

		#region Methods

        /// <summary>
        /// Only the failed-authentication group depends on administrator rights; the other groups
        /// stay enabled.
        /// </summary>
        public void Initialize(ContentManager.DataModel.IDataLookupHelper dataHelper)
        {
            //User must be administrator to access this group.
            _groupBoxAuthentication.Enabled = dataHelper.IsAdministrator;
        }//method

        public void SetBrowserNeedsRestart()
        {
            // Appends on every call, so calling twice adds the suffix twice.
            _checkBoxEnableDebugging.Text += " (requires restart)";
        }

        public void Read()
        {
            var settings = Properties.Settings.Default;

            _failedAuthBehavior = settings.FailedAuthenticationBehavior;
            _checkBoxDisableAuto.Checked = settings.DisableADAutoLogon;
            _checkBoxEnableDebugging.Checked = settings.EnableBrowserDebugging;
            _checkBoxEnableDebuggingEdge.Checked = settings.EnableBrowserDebuggingEdge;

            var csSettings = ContentManagerSettings.CurrentSettings;
            // A stored proxy counts as "use proxy"; null leaves the box unchecked.
            _proxyCheckBox.Checked = csSettings.ProxySettings != null;
            _proxyPropertiesControl.ViewModel.ConnectionProperties = csSettings.ProxySettings;
            if (csSettings.ProxyBypassList == null)
            {
                _proxyExceptionsTextBox.Text = string.Empty;
            }
            else
            {
                //Write out the list as a single string separated by ";"   
                string sProxyList =
                    string.Join(
                        "; ",
                        from s in csSettings.ProxyBypassList
                        where !string.IsNullOrWhiteSpace(s)
                        select s.Trim()
                        );   //select 

                _proxyExceptionsTextBox.Text = sProxyList;
            }//else



            UpdateState();
        }//method

        public void Write()
        {
            var settings = Properties.Settings.Default;

            settings.FailedAuthenticationBehavior = _failedAuthBehavior;
            settings.DisableADAutoLogon = _checkBoxDisableAuto.Checked;
            settings.EnableBrowserDebugging = _checkBoxEnableDebugging.Checked;
            settings.EnableBrowserDebuggingEdge = _checkBoxEnableDebuggingEdge.Checked;

            var csSettings = ContentManagerSettings.CurrentSettings;
            var proxySettings = _proxyCheckBox.Checked ? 
                _proxyPropertiesControl.ViewModel.ConnectionProperties : 
                null;
            // Unchecked or invalid proxy data is stored as null, so a half-filled proxy is never
            // saved.
            if (!DataModel.SftpConnectionProperties.IsValid(proxySettings)) proxySettings = null;
            csSettings.ProxySettings = proxySettings;
            if (string.IsNullOrWhiteSpace(_proxyExceptionsTextBox.Text))
            {
                csSettings.ProxyBypassList = null;
            }//if
            else
            {
                //Convert the string to an array of strings separated by ";"   
                var proxyEnum =
                    from s in _proxyExceptionsTextBox.Text.Split(
                        new[] { ProxyExceptionsSeparator },
                        StringSplitOptions.RemoveEmptyEntries)
                    where !string.IsNullOrWhiteSpace(s)
                    select s.Trim();

                // "a; ;b" yields "a", " ", "b"; the whitespace entry is filtered out, giving
                // ["a","b"]. If nothing remains, null is stored instead of an empty array.
                csSettings.ProxyBypassList =
                    proxyEnum.Count() == 0 ? null : proxyEnum.ToArray();
            }//else
            ContentManagerSettings.WriteSettings(csSettings);
        }//method

        private void UpdateState()
        {
            // Any value other than Close selects the default button; setting Checked raises the
            // handler, which writes the same value back.
            if (_failedAuthBehavior == FailedAuthBehavior.Close)
                _radioButtonCloseApp.Checked = true;
            else
                _radioButtonDefault.Checked = true;

            UpdateProxySettingsControls();
        }//method

        private void UpdateProxySettingsControls()
        {
            // The chained assignment enables the hint label and captures the flag for the other
            // controls.
            bool enabled = _proxyUseSemicolonsLabel.Enabled = _proxyCheckBox.Checked;
            _proxyExceptionsTextBox.Enabled = enabled;
            _proxyExceptionsLabel.Enabled = enabled;
            _proxySettingsDropDown.Enabled = enabled;
        }//method

		#endregion //Methods

		#region Event Handlers

        private void RadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Unchecking also fires CheckedChanged, so the Checked test makes only the newly
            // selected button update the field.
            if (sender == _radioButtonDefault && _radioButtonDefault.Checked)
                _failedAuthBehavior = FailedAuthBehavior.Default;
            else if (sender == _radioButtonCloseApp && _radioButtonCloseApp.Checked)
                _failedAuthBehavior = FailedAuthBehavior.Close;
        }//method


        private void _proxyCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            UpdateProxySettingsControls();
        }//method

		#endregion //Event Handlers
	}//class
}//namespace
