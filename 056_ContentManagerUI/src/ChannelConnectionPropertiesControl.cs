using ContentManager.DataModel;

namespace ContentManager.UI
{
    /// <summary>
    /// The Connection Properties page of a channel: the location's page (deployment and services
    /// connections), read from and written to the channel's own.
    /// </summary>
    public class ChannelConnectionPropertiesControl : LocationConnectionPropertiesControl
    {
        protected override (SftpConnectionProperties deployment, SftpConnectionProperties services) ConnectionsOf(object value)
        {
            var channel = (Channel)value;
            return (channel.SftpConnectionProperties, channel.ZalvatroServicesConnectionProperties);
        }

        protected override void SetConnections(object value, SftpConnectionProperties deployment, SftpConnectionProperties services)
        {
            var channel = (Channel)value;
            channel.SftpConnectionProperties = deployment;
            channel.ZalvatroServicesConnectionProperties = services;
        }
    }
}
