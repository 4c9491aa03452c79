/*
 * Sends one request per call over a named pipe on the local machine and returns the server's
 * reply. Request connects, writes the bytes, waits until the server has read them, then reads one
 * message-mode reply. IsConnected rejects a second call on the same instance while one is still
 * running. Dispose cancels the token used while connecting, so a wait for a server that never
 * appears ends with OperationCanceledException.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVATRO.WpfPlayerPreview
{
    internal class HspClient :
        IDisposable
    {
        private readonly string _serverPipeName;
        private bool _disposed;
        private readonly CancellationTokenSource _cancelTokenSource = new();

        public HspClient(string serverPipeName)
        {
            _serverPipeName = serverPipeName;
        }

        public bool IsConnected { get; private set; }

        /// <summary>
        /// Connects to the named pipe server, performs a request, and provides the response value.
        /// </summary>
        /// <returns>Response bytes.</returns>
        public async Task<byte[]> Request(byte[] request)
        {
            // Only one request may run at a time on an instance; the flag is cleared in the
            // finally block, so the client can be used again after a request succeeds or fails.
            if (IsConnected)
            {
                throw new InvalidOperationException("HspResponse: already connected.");
            }

            IsConnected = true;

            try
            {
                // The server name "." means the local machine, and Asynchronous lets the awaited
                // calls below complete without blocking a thread.
                await using NamedPipeClientStream stream = new(".", _serverPipeName, PipeDirection.InOut, PipeOptions.Asynchronous);

                // Waits until a server on this pipe accepts the connection; Dispose cancels this
                // token, which ends the wait.
                await stream.ConnectAsync(_cancelTokenSource.Token).ConfigureAwait(false);

                await stream.WriteAsync(request).ConfigureAwait(false);
                await stream.FlushAsync().ConfigureAwait(false);

                // Wait for the other end to read the messages before closing the send pipe
                stream.WaitForPipeDrain();

                return await ReadResponse(stream).ConfigureAwait(false);
            }
            finally
            {
                IsConnected = false;
            }
        }

        private static async Task<byte[]> ReadResponse(PipeStream stream)
        {
            // In message mode IsMessageComplete marks the end of the server's reply, so the loop
            // stops without waiting for the pipe to close. A 10000-byte reply is read as 4096,
            // 4096 and 1808 bytes, and the last read sets IsMessageComplete.
            stream.ReadMode = PipeTransmissionMode.Message;

            using var responseStream = new MemoryStream();

            var buf = new byte[4096];
            int c;
            // A read of zero bytes means the server closed the pipe, which also ends the loop with
            // whatever has arrived so far.
            while ((c = await stream.ReadAsync(buf, 0, buf.Length).ConfigureAwait(false)) > 0)
            {
                responseStream.Write(buf, 0, c);

                if (stream.IsMessageComplete) 
                    break;
            }

            return responseStream.ToArray();
        }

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
            if (_disposed)
                return;

            if (disposing)
            {
                _cancelTokenSource?.Cancel();
            }

            _disposed = true;
        }
    }
}
