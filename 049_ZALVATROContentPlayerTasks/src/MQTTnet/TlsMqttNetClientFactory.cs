using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using ZALVATRO.DeviceManagement;

namespace ZALVATRO.MQTTnet.TLS
{
    /// <summary>
    /// Creates MQTT clients that connect over TLS with the device's client certificate (ALPN
    /// "x-amzn-mqtt-ca" is not offered: net48 has no ALPN). Without a certificate the connection
    /// is plain TCP.
    /// </summary>
    public class TlsMqttNetClientFactory
    {
        public IMqttClient Create()
        {
            return new MqttNetClient(ConnectAsync);
        }

        private static async Task<Stream> ConnectAsync(IotClientConfiguration config)
        {
            var tcp = new TcpClient();
            await tcp.ConnectAsync(config.EndpointAddress, (int)config.BrokerPort).ConfigureAwait(false);
            Stream stream = tcp.GetStream();
            if (config.ClientCertificate != null)
            {
                var ssl = new SslStream(stream, false);
                await ssl.AuthenticateAsClientAsync(config.EndpointAddress,
                    new X509CertificateCollection { config.ClientCertificate },
                    System.Security.Authentication.SslProtocols.Tls12, true).ConfigureAwait(false);
                stream = ssl;
            }
            return stream;
        }
    }
}
