/*
 * Exposes one selected MonitoredPlayer, obtained from a ContentPlayerMonitorCore, to a user
 * interface, together with the case-insensitively sorted profile names, a derived status and
 * status text, and whether Start and Stop should be enabled. Selecting a player subscribes the
 * view model to that player's PropertyChanged and unsubscribes it from the previous one. Heartbeat
 * and running changes from the player drive UpdateSelectedPlayerStatus, which writes Status and
 * StatusText back onto the player. Those writes return as player events, which the view model
 * re-raises as changes of its own SelectedPlayerStatus and SelectedPlayerStatusText.
 */
namespace ZalvaTro.ContentPlayerShared
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    public class MonitoredPlayerViewModel: INotifyPropertyChanged
    {
        private readonly ContentPlayerMonitorCore _core;

        public MonitoredPlayerViewModel(ContentPlayerMonitorCore core)
        {
            _core = core;
            // Any profile-set change from the core is reported as a change of PlayerProfileNames,
            // so bound lists re-read the sorted names.
            _core.PlayerProfilesChanged += Core_PlayerProfilesChanged;
        }

        private void Core_PlayerProfilesChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(PlayerProfileNames));
        }

        public IEnumerable<string>? PlayerProfileNames
        {
            get
            {
                var d = _core.PlayerProfiles;
                // Returns null when the core has no profile dictionary; otherwise the keys sorted
                // ignoring case, e.g. beta, Alpha, gamma become Alpha, beta, gamma. The query is
                // deferred, so it reads the dictionary each time it is enumerated.
                return d?.Keys.OrderBy(k => k, StringComparer.OrdinalIgnoreCase);
            }
        }

        public const string PropertyNameSelectedPlayer = "SelectedPlayer";
        private MonitoredPlayer? _selectedPlayer;

        private void SelectedPlayer_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only these property names are handled; changes to IsWaitingForStartSignal, IsStalled
            // or ExpectedHeartbeatInterval do not re-evaluate the status until the next heartbeat
            // or running change.
            switch (e.PropertyName)
            {
                case MonitoredPlayer.PropertyNameTimeOfLastHeartbeat:
                case nameof(MonitoredPlayer.IsRunning):
                    UpdateSelectedPlayerStatus();
                    break;

                // These include the changes UpdateSelectedPlayerStatus writes onto the player;
                // forwarding them lets bindings on the view model's own status properties refresh.
                case nameof(MonitoredPlayer.Status):
                    RaisePropertyChanged(nameof(SelectedPlayerStatus));
                    break;

                case MonitoredPlayer.PropertyNameStatusText:
                    RaisePropertyChanged(nameof(SelectedPlayerStatusText));
                    break;
            }
        }

        public MonitoredPlayer SelectedPlayer
        {
            get
            {
                return _selectedPlayer;
            }
        }

        public void SelectPlayerByProfileName(string profileName)
        {
            SetSelectedPlayer(_core.FindOrCreatePlayer(profileName));
        }

        private void SetSelectedPlayer(MonitoredPlayer? newPlayer)
        {
            // Reselecting the same instance returns early, so no events fire and no handler is
            // attached twice.
            if (_selectedPlayer == newPlayer) return;

            if (_selectedPlayer != null)
            {
                // Detaching before switching ensures only the current selection's events reach
                // SelectedPlayer_PropertyChanged.
                _selectedPlayer.PropertyChanged -= SelectedPlayer_PropertyChanged;
            }

            _selectedPlayer = newPlayer;

            if (_selectedPlayer != null)
            {
                _selectedPlayer.PropertyChanged += SelectedPlayer_PropertyChanged;
            }

            RaisePropertyChanged(PropertyNameSelectedPlayer);
            // Recomputes status for the new selection; with null it only refreshes the Start and
            // Stop enabled flags.
            UpdateSelectedPlayerStatus();
        }

        public MonitoredPlayerStatus SelectedPlayerStatus
        {
            get
            {
                var p = SelectedPlayer;
                if (p != null)
                {
                    return p.Status;
                }
                return MonitoredPlayerStatus.Stopped;
            }
        }

        public string? SelectedPlayerStatusText
        {
            get
            {
                var p = SelectedPlayer;
                if (p != null)
                {
                    return p.StatusText;
                }
                return null;
            }
        }

        internal static TimeSpan MaximumAllowedHeartbeatInterval(TimeSpan expectedHeartbeatInterval)
        {
            // Allows two and a half expected intervals; e.g. 30 s gives 75 s and 4 s gives 10 s.
            return TimeSpan.FromMilliseconds(expectedHeartbeatInterval.TotalMilliseconds * 2.5);
        }

        private string? _statusBarText;
        public string? StatusBarText
        {
            get
            {
                return _statusBarText;
            }
            set
            {
                // String.Equals here compares ordinally and treats two nulls as equal, so setting
                // null over null raises nothing.
                if (!String.Equals(_statusBarText, value))
                {
                    _statusBarText = value;
                    RaisePropertyChanged(nameof(StatusBarText));
                }
            }
        }

        private string? _ipAddress;
        public string? IpAddress
        {
            get
            {
                return _ipAddress;
            }
            set
            {
                if (!String.Equals(_ipAddress, value))
                {
                    _ipAddress = value;
                    RaisePropertyChanged(nameof(IpAddress));
                }
            }
        }

        private void UpdateSelectedPlayerStatus()
        {
            // Raised first and unconditionally because both flags depend on the selection and on
            // IsRunning, including when no player is selected.
            RaisePropertyChanged(PropertyNameIsStartEnabled);
            RaisePropertyChanged(PropertyNameIsStopEnabled);
            var player = SelectedPlayer;
            if (player == null) return;
            if (player.IsRunning)
            {
                // With the default 30 s interval and 75 s limit: a heartbeat 20 s old gives
                // Running, or Starting if the player awaits its start signal; 50 s old gives
                // Unresponsive; 80 s old gives Stopped. Within this class, elapsed time alone
                // never calls this method; it runs on selection, heartbeat or IsRunning changes.
                var heartbeatAge = DateTime.UtcNow - player.TimeOfLastHeartbeat;
                var maximumAllowedHeartbeatInterval = MaximumAllowedHeartbeatInterval(player.ExpectedHeartbeatInterval);
                if (heartbeatAge <= maximumAllowedHeartbeatInterval)
                {
                    // Checked before IsWaitingForStartSignal, so a late heartbeat shows
                    // Unresponsive even while the player is starting.
                    if (heartbeatAge > player.ExpectedHeartbeatInterval)
                    {
                        player.StatusText = "Unresponsive";
                        // StatusText is set before Status, so the text event reaches listeners
                        // first; each setter raises its event only if the value differs.
                        player.Status = MonitoredPlayerStatus.Unresponsive;
                    }
                    else if (player.IsWaitingForStartSignal)
                    {
                        player.StatusText = "Starting";
                        player.Status = MonitoredPlayerStatus.Working;
                    }
                    else
                    {
                        player.StatusText = "Running";
                        player.Status = MonitoredPlayerStatus.Running;
                    }
                }
                else
                {
                    player.StatusText = "Stopped";
                    player.Status = MonitoredPlayerStatus.Stopped;
                }
            }
            else
            {
                player.StatusText = "Stopped";
                player.Status = MonitoredPlayerStatus.Stopped;
            }
        }

        public const string PropertyNameIsStopEnabled = "IsStopEnabled";

        /// <summary>
        /// For a selected player Start and Stop are mutually exclusive, and both are false when
        /// nothing is selected.
        /// </summary>
        public bool IsStopEnabled
        {
            get
            {
                var sp = SelectedPlayer;
                return sp != null && sp.IsRunning;
            }
        }

        public const string PropertyNameIsStartEnabled = "IsStartEnabled";

        public bool IsStartEnabled
        {
            get
            {
                var sp = SelectedPlayer;
                return sp != null && !sp.IsRunning;
            }
        }

        #region INotifyPropertyChanged members

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, e);
        }

        private void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
