/*
 * Sends byte messages to a Windows named pipe as a client, with one request and one reply per
 * connection. Send opens a new handle through OpenPipe and switches it to message-read mode. It
 * then hands the handle to Transact for a single write-then-read exchange and disposes it; replies
 * longer than 4096 bytes are finished by ReadMoreData. SendAsync runs Send on its own background
 * thread and reports the result through MessageReceived or SendAsyncError, passing the caller's
 * userData back.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace ZalvaTro.ContentPlayerShared.IPC
{
    internal class ClientNamedPipe : NamedPipe
    {
        [DllImport("kernel32.dll", EntryPoint = "SetNamedPipeHandleState", SetLastError = true)]
        internal static extern bool SetNamedPipeHandleState(Microsoft.Win32.SafeHandles.SafeFileHandle hNamedPipe,
            ref uint lpMode,
            IntPtr lpMaxCollectionCount,
            IntPtr lpCollectDataTimeout);

        [DllImport("kernel32.dll", EntryPoint = "TransactNamedPipe", SetLastError = true)]
        internal static extern bool TransactNamedPipe(
           Microsoft.Win32.SafeHandles.SafeFileHandle hNamedPipe,
           byte[] lpInBuffer, uint nInBufferSize,
           [Out] byte[] lpOutBuffer, uint nOutBufferSize,
           ref uint lpBytesRead,
           IntPtr lpOverlapped);

        /// <summary>
        /// Milliseconds passed to each OpenPipe attempt; the setter keeps it above zero.
        /// </summary>
        private uint _timeOutMillis = 60000; // default to a lengthy timeout

        public ClientNamedPipe(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Raised on the worker thread that SendAsync starts, not on the caller's thread, and
        /// carries the reply bytes with the caller's userData.
        /// </summary>
        public event EventHandler<ClientNamedPipeResponseEventArgs> MessageReceived;
        protected virtual void OnResponseReceived(ClientNamedPipeResponseEventArgs e)
        {
            MessageReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Raised on the SendAsync worker thread when any exception escapes Send, including a
        /// Win32Exception from opening, the mode change or the transfer.
        /// </summary>
        public event EventHandler<ClientNamedPipeErrorEventArgs> SendAsyncError;

        protected virtual void OnSendAsyncError(ClientNamedPipeErrorEventArgs e)
        {
            SendAsyncError?.Invoke(this, e);
        }

        public void SendAsync(byte[] message, object userData)
        {
            // Each call starts its own thread, so several sends can run at once, each on its own
            // pipe handle; IsBackground lets the process exit without waiting for them.
            var thread = new Thread(SendThreadCallback);
            thread.IsBackground = true;
            // Message and userData travel as one object[] because the thread start delegate takes
            // a single argument; SendThreadCallback unpacks them in this order.
            var threadArg = new[] { message, userData };
            thread.Start(threadArg);
        }

        private void SendThreadCallback(object arg)
        {
            object userData = null;
            byte[] response = null;

            Exception exception = null;
            try
            {
                var argArray = (object[])arg;
                var argMessage = (byte[])argArray[0];
                userData = argArray[1];
                response = Send(argMessage);
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            // The events are raised outside the try, so an exception thrown by a MessageReceived
            // handler is not turned into a SendAsyncError and escapes the worker thread instead.
            if (exception == null)
                OnResponseReceived(new ClientNamedPipeResponseEventArgs(response, userData));
            else
                OnSendAsyncError(new ClientNamedPipeErrorEventArgs(exception, userData));
        }

        public byte[] Send(byte[] message)
        {
            byte[] response;
            using (var hPipe = OpenPipe())
                response = Transact(hPipe, message);
            return response;
        }

        public uint TimeOutMillis
        {
            get { return _timeOutMillis; }
            set { if (value > 0) _timeOutMillis = value; }
        }

        public static bool PipeExists(string pipePath)
        {
            using (var hPipe = CreateFile(
                  pipePath,
                  GENERIC_READ | GENERIC_WRITE,
                  0,
                  IntPtr.Zero,
                  OPEN_EXISTING,
                  0,
                  IntPtr.Zero))
            {
                // An invalid handle means the open failed; the Win32 error read next tells a
                // missing pipe apart from one that exists but has no free instance.
                if (hPipe.IsInvalid)
                {
                    var err = Marshal.GetLastWin32Error();
                    switch (err)
                    {
                        case 2: //ERROR_FILE_NOT_FOUND
                            return false;
                        case 231: //ERROR_PIPE_BUSY
                            // 231 seems to indicate that the pipe exists, but all the pipe instances are busy. We ought to assume it really does exist.
                            return true;	// Throwing the exceptions here seems to leave
                        // unmanaged handles open or something.
                        default:
                            return false;
                    }
                }
                return true;
            }
        }

        private Microsoft.Win32.SafeHandles.SafeFileHandle OpenPipe()
        {
            Microsoft.Win32.SafeHandles.SafeFileHandle hPipe;
            // The loop has no retry limit: it calls the base OpenPipe with TimeOutMillis until a
            // valid handle comes back, so a pipe that never appears keeps the caller here.
            do
            {
                hPipe = OpenPipe(this.PipePath(), TimeOutMillis);
            } while (hPipe.IsInvalid);

            // The pipe connected; change to message-read mode.
            var mode = NamedPipe.PIPE_READMODE_MESSAGE;
            var fSuccess = SetNamedPipeHandleState(
                hPipe,    // pipe handle 
                ref mode, // new pipe mode 
                IntPtr.Zero,     // don't set maximum bytes 
                IntPtr.Zero);    // don't set maximum time 
            // On failure the handle is disposed before the Win32Exception is thrown; the finally
            // makes sure the throw happens even if Dispose throws.
            if (!fSuccess)
            {
                try { hPipe.Dispose(); }
                finally { throw new Win32Exception(); }
            }

            lock (_lock) { _isConnected = true; }

            return hPipe;
        }

        private byte[] Transact(Microsoft.Win32.SafeHandles.SafeFileHandle hPipe, byte[] message)
        {
            // Read response
            var replyBuf = new byte[4096];
            uint cbBytesRead = 0;
            // One call writes the whole request and reads the start of the reply into the
            // 4096-byte buffer; for example, a 10000-byte reply returns 4096 bytes here with
            // ERROR_MORE_DATA, then ReadMoreData reads 4096 and then 1808.
            var fSuccess = TransactNamedPipe(hPipe, message, (uint)message.Length, replyBuf, (uint)replyBuf.Length, 
                ref cbBytesRead, IntPtr.Zero);

            if (!fSuccess)
            {
                var err = Marshal.GetLastWin32Error();
                
                // ERROR_MORE_DATA is not a failure here: it means the reply is larger than the
                // buffer, and cbBytesRead holds the part already received.
                if (err != ERROR_MORE_DATA)
                {
                    throw new Win32Exception(err);
                }
            }
            
            using var replyStream = new MemoryStream();
            replyStream.Write(replyBuf, 0, (int)cbBytesRead);

            return fSuccess ? replyStream.ToArray() : ReadMoreData(hPipe, replyStream, replyBuf);
        }

        private byte[] ReadMoreData(Microsoft.Win32.SafeHandles.SafeFileHandle hPipe, MemoryStream replyStream, byte[] replyBuf)
        {
            bool more;
            do
            {
                // There's more to read; loop until done
                uint cbBytesRead = 0;
                var fRead = ReadFile(hPipe, replyBuf, (uint)replyBuf.Length, ref cbBytesRead, IntPtr.Zero);

                if (fRead)
                {
                    more = false; // ok, we're done
                }
                else
                {
                    var errRead = Marshal.GetLastWin32Error();
                    // Any error other than ERROR_MORE_DATA ends the read with a Win32Exception;
                    // ERROR_MORE_DATA keeps the loop going after the chunk is stored.
                    more = errRead == ERROR_MORE_DATA;
                    if (!more)
                        throw new Win32Exception(errRead);
                }

                replyStream.Write(replyBuf, 0, (int)cbBytesRead);
            } while (more);

            return replyStream.ToArray();
        }

        protected override void Dispose(bool disposing)
        {
            // Marks the pipe disconnected, under the same lock that OpenPipe uses, before the base
            // class disposes.
            lock (_lock) { _isConnected = false; }
            base.Dispose(disposing);
        }
    }

    internal class ClientNamedPipeErrorEventArgs : EventArgs
    {
        public readonly Exception Exception;
        public readonly object UserData;
        public ClientNamedPipeErrorEventArgs(Exception exception, object userData)
        {
            Exception = exception;
            UserData = userData;
        }
    }

    internal class ClientNamedPipeResponseEventArgs : EventArgs
    {
        public readonly byte[] Message;
        public readonly object UserData;
        public ClientNamedPipeResponseEventArgs(byte[] message, object userData)
        {
            Message = message;
            UserData = userData;
        }
    }
}
