namespace ZALVATRO.WpfPlayerPreview.Hsp;

/// <summary>
/// Client for HSP via a named pipe. Allows QueryHsp to get information from
/// the player, and possibly to control it.
/// 
/// NOTE: It is imperative that callers should dispose of this as quickly as possible. It DOS-es
/// the HSP named pipe otherwise.
/// </summary>
internal class HspClient : IDisposable
{
  readonly System.Threading.CancellationTokenSource _cancelTokenSource = new();
  private readonly string _serverPipeName;
  private bool _disposed;

  public HspClient(string serverPipeName)
  {
    _serverPipeName = serverPipeName;
  }

  public bool IsConnected
  {
    get; private set;
  }

  public async Task<byte[]> Request(byte[] request)
  {
    // One request per client at a time; the flag is not thread safe, it only catches reuse while a
    // request is open.
    if (IsConnected)
    {
      throw new InvalidOperationException("HspResponse: already connected.");
    }

    IsConnected = true;

    try
    {
      using var stream = new System.IO.Pipes.NamedPipeClientStream(".", _serverPipeName, System.IO.Pipes.PipeDirection.InOut,
        System.IO.Pipes.PipeOptions.Asynchronous);
      // The connect waits until Dispose cancels the token, so a missing server keeps the call
      // pending.
      await stream.ConnectAsync(_cancelTokenSource.Token).ConfigureAwait(false);

      await stream.WriteAsync(request).ConfigureAwait(false);
      await stream.FlushAsync().ConfigureAwait(false);
      // Waits until the server has read the request, so the read below gets the reply and not our
      // own bytes.
      stream.WaitForPipeDrain();

      return await ReadResponse(stream).ConfigureAwait(false);
    }
    finally
    {
      IsConnected = false;
    }
  }

  /// <summary>
  /// Asynchronously read the response from the player. 
  /// </summary>
  private static async Task<byte[]> ReadResponse(System.IO.Pipes.PipeStream stream)
  {
    // Message mode lets IsMessageComplete mark the end of the reply, so the server need not close
    // the pipe.
    stream.ReadMode = System.IO.Pipes.PipeTransmissionMode.Message;
    using var responseStream = new MemoryStream();

    var buf = new byte[4096];
    int numBytesRead;
    while ((numBytesRead = await stream.ReadAsync(buf, 0, buf.Length).ConfigureAwait(false)) > 0)
    {
      responseStream.Write(buf, 0, numBytesRead);

      if (stream.IsMessageComplete)
      {
        break;
      }
    }

    return responseStream.ToArray();
  }

  #region IDisposable

  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  ~HspClient()
  {
    Dispose(false);
  }

  protected virtual void Dispose(bool disposing)
  {
    if (!_disposed)
    {
      if (disposing)
      {
        // Only cancels a pending connect; a read already running is not cancelled.
        _cancelTokenSource?.Cancel();
      }

      _disposed = true;
    }
  }
  #endregion
}
