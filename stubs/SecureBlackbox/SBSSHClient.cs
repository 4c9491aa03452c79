// Stand-in for SecureBlackbox's SSH client (not served by any registry). Like the original it owns no socket: the
// caller sends the bytes raised through OnSend and feeds the bytes it receives in through DataAvailable/OnReceive.
// The SSH protocol itself is SSH.NET's: SSH.NET is connected to a private loopback endpoint whose traffic this class
// relays to and from the caller, so every byte still travels over the caller's connection.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Messages.Transport;
using SBSSHCommon;
using SBSSHKeyStorage;
using SBStringList;

namespace SBSSHClient
{
    public delegate void TSSHSendEvent(object Sender, byte[] Buffer);
    public delegate void TSSHReceiveEvent(object Sender, ref byte[] Buffer, int MaxSize, out int Written);
    public delegate void TNotifyEvent(object Sender);
    public delegate void TSSHAuthenticationFailedEvent(object Sender, int AuthenticationType);
    public delegate void TSSHAuthenticationKeyboardEvent(object Sender, TElStringList Prompts, bool[] Echo, TElStringList Responses);
    public delegate void TSSHKeyValidateEvent(object Sender, TElSSHKey ServerKey, ref bool Validate);
    public delegate void TSSHErrorEvent(object Sender, int ErrorCode);

    public class TElSSHClient
    {
        /// <summary>
        /// Error codes raised through OnError.
        /// </summary>
        private const int ErrorAuthenticationFailed = 114;
        private const int ErrorConnectionFailed = 100;
        private const int ErrorHostKeyRejected = 115;

        /// <summary>
        /// Authentication type reported with OnAuthenticationFailed: password.
        /// </summary>
        private const int AuthTypePassword = 2;

        private const int ReceiveChunk = 8192;

        private readonly object _relayLock = new object();
        private readonly MemoryStream _pendingInput = new MemoryStream();
        private TElSSHTunnelList _tunnelList;
        private TcpListener _listener;
        private Socket _relay;
        private SftpClient _client;
        private volatile bool _closed;

        public int Versions { get; set; } = 2;
        public string UserName { get; set; }
        public string Password { get; set; }

        public TElSSHTunnelList TunnelList
        {
            get { return _tunnelList; }
            set
            {
                if (_tunnelList != null)
                {
                    _tunnelList.Owner = null;
                }
                _tunnelList = value;
                if (_tunnelList != null)
                {
                    _tunnelList.Owner = this;
                }
            }
        }

        public event TSSHSendEvent OnSend;
        public event TSSHReceiveEvent OnReceive;
        public event TNotifyEvent OnOpenConnection;
        public event TNotifyEvent OnCloseConnection;
        public event TNotifyEvent OnAuthenticationSuccess;
        public event TSSHAuthenticationFailedEvent OnAuthenticationFailed;
        public event TSSHAuthenticationKeyboardEvent OnAuthenticationKeyboard;
        public event TSSHKeyValidateEvent OnKeyValidate;
        public event TSSHErrorEvent OnError;

        /// <summary>
        /// Starts the handshake and returns at once; the outcome comes back through the events,
        /// raised on a worker thread.
        /// </summary>
        public void Open()
        {
            _closed = false;
            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            int port = ((IPEndPoint)_listener.LocalEndpoint).Port;

            var acceptThread = new Thread(AcceptRelay) { IsBackground = true, Name = "SSH relay" };
            acceptThread.Start();

            var connectThread = new Thread(() => Connect(port)) { IsBackground = true, Name = "SSH connect" };
            connectThread.Start();
        }

        /// <summary>
        /// Takes the bytes the caller has received (through OnReceive) and hands them to SSH.NET;
        /// bytes that arrive before SSH.NET is attached are kept until it is.
        /// </summary>
        public void DataAvailable()
        {
            byte[] buffer = new byte[ReceiveChunk];
            int written = 0;
            OnReceive?.Invoke(this, ref buffer, buffer.Length, out written);
            if (written <= 0)
            {
                return;
            }

            lock (_relayLock)
            {
                if (_relay == null)
                {
                    _pendingInput.Write(buffer, 0, written);
                    return;
                }
            }
            SendToRelay(buffer, written);
        }

        private void SendToRelay(byte[] buffer, int count)
        {
            try
            {
                _relay.Send(buffer, 0, count, SocketFlags.None);
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
                Close();
            }
        }

