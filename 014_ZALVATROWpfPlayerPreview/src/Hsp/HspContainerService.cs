/*
 * Runs the two-way pipe link with the HSP container process. Incoming JSON requests arrive through
 * HspContainerListener on the host pipe. Each one is turned into an HspInitialization or HspError,
 * raised through RequestReceived and answered with a {success, message} JSON reply. Outgoing
 * requests depend on the pipe name from a received initialization: each Request* call opens a
 * fresh HspClient on that pipe, sends one JSON object and reads one reply. Initialize must run
 * before HSP can reach the host pipe, and HSP must send its initialization before any outgoing
 * request can succeed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using ContentManager.Util;

namespace ZALVATRO.WpfPlayerPreview.Hsp;

/// <summary>
/// This receives JSON requests from the HSP container executable over the host pipe.
/// </summary>
internal class HspContainerService : IDisposable
{
    /// <summary>
    /// Guards _clients, which concurrent outgoing requests and Dispose both touch.
    /// </summary>
    private readonly object _lock;
    /// <summary>
    /// Clients with a request in flight, kept so Dispose can close them if the service shuts down
    /// mid-request.
    /// </summary>
    private readonly List<HspClient> _clients;
    private readonly HspContainerListener _listener;
    /// <summary>
    /// Null until HSP sends an Init request; a later Init replaces it, so outgoing calls use the
    /// latest pipe name.
    /// </summary>
    private HspInitialization _hspInitialization;
    private bool _disposed;
    
    /// <summary>
    /// Raised on the listener's side after a request is parsed; an exception thrown by a handler is
    /// caught in Listener_Handler and sent back to HSP as a failed reply.
    /// </summary>
    public event EventHandler<HspContainerRequest> RequestReceived;

    public HspContainerService(string hostPipeName)
    {
        _lock = new();
        _clients = [];
        _listener = new(hostPipeName);
    }

    public async Task Initialize()
    {
        // Hands Listener_Handler to the listener as the callback that answers each incoming
        // request stream.
        await _listener.Start(Listener_Handler).ConfigureAwait(false);
    }

    /// <summary>
    /// Handles one incoming request: reads the stream as JSON, dispatches on its type and returns
    /// the UTF-8 reply bytes for the listener to send back.
    /// </summary>
    private async Task<byte[]> Listener_Handler(System.IO.Stream requestStream)
    {
        #region Parse Request JSON

        JsonElement element
            = await JsonSerializer.DeserializeAsync<JsonElement>(requestStream).ConfigureAwait(false);

        bool success;
        string message;

        #endregion
        #region Handle JSON as Request

        // From here on, a missing or unknown type, a missing key or a throwing subscriber does not
        // escape; each becomes success=false with the exception message as the reply.
        try
        {
            HspContainerRequestType requestType = RequestType(element);
            HspContainerRequest request;
            switch (requestType)
            {
                case HspContainerRequestType.Init:
                    // Stored before the event is raised, so a subscriber that starts outgoing
                    // requests in response already finds the pipe name.
                    request = _hspInitialization = HspInitialization.Create(element);
                    if (Logging.IsDebugEnabled)
                    {
                        Logging.Logger.Debug($"{nameof(HspContainerService)}: HSP initialized and is listening "
                            + $"on {_hspInitialization.PipeName}");
                    }
                    success = true;
                    message = "Initialization data received.";
                    break;
                case HspContainerRequestType.Error:
                    request = HspError.Create(element);
                    success = true;
                    message = "Error received.";
                    break;
                default:
                    // Reached by a type string that Enum.TryParse accepts but that is neither Init
                    // nor Error, such as another enum name or a numeric string.
                    throw new ArgumentOutOfRangeException(
                        $"{nameof(HspContainerService)}: invalid request type value "
                            + $"{Enum.GetName(typeof(HspContainerRequestType), requestType)}.");
            }
            
            OnRequestReceived(request);
        }
        catch (Exception e)
        {
            success = false;
            message = e.Message;
        }

        #endregion
        #region Respond
        // For example, a request typed "bogus" gets back
        // {"success":false,"message":"HspContainerService: Request type value \"bogus\" was not
        // understood."}.
        return JsonSerializer.SerializeToUtf8Bytes(new
        {
            success,
            message,
        });
        #endregion
    }

    /// <summary>
    /// Parses the "type" string case-insensitively, so "init", "Init" and "INIT" map to the same
    /// value; an absent or unparsable value throws ArgumentException, which Listener_Handler turns
    /// into a failed reply.
    /// </summary>
    private static HspContainerRequestType RequestType(JsonElement element)
    {
        if (!element.TryGetString("type", out string typeString))
        {
            throw new ArgumentException(
                $"{nameof(HspContainerService)}: Request JSON did not contain \"type\" key.");
        }

        if (!Enum.TryParse(typeString, ignoreCase: true, out HspContainerRequestType type))
        {
            throw new ArgumentException($"{nameof(HspContainerService)}: Request type value "
                + $"\"{typeString}\" was not understood.");
        }
        return type;
    }

    protected virtual void OnRequestReceived(HspContainerRequest request)
    {
        RequestReceived?.Invoke(this, request);
    }

    public async Task<HspResponse> RequestTokenUpdate(string token)
    {
        return await Request<HspResponse>(new
        {
            type = HspRequestType.UpdateToken,
            token
        }).ConfigureAwait(false);
    }
    
    public async Task<HspResponse> RequestCloudLabelUpdate(IDictionary<string, string> cloudLabels)
    {
        return await Request<HspResponse>(new
        {
            type = HspRequestType.UpdateCloudLabels,
            cloudLabels
        }).ConfigureAwait(false);
    }

    public async Task<GetPlayInfoResponse> RequestPlayInfo()
    {
        return await Request<GetPlayInfoResponse>(new
        {
            type = HspRequestType.GetPlayInfo
        }).ConfigureAwait(false);
    }

    public async Task<GetPlayInfoResponse> RequestAdvanceContent(string region)
    {
        return await Request<GetPlayInfoResponse>(new
        {
            type = HspRequestType.AdvanceContent,
            region
        }).ConfigureAwait(false);
    }

    public async Task<HspResponse> RequestTimeSourceUpdate(TimeSource timeSource)
    {
        // The time source goes out in its own serialized form under the "ticks" key.
        return await Request<HspResponse>(new
        {
            type = HspRequestType.UpdateTimeSource,
            ticks = timeSource.Serialize(),
        }).ConfigureAwait(false);
    }

    public async Task<HspResponse> RequestExit()
    {
        return await Request<HspResponse>(new
        {
            type = HspRequestType.Exit
        }).ConfigureAwait(false);
    }
    
    /// <summary>
    /// Sends one request on a new client and reads the reply case-insensitively, so the "success"
    /// and "message" keys fill Success and Message. If HSP has not initialized, it throws
    /// InvalidOperationException before any I/O. The client is removed and disposed in finally
    /// whether the call succeeds or fails.
    /// </summary>
    private async Task<TResponse> Request<TResponse>(object request)
        where TResponse : HspResponse
    {
        HspClient client = CreateClient();
        try
        {
            byte[] requestBytes = JsonSerializer.SerializeToUtf8Bytes(request);
            MemoryStream stream
                = new(await client.Request(requestBytes).ConfigureAwait(false));

            using (stream)
            {
                TResponse response = JsonSerializer.Deserialize<TResponse>(stream, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true,
                });

                return response;
            }
        }
        finally
        {
            DisposeClient(client);
        }
    }

    private HspClient CreateClient()
    {
        HspInitialization hspInitialization = AssertHspInitialized();

        HspClient client = new(hspInitialization.PipeName);
        lock (_lock)
        {
            // Added under the lock so Dispose sees every client created before it takes its
            // snapshot.
            _clients.Add(client);   
        }

        return client;
    }    
    
    private HspInitialization AssertHspInitialized()
    {
        return _hspInitialization
            ?? throw new InvalidOperationException(
                $"HSP has not sent its initialization data.");
    }
    private void DisposeClient(HspClient client)
    {
        lock (_lock)
        {
            _clients.Remove(client);
        }

        client.Dispose();
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    ~HspContainerService()
    {
        Dispose(disposing: false);
    }
    
    protected virtual void Dispose(bool disposing)
    {
        if (_disposed)
        {
            return;
        }

        // Only the Dispose() path releases the listener and clients; the finalizer path just marks
        // the object disposed.
        if (disposing)
        {
            _listener?.Dispose();

            IEnumerable<HspClient> clientsToDispose;
            lock (_lock)
            {
                // The list is copied and cleared under the lock and the clients are disposed
                // outside it, so client disposal never runs while other threads wait on the lock.
                clientsToDispose = _clients.ToList();
                _clients.Clear();
            }

            foreach (HspClient client in clientsToDispose)
            {
                client.Dispose();
            }
        }

        _disposed = true;
    }
}
