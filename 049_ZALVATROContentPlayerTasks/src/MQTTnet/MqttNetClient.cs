using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ZALVATRO.DeviceManagement;

namespace ZALVATRO.MQTTnet
{
    /// <summary>
    /// The product's MQTT client (MQTT 3.1.1: connect, subscribe, publish at most once, receive)
    /// over a stream its factory opens: TLS or WebSocket. The served MQTTnet package has no build
    /// that loads on net48, so the protocol is spoken here.
    /// </summary>
    public class MqttNetClient : IMqttClient
    {
        private static IWebProxy _proxy;
        private readonly Func<IotClientConfiguration, Task<Stream>> _connect;
        private readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1, 1);
        private Stream _stream;
        private Timer _keepAlive;
        private int _packetId;
        private volatile bool _isConnected;

        public MqttNetClient(Func<IotClientConfiguration, Task<Stream>> connect)
        {
            _connect = connect;
        }

        /// <summary>
        /// The proxy WebSocket connections go through.
        /// </summary>
        public static IWebProxy Proxy => _proxy;

        public static void ConfigureProxy(string address, string username, string password, string domain, string[] bypassList)
        {
            var proxy = new WebProxy(address, true, bypassList);
            if (!string.IsNullOrEmpty(username))
            {
                proxy.Credentials = new NetworkCredential(username, password, domain);
            }
            _proxy = proxy;
        }

        public static void ClearProxy()
        {
            _proxy = null;
        }

        public bool IsConnected => _isConnected;

        public event EventHandler Disconnected;

        public event EventHandler<MqttMessageReceivedEventArgs> MessageReceived;

        public virtual Task<CloudClientMqttConnectionState> PrepareConnect(IotClientConfiguration config, CloudClientMqttConnectionState state)
        {
            return Task.FromResult(state ?? new CloudClientMqttConnectionState());
        }

        public async Task Connect(IotClientConfiguration config)
        {
            _stream = await _connect(config).ConfigureAwait(false);
            var keepAlive = (ushort)Math.Min(ushort.MaxValue, Math.Max(0, DeviceManagement.Settings.IotKeepAlive.TotalSeconds));
            var body = new MemoryStream();
            WriteString(body, "MQTT");
            body.WriteByte(4);    // protocol level 3.1.1
            body.WriteByte(0x02); // clean session
            body.WriteByte((byte)(keepAlive >> 8));
            body.WriteByte((byte)keepAlive);
            WriteString(body, config.DeviceId);
            await SendAsync(0x10, body.ToArray()).ConfigureAwait(false);
            var (type, payload) = await ReadPacketAsync().ConfigureAwait(false);
            if (type != 0x20 || payload.Length < 2 || payload[1] != 0)
            {
                _stream.Dispose();
                throw new IOException("MQTT connection refused (" + (payload.Length > 1 ? payload[1] : -1) + ").");
            }
            _isConnected = true;
            if (keepAlive > 0)
            {
                _keepAlive = new Timer(_ => SendAsync(0xC0, new byte[0]).ContinueWith(t => { }), null, keepAlive * 500, keepAlive * 500);
            }
            var _unused = Task.Run(ReadLoop);
        }

        public Task Subscribe(string topic)
        {
            var body = new MemoryStream();
            int id = NextPacketId();
            body.WriteByte((byte)(id >> 8));
            body.WriteByte((byte)id);
            WriteString(body, topic);
            body.WriteByte(0); // at most once
            return SendAsync(0x82, body.ToArray());
        }

        public Task Publish(string topic, byte[] payload)
        {
            var body = new MemoryStream();
            WriteString(body, topic);
            body.Write(payload, 0, payload.Length);
            return SendAsync(0x30, body.ToArray());
        }

        public void Disconnect()
        {
            if (!_isConnected)
            {
                return;
            }
            try
            {
                SendAsync(0xE0, new byte[0]).Wait(TimeSpan.FromSeconds(5));
            }
            catch (Exception e)
            {
                Logging.Logger.Warn("MQTT: error sending disconnect.", e);
            }
            Close();
        }

        private void Close()
        {
            _keepAlive?.Dispose();
            _keepAlive = null;
            _stream?.Dispose();
        }

        private async Task ReadLoop()
        {
            try
            {
                while (true)
                {
                    var (type, payload) = await ReadPacketAsync().ConfigureAwait(false);
                    if ((type & 0xF0) == 0x30)
                    {
                        int topicLength = (payload[0] << 8) | payload[1];
                        string topic = Encoding.UTF8.GetString(payload, 2, topicLength);
                        int start = 2 + topicLength + (((type >> 1) & 3) > 0 ? 2 : 0);
                        var message = new byte[payload.Length - start];
                        Array.Copy(payload, start, message, 0, message.Length);
                        MessageReceived?.Invoke(this, new MqttMessageReceivedEventArgs(topic, message));
                    }
                }
            }
            catch (Exception e)
            {
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug("MQTT connection closed: " + e.Message);
                }
            }
            _isConnected = false;
            Close();
            Disconnected?.Invoke(this, EventArgs.Empty);
        }

        private int NextPacketId()
        {
            return (Interlocked.Increment(ref _packetId) % 65535) + 1;
        }

        private static void WriteString(Stream stream, string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value);
            stream.WriteByte((byte)(bytes.Length >> 8));
            stream.WriteByte((byte)bytes.Length);
            stream.Write(bytes, 0, bytes.Length);
        }

        private async Task SendAsync(byte header, byte[] body)
        {
            var packet = new MemoryStream();
            packet.WriteByte(header);
            int length = body.Length;
            do
            {
                byte digit = (byte)(length % 128);
                length /= 128;
                packet.WriteByte(length > 0 ? (byte)(digit | 0x80) : digit);
            } while (length > 0);
            packet.Write(body, 0, body.Length);
            var bytes = packet.ToArray();
            await _writeLock.WaitAsync().ConfigureAwait(false);
            try
            {
                await _stream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
                await _stream.FlushAsync().ConfigureAwait(false);
            }
            finally
            {
                _writeLock.Release();
            }
        }

        private async Task<(byte, byte[])> ReadPacketAsync()
        {
            byte type = (await ReadExactAsync(1).ConfigureAwait(false))[0];
            int length = 0, multiplier = 1;
            byte digit;
            do
            {
                digit = (await ReadExactAsync(1).ConfigureAwait(false))[0];
                length += (digit & 0x7F) * multiplier;
                multiplier *= 128;
            } while ((digit & 0x80) != 0);
            return (type, await ReadExactAsync(length).ConfigureAwait(false));
        }

        private async Task<byte[]> ReadExactAsync(int count)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = await _stream.ReadAsync(buffer, read, count - read).ConfigureAwait(false);
                if (n == 0)
                {
                    throw new EndOfStreamException();
                }
                read += n;
            }
            return buffer;
        }
    }
}
