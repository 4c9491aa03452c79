using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using static Logging;

namespace ZALVATRO.WpfPlayerPreview
{
    /// <summary>
    /// Serves one client at a time on a fixed pipe name, one request message and one response
    /// message per connection.
    /// </summary>
    internal class HspContainerListener : IDisposable
    {
        private readonly string _pipeName;

        private bool _disposed;
        private readonly CancellationTokenSource _cancelTokenSource = new();

        public HspContainerListener(string pipeName)
        {
            _pipeName = pipeName;
        }

        public bool IsRunning { get; private set; }

        /// <summary>
        /// Starts a server that awaits requests to the named pipe. The handler will be invoked with a Stream 
        /// representing the content of the request; the handler should return the response to the request.
        /// The returned task runs until the listener is disposed.
        /// </summary>
        /// <param name="handler">Request handler.</param>
        /// <remarks>
        /// This class doesn't have a method to stop the named pipe. The HspContainerService controls the
        /// instantiation and use of this class and stops it during its disposal.
        /// </remarks>
        public async Task Start(Func<Stream, Task<byte[]>> handler)
        {
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));

            if (_disposed)
                throw new ObjectDisposedException($"Cannot start; already disposed.");

            if (IsRunning)
                throw new InvalidOperationException("HspContainerListener: already in use.");

            // Never reset to false, so an instance can be started only once.
            IsRunning = true;

            // A new server stream is created per connection because the pipe allows a single
            // instance (maxNumberOfServerInstances = 1).
            while (!_cancelTokenSource.IsCancellationRequested)
            {
                try
                {
                    await using NamedPipeServerStream serverStream = new(_pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous);

                    await serverStream.WaitForConnectionAsync(_cancelTokenSource.Token).ConfigureAwait(false);

                    using MemoryStream request = new();

                    // The whole message is buffered before the handler runs, so the handler sees a
                    // complete, seekable stream.
                    await ReadRequest(serverStream, request, _cancelTokenSource.Token).ConfigureAwait(false);

                    // Rewind after writing so the handler reads from the start of the request.
                    request.Seek(0, SeekOrigin.Begin);

                    try
                    {
                        byte[] response = await handler(request).ConfigureAwait(false);

                        // Send the response.
                        await serverStream.WriteAsync(response, _cancelTokenSource.Token).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        // A failing handler sends no response; the client's read then ends when
                        // this connection closes.
                        Logger.Error($"HspContainerListener: Error in request handler.", ex);
                    }
                }
                catch (OperationCanceledException) when (_cancelTokenSource.IsCancellationRequested) // Cancel command or dispose method called.
                {
                    // Only cancellation from Dispose ends the loop; other cancellations fall
                    // through to the general handler and the loop continues.
                    break;
                }
                catch (ObjectDisposedException)
                {
                    // Disposing the pipe during a wait also ends the loop.
                    break;
                }
                catch (Exception ex)
                {
                    // Other pipe errors are logged and the loop retries with a fresh server
                    // stream.
                    Logger.Error($"HspContainerListener: Error on named pipe.", ex);
                }
            }
        }

        private static async Task ReadRequest(PipeStream fromStream, MemoryStream toStream, CancellationToken cancelToken)
        {
            // Message mode is required for IsMessageComplete to delimit one request.
            fromStream.ReadMode = PipeTransmissionMode.Message;

            var buf = new byte[4096];
            int c;
            while ((c = await fromStream.ReadAsync(buf, cancelToken).ConfigureAwait(false)) > 0)
            {
                toStream.Write(buf, 0, c);

                if (fromStream.IsMessageComplete) 
                    break;
            }
        }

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
            if (_disposed)
                return;

            if (disposing)
            {
                // Cancel can throw if the token source was already disposed; disposal must not
                // fail because of that.
                try
                {
                    _cancelTokenSource?.Cancel();
                }
                catch
                { }
            }

            _disposed = true;
        }
    }
}
