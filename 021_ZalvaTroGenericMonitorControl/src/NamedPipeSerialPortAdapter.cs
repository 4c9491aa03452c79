using System;
using System.IO.Ports;
using System.IO.Pipes;
using System.Threading;

namespace ZalvaTro.GenericMonitorControl
{
    /// <summary>
    /// An alternative to SerialPort for use on platforms that don't support Serial Ports (e.g. Linux).
    /// This implementation is limited to communication over named pipes, which is sufficient for testing.
    /// Synchronous only; uses asynchronous calls internally to allow for reads and writes to time out.
    ///
    /// Usage:
    ///   Launch the Debug version of the MonitorControl executable to start a simple named pipe server,
    ///   then start the Release (default) version of MonitorControl to connect to the pipe as a client.
    /// </summary>
    public class NamedPipeSerialPortAdapter : ISerialPortAdapter, IDisposable
    {
        private const string PipeName = "Rs232TestNamedPipe";
#pragma warning disable
        private readonly bool _isServer;
        private PipeStream _pipeStream;
        private int _readTimeoutSeconds;
        private int _writeTimeoutSeconds;


        public NamedPipeSerialPortAdapter(bool isServer)
        {
            _isServer = isServer;
        }

        private PipeStream Pipe => _pipeStream;


        // Dispose pattern - https://docs.microsoft.com/en-us/dotnet/standard/garbage-collection/unmanaged#the-dispose-pattern
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Pipe?.Dispose();
            }
        }


        #region ISerialPortAdapter implementation

        /// <summary>
        /// Port and line settings are ignored; only the timeouts are kept. The server blocks until
        /// a client connects, and the client blocks until the server is up.
        /// </summary>
        public bool Initialize(string portName, int baud, int dataBitsCount, Parity parity,
            StopBits stopBits, int readTimeoutSeconds, int writeTimeoutSeconds, int readWaitMilliseconds)
        {
            _readTimeoutSeconds = readTimeoutSeconds;
            _writeTimeoutSeconds = writeTimeoutSeconds;
            if (_isServer)
            {
                var serverStream = new NamedPipeServerStream(PipeName);
                _pipeStream = serverStream;
                serverStream.WaitForConnection();
            }
            else
            {
                var clientStream = new NamedPipeClientStream(PipeName);
                _pipeStream = clientStream;
                clientStream.Connect();
            }

            return true;
        }

        public int Read(byte[] data, int offset, int len)
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(_readTimeoutSeconds));
            // Blocks on .Result. If the read times out, the cancellation comes back wrapped in an
            // AggregateException rather than as a return value.
            return Pipe?.ReadAsync(data, offset, len, cts.Token).Result ?? 0;
        }

        public bool Write(byte[] data, int offset, int len)
        {
            bool bytesWereWritten = false;
            if (Pipe is {} pipe)
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(_writeTimeoutSeconds));
                // Wait() rethrows a timeout as AggregateException, so a false return only means
                // the pipe was never created.
                pipe.WriteAsync(data, offset, len, cts.Token).Wait();
                bytesWereWritten = true;
            }

            return bytesWereWritten;
        }

        #endregion
    }
}
