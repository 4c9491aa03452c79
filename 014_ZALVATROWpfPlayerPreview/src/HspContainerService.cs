/*
 * Runs two pipe channels to the HSP player. Inbound, a listener on its own pipe reads JSON
 * requests, picks the handling from the "type" key, raises RequestReceived for error reports and
 * replies with JSON holding Success and Message. Outbound, each Request serializes an object,
 * sends it through a new HspClient on the player's pipe and reads the reply as an HspResponse.
 * Clients are kept in a locked list while in use so that Dispose can cancel any still waiting, and
 * disposing also stops the listener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using ContentManager.Util;

namespace ZALVATRO.WpfPlayerPreview
{
    public class HspContainerService : 
        IDisposable
    {
        private readonly HspContainerListener _listener;
        private bool _disposed;

        private readonly object _lock = new();
        private readonly List<HspClient> _clients = new();

        public HspContainerService()
        {
            _listener = new HspContainerListener("HspContainerService_ServerPipe");
        }

        /// <summary>
        /// The returned task finishes only when the listener stops, which happens when this service
        /// is disposed.
        /// </summary>
        public async Task Initialize()
        {
            await _listener.Start(Listener_Handler).ConfigureAwait(false);
        }

        private async Task<byte[]> Listener_Handler(Stream request)
        {
            // This runs outside the try block, so malformed JSON throws out of the handler; the
            // listener then logs the error and writes no reply for that request.
            JsonElement requestJson = await JsonSerializer.DeserializeAsync<JsonElement>(request).ConfigureAwait(false);

            bool success;
            string message;

            try
            {
                // Failures from here on are turned into a reply rather than thrown, so the sender
                // always gets a Success and Message pair.
                HspContainerRequestType requestType = RequestType(requestJson);

                // Error is the only type handled here; every other parsed value falls to the
                // default branch and is answered with Success false.
                switch (requestType)
                {
                    case HspContainerRequestType.Error:

                        HspError error = HspError.Create(requestJson);

                        OnRequestReceived(error);

                        success = true;
                        message = "Error reported.";
                        break;

                    default:

                        throw new ArgumentOutOfRangeException($"{nameof(HspContainerService)}: invalid request type value {requestType}.");
                }
            }
            catch (Exception x)
            {
                success = false;
                // The exception text becomes the reply message, for example the text about a
                // missing "type" key.
                message = x.Message;
            }

            // The anonymous type is serialized with default options, so the property names stay
            // Success and Message as written.
            return JsonSerializer.SerializeToUtf8Bytes(new { Success = success, Message = message });
        }

        private static HspContainerRequestType RequestType(JsonElement element)
        {
            if (element.TryGetString("type", out string type))
            {
                // Matching ignores case, so "error" and "ERROR" both select
                // HspContainerRequestType.Error.
                if (Enum.TryParse(type, true, out HspContainerRequestType requestType))
                {
                    return requestType;
                }

                throw new ArgumentException($"{nameof(HspContainerService)}: Request type value \"{type}\" was not understood.");
            }

            throw new ArgumentException($"{nameof(HspContainerService)}: Request JSON did not contain \"type\" key.");
        }

        public event EventHandler<HspContainerRequest> RequestReceived;

        protected virtual void OnRequestReceived(HspContainerRequest request)
        {
            RequestReceived?.Invoke(this, request);
        }

        public async Task<HspResponse> RequestTokenUpdate(string token)
        {
            return await Request(new
            {
                Type = HspRequestType.UpdateToken,
                Content = token
            }).ConfigureAwait(false);
        }

        private async Task<HspResponse> Request(object request)
        {
            HspClient client = CreateClient();

            try
            {
                byte[] requestBytes = JsonSerializer.SerializeToUtf8Bytes(request);

                byte[] responseBytes = await client.Request(requestBytes).ConfigureAwait(false);

                using MemoryStream responseStream = new(responseBytes);

                // Case-insensitive matching lets a reply with "success" and "message" fill the
                // Success and Message properties.
                HspResponse response = JsonSerializer.Deserialize<HspResponse>(responseStream,
                    new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                return response;
            }
            finally
            {
                // Runs on success and on failure, so the client always leaves the list and is
                // disposed.
                DisposeClient(client);
            }
        }

        /// <summary>
        /// Each outbound request gets its own client, so separate requests do not share an
        /// IsConnected flag.
        /// </summary>
        private HspClient CreateClient()
        {
            var client = new HspClient("PreviewPlayerService_ServerPipe");

            lock (_lock)
                _clients.Add(client);

            return client;
        }

        private void DisposeClient(HspClient client)
        {
            lock (_lock)
                _clients.Remove(client);

            client.Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~HspContainerService()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                // Stopping the listener first means no new inbound requests are accepted while the
                // clients are being cancelled.
                _listener?.Dispose();

                IEnumerable<HspClient> localList;

                lock (_lock)
                {
                    // The list is copied and cleared under the lock, and the clients are disposed
                    // outside it, so disposal does not hold the lock while running client code.
                    localList = _clients.ToList();
                    _clients.Clear();
                }

                foreach (var client in localList)
                {
                    client.Dispose();
                }
            }
            _disposed = true;
        }
    }
}
