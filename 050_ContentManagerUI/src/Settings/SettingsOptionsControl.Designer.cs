namespace ContentManager.UI.Settings
{
    using ContentManager.UI.Properties;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Forms;

    /// <summary>
    /// Class SettingsOptionsControl.
    /// Implements the <see cref="System.Windows.Forms.UserControl"/>.
    /// </summary>
    /// <seealso cref="System.Windows.Forms.UserControl"/>
    [GeneratedCode("System.Windows.Forms.Design", "4.0.0.0")]
    public partial class SettingsOptionsControl
    {
        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="System.Windows.Forms.UserControl" /> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [MemberNotNull(nameof(groupBoxShowFeatures))]
        [MemberNotNull(nameof(_contentStorageOptionsHelpLabel))]
        [MemberNotNull(nameof(_networkMonitorHelpLabel))]
        [MemberNotNull(nameof(_deploymentOptionsHelpLabel))]
        [MemberNotNull(nameof(_connectionOptionsHelpLabel))]
        [MemberNotNull(nameof(checkBoxContentStorage))]
        [MemberNotNull(nameof(checkBoxNetworkMonitor))]
        [MemberNotNull(nameof(checkBoxDeployment))]
        [MemberNotNull(nameof(checkBoxConnection))]
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SettingsOptionsControl));
            groupBoxShowFeatures = new GroupBox();
            _contentStorageOptionsHelpLabel = new Label();
            _networkMonitorHelpLabel = new Label();
            _deploymentOptionsHelpLabel = new Label();
            _connectionOptionsHelpLabel = new Label();
            checkBoxContentStorage = new CheckBox();
            checkBoxNetworkMonitor = new CheckBox();
            checkBoxDeployment = new CheckBox();
            checkBoxConnection = new CheckBox();
            groupBoxShowFeatures.SuspendLayout();
            SuspendLayout();
            // 
            // groupBoxShowFeatures
            // 
            groupBoxShowFeatures.Controls.Add(_contentStorageOptionsHelpLabel);
            groupBoxShowFeatures.Controls.Add(_networkMonitorHelpLabel);
            groupBoxShowFeatures.Controls.Add(_deploymentOptionsHelpLabel);
            groupBoxShowFeatures.Controls.Add(_connectionOptionsHelpLabel);
            groupBoxShowFeatures.Controls.Add(checkBoxContentStorage);
            groupBoxShowFeatures.Controls.Add(checkBoxNetworkMonitor);
            groupBoxShowFeatures.Controls.Add(checkBoxDeployment);
            groupBoxShowFeatures.Controls.Add(checkBoxConnection);
            groupBoxShowFeatures.Dock = DockStyle.Fill;
            groupBoxShowFeatures.Location = new System.Drawing.Point(0, 0);
            groupBoxShowFeatures.Margin = new Padding(5, 4, 5, 4);
            groupBoxShowFeatures.Name = "groupBoxShowFeatures";
            groupBoxShowFeatures.Padding = new Padding(5, 4, 5, 4);
            groupBoxShowFeatures.Size = new System.Drawing.Size(522, 141);
            groupBoxShowFeatures.TabIndex = 1;
            groupBoxShowFeatures.TabStop = false;
            groupBoxShowFeatures.Text = "Show Features";
            // 
            // _contentStorageOptionsHelpLabel
            // 
            _contentStorageOptionsHelpLabel.AutoSize = true;
            _contentStorageOptionsHelpLabel.Image = (System.Drawing.Image)resources.GetObject("_contentStorageOptionsHelpLabel.Image");
            _contentStorageOptionsHelpLabel.Location = new System.Drawing.Point(440, 28);
            _contentStorageOptionsHelpLabel.Margin = new Padding(0);
            _contentStorageOptionsHelpLabel.Name = "_contentStorageOptionsHelpLabel";
            _contentStorageOptionsHelpLabel.Padding = new Padding(10, 4, 10, 4);
            _contentStorageOptionsHelpLabel.Size = new System.Drawing.Size(20, 28);
            _contentStorageOptionsHelpLabel.TabIndex = 17;
            _contentStorageOptionsHelpLabel.Click += _contentStorageOptionsHelpLabel_Click;
            // 
            // _networkMonitorHelpLabel
            // 
            _networkMonitorHelpLabel.AutoSize = true;
            _networkMonitorHelpLabel.Image = (System.Drawing.Image)resources.GetObject("_networkMonitorHelpLabel.Image");
            _networkMonitorHelpLabel.Location = new System.Drawing.Point(155, 95);
            _networkMonitorHelpLabel.Margin = new Padding(0);
            _networkMonitorHelpLabel.Name = "_networkMonitorHelpLabel";
            _networkMonitorHelpLabel.Padding = new Padding(10, 4, 10, 4);
            _networkMonitorHelpLabel.Size = new System.Drawing.Size(20, 28);
            _networkMonitorHelpLabel.TabIndex = 16;
            _networkMonitorHelpLabel.Click += _networkMonitorHelpLabel_Click;
            // 
            // _deploymentOptionsHelpLabel
            // 
            _deploymentOptionsHelpLabel.AutoSize = true;
            _deploymentOptionsHelpLabel.Image = (System.Drawing.Image)resources.GetObject("_deploymentOptionsHelpLabel.Image");
            _deploymentOptionsHelpLabel.Location = new System.Drawing.Point(177, 61);
            _deploymentOptionsHelpLabel.Margin = new Padding(0);
            _deploymentOptionsHelpLabel.Name = "_deploymentOptionsHelpLabel";
            _deploymentOptionsHelpLabel.Padding = new Padding(10, 4, 10, 4);
            _deploymentOptionsHelpLabel.Size = new System.Drawing.Size(20, 28);
            _deploymentOptionsHelpLabel.TabIndex = 15;
            _deploymentOptionsHelpLabel.Click += _deploymentOptionsHelpLabel_Click;
            // 
            // _connectionOptionsHelpLabel
            // 
            _connectionOptionsHelpLabel.AutoSize = true;
            _connectionOptionsHelpLabel.Image = (System.Drawing.Image)resources.GetObject("_connectionOptionsHelpLabel.Image");
            _connectionOptionsHelpLabel.Location = new System.Drawing.Point(173, 28);
            _connectionOptionsHelpLabel.Margin = new Padding(0);
            _connectionOptionsHelpLabel.Name = "_connectionOptionsHelpLabel";
            _connectionOptionsHelpLabel.Padding = new Padding(10, 4, 10, 4);
            _connectionOptionsHelpLabel.Size = new System.Drawing.Size(20, 28);
            _connectionOptionsHelpLabel.TabIndex = 14;
            _connectionOptionsHelpLabel.Click += _connectionOptionsHelpLabel_Click;
            // 
            // checkBoxContentStorage
            // 
            checkBoxContentStorage.AutoSize = true;
            checkBoxContentStorage.Location = new System.Drawing.Point(249, 31);
            checkBoxContentStorage.Margin = new Padding(5, 4, 5, 4);
            checkBoxContentStorage.Name = "checkBoxContentStorage";
            checkBoxContentStorage.Size = new System.Drawing.Size(195, 24);
            checkBoxContentStorage.TabIndex = 3;
            checkBoxContentStorage.Text = "Content &Storage Options";
            checkBoxContentStorage.UseVisualStyleBackColor = true;
            // 
            // checkBoxNetworkMonitor
            // 
            checkBoxNetworkMonitor.AutoSize = true;
            checkBoxNetworkMonitor.Location = new System.Drawing.Point(10, 97);
            checkBoxNetworkMonitor.Margin = new Padding(5, 4, 5, 4);
            checkBoxNetworkMonitor.Name = "checkBoxNetworkMonitor";
            checkBoxNetworkMonitor.Size = new System.Drawing.Size(144, 24);
            checkBoxNetworkMonitor.TabIndex = 6;
            checkBoxNetworkMonitor.Text = "&Network Monitor";
            checkBoxNetworkMonitor.UseVisualStyleBackColor = true;
            // 
            // checkBoxDeployment
            // 
            checkBoxDeployment.AutoSize = true;
            checkBoxDeployment.Location = new System.Drawing.Point(10, 64);
            checkBoxDeployment.Margin = new Padding(5, 4, 5, 4);
            checkBoxDeployment.Name = "checkBoxDeployment";
            checkBoxDeployment.Size = new System.Drawing.Size(169, 24);
            checkBoxDeployment.TabIndex = 4;
            checkBoxDeployment.Text = "&Deployment Options";
            checkBoxDeployment.UseVisualStyleBackColor = true;
            // 
            // checkBoxConnection
            // 
            checkBoxConnection.AutoSize = true;
            checkBoxConnection.Location = new System.Drawing.Point(10, 31);
            checkBoxConnection.Margin = new Padding(5, 4, 5, 4);
            checkBoxConnection.Name = "checkBoxConnection";
            checkBoxConnection.Size = new System.Drawing.Size(162, 24);
            checkBoxConnection.TabIndex = 2;
            checkBoxConnection.Text = "&Connection Options";
            checkBoxConnection.UseVisualStyleBackColor = true;
            // 
            // SettingsOptionsControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(groupBoxShowFeatures);
            Margin = new Padding(5, 4, 5, 4);
            Name = "SettingsOptionsControl";
            Size = new System.Drawing.Size(522, 141);
            groupBoxShowFeatures.ResumeLayout(false);
            groupBoxShowFeatures.PerformLayout();
            ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// The designer components container
        /// </summary>
        private IContainer components;
        /// <summary>
        /// The group box show features
        /// </summary>
        private GroupBox groupBoxShowFeatures;
        /// <summary>
        /// The check box connection
        /// </summary>
        private CheckBox checkBoxConnection;
        /// <summary>
        /// The check box content storage
        /// </summary>
        private CheckBox checkBoxContentStorage;
        /// <summary>
        /// The check box network monitor
        /// </summary>
        private CheckBox checkBoxNetworkMonitor;
        /// <summary>
        /// The check box deployment
        /// </summary>
        private CheckBox checkBoxDeployment;
        /// <summary>
        /// The connection options help label
        /// </summary>
        private Label _connectionOptionsHelpLabel;
        /// <summary>
        /// The content storage options help label
        /// </summary>
        private Label _contentStorageOptionsHelpLabel;
        /// <summary>
        /// The network monitor help label
        /// </summary>
        private Label _networkMonitorHelpLabel;
        /// <summary>
        /// The deployment options help label
        /// </summary>
        private Label _deploymentOptionsHelpLabel;
    }
}
