// Stand-in for the cloud REST API, a service that is not here: the core of a small in-memory HTTP server on
// 127.0.0.1 (listener, route table, request and response). The routes live in the CloudApiServer.*.cs files
// beside this one, each adding its own in an Add...Routes method; a content library file can implement
// AddContentLibraryRoutes (and extend CompanyData) without touching this file.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace CloudApi
{
    /// <summary>
    /// Start() listens on a free port of 127.0.0.1 (BaseUrl); Stop() or Dispose() ends it. Everything sent to it
    /// is kept in memory for the server's lifetime and answered from there.
    /// </summary>
    public partial class CloudApiServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<Route> _routes = new List<Route>();
        private readonly Dictionary<Guid, CompanyData> _companies = new Dictionary<Guid, CompanyData>();
        private readonly object _lock = new object();

        public CloudApiServer()
        {
            AddAuthRoutes();
            AddAdminRoutes();
            AddDeviceRoutes();
            AddDeploymentRoutes();
            AddDeviceManagementRoutes();
            AddContentLibraryRoutes();
        }

        partial void AddContentLibraryRoutes();

        /// <summary>
        /// "http://127.0.0.1:PORT/", set by Start.
        /// </summary>
        public string BaseUrl { get; private set; } = string.Empty;

        public void Start()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "CloudApiServer" }.Start();
        }

        public void Stop()
        {
            if (_listener.IsListening)
            {
                _listener.Stop();
            }
            _listener.Close();
        }

        public void Dispose() => Stop();

        /// <summary>
        /// Adds a route; "{name}" segments of the template are read back with request["name"]. Routes that need
        /// sign-in get the caller's session in request.Session, and a "{company}" segment must be its company.
        /// </summary>
        protected void Map(string method, string template, Func<CloudRequest, CloudResponse> handler, bool signedIn = true) =>
            _routes.Add(new Route(method, template, signedIn, handler));

        protected CompanyData Company(Guid companyId)
        {
            if (!_companies.TryGetValue(companyId, out var company))
            {
                company = new CompanyData(companyId);
                _companies[companyId] = company;
            }
            return company;
        }

        /// <summary>
        /// The company named by the route's "{company}" segment (already checked against the session).
        /// </summary>
        protected CompanyData Company(CloudRequest request) => Company(Guid.Parse(request["company"]));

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
                    return; // stopped
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            CloudResponse response;
            try
            {
                var request = new CloudRequest(context.Request);
                lock (_lock)
                {
                    response = Dispatch(request);
                }
            }
            catch (JsonException e)
            {
                response = CloudResponse.Error(400, "BadRequest", "Malformed JSON body: " + e.Message);
            }
            catch (Exception e)
            {
                response = CloudResponse.Error(500, "InternalError", e.Message);
            }

            try
            {
                Write(context, response);
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        private CloudResponse Dispatch(CloudRequest request)
        {
            bool pathFound = false;
            foreach (var route in _routes)
            {
                if (!route.TryMatch(request.Segments, request.Values))
                {
                    continue;
                }
                pathFound = true;
                if (!string.Equals(route.Method, request.Method, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (route.SignedIn)
                {
                    var refusal = Authorise(request);
                    if (refusal != null)
                    {
                        return refusal;
                    }
                }
                return route.Handler(request);
            }
            return pathFound
                ? CloudResponse.Error(405, "MethodNotAllowed", $"{request.Method} is not allowed on {request.Path}.")
                : CloudResponse.Error(404, "NotFound", $"No resource at {request.Path}.");
        }

        private static void Write(HttpListenerContext context, CloudResponse response)
        {
            var output = context.Response;
            output.StatusCode = response.Status;
            byte[] body = response.Body;
            if (body.Length > 0)
            {
                output.ContentType = response.ContentType;
                if ((context.Request.Headers["Accept-Encoding"] ?? string.Empty).Contains("gzip"))
                {
                    using (var buffer = new MemoryStream())
                    {
                        using (var gzip = new GZipStream(buffer, CompressionMode.Compress))
                        {
                            gzip.Write(body, 0, body.Length);
                        }
                        body = buffer.ToArray();
                    }
                    output.AddHeader("Content-Encoding", "gzip");
                }
            }
            output.ContentLength64 = body.Length;
            output.OutputStream.Write(body, 0, body.Length);
            output.Close();
        }

        /// <summary>
        /// All that the server holds for one company; route files add their own members.
        /// </summary>
        protected partial class CompanyData
        {
            public CompanyData(Guid id)
            {
                Id = id;
            }

            public Guid Id { get; }
        }

        private sealed class Route
        {
            private readonly string[] _segments;

            public Route(string method, string template, bool signedIn, Func<CloudRequest, CloudResponse> handler)
            {
                Method = method;
                _segments = template.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                SignedIn = signedIn;
                Handler = handler;
            }

            public string Method { get; }
            public bool SignedIn { get; }
            public Func<CloudRequest, CloudResponse> Handler { get; }

            public bool TryMatch(string[] path, Dictionary<string, string> values)
            {
                values.Clear();
                if (path.Length != _segments.Length)
                {
                    return false;
                }
                for (int i = 0; i < path.Length; i++)
                {
                    string segment = _segments[i];
                    if (segment.StartsWith("{"))
                    {
                        values[segment.Trim('{', '}')] = path[i];
                    }
                    else if (!string.Equals(segment, path[i], StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                }
                return true;
            }
        }
    }

    public sealed class CloudRequest
    {
        internal CloudRequest(HttpListenerRequest request)
        {
            Method = request.HttpMethod;
            Path = request.Url.AbsolutePath;
            Segments = Array.ConvertAll(Path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries), Uri.UnescapeDataString);
            Query = request.QueryString;
            Headers = request.Headers;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                Body = buffer.ToArray();
            }
        }

        public string Method { get; }
        public string Path { get; }
        public string[] Segments { get; }
        public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();
        public NameValueCollection Query { get; }
        public NameValueCollection Headers { get; }
        public byte[] Body { get; }

        /// <summary>
        /// The signed-in caller, on routes that need sign-in.
        /// </summary>
        public CloudApiServer.Session? Session { get; internal set; }

        public string this[string routeValue] => Values[routeValue];

        /// <summary>
        /// The body as a JSON object; an empty body gives an empty object, a malformed one a JsonException (400).
        /// </summary>
        public JsonObject Json() =>
            Body.Length == 0 ? new JsonObject() : JsonNode.Parse(Encoding.UTF8.GetString(Body)) as JsonObject
                ?? throw new JsonException("A JSON object was expected.");
    }

    public sealed class CloudResponse
    {
        private CloudResponse(int status, byte[] body, string contentType)
        {
            Status = status;
            Body = body;
            ContentType = contentType;
        }

        public int Status { get; }
        public byte[] Body { get; }
        public string ContentType { get; }

        public static CloudResponse Json(JsonNode node, int status = 200) =>
            new CloudResponse(status, Encoding.UTF8.GetBytes(node.ToJsonString()), "application/json; charset=utf-8");

        /// <summary>
        /// The service's error body: {"errorType": ..., "message": ...}.
        /// </summary>
        public static CloudResponse Error(int status, string errorType, string message) =>
            Json(new JsonObject { ["errorType"] = errorType, ["message"] = message }, status);

        public static CloudResponse Empty(int status = 204) => new CloudResponse(status, new byte[0], string.Empty);

        public static CloudResponse Bytes(byte[] data, string contentType) => new CloudResponse(200, data, contentType);
    }
}
