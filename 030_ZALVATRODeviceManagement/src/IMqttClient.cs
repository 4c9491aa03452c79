namespace ZALVATRO.DeviceManagement;

/// <summary>
/// An MQTT connection to the cloud broker, as <see cref="CloudClient"/> drives it: prepare, connect,
/// subscribe, publish, disconnect.
/// </summary>
public interface IMqttClient
{
    bool IsConnected { get; }

    event EventHandler Disconnected;

    event EventHandler<MqttMessageReceivedEventArgs> MessageReceived;

    /// <summary>
    /// Obtains what the connection needs (credentials for a WebSocket connection) and returns the
    /// state to hand to the next attempt.
    /// </summary>
    Task<CloudClientMqttConnectionState> PrepareConnect(IotClientConfiguration config, CloudClientMqttConnectionState state);

    Task Connect(IotClientConfiguration config);

    Task Subscribe(string topic);

    Task Publish(string topic, byte[] payload);

    void Disconnect();
}

public interface IMqttClientFactory
{
    MqttConnectionType PreferredConnectionType { get; }

    IMqttClient Create(MqttConnectionType mqttConnectionType);
}

public class MqttMessageReceivedEventArgs : EventArgs
{
    public MqttMessageReceivedEventArgs(string topic, byte[] message)
    {
        Topic = topic;
        Message = message;
    }

    public string Topic { get; }

    public byte[] Message { get; }
}
