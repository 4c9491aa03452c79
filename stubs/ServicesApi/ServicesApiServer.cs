// Stand-in for the on-premises services (a server that is not here) that the player's service posts its status,
// and file info to through 010's PlayerWebApiClient: a small in-memory HTTP server on 127.0.0.1 that keeps what it
// is sent and answers from it. Routes: players (register), players/{id}/status, players/{id}/fileinfo; the file
// transfer the log client uses is in ServicesApiServer.FileTransfer.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Xml;

namespace ServicesApi
{
    /// <summary>
    /// Start() listens on a free port of 127.0.0.1; BaseUrl is "http://127.0.0.1:PORT/api/". Everything sent is
    /// kept for the server's lifetime.
    /// </summary>
    public partial class ServicesApiServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly object _lock = new object();
        private readonly Dictionary<string, JsonObject> _players = new Dictionary<string, JsonObject>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, XmlDocument> _statuses = new Dictionary<string, XmlDocument>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, List<JsonNode>> _fileInfos = new Dictionary<string, List<JsonNode>>(StringComparer.OrdinalIgnoreCase);

        public string BaseUrl { get; private set; } = string.Empty;

        public void Start()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = $"http://127.0.0.1:{port}/api/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "ServicesApiServer" }.Start();
        }

        public void Dispose()
        {
            if (_listener.IsListening)
            {
                _listener.Stop();
            }
            _listener.Close();
        }

        /// <summary>The players registered, by name.</summary>
        public IReadOnlyList<string> PlayerNames
        {
            get { lock (_lock) return _players.Keys.ToList(); }
        }

        /// <summary>The last status posted for a player's profile ("" is the default profile), or null.</summary>
        public XmlDocument StatusFor(string playerName, string profileName = "")
        {
            lock (_lock)
            {
                if (!_players.TryGetValue(playerName, out var player))
                {
                    return null;
                }
                _statuses.TryGetValue(player["PublicId"]!.GetValue<string>() + "|" + profileName, out var doc);
                return doc;
            }
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                string path = context.Request.Url.AbsolutePath.Substring("/api/".Length).Trim('/');
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                var query = context.Request.QueryString;
                string[] parts = path.Split('/');
                string method = context.Request.HttpMethod;
                (int status, string type, string text) answer;
                lock (_lock)
                {
                    answer = Route(method, parts, query, body);
                }
                response.StatusCode = answer.status;
                if (answer.text != null)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(answer.text);
                    response.ContentType = answer.type;
                    response.ContentLength64 = bytes.Length;
                    response.OutputStream.Write(bytes, 0, bytes.Length);
                }
            }
            catch (Exception e)
            {
                response.StatusCode = 500;
                byte[] bytes = Encoding.UTF8.GetBytes(e.Message);
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            finally
            {
                response.Close();
            }
        }

        private (int, string, string) Route(string method, string[] parts, System.Collections.Specialized.NameValueCollection query, string body)
        {
            const string Json = "application/json";
            if (method == "POST" && parts.Length == 1 && parts[0] == "players")
            {
                // registration: a new player gets a public id; a known name keeps its own
                var player = JsonNode.Parse(body)!.AsObject();
                string name = query["name"];
                string id = _players.TryGetValue(name, out var known) ? known["PublicId"]!.GetValue<string>() : Guid.NewGuid().ToString();
                player.Remove("publicId");
                player["PublicId"] = id;
                _players[name] = player;
                return (200, Json, player.ToJsonString());
            }
            if (method == "POST" && parts.Length == 3 && parts[0] == "players")
            {
                string id = parts[1];
                if (!_players.Values.Any(p => p["PublicId"]!.GetValue<string>() == id))
                {
                    return (404, Json, "\"player not registered\"");
                }
                if (parts[2] == "status")
                {
                    var doc = new XmlDocument();
                    doc.LoadXml(body);
                    _statuses[id + "|" + (query["profile"] ?? string.Empty)] = doc;
                    return (200, Json, null);
                }
                if (parts[2] == "fileinfo")
                {
                    if (!_fileInfos.TryGetValue(id, out var list))
                    {
                        _fileInfos[id] = list = new List<JsonNode>();
                    }
                    list.Add(JsonNode.Parse(body));
                    return (200, Json, null);
                }
            }
            if (parts.Length == 2 && parts[0] == "filetransfer")
            {
                return FileTransfer(method, parts[1], query, body);
            }
            return (404, Json, "\"no such route\"");
        }
    }
}
