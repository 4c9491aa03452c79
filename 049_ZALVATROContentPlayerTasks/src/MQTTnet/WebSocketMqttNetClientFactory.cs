using System;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using ZALVATRO.DeviceManagement;
using ZALVATRO.UtilWebApiClient;

namespace ZALVATRO.MQTTnet.WebSocket
{
    /// <summary>
    /// Creates MQTT clients that connect over a WebSocket ("mqtt" subprotocol) to
    /// wss://endpoint:port/mqtt, through the proxy MqttNetClient.ConfigureProxy set.
    /// </summary>
    public class WebSocketMqttNetClientFactory
    {
        public IMqttClient Create(IHttpClientFactory httpClientFactory)
        {
            return new MqttNetClient(ConnectAsync);
        }

        private static async Task<Stream> ConnectAsync(IotClientConfiguration config)
        {
            var socket = new ClientWebSocket();
            socket.Options.AddSubProtocol("mqtt");
            if (MqttNetClient.Proxy != null)
            {
                socket.Options.Proxy = MqttNetClient.Proxy;
            }
            var uri = new Uri("wss://" + config.EndpointAddress + ":" + config.BrokerPort + "/mqtt");
            await socket.ConnectAsync(uri, CancellationToken.None).ConfigureAwait(false);
            return new WebSocketStream(socket);
        }

        /// <summary>
        /// MQTT packets as binary WebSocket messages.
        /// </summary>
        private class WebSocketStream : Stream
        {
            private readonly ClientWebSocket _socket;

            public WebSocketStream(ClientWebSocket socket)
            {
                _socket = socket;
            }

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

            public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                var result = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer, offset, count), cancellationToken).ConfigureAwait(false);
                return result.MessageType == WebSocketMessageType.Close ? 0 : result.Count;
            }

            public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                return _socket.SendAsync(new ArraySegment<byte>(buffer, offset, count), WebSocketMessageType.Binary, true, cancellationToken);
            }

            public override int Read(byte[] buffer, int offset, int count) => ReadAsync(buffer, offset, count, CancellationToken.None).Result;
            public override void Write(byte[] buffer, int offset, int count) => WriteAsync(buffer, offset, count, CancellationToken.None).Wait();
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    _socket.Dispose();
                }
                base.Dispose(disposing);
            }
        }
    }
}
