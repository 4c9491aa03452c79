/*
 * Shows four check boxes that turn optional features on or off. Read loads their states from the
 * settings factory, and Write saves them back through a settings writer. Clicking the help icon
 * beside each box shows a short explanation. Read fills the boxes and Write saves whatever they
 * show at that moment, and the check boxes are the only state the two methods share.
 */
namespace ContentManager.UI.Settings
{
    using System;
    using System.Windows.Forms;
    using ContentManager.UI;

    /// <summary>
    /// Class SettingsOptionsControl.
    /// Implements the <see cref="System.Windows.Forms.UserControl" />.
    /// </summary>
    /// <seealso cref="System.Windows.Forms.UserControl" />
    public partial class SettingsOptionsControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsOptionsControl"/> class.
        /// </summary>
        /// <seealso cref="System.Windows.Forms.UserControl" />
        public SettingsOptionsControl()
        {
            // Must run first, because it creates the check boxes and labels that the lines below
            // read and move.
            this.InitializeComponent();

            // Each help icon is moved so its left edge meets the right edge of its check box. With
            // the designer sizes, the Connection box at X 10 with width 162 ends at 172, so its
            // icon moves from 173 to 172.
            this._connectionOptionsHelpLabel.Left = this.checkBoxConnection.Right;
            this._contentStorageOptionsHelpLabel.Left = this.checkBoxContentStorage.Right;
            this._deploymentOptionsHelpLabel.Left = this.checkBoxDeployment.Right;
            this._networkMonitorHelpLabel.Left = this.checkBoxNetworkMonitor.Right;
        }

        /// <summary>
        /// Reads the specified settings factory.
        /// </summary>
        /// <param name="settingsFactory">The settings factory.</param>
        public void Read(ICmSettingFactory settingsFactory)
        {
            // A fresh settings object is taken from the factory on each call, and each check box
            // copies one of its flags.
            var featureVisibilitySettings = settingsFactory.CreateFeatureVisibilitySettings();
            this.checkBoxNetworkMonitor.Checked = featureVisibilitySettings.ShowNetworkMonitor;
            this.checkBoxConnection.Checked = featureVisibilitySettings.ShowAllConnectionOptions;
            this.checkBoxContentStorage.Checked = featureVisibilitySettings.ShowAllContentStorageOptions;
            this.checkBoxDeployment.Checked = featureVisibilitySettings.ShowAllDeploymentOptions;
        }

        /// <summary>
        /// Writes the specified settings writer.
        /// </summary>
        /// <param name="settingsWriter">The settings writer.</param>
        public void Write(ISettingsWriter settingsWriter)
        {
            // Arguments are positional: network monitor, connection, content storage, deployment.
            // Their order has to match the constructor's parameter order, or the flags will land
            // on the wrong options.
            var featureVisibilitySettings = new FeatureVisibilitySettings(
                this.checkBoxNetworkMonitor.Checked,
                this.checkBoxConnection.Checked,
                this.checkBoxContentStorage.Checked,
                this.checkBoxDeployment.Checked);
            // The writer gets the snapshot built above, and unchecked boxes go into it as false.
            settingsWriter.WriteFeatureVisibilityOptions(featureVisibilitySettings);
        }

        /// <summary>
        /// Each help handler shows a modal message box owned by this control, and each pair of
        /// Environment.NewLine values leaves a blank line between paragraphs.
        /// </summary>
        private void _connectionOptionsHelpLabel_Click(object sender, EventArgs e) =>
            MessageBox.Show(this, "Connection Options allows all types of data connections, including XML and SQL." + Environment.NewLine + Environment.NewLine + "To work with connections:" + Environment.NewLine + Environment.NewLine + "File > New and File > Open", "Connection Options");

        private void _deploymentOptionsHelpLabel_Click(object sender, EventArgs e) =>
            MessageBox.Show(this, "Deployment Options offer a variety of different behavior settings for specific Content Items. To locate the deployment behaviors:" + Environment.NewLine + Environment.NewLine + "Projects > Channels > Properties" + Environment.NewLine + Environment.NewLine + "Edit Source Content > URL > Deployment Behavior", "Deployment Options");

        private void _networkMonitorHelpLabel_Click(object sender, EventArgs e) =>
            MessageBox.Show(this, "Network Monitoring allows customers to troubleshoot and monitor the functionality of all players across a visual communications network and offers various enhancements to existing monitoring functionalities." + Environment.NewLine + Environment.NewLine + "To locate Network Monitoring:" + Environment.NewLine + Environment.NewLine + "Preview > Network Monitor", "Network Monitor");

        /// <summary>
        /// Unlike the other three messages, this one is a single paragraph with no line breaks.
        /// </summary>
        private void _contentStorageOptionsHelpLabel_Click(object sender, EventArgs e) =>
            MessageBox.Show(this, "Content Storage Options are hidden by default to help customers focus on integrating with ZALVATRO Cloud for all non-Cloud-based content storage repositories for new customers.If an existing client uses any of the protocols mentioned, these options are not hidden.", "Content Storage Options");
    }
}
