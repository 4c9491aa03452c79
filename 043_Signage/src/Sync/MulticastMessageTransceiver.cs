/*
 * Carries sync packets over a single multicast group through a MulticastTransceiver. Outgoing
 * packets are serialized to a string, encoded as UTF-8 and sent asynchronously. Received datagrams
 * are decoded on a separate task, rebuilt as SyncPackets and routed by message type to one of two
 * callbacks. Receiving starts only after Initialize joins the group, while sending can be used at
 * any time. Dispose clears both callbacks and releases the transceiver.
 */
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download.Sync;

namespace Signage.Sync
{
    /// <summary>
    /// An abstraction for SyncPacket transmission and reception bound to one IP Address, one port,
    /// that uses <see cref="MulticastTransceiver" />.
    /// </summary>
    /// <remarks>
    /// The dependency on SyncPacket is an undesirable dependency in this low-level multicast class.
    /// But the assumption is that this class will really only ever be used with the SyncPacket payload.
    /// Code duplication of serialization, error checking is a current worse alternative.
    /// </remarks>
    public class MulticastMessageTransceiver : IDisposable
    {

        /// <summary>
        /// Set to null during disposal so the transceiver is released only once.
        /// </summary>
        private MulticastTransceiver _multicastTransceiver;

        public MulticastMessageTransceiver(IPAddress multicastAddress, ushort multicastPort, int multicastTtl)
        {
            // The local binding address comes from IPAddressMatcher; the group, port and TTL come
            // from the caller.
            IPAddress bindAddress = IPAddressMatcher.FirstAvailableBindingAddress();
            this._multicastTransceiver = new MulticastTransceiver(
                bindAddress, multicastAddress, multicastPort, multicastTtl);
        }

        public bool IsInitialized { get; private set; }

        public void Initialize()
        {
            // Calling Initialize more than once does nothing, which avoids the transceiver's
            // exception when a group is joined twice.
            if (this.IsInitialized)
            {
                return;
            }
            this._multicastTransceiver.JoinMulticastGroup(
                PacketReceived);
            this.IsInitialized = true;
        }

        /// <summary>
        /// Runs on the transceiver's receive callback, which re-arms its receive before invoking
        /// this.
        /// </summary>
        private void PacketReceived(IPEndPoint remoteEndpoint, byte[] payload)
        {
            if (payload == null)
            {
                Logging.Logger.Error("MulticastMessageTransceiver: received payload was null.");
                return;
            }

            // Process on different stack
            Task.Factory.StartNew(new Action<object>(this.ProcessPacketTask), payload);
        }

        private void ProcessPacketTask(object arg)
        {
            try
            {
                // The payload was checked as non-null before the task was queued.
                byte[] payload = (byte[])arg;
                var syncPacket = SyncPacket.FromSerialized(this.BytesToMessage(payload));
                this.NotifyMessageReceived(syncPacket);
            }
            catch (Exception ex)
            {
                // Any failure here, such as bad text, a wrong cast or an unknown message type, is
                // logged and that packet is dropped; later packets are still processed.
                Logging.Logger.Error(
                    "MulticastMessageTransceiver: Error processing packet.", ex);
            }
        }

        private string BytesToMessage(byte[] bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }
            return Encoding.UTF8.GetString(bytes);
        }

        private void NotifyMessageReceived(SyncPacket packet)
        {
            // Both script and player-command messages are turned into an InteractiveClickBehavior
            // and go to the same callback; only content sync messages use the other one.
            switch (packet.MessageType)
            {
                case "ContentSync":
                    this.InvokeContentSyncMessageCallback(
                        (ContentSyncMessage)packet.MessageData);
                    break;
                case "ExecuteScript":
                    ExecuteScriptMessage aes = (ExecuteScriptMessage)packet.MessageData;
                    this.InvokeInteractiveBehaviorCallback(aes.ToBehavior());
                    break;
                case "PlayerCommand":
                    PlayerCommandMessage sgm = (PlayerCommandMessage)packet.MessageData;
                    this.InvokeInteractiveBehaviorCallback(
                        (sgm).ToBehavior());
                    break;
                default:
                    // Thrown to ProcessPacketTask, which logs it, so an unknown type never reaches
                    // a callback.
                    throw new ArgumentException("Unknown SyncPacket message type: " + packet.MessageType);
            }
        }

        /// <summary>
        /// Invoked on the processing task's thread; while null, content sync messages are dropped.
        /// </summary>
        public Action<ContentSyncMessage> ContentSyncMessageCallback { get; set; }

        void InvokeContentSyncMessageCallback(
            ContentSyncMessage contentSyncMessage)
        {
            ContentSyncMessageCallback?.Invoke(contentSyncMessage);
        }

        /// <summary>
        /// Receives behaviors from both ExecuteScript and PlayerCommand messages; while null, they
        /// are dropped.
        /// </summary>
        public Action<InteractiveClickBehavior> InteractiveBehaviorMessageCallback { get; set; }

        private void InvokeInteractiveBehaviorCallback(InteractiveClickBehavior message)
        {
            InteractiveBehaviorMessageCallback?.Invoke(message);
        }

        public Task<int> SendSyncPacket(SyncPacket packet)
        {
            byte[] bytes = this.MessageToBytes(packet.ToSerialized());
            int messageLength = bytes.Length;
            // The returned task completes with the number of bytes the underlying UdpClient sent.
            return this._multicastTransceiver.SendAsync(bytes, (ushort)messageLength);
        }

        private byte[] MessageToBytes(string message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
            return Encoding.UTF8.GetBytes(message);
        }

        public bool IsDisposed { get; private set; }

        ~MulticastMessageTransceiver()
        {
            // When finalizing, only the disposed flag is set; the transceiver and callbacks are
            // not touched.
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls harmless.
            if (this.IsDisposed)
            {
                return;
            }
            if (disposing)
            {
                // Clearing the callbacks stops a packet task that is still running from reaching a
                // handler after disposal.
                this.ContentSyncMessageCallback = null;
                this.InteractiveBehaviorMessageCallback = null;
                this.DisposeMulticastTransceiver();
            }
            this.IsDisposed = true;
        }

        private void DisposeMulticastTransceiver()
        {
            MulticastTransceiver transceiver = this._multicastTransceiver;
            this._multicastTransceiver = null;
            if (transceiver != null)
            {
                transceiver.Dispose();
            }
        }
    }
}
