using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace ZalvaTro.ContentPlayerShared.IPC
{
    /// <summary>
    /// The server side of a message-mode named pipe: waits for a client on a background thread,
    /// reads each request message, raises MessageReceived for the reply, writes the reply back
    /// and then runs the reply's callback. One client at a time; after it disconnects the pipe
    /// waits for the next one.
    /// </summary>
    internal class ServerNamedPipe : NamedPipe
    {
        private const int BufferSize = 65536;

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern SafeFileHandle CreateNamedPipe(string name, uint openMode, uint pipeMode,
            uint maxInstances, uint outBufferSize, uint inBufferSize, uint defaultTimeOut, IntPtr securityAttributes);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool ConnectNamedPipe(SafeFileHandle handle, IntPtr overlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DisconnectNamedPipe(SafeFileHandle handle);

        private SafeFileHandle _handle;
        private Thread _thread;

        public ServerNamedPipe(string name)
            : base(name)
        {
        }

        public event EventHandler ClientConnected;
        public event EventHandler ClientDisconnected;
        public event EventHandler WaitingForClientToConnect;
        public event EventHandler<ServerNamedPipeErrorEventArgs> ConnectionError;
        public event EventHandler<ServerNamedPipeErrorEventArgs> ReceiveError;
        public event EventHandler<ServerNamedPipeReplyEventArgs> MessageReceived;

        /// <summary>
        /// Creates the pipe and starts listening; throws when the pipe cannot be created.
        /// </summary>
        public void Open()
        {
            lock (_lock)
            {
                if (_isDisposed)
                {
                    throw new ObjectDisposedException(Name);
                }

                _handle = CreateNamedPipe(PipePath(), PIPE_ACCESS_DUPLEX,
                    PIPE_TYPE_MESSAGE | PIPE_READMODE_MESSAGE | PIPE_WAIT, 1, BufferSize, BufferSize, 0, IntPtr.Zero);
                if (_handle.IsInvalid)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                _thread = new Thread(ListenLoop) { IsBackground = true, Name = "ServerNamedPipe " + Name };
                _thread.Start();
            }
        }

        private void ListenLoop()
        {
            while (!_isDisposed)
            {
                WaitingForClientToConnect?.Invoke(this, EventArgs.Empty);
                // ERROR_PIPE_CONNECTED (535): the client connected before ConnectNamedPipe was called.
                if (!ConnectNamedPipe(_handle, IntPtr.Zero) && Marshal.GetLastWin32Error() != 535)
                {
                    if (_isDisposed)
                    {
                        return;
                    }

                    ConnectionError?.Invoke(this, new ServerNamedPipeErrorEventArgs(new Win32Exception(Marshal.GetLastWin32Error())));
                    Thread.Sleep(1000);
                    continue;
                }

                _isConnected = true;
                ClientConnected?.Invoke(this, EventArgs.Empty);
                try
                {
                    byte[] message;
                    while (!_isDisposed && (message = ReadMessage()) != null)
                    {
                        var e = new ServerNamedPipeReplyEventArgs(message);
                        MessageReceived?.Invoke(this, e);
                        byte[] reply = e.Reply ?? new byte[0];
                        uint written = 0;
                        if (!WriteFile(_handle, reply, (uint)reply.Length, ref written, IntPtr.Zero))
                        {
                            throw new Win32Exception(Marshal.GetLastWin32Error());
                        }

                        e.Callback?.Invoke(e.CallbackArg);
                    }
                }
                catch (Exception ex)
                {
                    if (!_isDisposed)
                    {
                        ReceiveError?.Invoke(this, new ServerNamedPipeErrorEventArgs(ex));
                    }
                }
                finally
                {
                    _isConnected = false;
                    if (!_isDisposed)
                    {
                        DisconnectNamedPipe(_handle);
                    }

                    ClientDisconnected?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Reads one whole message; null when the client has closed its end.
        /// </summary>
        private byte[] ReadMessage()
        {
            var result = new MemoryStream();
            var buffer = new byte[BufferSize];
            while (true)
            {
                uint read = 0;
                bool ok = ReadFile(_handle, buffer, (uint)buffer.Length, ref read, IntPtr.Zero);
                int error = ok ? 0 : Marshal.GetLastWin32Error();
                result.Write(buffer, 0, (int)read);
                if (ok)
                {
                    return result.ToArray();
                }

                // ERROR_MORE_DATA (234): the message goes on; ERROR_BROKEN_PIPE (109): the client left.
                if (error == 109)
                {
                    return null;
                }

                if (error != 234)
                {
                    throw new Win32Exception(error);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _handle?.Dispose();
        }
    }

    internal class ServerNamedPipeErrorEventArgs : EventArgs
    {
        public readonly Exception Exception;

        public ServerNamedPipeErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }
    }

    /// <summary>
    /// A received request; the handler sets Reply, and may set a Callback run after the reply is sent.
    /// </summary>
    internal class ServerNamedPipeReplyEventArgs : EventArgs
    {
        public readonly byte[] Message;
        public byte[] Reply;
        public Action<object> Callback;
        public object CallbackArg;

        public ServerNamedPipeReplyEventArgs(byte[] message)
        {
            Message = message;
        }
    }
}
