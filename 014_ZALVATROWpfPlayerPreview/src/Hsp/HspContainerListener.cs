namespace ZALVATRO.WpfPlayerPreview.Hsp;

/// <summary>
/// Named pipe server that receives requests from HSP and writes back the handler's response.
/// 
/// This is explicitly a synchronous event handler. It blocks HSP from executing something else,
/// so callers should make these operations as quick as possible
/// </summary>
internal class HspContainerListener : IDisposable
{
  readonly System.Threading.CancellationTokenSource _cancelTokenSource = new();
  private readonly string _pipeName;
  private bool _disposed;

  public HspContainerListener(string pipeName)
  {
    _pipeName = pipeName;
  }

  public bool IsRunning
  {
    get; private set;
  }

  /// <summary>
  /// Start the named pipe server. This does not return until either the _cancelTokenSource
  /// is invoked, or the service terminates.
  /// </summary>
  public async Task Start(Func<Stream, Task<byte[]>> handler)
  {
    if (handler == null)
    {
      // Checked before the running flag is set, so a bad call leaves the listener unused.
      throw new ArgumentNullException("handler");
    }

    if (_disposed)
    {
      throw new ObjectDisposedException("Cannot start; already disposed.");
    }

    if (IsRunning)
    {
      throw new InvalidOperationException("HspContainerListener: already in use.");
    }

    // The flag is never cleared, so a listener can start only once even after Start returns.
    IsRunning = true;

    while (!_cancelTokenSource.IsCancellationRequested)
    {
      try
      {
        // Allow one instance at a time, but that's all that HSP uses
        using var serverStream = new System.IO.Pipes.NamedPipeServerStream(_pipeName, System.IO.Pipes.PipeDirection.InOut,
          1, System.IO.Pipes.PipeTransmissionMode.Message, System.IO.Pipes.PipeOptions.Asynchronous);
        if (Logging.IsDebugEnabled)
        {
          Logging.Logger.Debug($"HspContainerListener: server named pipe \"{_pipeName}\" opened.");
        }

        await serverStream.WaitForConnectionAsync(_cancelTokenSource.Token).ConfigureAwait(false);

        // Read the request
        using var request = new MemoryStream();
        await ReadRequest(serverStream, request, _cancelTokenSource.Token).ConfigureAwait(false);

        // Process the request, writing the response back to the client on the pipe
        request.Seek(0, SeekOrigin.Begin);
        try
        {
          var response = await handler(request).ConfigureAwait(false);
          await serverStream.WriteAsync(response, _cancelTokenSource.Token).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
          Logging.Logger.Error("HspContainerListener: Error in request handler.", ex);
        }
      }
      catch (OperationCanceledException) when (_cancelTokenSource.IsCancellationRequested)
      {
        break;
      }
      catch (ObjectDisposedException)
      {
        // Service shutting down, so stop this server
        break;
      }
      catch (Exception ex)
      {
        Logging.Logger.Error("HspContainerListener: Error on named pipe.", ex);
      }
    }
  }

  /// <summary>
  /// Asynchronously read the request from the client. 
  /// </summary>
  private static async Task ReadRequest(System.IO.Pipes.PipeStream fromStream,
    MemoryStream toStream, CancellationToken cancelToken)
  {
    fromStream.ReadMode = System.IO.Pipes.PipeTransmissionMode.Message;
    var buf = new byte[4096];
    int numBytesRead;
    while ((numBytesRead = await fromStream.ReadAsync(buf, cancelToken).ConfigureAwait(false)) > 0)
    {
      toStream.Write(buf, 0, numBytesRead);

      // The loop ends at the message boundary, or at zero bytes when the client disconnects.
      if (fromStream.IsMessageComplete)
      {
        break;
      }
    }
  }

  #region IDisposable

  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  ~HspContainerListener()
  {
    Dispose(false);
  }

  protected virtual void Dispose(bool disposing)
  {
    if (!_disposed)
    {
      if (disposing)
      {
        try
        {
          _cancelTokenSource?.Cancel();
        }
        catch
        {
          // Ignore
        }
      }

      _disposed = true;
    }
  }

  #endregion
}
