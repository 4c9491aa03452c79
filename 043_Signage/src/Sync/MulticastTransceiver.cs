/*
 * Wraps one UdpClient that sends datagrams to a fixed multicast group and port and, once a group
 * is joined, receives from it. The client is created lazily by the first send or join, and a lock
 * guards the field that holds it. Joining binds the socket to the local address and group port,
 * starts a receive loop, sets the multicast TTL and joins the group. The receive loop re-arms
 * itself after each datagram until disposal swaps the client out, after which the loop stops.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using ContentManager.Util;

namespace Signage.Sync
{
    /// <summary>
    /// Provides access to UDP Multicasting for transmission.
    /// </summary>
    public class MulticastTransceiver : IDisposable
    {
        /// <summary>
        /// Guards the reads and writes of _udpClient shared by senders, the receive callback and
        /// disposal.
        /// </summary>
        private readonly object _udpClientLock = new object();

        private readonly IPAddress _bindAddress;
        private readonly IPAddress _multicastAddress;
        private readonly int _multicastTtl;
        private readonly IPEndPoint _destEndPoint;
        /// <summary>
        /// Null until the first send or join, and again after disposal; read through UdpClient or
        /// EnsureUdpClientCreated.
        /// </summary>
        private UdpClient _udpClient;
        /// <summary>
        /// Being non-null marks the group as joined; cleared when the group is dropped in
        /// DisposeUdpClient.
        /// </summary>
        private Action<IPEndPoint, byte[]> _packetReceivedCallback;

        // Threadsafe accessor
        private UdpClient UdpClient
        {
            get
            {
                lock (this._udpClientLock)
                {
                    return this._udpClient;
                }
            }
        }

        /// <summary>
        /// True only after JoinMulticastGroup has completed and until disposal drops the group.
        /// </summary>
        private bool HasJoinedGroup => this._packetReceivedCallback != null;

        public MulticastTransceiver(
            IPAddress bindAddress,
            IPAddress multicastAddress, ushort multicastPort,
            int multicastTtl)
        {
            if (bindAddress == null)
            {
                throw new ArgumentNullException(nameof(bindAddress));
            }
            if (multicastAddress == null)
            {
                throw new ArgumentNullException(nameof(multicastAddress));
            }
            // Port 0 is refused because _destEndPoint supplies both the send target and the local
            // bind port.
            if (multicastPort == 0)
            {
                throw new ArgumentException("Invalid port number: " + multicastPort, nameof(multicastPort));
            }
            this._bindAddress = bindAddress;
            this._multicastAddress = multicastAddress;
            this._multicastTtl = multicastTtl;
            this._destEndPoint = new IPEndPoint(this._multicastAddress, multicastPort);
        }

        /// <summary>
        /// Concurrent callers get the same client because the check and the assignment happen
        /// inside the lock.
        /// </summary>
        private UdpClient EnsureUdpClientCreated()
        {
            UdpClient client;
            lock (this._udpClientLock)
            {
                if (this._udpClient != null)
                {
                    return this._udpClient;
                }
                client = this._udpClient = new UdpClient();
            }
            // ReuseAddress lets other sockets bind the same port; it has to be set before Bind,
            // which is why JoinMulticastGroup calls this first.
            client.Client.SetSocketOption(
                SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            // This sets the unicast TTL only; the multicast TTL is applied separately in
            // SetMulticastTTL.
            client.Ttl = 128;
            return client;
        }

        public void JoinMulticastGroup(
            Action<IPEndPoint, byte[]> callback)
        {
            if (this.HasJoinedGroup)
            {
                throw new InvalidOperationException(
                    $"{nameof(MulticastTransceiver)}.{nameof(this.JoinMulticastGroup)}: In group already.");
            }

            UdpClient client = this.EnsureUdpClientCreated();
            IPEndPoint boundAddress = new IPEndPoint(this._bindAddress, this._destEndPoint.Port);
            // Binds to the given local address on the group's port so datagrams sent to that port
            // arrive here.
            client.Client.Bind(boundAddress);
            client.BeginReceive(ReceiveCallback, null);
            this.SetMulticastTTL(this._multicastTtl, ref client);
            client.JoinMulticastGroup(this._multicastAddress);
            // The callback is stored last, so a datagram arriving between BeginReceive and this
            // line is received but delivered to no one.
            this._packetReceivedCallback = callback;
        }

        private void SetMulticastTTL(int ttl, ref UdpClient udpClient)
        {
            // Values outside 1–128 are replaced with 3; for example 0 and 200 both become 3.
            if (ttl < 1 || ttl > 128)
            {
                Logging.Logger.Warn(
                    "Invalid value for ttl of " + ttl + ". Value must be greater than 0 and less than 128." +
                    " Setting TTL = 3.");
                ttl = 3;
            }
            if (udpClient == null)
            {
                Logging.Logger.Warn(
                    "Failed to set socket options for multicast because UDP Client is null.");
                return;
            }
            udpClient.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, ttl);
        }

        private void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                // Null after DisposeUdpClient, which ends the loop because no further receive is
                // started.
                UdpClient client = this.UdpClient;
                if (client == null)
                {
                    return;
                }
                IPEndPoint ip = new IPEndPoint(IPAddress.Any, 0);
                byte[] bytes;
                try
                {
                    bytes = client.EndReceive(ar, ref ip);
                }
                finally
                {
                    // Re-armed in finally so one failing EndReceive does not stop later datagrams
                    // from being received.
                    client.BeginReceive(ReceiveCallback, null);
                }

                Action<IPEndPoint, byte[]> callback = this._packetReceivedCallback;
                // Read once into a local so a concurrent disposal clearing the field cannot cause
                // a null call.
                callback?.Invoke(ip, bytes);
            }
            catch (ObjectDisposedException)
            {
                // Closing down the app and client disposed out from underneath us.
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("MulticastTransceiver: Error retrieving data.", ex);
            }
        }

        public void Send(byte[] datagram, ushort length)
        {
            UdpClient client = this.EnsureUdpClientCreated();
            // A short send is reported as an exception rather than a return value.
            if (client.Send(datagram, length, this._destEndPoint) != length)
            {
                throw new ArgumentException("MulticastTransceiver: send length mismatch.");
            }
        }

        public Task<int> SendAsync(byte[] datagram, ushort length)
        {
            UdpClient client = this.EnsureUdpClientCreated();
            // Creates the client if needed, so sending works without joining the group.
            return client.SendAsync(datagram, length, this._destEndPoint);
        }

        ~MulticastTransceiver()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only an explicit Dispose releases the socket; the finalizer path does nothing.
            if (disposing)
            {
                this.DisposeUdpClient();
            }
        }

        private void DisposeUdpClient()
        {
            UdpClient udpClient;
            // Swapping the field under the lock makes the receive callback see null and stop
            // re-arming.
            lock (this._udpClientLock)
            {
                udpClient = this._udpClient;
                this._udpClient = null;
            }

            try
            {
                if (udpClient != null)
                {
                    // The group is dropped only if it was joined.
                    if (this._packetReceivedCallback != null)
                    {
                        udpClient.DropMulticastGroup(this._multicastAddress);
                        this._packetReceivedCallback = null;
                    }
                    udpClient.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors while dropping the group or closing are logged instead of thrown, so
                // Dispose does not throw for them.
                Logging.Logger.Error("Error disposing MulticastTransceiver.", ex);
            }
        }
    }
}
