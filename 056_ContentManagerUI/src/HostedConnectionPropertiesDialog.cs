using System.Drawing;
using System.Windows.Forms;

using ContentManager.Services;
using ContentManager.UI.Controls;

using ZALVATRO.CmCpWebShared;
using ZALVATRO.UtilWebApiClient;

namespace ContentManager.UI
{
    /// <summary>
    /// Asks for a hosted connection: the service address and the client (remote connection) name
    /// on it. A hosted ConnectionInfo given in is shown for editing; OK hands back a new hosted
    /// ConnectionInfo, and only when the address is an absolute http(s) URL and a client is named.
    /// </summary>
    public class HostedConnectionPropertiesDialog : Form
    {
        private readonly TextBox _urlTextBox = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox _clientTextBox = new TextBox { Dock = DockStyle.Fill };
        private ConnectionInfo _connectionInfo;

        public HostedConnectionPropertiesDialog(IHttpClientFactory clientFactory)
        {
            ClientFactory = clientFactory;
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 2, Padding = new Padding(8) };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            table.Controls.Add(new Label { Text = "Server URL:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
            table.Controls.Add(_urlTextBox, 1, 0);
            table.Controls.Add(new Label { Text = "Client:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
            table.Controls.Add(_clientTextBox, 1, 1);

            Controls.Add(table);
            DialogLayout.Initialize(this, "Hosted Connection", new Size(460, 120), okClosesDialog: false).Click += OkButton_Click;
        }

        public IHttpClientFactory ClientFactory { get; }

        public OidcSession OpenIdConnectSession { get; set; }

        public CurrentUserInfo UserInfo { get; set; }

        public ConnectionInfo ConnectionInfo
        {
            get { return _connectionInfo; }
            set
            {
                _connectionInfo = value;
                if (value != null && value.StorageType == StorageType.Hosted)
                {
                    var url = value.Path ?? string.Empty;
                    var query = url.IndexOf('?');
                    _urlTextBox.Text = query >= 0 ? url.Substring(0, query) : url;
                    _clientTextBox.Text = value.RemoteConnectionName ?? string.Empty;
                }
            }
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            var url = _urlTextBox.Text.Trim();
            var client = _clientTextBox.Text.Trim();
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
            {
                MessageBox.Show(this, "Enter the server's address as an http or https URL.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (client.Length == 0)
            {
                MessageBox.Show(this, "Enter the name of the client on the server.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            _connectionInfo = new ConnectionInfo(StorageType.Hosted, url, client);
            DialogResult = DialogResult.OK;
        }
    }
}
