/*
 * Works out the effective multicast sync settings for a channel: sync role, group address, port
 * and TTL. Each value is taken from the channel's expression when present, otherwise from the
 * device setting, and is evaluated as markup against the live data container. Unparsable or
 * invalid values fall back to fixed defaults. Update compares the new values against the stored
 * ones, reports which changed, and then stores them all. The order matters: the address default
 * depends on the role, and the port default depends on the resolved address.
 */
using System;
using System.Net;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Markup;
using ZalvaTro.Download.Sync;
using Signage.Playlists;
using SyncType = ZalvaTro.Download.Sync.SyncType;

namespace Signage.Sync
{
    /// <summary>
    /// Properties start unset (no role, IPAddress.None, port 0, TTL 0) until Update is called.
    /// </summary>
    internal class MulticastConfiguration
    {
        /// <summary>
        /// Source of the channel-level expressions, which take precedence over the device settings.
        /// </summary>
        private readonly Channel _channel;
        /// <summary>
        /// Data context passed to the markup evaluator when resolving expressions.
        /// </summary>
        private readonly LiveDataContainer _container;

        public MulticastConfiguration(Channel channel, LiveDataContainer container)
        {
            this._channel = channel;
            this._container = container;
            this.DefaultSyncRole = SyncType.None;
            this.IPAddress = IPAddress.None;
            this.Port = 0;
        }

        public SyncType DefaultSyncRole { get; private set; }

        public IPAddress IPAddress { get; private set; }

        public int Ttl { get; private set; }

        public ushort Port { get; private set; }

        public MulticastConfigurationUpdateResult Update(
            string deviceSettingsSyncTypeExpr,
            string deviceSettingsIPAddressExpr,
            string deviceSettingsPortExpr,
            int ttlFromVarOrDeviceOrDefault,
            bool isTtlSetFromNetSync_TTLVar)
        {
            // All flags start false. Each is set by comparing a newly computed value with the
            // stored property before any property is overwritten.
            MulticastConfigurationUpdateResult result = new MulticastConfigurationUpdateResult();

            // --- Sync Type ---

            SyncType syncRole = this.ComputeDefaultSyncRole(deviceSettingsSyncTypeExpr);
            // Compared against the previous role before it is replaced at the end of Update.
            result.DidSyncRoleChange = syncRole != this.DefaultSyncRole;

            // --- IP Address ---
            IPAddress ipAddress = this.ComputeIPAddress(deviceSettingsIPAddressExpr);
            // A role without an address gets the default address; with no role and no address the
            // address stays None.
            if (ipAddress.Equals(IPAddress.None) && syncRole != SyncType.None)
            {
                ipAddress = this.DefaultIPAddress;
                Logging.Logger.WarnFormat(
                    nameof(MulticastConfiguration) + ": Address was not specified, but sync role was. Using default address of {0}",
                    ipAddress);
            }
            // IPAddress.Equals compares address values, so a freshly built default that equals the
            // stored one counts as no change.
            result.DidIPAddressChange = !ipAddress.Equals(this.IPAddress);

            // --- Port ---
            ushort port = this.ComputePort(deviceSettingsPortExpr);
            // ComputePort returns 0 only when no port expression exists. Example: role set and no
            // address or port given gives the default address, and because that address is not
            // None, port 0 becomes DefaultPort.
            if ((port == 0) && (!ipAddress.Equals(IPAddress.None)))
            {
                port = DefaultPort;
                Logging.Logger.WarnFormat(
                    nameof(MulticastConfiguration) + ": Port was not specified, but sync role/address was. Using" +
                    " default port of {0}",
                    port);
            }
            result.DidPortChange = port != Port;

            // --- TTL ---
            // if network sync has explicitly set a time to live, then always use that value
            int ttl = ttlFromVarOrDeviceOrDefault;
            // The TTL passed in wins when it came from the network sync variable. Otherwise a
            // non-zero channel TTL replaces it; a channel TTL of 0 means "not set".
            if (!isTtlSetFromNetSync_TTLVar && _channel.MulticastTtl != 0)
            {
                // The channel can set the TTL explicitly (interactive site only)
                ttl = _channel.MulticastTtl;
            }

            result.DidTtlChange = ttl != Ttl;

            // --- Update our state.

            this.DefaultSyncRole = syncRole;
            // Properties are written only after every change flag is computed, so the flags
            // reflect old versus new values.
            this.IPAddress = ipAddress;
            this.Port = port;
            this.Ttl = ttl;

            return result;
        }

