// Stand-in for the cloud's MQTT broker, a service that is not here: a small MQTT 3.1.1 broker on a free port of
// 127.0.0.1 over plain TCP (CONNECT, SUBSCRIBE/UNSUBSCRIBE with + and # wildcards, PUBLISH at QoS 0 and 1,
// PINGREQ, DISCONNECT), written from what the device's MQTT client sends. What clients publish is kept in memory;
// PublishMqtt sends a message as the cloud would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CloudApi
{
    public partial class CloudApiServer
    {
        private readonly List<MqttSession> _mqttSessions = new List<MqttSession>();
        private readonly List<(string Topic, string Payload)> _mqttPublished = new List<(string, string)>();
        private readonly object _mqttLock = new object();
        private TcpListener? _mqttListener;

        /// <summary>
        /// The broker's port on 127.0.0.1, set by StartMqtt.
        /// </summary>
        public int MqttPort { get; private set; }

        /// <summary>
        /// Starts the broker beside the HTTP server; StopMqtt (not Stop) ends it and its connections.
        /// </summary>
        public void StartMqtt()
        {
            _mqttListener = new TcpListener(IPAddress.Loopback, 0);
            _mqttListener.Start();
            MqttPort = ((IPEndPoint)_mqttListener.LocalEndpoint).Port;
            new Thread(AcceptMqtt) { IsBackground = true, Name = "CloudApiServer.Mqtt" }.Start();
        }

        public void StopMqtt()
        {
            _mqttListener?.Stop();
            lock (_mqttLock)
            {
                foreach (var session in _mqttSessions)
                {
                    session.Client.Close();
                }
                _mqttSessions.Clear();
            }
        }

        /// <summary>
        /// Publishes a message as the cloud would, at QoS 0; returns how many subscribers it went to.
        /// </summary>
        public int PublishMqtt(string topic, string payload) => RouteMqtt(topic, Encoding.UTF8.GetBytes(payload), 0);

        /// <summary>
        /// Whether a client has subscribed to a filter the topic matches.
        /// </summary>
        public bool MqttSubscribed(string topic)
        {
            lock (_mqttLock)
            {
                return _mqttSessions.Any(s => s.Filters.Keys.Any(f => TopicMatches(f, topic)));
            }
        }

        /// <summary>
        /// The payloads clients published on the topic, oldest first.
        /// </summary>
        public string[] MqttPublished(string topic)
        {
            lock (_mqttLock)
            {
                return _mqttPublished.Where(p => p.Topic == topic).Select(p => p.Payload).ToArray();
            }
        }

        private void AcceptMqtt()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _mqttListener!.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                var session = new MqttSession(client);
                lock (_mqttLock)
                {
                    _mqttSessions.Add(session);
                }
                new Thread(() => ServeMqtt(session)) { IsBackground = true, Name = "CloudApiServer.MqttSession" }.Start();
            }
        }

        private void ServeMqtt(MqttSession session)
        {
            try
            {
                var stream = session.Client.GetStream();
                while (true)
                {
                    int type = stream.ReadByte();
                    if (type < 0)
                    {
                        break;
                    }
                    var reader = new MqttReader(ReadExact(stream, ReadLength(stream)));
                    if (type == 0x10 && !session.Connected)
                    {
                        reader.String(); // "MQTT"
                        bool accepted = reader.Byte() == 4;
                        session.Send(0x20, new byte[] { 0, (byte)(accepted ? 0 : 1) });
                        if (!accepted)
                        {
                            break;
                        }
                        session.Connected = true;
                    }
                    else if (!session.Connected || type == 0xE0)
                    {
                        break; // a packet before CONNECT, or DISCONNECT
                    }
                    else if (type == 0x82)
                    {
                        var id = reader.Bytes(2);
                        var granted = new List<byte>(id);
                        while (!reader.AtEnd)
                        {
                            string filter = reader.String();
                            byte qos = Math.Min(reader.Byte(), (byte)1);
                            lock (_mqttLock)
                            {
                                session.Filters[filter] = qos;
                            }
                            granted.Add(qos);
                        }
                        session.Send(0x90, granted.ToArray());
                    }
                    else if (type == 0xA2)
                    {
                        var id = reader.Bytes(2);
                        while (!reader.AtEnd)
                        {
                            string filter = reader.String();
                            lock (_mqttLock)
                            {
                                session.Filters.Remove(filter);
                            }
                        }
                        session.Send(0xB0, id);
                    }
                    else if ((type & 0xF0) == 0x30)
                    {
                        int qos = (type >> 1) & 3;
                        string topic = reader.String();
                        var id = qos > 0 ? reader.Bytes(2) : null;
                        var payload = reader.Rest();
                        lock (_mqttLock)
                        {
                            _mqttPublished.Add((topic, Encoding.UTF8.GetString(payload)));
                        }
                        if (id != null)
                        {
                            session.Send(0x40, id);
                        }
                        RouteMqtt(topic, payload, qos);
                    }
                    else if (type == 0xC0)
                    {
                        session.Send(0xD0, new byte[0]);
                    }
                    // PUBACKs from subscribers need no answer
                }
            }
            catch (Exception)
            {
                // the client went away, or the broker stopped
            }
            lock (_mqttLock)
            {
                _mqttSessions.Remove(session);
            }
            session.Client.Close();
        }

        /// <summary>
        /// Sends the message to every session with a matching filter, at the lower of its QoS and the filter's.
        /// </summary>
        private int RouteMqtt(string topic, byte[] payload, int qos)
        {
            List<(MqttSession Session, int Qos)> targets;
            lock (_mqttLock)
            {
                targets = _mqttSessions
                    .Select(s => (s, s.Filters.Where(f => TopicMatches(f.Key, topic)).Select(f => (int)f.Value).DefaultIfEmpty(-1).Max()))
                    .Where(t => t.Item2 >= 0)
                    .ToList();
            }
            foreach (var (session, filterQos) in targets)
            {
                session.Publish(topic, payload, Math.Min(qos, filterQos));
            }
            return targets.Count;
        }

        private static bool TopicMatches(string filter, string topic)
        {
            if (topic.StartsWith("$") && (filter.StartsWith("+") || filter.StartsWith("#")))
            {
                return false;
            }
            var filterLevels = filter.Split('/');
            var topicLevels = topic.Split('/');
            for (int i = 0; i < filterLevels.Length; i++)
            {
                if (filterLevels[i] == "#")
                {
                    return true;
                }
                if (i >= topicLevels.Length || (filterLevels[i] != "+" && filterLevels[i] != topicLevels[i]))
                {
                    return false;
                }
            }
            return filterLevels.Length == topicLevels.Length;
        }

        private static int ReadLength(Stream stream)
        {
            int length = 0, multiplier = 1, digit;
            do
            {
                digit = stream.ReadByte();
                if (digit < 0)
                {
                    throw new EndOfStreamException();
                }
                length += (digit & 0x7F) * multiplier;
                multiplier *= 128;
            } while ((digit & 0x80) != 0);
            return length;
        }

        private static byte[] ReadExact(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                n = stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    throw new EndOfStreamException();
                }
            }
            return buffer;
        }

        /// <summary>
        /// One client connection and the topic filters it subscribed to (filter to granted QoS).
        /// </summary>
        private class MqttSession
        {
            private readonly object _writeLock = new object();
            private int _packetId;

            public MqttSession(TcpClient client) => Client = client;

            public TcpClient Client { get; }

            public bool Connected { get; set; }

            public Dictionary<string, byte> Filters { get; } = new Dictionary<string, byte>();

            public void Publish(string topic, byte[] payload, int qos)
            {
                var body = new MemoryStream();
                WriteString(body, topic);
                if (qos > 0)
                {
                    int id = (Interlocked.Increment(ref _packetId) % 65535) + 1;
                    body.WriteByte((byte)(id >> 8));
                    body.WriteByte((byte)id);
                }
                body.Write(payload, 0, payload.Length);
                try
                {
                    Send((byte)(0x30 | (qos << 1)), body.ToArray());
                }
                catch (Exception)
                {
                    // the subscriber went away; its reader ends the session
                }
            }

            public void Send(byte header, byte[] body)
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
                lock (_writeLock)
                {
                    packet.WriteTo(Client.GetStream());
                }
            }

            private static void WriteString(Stream stream, string value)
            {
                var bytes = Encoding.UTF8.GetBytes(value);
                stream.WriteByte((byte)(bytes.Length >> 8));
                stream.WriteByte((byte)bytes.Length);
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Reads the fields of one packet's body.
        /// </summary>
        private class MqttReader
        {
            private readonly byte[] _body;
            private int _position;

            public MqttReader(byte[] body) => _body = body;

            public bool AtEnd => _position >= _body.Length;

            public byte Byte() => _body[_position++];

            public byte[] Bytes(int count)
            {
                var bytes = new byte[count];
                Array.Copy(_body, _position, bytes, 0, count);
                _position += count;
                return bytes;
            }

            public string String()
            {
                int length = (Byte() << 8) | Byte();
                return Encoding.UTF8.GetString(Bytes(length));
            }

            public byte[] Rest() => Bytes(_body.Length - _position);
        }
    }
}
