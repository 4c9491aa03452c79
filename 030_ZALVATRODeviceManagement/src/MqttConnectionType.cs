namespace ZALVATRO.DeviceManagement;

/// <summary>
/// How the device reaches the MQTT broker. The name is sent to the cloud on activation.
/// </summary>
public enum MqttConnectionType
{
    /// <summary>MQTT over TLS with ALPN, authenticated by the device's client certificate.</summary>
    TlsAlpn,

    /// <summary>MQTT over WebSocket, authenticated by credentials obtained with the client certificate.</summary>
    WebSocket
}