        private void AcceptRelay()
        {
            Socket relay;
            try
            {
                relay = _listener.AcceptSocket();
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
                return;
            }
            finally
            {
                _listener.Stop();
            }

            byte[] pending;
            lock (_relayLock)
            {
                _relay = relay;
                pending = _pendingInput.ToArray();
                _pendingInput.SetLength(0);
            }
            if (pending.Length > 0)
            {
                SendToRelay(pending, pending.Length);
            }

            // What SSH.NET writes goes out through the caller.
            byte[] buffer = new byte[ReceiveChunk];
            try
            {
                int read;
                while ((read = relay.Receive(buffer)) > 0)
                {
                    byte[] chunk = new byte[read];
                    Array.Copy(buffer, chunk, read);
                    OnSend?.Invoke(this, chunk);
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
            }
            Close();
        }

        private void Connect(int relayPort)
        {
            var password = new PasswordAuthenticationMethod(UserName ?? string.Empty, Password ?? string.Empty);
            var keyboard = new KeyboardInteractiveAuthenticationMethod(UserName ?? string.Empty);
            keyboard.AuthenticationPrompt += Keyboard_AuthenticationPrompt;
            var connectionInfo = new ConnectionInfo(IPAddress.Loopback.ToString(), relayPort, UserName ?? string.Empty, password, keyboard);

            var client = new SftpClient(connectionInfo);
            client.HostKeyReceived += Client_HostKeyReceived;
            try
            {
                client.Connect();
            }
            catch (SshAuthenticationException)
            {
                client.Dispose();
                OnAuthenticationFailed?.Invoke(this, AuthTypePassword);
                OnError?.Invoke(this, ErrorAuthenticationFailed);
                Close();
                return;
            }
            catch (SshConnectionException ex) when (ex.DisconnectReason == DisconnectReason.HostKeyNotVerifiable)
            {
                client.Dispose();
                OnError?.Invoke(this, ErrorHostKeyRejected);
                Close();
                return;
            }
            catch (Exception)
            {
                client.Dispose();
                OnError?.Invoke(this, ErrorConnectionFailed);
                Close();
                return;
            }

            _client = client;
            OnAuthenticationSuccess?.Invoke(this);
            OnOpenConnection?.Invoke(this);
            if (_tunnelList != null)
            {
                foreach (TElSubsystemSSHTunnel tunnel in _tunnelList.Tunnels)
                {
                    tunnel.User?.ConnectionOpened(client);
                }
            }
        }

        private void Client_HostKeyReceived(object sender, HostKeyEventArgs e)
        {
            // A key is trusted only when a handler says so, as with the original client.
            bool validate = false;
            OnKeyValidate?.Invoke(this, new TElSSHKey(e.HostKeyName, e.HostKey, e.FingerPrint), ref validate);
            e.CanTrust = validate;
        }

        private void Keyboard_AuthenticationPrompt(object sender, AuthenticationPromptEventArgs e)
        {
            var prompts = new TElStringList();
            var echo = new bool[e.Prompts.Count];
            int i = 0;
            foreach (AuthenticationPrompt prompt in e.Prompts)
            {
                prompts.Add(prompt.Request);
                echo[i++] = prompt.IsEchoed;
            }

            var responses = new TElStringList();
            OnAuthenticationKeyboard?.Invoke(this, prompts, echo, responses);

            i = 0;
            foreach (AuthenticationPrompt prompt in e.Prompts)
            {
                // A prompt left unanswered is answered with the password.
                prompt.Response = i < responses.Count ? responses[i] : (Password ?? string.Empty);
                i++;
            }
        }

        /// <summary>
        /// Ends the SSH session once; the tunnels and OnCloseConnection are told.
        /// </summary>
        private void Close()
        {
            if (_closed)
            {
                return;
            }
            _closed = true;

            try
            {
                _listener?.Stop();
            }
            catch (SocketException)
            {
            }
            lock (_relayLock)
            {
                _relay?.Close();
            }

            SftpClient client = _client;
            _client = null;
            client?.Dispose();

            if (_tunnelList != null)
            {
                foreach (TElSubsystemSSHTunnel tunnel in _tunnelList.Tunnels)
                {
                    tunnel.User?.ConnectionClosed();
                }
            }
            OnCloseConnection?.Invoke(this);
        }
    }
}
