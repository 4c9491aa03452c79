using System.Security.Cryptography.X509Certificates;

namespace ZALVATRO.DeviceManagement;

/// <summary>
/// What an activated device needs to reach the cloud broker: the endpoint, its identity (device and
/// company), its client certificate and, for WebSocket connections, the credentials provider settings.
/// </summary>
public class IotClientConfiguration
{
    public IotClientConfiguration(
        string endpointAddress,
        uint? brokerPort,
        string deviceId,
        string? deviceName,
        string companyId,
        string protectedCertPassword,
        string? attributesFingerprint)
    {
        EndpointAddress = endpointAddress ?? throw new ArgumentNullException(nameof(endpointAddress));
        BrokerPort = brokerPort ?? Settings.DefaultBrokerPort;
        DeviceId = deviceId ?? throw new ArgumentNullException(nameof(deviceId));
        DeviceName = deviceName;
        CompanyId = companyId ?? throw new ArgumentNullException(nameof(companyId));
        ProtectedCertPassword = protectedCertPassword;
        AttributesFingerprint = attributesFingerprint;
    }

    public string EndpointAddress { get; }

    public uint BrokerPort { get; }

    /// <summary>
    /// The thing name the cloud gave the device on activation.
    /// </summary>
    public string DeviceId { get; }

    public string? DeviceName { get; }

    public string CompanyId { get; }

    /// <summary>
    /// The client certificate's password as an <see cref="IDataProtector"/> protected it.
    /// </summary>
    public string ProtectedCertPassword { get; }

    public string? AttributesFingerprint { get; set; }

    public X509Certificate2? ClientCertificate { get; set; }

    public WebSocketConfiguration? WebSocketConfiguration { get; set; }

    /// <summary>
    /// A WebSocket configuration, once set, is what makes the connection WebSocket.
    /// </summary>
    public MqttConnectionType MqttConnectionType
        => WebSocketConfiguration != null ? MqttConnectionType.WebSocket : MqttConnectionType.TlsAlpn;

    /// <summary>
    /// Loads a PFX with its private key, kept so that it can be stored and used for TLS client
    /// authentication.
    /// </summary>
    public static X509Certificate2 CertficateFromBytes(byte[] pfx, string password)
    {
        return new X509Certificate2(pfx, password,
            X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.MachineKeySet);
    }
}

/// <summary>
/// Where a WebSocket-connected device exchanges its client certificate for broker credentials.
/// </summary>
public class WebSocketConfiguration
{
    public WebSocketConfiguration(string? credentialsProviderEndpointAddress, string? roleAlias, string? awsRegion)
    {
        CredentialsProviderEndpointAddress = credentialsProviderEndpointAddress;
        RoleAlias = roleAlias;
        AwsRegion = awsRegion;
    }

    public string? CredentialsProviderEndpointAddress { get; }

    public string? RoleAlias { get; }

    public string? AwsRegion { get; }
}
