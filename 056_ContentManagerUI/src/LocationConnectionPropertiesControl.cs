using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI
{
    /// <summary>
    /// The Connection Properties page of a location: its deployment connection and its services connection,
    /// each edited in a connection editor. A connection left incomplete is stored as none, so the level
    /// takes its parent's.
    /// </summary>
    public class LocationConnectionPropertiesControl : EntityPropertiesControl
    {
        readonly RemoteConnectionPropertiesControl _deploymentConnection = new RemoteConnectionPropertiesControl { Dock = DockStyle.Fill };
        readonly RemoteConnectionPropertiesControl _servicesConnection = new RemoteConnectionPropertiesControl { Dock = DockStyle.Fill };

        public LocationConnectionPropertiesControl()
        {
            Height = 6;
            // Docked top in reverse order: the last added sits highest.
            AddGroup("Services connection", _servicesConnection);
            AddGroup("Deployment connection", _deploymentConnection);
            Width = 400;
        }

        void AddGroup(string text, RemoteConnectionPropertiesControl editor)
        {
            var group = new GroupBox { Text = text, Dock = DockStyle.Top, Height = editor.Height + 24 };
            group.Controls.Add(editor);
            Controls.Add(group);
            Height += group.Height;
        }

        public override string Caption => "Connection Properties";

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            var (deployment, services) = ConnectionsOf(value);
            _deploymentConnection.ViewModel.ConnectionProperties = deployment;
            _servicesConnection.ViewModel.ConnectionProperties = services;
            RaiseStateChanged();
        }

        public override void Write(object value)
        {
            base.Write(value);
            SetConnections(value, _deploymentConnection.ViewModel.ConnectionProperties, _servicesConnection.ViewModel.ConnectionProperties);
        }

        /// <summary>The level's own deployment and services connections.</summary>
        protected virtual (SftpConnectionProperties deployment, SftpConnectionProperties services) ConnectionsOf(object value)
        {
            var location = (Location)value;
            return (location.SftpConnectionProperties, location.ZalvatroServicesConnectionProperties);
        }

        protected virtual void SetConnections(object value, SftpConnectionProperties deployment, SftpConnectionProperties services)
        {
            var location = (Location)value;
            location.SftpConnectionProperties = deployment;
            location.ZalvatroServicesConnectionProperties = services;
        }
    }
}
