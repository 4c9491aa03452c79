using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.Security.AccessControl;
using static Logging;
using ComponentModel = System.ComponentModel;



namespace ZalvaTro.ContentPlayerShared.IPC
{
    /// <summary>
    /// Abstract base class for implementing a named pipe.
    /// </summary>
    /// <remarks>
    /// Does the plumbing for opening and closing that is common to all named pipes.
    /// </remarks>
    internal abstract class NamedPipe : IDisposable
    {
        /// <summary>
        /// Raw Win32 flag values. They are passed unchanged to the native calls, so each must keep
        /// its Windows SDK value.
        /// </summary>
        protected const uint PIPE_ACCESS_INBOUND = 0x00000001;
        protected const uint PIPE_ACCESS_OUTBOUND = 0x00000002;
        protected const uint PIPE_ACCESS_DUPLEX = 0x00000003;
        protected const uint FILE_FLAG_FIRST_PIPE_INSTANCE = 0x00080000;
        protected const uint PIPE_TYPE_BYTE = 0x00000000;
        protected const uint PIPE_TYPE_MESSAGE = 0x00000004;
        protected const uint PIPE_READMODE_BYTE = 0x00000000;
        protected const uint PIPE_READMODE_MESSAGE = 0x00000002;
        protected const uint PIPE_WAIT = 0x00000000;
        protected const uint GENERIC_READ = (0x80000000);
        protected const uint GENERIC_WRITE = (0x40000000);
        protected const int OPEN_EXISTING = 3;
        protected const int ERROR_MORE_DATA = 234;

        /// <summary>
        /// SetLastError = true is what lets OpenPipe read the CreateFile error through
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true, EntryPoint = "CreateFile")]
        protected static extern SafeFileHandle CreateFile(
            string name,
            uint desiredAccess,
            uint shareMode,
            IntPtr securityAttributes,
            uint creationDisposition,
            uint flagsAndAttributes,
            IntPtr templateFile);

        [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "ReadFile")]
        protected static extern bool
        ReadFile(SafeFileHandle handle, byte[] buffer, uint toRead, ref uint read, IntPtr lpOverLapped);

        [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "WriteFile")]
        protected static extern bool
        WriteFile(SafeFileHandle handle, byte[] buffer, uint count, ref uint written, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", EntryPoint = "WaitNamedPipe")]
        protected static extern bool WaitNamedPipe(string lpNamedPipeName, uint nTimeOut);

        /// <summary>
        /// Read and written only under _lock in Dispose(bool).
        /// </summary>
        protected bool _isDisposed = false;
        private readonly string _name;
        public string Name
        {
            get { return _name; }
        }
        protected bool _isConnecting = false;
        protected bool _isConnected = false;
        protected object _lock = new object();

        public NamedPipe(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag is set under the lock, so the body past this check runs once; a second
            // Dispose call returns early.
            lock (_lock)
            {
                if (_isDisposed)
                {
                    return;
                }

                _isDisposed = true;
            }
        }

        ~NamedPipe()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already run, so the finalizer must not run Dispose(false)
            // afterwards.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Local-machine pipe namespace, e.g. "RelauncherServerPipe" becomes
        /// \\.\pipe\RelauncherServerPipe.
        /// </summary>
        public static string PipePath(string name)
        {
            return @"\\.\pipe\" + name;
        }

        protected string PipePath()
        {
            return PipePath(Name);
        }

        /// <summary>
        /// Attempts to open a named pipe with the specified name.
        /// </summary>
        /// <param name="pipeName">Full path of the pipe.</param>
        /// <param name="timeOutMillis">How long to wait when all pipe instances are busy.</param>
        /// <returns>the pipe's SafeFileHandle.</returns>
        /// <exception cref="NamedPipeNotFoundException">NamedPipeNotFoundException if the pipe doesnt exist.</exception>
        /// <exception cref="ComponentModel.Win32Exception">ComponentModel.Win32Exception on uncaught win32 error.</exception>
        protected static SafeFileHandle OpenPipe(string pipeName, uint timeOutMillis)
        {
            // OPEN_EXISTING makes this a client-side open of a pipe that a server has already
            // created; it never creates the pipe.
            SafeFileHandle pipeHandle = CreateFile(
                    pipeName,
                    GENERIC_READ | GENERIC_WRITE,
                    0,                          // no sharing 
                    IntPtr.Zero,                // no impersonation
                    OPEN_EXISTING,              // open existing pipe
                    0,
                    IntPtr.Zero);

            if (pipeHandle.IsInvalid)
            {
                // Read at once, before another call can overwrite the thread's last error.
                int win32error = Marshal.GetLastWin32Error();

                // ERROR_FILE_NOT_FOUND (0x00000002)
                // The system cannot find the file specified. 
                if (win32error == 0x002)
                {
                    throw new NamedPipeNotFoundException(pipeName);
                }
                // Pipe found but all instances busy.

                // ERROR_PIPE_BUSY (0x000000E7)
                // All pipe instances are busy. 
                if (win32error != 0xE7)
                {
                    throw new System.ComponentModel.Win32Exception(win32error);
                }

                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug("Pipe was busy. Calling WaitNamedPipe with " + timeOutMillis);
                }

                // Returns false when the timeout passes before an instance frees up; that is then
                // raised as a Win32Exception.
                if (!WaitNamedPipe(pipeName, timeOutMillis))
                {
                    throw new ComponentModel.Win32Exception();
                }

                // An instance became available; open it.
                pipeHandle.Dispose();
                // Only one wait-and-retry is made; this handle is returned as it comes back.
                pipeHandle = CreateFile(
                        pipeName,
                        GENERIC_READ | GENERIC_WRITE,
                        0,
                        IntPtr.Zero,
                        OPEN_EXISTING,
                        0,
                        IntPtr.Zero);
            }

            return pipeHandle;
        }
    }

    /// <summary>
    /// Thrown only for ERROR_FILE_NOT_FOUND, which for a pipe path means no server has created the
    /// pipe yet.
    /// </summary>
    public class NamedPipeNotFoundException : Exception
    {
        public NamedPipeNotFoundException(string pipeName) : base("Pipe not found: " + pipeName) { }
    }
}
