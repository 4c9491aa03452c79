using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ZALVATRO.ContentManagerShared;
using ZalvaTro.Download;
using ZalvaTro.Download.Layers;

namespace ContentManager.UI.Channels
{
    /// <summary>
    /// Sends deployment attributes (such as start or stop broadcasting) to a takeover's remote
    /// deployments while it is shown, and reports how the upload ended. Closing the dialog early
    /// cancels the upload.
    /// </summary>
    public class ChannelBroadcastDialog : Form
    {
        private readonly Label _statusLabel = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
        private readonly Button _closeButton = new Button { Text = "Cancel", Width = 80, DialogResult = DialogResult.Cancel };
        private Channel _channel;
        private List<DeploymentAttributes> _attributesList;
        private List<string> _deploymentIds;
        private ILayerFactory _layerFactory;
        private ChannelService _channelService;

        public ChannelBroadcastDialog()
        {
            Text = "Broadcasting";
            ClientSize = new Size(400, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Padding = new Padding(10);
            CancelButton = _closeButton;

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 32 };
            buttons.Controls.Add(_closeButton);
            Controls.Add(_statusLabel);
            Controls.Add(buttons);
        }

        /// <summary>
        /// The attributes and deployment ids are parallel lists: the attributes at an index go to
        /// the deployment id at the same index.
        /// </summary>
        public void SetData(Channel channel, IDataProviderService dataProvider, List<DeploymentAttributes> attributesList, List<string> deploymentIds, ILayerFactory layerFactory)
        {
            _channel = channel;
            _attributesList = attributesList;
            _deploymentIds = deploymentIds;
            _layerFactory = layerFactory;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            _statusLabel.Text = $"Sending broadcast status to \"{_channel.Name}\"...";
            _channelService = new ChannelService(SftpConnectionProperties.FindRemoteConnectionProperties(_channel), _layerFactory);
            _channelService.OperationEnded += ChannelService_OperationEnded;
            _channelService.FatalError += ChannelService_FatalError;
            _channelService.SetStatus(_attributesList, _deploymentIds);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (_channelService != null)
            {
                _channelService.OperationEnded -= ChannelService_OperationEnded;
                _channelService.FatalError -= ChannelService_FatalError;
                _channelService.Dispose();
                _channelService = null;
            }
            base.OnFormClosed(e);
        }

        private void ChannelService_OperationEnded(object sender, EventArgs e)
        {
            var success = ((ChannelService)sender).WasSuccessful;
            ShowResult(success ? "The broadcast status was sent." : "The broadcast status could not be sent.");
        }

        private void ChannelService_FatalError(object sender, FatalErrorEventArgs e)
        {
            ShowResult("The broadcast status could not be sent: " + (e.Message ?? e.Exception?.Message));
        }

        /// <summary>
        /// The service raises its events on its own thread.
        /// </summary>
        private void ShowResult(string message)
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(ShowResult), message);
                return;
            }
            _statusLabel.Text = message;
            _closeButton.Text = "Close";
            _closeButton.DialogResult = DialogResult.OK;
        }
    }
}
