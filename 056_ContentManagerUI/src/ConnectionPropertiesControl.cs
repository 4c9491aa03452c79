using System;
using System.Windows.Forms;
using ContentManager.Services;
using ContentManager.UI.Opening;
using ZALVATRO.CmCpWebShared;
using ZALVATRO.UtilWebApiClient;

namespace ContentManager.UI
{
    /// <summary>
    /// The repository connection page of the properties and new-install forms: the connection picker (the known
    /// connections, each checked for its database), whose selection is the connection used; opening a connection in
    /// the picker is handed on as this control's <see cref="OpenConnection"/>.
    /// </summary>
    public class ConnectionPropertiesControl : EntityPropertiesControl
    {
        readonly ConnectionPickerControl _picker = new ConnectionPickerControl { Dock = DockStyle.Fill };
        ConnectionInfo _readConnection;

        public ConnectionPropertiesControl(IHttpClientFactory clientFactory)
        {
            _picker.ClientFactory = clientFactory;
            _picker.SelectionChanged += (s, e) => RaiseStateChanged();
            _picker.OpenConnection += (s, e) => OpenConnection?.Invoke(this, e);
            Controls.Add(_picker);
            Height = 320;
        }

        public override string Caption => "Connection";

        /// <summary>Raised when the user opens a connection in the picker.</summary>
        public event EventHandler<ConnectionPickerEventArgs> OpenConnection;

        public ImageList TreeImages
        {
            get => _picker.ImageList;
            set => _picker.ImageList = value;
        }

        public IDataProviderService ProviderService
        {
            get => _picker.Provider;
            set => _picker.Provider = value;
        }

        public CurrentUserInfo UserInfo
        {
            get => _picker.UserInfo;
            set => _picker.UserInfo = value;
        }

        public OidcSession OpenIdConnectSession
        {
            get => _picker.OpenIdConnectSession;
            set => _picker.OpenIdConnectSession = value;
        }

        /// <summary>The selected connection (the one read, until the user picks another).</summary>
        public ConnectionInfo ConnectionInfo => _picker.SelectedConnectionInfo ?? _readConnection;

        /// <summary>The database the picker found behind the connection (null while unknown).</summary>
        public DatabaseInfo DatabaseInformation => _picker.DatabaseInfoForConnection(ConnectionInfo);

        public override bool IsValid => ConnectionInfo != null;

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            _readConnection = value as ConnectionInfo;
            if (_readConnection != null)
            {
                _picker.SelectedConnectionInfo = _readConnection;
            }
        }
    }
}