        /// <summary>
        /// The channel expression wins over the device one. Returns None when both are empty or the
        /// evaluated text does not parse as a sync type.
        /// </summary>
        private SyncType ComputeDefaultSyncRole(string deviceSettingsSyncRoleExpr)
        {
            string syncRoleExpr = this._channel.SyncTypeExpr;
            if (String.IsNullOrEmpty(syncRoleExpr))
            {
                // Nothing in the channel; use the device setting
                syncRoleExpr = deviceSettingsSyncRoleExpr;
            }

            // Still nothing? use default
            if (String.IsNullOrEmpty(syncRoleExpr))
            {
                // No expression anywhere means no sync role rather than an error.
                return SyncType.None;
            }

            // Have a role -- see if we can parse it
            string syncRole = this.MarkupValue(syncRoleExpr);
            // The markup is evaluated first; the parse below sees the evaluated text, not the raw
            // expression.
            SyncType result;
            if (!PlaylistPlayer.TryParseSyncType(syncRole, out result))
            {
                Logging.Logger.WarnFormat(
                    nameof(MulticastConfiguration) + ": Sync role expression \"{0}\" " +
                    "yielded unparsable value \"{1}\". Assuming no sync.",
                    syncRoleExpr, syncRole);
                // An unparsable role is treated as no sync, which in Update also leaves the
                // address None when none was given.
                result = SyncType.None;
            }
            return result;
        }

        /// <summary>
        /// Returns None only when no expression exists. Text that does not parse, or parses but is
        /// rejected by Net.IsValidMulticastAddress, is replaced by the default address.
        /// </summary>
        private IPAddress ComputeIPAddress(string deviceSettingsIPAddressExpr)
        {
            // Figure out the effective IP address to use
            string addressExpr = this._channel.MulticastIPAddressExpr;
            if (String.IsNullOrEmpty(addressExpr))
            {
                // Nothing in the channel; use the device setting
                addressExpr = deviceSettingsIPAddressExpr;
            }

            // Still nothing? use default
            if (String.IsNullOrEmpty(addressExpr))
            {
                // None tells Update that no address was given, so it can apply the role-based
                // default.
                return IPAddress.None;
            }

            // Have an address -- see if we can parse it
            string addressRaw = this.MarkupValue(addressExpr);
            IPAddress m;
            if (!IPAddress.TryParse(addressRaw, out m))
            {
                Logging.Logger.WarnFormat(
                    nameof(MulticastConfiguration) + ": Unable to parse address text \"{0}\". " +
                    "Using default address of {1}",
                    addressRaw, this.DefaultIPAddress);
                // A bad address falls back to the default here, so Update's None check does not
                // fire for it.
                m = this.DefaultIPAddress;
            }
            else if (!Net.IsValidMulticastAddress(m))
            {
                Logging.Logger.WarnFormat(
                    nameof(MulticastConfiguration) + ": IP Address specified ({0}) is not a address. " +
                    "Using default address of {1}.",
                    m, this.DefaultIPAddress);
                // An address that parses but fails the multicast check is also replaced rather
                // than kept.
                m = this.DefaultIPAddress;
            }
            return m;
        }

        /// <summary>
        /// A new instance is built on each access; callers compare it by value through Equals.
        /// </summary>
        private IPAddress DefaultIPAddress => new IPAddress(new byte[] { 225, 1, 1, 10 });

        /// <summary>
        /// Used when a port expression is present but invalid, and when Update needs a port for a
        /// resolved address.
        /// </summary>
        private const ushort DefaultPort = 14002;

        /// <summary>
        /// Returns 0 only for a missing expression. Non-numeric or out-of-range text such as
        /// "70000" or "-1" fails ushort parsing and gives DefaultPort, as does an explicit 0.
        /// </summary>
        private ushort ComputePort(string deviceSettingsPortExpr)
        {
            // Do the same as we did with the address, now for port
            string portExpr = this._channel.MulticastPortExpr;
            if (String.IsNullOrEmpty(portExpr))
            {
                // Nothing in the channel; use the device setting
                portExpr = deviceSettingsPortExpr;
            }
            // Still nothing? use default
            if (String.IsNullOrEmpty(portExpr))
            {
                // 0 means "not specified" to Update, which then decides from the address whether a
                // default is needed.
                return 0;
            }

            // Have a port value -- see if we can parse it
            string portRaw = this.MarkupValue(portExpr);
            ushort p;
            if (!ushort.TryParse(portRaw, out p))
            {
                Logging.Logger.WarnFormat(
                    nameof(MulticastConfiguration) + ": Unable to parse the text \"{0}\" as a port number. " +
                    "Using default port of {1}.",
                    portRaw, DefaultPort);
                p = DefaultPort;
            }
            else if (p == 0)
            {
                Logging.Logger.WarnFormat(
                    nameof(MulticastConfiguration) + ": Multicast port specified ({0}) was not valid. " +
                    "Using default multicast port of {1}",
                    p, DefaultPort);
                // An explicit 0 is replaced here because 0 is reserved as the "not specified"
                // value.
                p = DefaultPort;
            }
            return p;
        }

        /// <summary>
        /// A new Evaluator is created for each call and resolves the markup against the live data
        /// container.
        /// </summary>
        private string MarkupValue(string markup)
        {
            Evaluator evaluator = new Evaluator();
            return evaluator.Value(markup, this._container);
        }
    }

    /// <summary>
    /// Returned by value from Update; the four flags let callers decide which parts of the
    /// multicast setup need rebuilding.
    /// </summary>
    internal struct MulticastConfigurationUpdateResult
    {
        public bool DidSyncRoleChange { get; set; }
        public bool DidIPAddressChange { get; set; }
        public bool DidPortChange { get; set; }
        public bool DidTtlChange { get; set; }
    }
}
