/*
 * Creates MQTT clients for the requested transport, WebSockets or TLS, building a new underlying
 * factory on each call. The preferred type is only stored here for callers to read.
 */
using System;
using ZALVATRO.DeviceManagement;
using ZALVATRO.MQTTnet.TLS;
using ZALVATRO.MQTTnet.WebSocket;

namespace ContentPlayerService
{
    internal class MqttClientFactory : IMqttClientFactory
    {
        public MqttClientFactory(MqttConnectionType preferredConnectionType)
        {
            PreferredConnectionType = preferredConnectionType;
        }

        public MqttConnectionType PreferredConnectionType { get; }
        
        public IMqttClient Create(MqttConnectionType mqttConnectionType)
        {
            switch (mqttConnectionType)
            {
                case MqttConnectionType.WebSockets:
                    return new WebSocketMqttNetClientFactory().Create();

                case MqttConnectionType.TLS:
                    return new TlsMqttNetClientFactory().Create();

                default:
                    // Any other enum value is rejected with an ArgumentException naming the
                    // parameter.
                    throw new ArgumentException($"Unexpected MQTT connection type value: {mqttConnectionType}", nameof(mqttConnectionType));
            }
        }
    }
}
