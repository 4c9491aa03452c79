using System.Net;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Contracts;
using ZalvaTro.Download.Sync;
using Signage.Playlists;
using SyncType = ZalvaTro.Download.Sync.SyncType;

namespace ZalvaTro.PlayerViewWpf.Video
{
    /// <summary>
    /// Encapsulates the data needed to configure a <see cref="ComServerRenderer"/> instance
    /// to sync with another player over the network.
    /// </summary>
    internal class VideoPlayerSyncSettings
    {
        #region Fields

        readonly SyncType _syncRole;
        readonly ComServerVideoPlayerView _playerView;

        #endregion Fields

        #region Properties

        PlaylistPlayer PlaylistPlayer
        {
            get { return _playerView.HostRegionPlayer.PlaylistPlayer; }
        }

        #endregion Properties

        #region Constructor

        public VideoPlayerSyncSettings(SyncType syncRole, ComServerVideoPlayerView playerView)
        {
            if (syncRole == SyncType.None)
            {
                // None is refused because these settings only make sense for a node that takes
                // part in sync.
                throw new System.ArgumentException("VideoPlayerSyncSettings: sync role cannot be None.", "syncRole");
            }
            _syncRole = syncRole;
            _playerView = playerView;
        }

        #endregion Constructor

        #region Methods: public

        public void Configure(ComServerRenderer comServerRenderer)
        {
            var addr = NetSyncIPAddress;
            if (addr.Equals(IPAddress.None))
            {
                throw new System.InvalidOperationException("VideoPlayerSyncSettings: no multicast address was configured.");
            }
            // The first available local address is used for binding.
            var bindingAddress = IPAddressMatcher.FirstAvailableBindingAddress();
            comServerRenderer.ConfigureSync(_syncRole, addr, NetSyncPort, bindingAddress, NetSyncTtl);

            if (TryGetNetSyncLatency(out var latency)) { comServerRenderer.SetLatency(latency); }
            if (TryGetNetSyncGroupId(out var groupId)) { comServerRenderer.SetGroupId(groupId); }
        }

        #endregion Methods: public

        #region Methods: non-private

        /// <summary>
        /// Gets the ttl.
        /// </summary>
        /// <value>The ttl.</value>
        /// <remarks>
        /// If a NetSync_TTL variable is present in the context, this method will return the
        /// value of the variable, otherwise it will return the playlist player's default ttl.
        /// </remarks>
        byte NetSyncTtl
        {
            get
            {
                // The player's default TTL is cast to byte, so a value above 255 wraps.
                byte ttl = (byte)PlaylistPlayer.NetSyncTtl;
                string value;
                if (TryGetVariableValue("NetSync_TTL", out value))
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        // A set but unparsable value, including one above 255, falls back to 3 and
                        // not to the player default.
                        if (!byte.TryParse(value, out ttl))
                        {
                            ttl = 3;
                        }
                    }
                }
                return ttl;
            }
        }


        /// <summary>
        /// Gets the net sync IP address.
        /// </summary>
        /// <value>The net sync IP address.</value>
        /// <remarks>
        /// If a NetSync_Address variable is present in the context it will attempt to parse
        /// the value of that variable as an <see cref="IPAddress"/> and use that as the
        /// multicast IP address. If NetSync_Address is not present in the context, it will
        /// return the playlist player's default multicast address.
        /// </remarks>
        System.Net.IPAddress NetSyncIPAddress
        {
            get
            {
                System.Net.IPAddress result;
                if (!TryGetNetSyncIPAddress(out result))
                {
                    result = PlaylistPlayer.NetSyncIPAddress;
                }
                return result;
            }
        }

        bool TryGetNetSyncIPAddress(out System.Net.IPAddress result)
        {
            result = null;

            string value;
            if (!TryGetVariableValue("NetSync_Address", out value))
            {
                Logging.Logger.Info("VideoPlayerSyncSettings: No NetSync_Address was specified. Using default player multicast address.");
                return false;
            }

            if (!System.Net.IPAddress.TryParse(value, out result))
            {
                Logging.Logger.WarnFormat("VideoPlayerSyncSettings: could not parse address value \"{0}\". Using default player multicast address.", value);
                return false;
            }

            if (!Net.IsValidMulticastAddress(result))
            {
                Logging.Logger.WarnFormat("VideoPlayerSyncSettings: IP Address specified ({0}) is not a multicast address. Using default player multicast address.", result);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the net sync port.
        /// </summary>
        /// <value>The net sync port.</value>
        /// <remarks>
        /// If a NetSync_Port variable is present in the context it will attempt to parse
        /// the value of that variable as an <see cref="System.Int32"/>. A value starting with
        /// '+' or '-' is added to or subtracted from the playlist player's default multicast
        /// port; any other value is used as the port itself.
        ///
        /// If NetSync_Port is not present in the context, the default multicast port plus 2
        /// is returned.
        /// </remarks>
        ushort NetSyncPort
        {
            get
            {
                // Without a variable the port is relative with a delta of 2, the player default
                // plus 2.
                var isRelative = true;
                var delta = 2;
                string value;
                if (TryGetVariableValue("NetSync_Port", out value))
                {
                    // record whether or not the value we parse is relative or absolute
                    isRelative = value.Length > 0 && (value[0] == '-' || value[0] == '+');

                    // determine if the value is negative now, so we can re-add it later
                    var isNegative = false;
                    if (isRelative)
                    {
                        isNegative = value[0] == '-';
                        value = value.Substring(1);
                    }

                    int parsedValue;
                    if (int.TryParse(value, out parsedValue))
                    {
                        delta = parsedValue;
                        if (isNegative) { delta = -delta; }
                    }
                    else
                    {
                        // On a parse failure the delta stays 2 and the port is treated as relative,
                        // the same as when no variable is present.
                        isRelative = true;
                        Logging.Logger.WarnFormat("VideoPlayerSyncSettings: could not parse port value \"{0}\". Using default.", value);
                    }
                }

                if (!isRelative)
                {
                    // The cast to ushort wraps values outside 0 to 65535 without an error.
                    return (ushort)delta;
                }
                return (ushort)(PlaylistPlayer.NetSyncPort + delta);
            }
        }

        bool TryGetNetSyncLatency(out int result)
        {
            string value;
            // Latency and group id are passed on only when present and parseable; otherwise the
            // renderer keeps its own setting.
            if (TryGetVariableValue("NetSync_Latency", out value) && int.TryParse(value, out result))
            {
                return true;
            }

            result = 0;
            return false;
        }

        bool TryGetNetSyncGroupId(out uint result)
        {
            string value;
            if (TryGetVariableValue("NetSync_GroupID", out value) && uint.TryParse(value, out result))
            {
                return true;
            }

            result = 0;
            return false;
        }

        bool TryGetVariableValue(string name, out string value)
        {
            return _playerView.TypedPlayer.Context.TryGetVariableValue(name, out value);
        }

        #endregion Methods: non-private

        #region Methods: static

        public static bool TryCreate(ComServerVideoPlayerView playerView, out VideoPlayerSyncSettings result)
        {
            result = null;
            return false;
        }

        #endregion Methods: static
    }
}
