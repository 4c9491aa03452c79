/*
 * Turns a requested MQTT transport into a new client. The constructor stores a preferred
 * connection type and an HTTP client factory. Create chooses the transport only from its own
 * argument: WebSocket clients are built with the stored HTTP client factory, and TLS-ALPN clients
 * are built without it. Any other value throws.
 */
using ZALVATRO.DeviceManagement;
using ZALVATRO.MQTTnet.TLS;
using ZALVATRO.MQTTnet.WebSocket;
using ZALVATRO.UtilWebApiClient;
using System;

namespace ZALVATRO.ContentPlayerTasks
{
    //--------------------------------------------------------------------------------------------------------------------
    //--------------------------------------------------------------------------------------------------------------------

    /// <summary>
    /// Implementation of <see cref="IMqttClientFactory"/> interface
    /// </summary>
    class MqttClientFactory : IMqttClientFactory
    {
        //--------------------------------------------------------------------------------------------------------

        private readonly IHttpClientFactory _httpClientFactory;

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Creates a new instance of <see cref="MqttClientFactory"/> and stores the preferred connection type
        /// </summary>
        public MqttClientFactory(MqttConnectionType preferredConnectionType, IHttpClientFactory httpClientFactory)
        {
            // Create never reads this value, so callers that want the preference must pass
            // PreferredConnectionType to Create themselves.
            PreferredConnectionType = preferredConnectionType;
            // This is stored without a null check. Only the WebSocket branch of Create uses it;
            // the TLS branch never touches it.
            _httpClientFactory = httpClientFactory;
        }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Gets the preferred mqtt-connection type, e.g. web-socket or TLS connection
        /// </summary>
        public MqttConnectionType PreferredConnectionType { get; }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Creates a new <see cref="IMqttClient"/> by using the given connection type
        /// </summary>
        /// <returns>A new <see cref="IMqttClient"/> instance</returns>
        public IMqttClient Create(MqttConnectionType mqttConnectionType)
        {
            // Each call builds a new transport-specific factory and client, so nothing is cached
            // or shared between calls.
            switch (mqttConnectionType)
            {
                case MqttConnectionType.WebSocket:
                    {
                        var clientFactory = new WebSocketMqttNetClientFactory();
                        // The WebSocket path is the only one that depends on the HTTP client
                        // factory given to the constructor.
                        return clientFactory.Create(_httpClientFactory);
                    }
                case MqttConnectionType.TlsAlpn:
                    {
                        var clientFactory = new TlsMqttNetClientFactory();
                        return clientFactory.Create();
                    }
                default:
                    {
                        // Any other value fails here with an ArgumentException naming the
                        // parameter. This includes a future enum member or an integer cast to
                        // MqttConnectionType.
                        throw new ArgumentException($"Unexpected MQTT connection type value: {mqttConnectionType}", nameof(mqttConnectionType));
                    }
            }
        }

        //--------------------------------------------------------------------------------------------------------
    }

    //--------------------------------------------------------------------------------------------------------------------
    //--------------------------------------------------------------------------------------------------------------------
}
