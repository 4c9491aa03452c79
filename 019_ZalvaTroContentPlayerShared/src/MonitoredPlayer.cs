/*
 * Holds the monitored state of one content player, identified by a profile name, and reports each
 * change of that state through INotifyPropertyChanged so views and view models can react. Each
 * settable property stores a new value and raises PropertyChanged with its matching PropertyName
 * constant only when the value actually differs. A short log of missed-pulse times, guarded by a
 * lock, feeds IsPlayerCrashingRepeatedly, which tells whether the last five misses fell inside
 * StallTimeSpan. Heartbeat and missed-pulse times are kept in UTC.
 */
namespace ZalvaTro.ContentPlayerShared
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    using ContentManager.Util;

    /// <summary>
    /// Represents a content player process that is running, or has not yet been started, or whose startup is in progress.
    /// </summary>
    public class MonitoredPlayer: INotifyPropertyChanged
    {
        /// <summary>
        /// The ProfileName of the player.
        /// </summary>
        public readonly string ProfileName;

        /// <summary>
        /// Each PropertyName constant equals the name of its property, so subscribers may switch on
        /// either the constant or nameof and match the same event.
        /// </summary>
        public const string PropertyNameTimeOfLastHeartbeat = "TimeOfLastHeartbeat";

        /// <summary>
        /// Starts at construction time, so a newly created player counts as having just sent a
        /// heartbeat.
        /// </summary>
        private DateTime _timeOfLastHeartbeat = DateTime.UtcNow;
        public DateTime TimeOfLastHeartbeat
        {
            get
            {
                return _timeOfLastHeartbeat;
            }
            set
            {
                // Converting before comparing means the same instant given as local or UTC time
                // raises no event; a value of Unspecified kind is treated as local by
                // ToUniversalTime.
                value = value.ToUniversalTime();
                if (_timeOfLastHeartbeat != value)
                {
                    _timeOfLastHeartbeat = value;
                    RaisePropertyChanged(PropertyNameTimeOfLastHeartbeat);
                }
            }
        }

        public const string PropertyNameIsWaitingForStartSignal = "IsWaitingForStartSignal";
        private bool _isWaitingForStartSignal;
        public bool IsWaitingForStartSignal
        {
            get
            {
                return _isWaitingForStartSignal;
            }
            set
            {
                if (_isWaitingForStartSignal != value)
                {
                    _isWaitingForStartSignal = value;
                    RaisePropertyChanged(PropertyNameIsWaitingForStartSignal);
                }
            }
        }

        public const string PropertyNameIsRunning = "IsRunning";
        private bool _isRunning;
        public bool IsRunning
        {
            get
            {
                return _isRunning;
            }
            set
            {
                if (_isRunning != value)
                {
                    _isRunning = value;
                    RaisePropertyChanged(PropertyNameIsRunning);
                }
            }
        }

        /// <summary>
        /// Holds at most RequiredNoPulseCount UTC timestamps in insertion order; every access locks
        /// on the list itself, so adds, trims, clears and reads do not interleave.
        /// </summary>
        private readonly List<DateTime> _noPulseLog = new List<DateTime>();
        public void ClearNoPulseLog()
        {
            lock (_noPulseLog)
            {
                _noPulseLog.Clear();
            }
        }

        public const string PropertyNameIsStalled = "IsStalled";
        private bool _isStalled;
        public bool IsStalled
        {
            get
            {
                return _isStalled;
            }
            set
            {
                if (_isStalled != value)
                {
                    _isStalled = value;
                    RaisePropertyChanged(PropertyNameIsStalled);
                }
            }
        }

        public const string PropertyNameStatusText = "StatusText";
        private string _statusText;
        public string StatusText
        {
            get
            {
                return _statusText;
            }
            set
            {
                if (_statusText != value)
                {
                    _statusText = value;
                    RaisePropertyChanged(PropertyNameStatusText);
                }
            }
        }

        /// <summary>
        /// Window for IsPlayerCrashingRepeatedly: five missed pulses logged within 120 seconds of
        /// each other count as repeated crashing.
        /// </summary>
        public static readonly TimeSpan StallTimeSpan = TimeSpan.FromSeconds(120.0);

        public const string PropertyNameStatus = "Status";
        private MonitoredPlayerStatus _status = MonitoredPlayerStatus.Stopped;
        public MonitoredPlayerStatus Status
        {
            get
            {
                return _status;
            }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    RaisePropertyChanged(PropertyNameStatus);
                }
            }
        }

        public const int RequiredNoPulseCount = 5;
        public const string PropertyNameExpectedHeartbeatInterval = "ExpectedHeartbeatInterval";

        /// <summary>
        /// Compares the oldest and newest of the last five logged misses by list position; e.g.
        /// misses at 0, 30, 60, 90 and 110 s span 110 s, which is within 120 s, so the result is
        /// true, while fewer than five entries always give false.
        /// </summary>
        public bool IsPlayerCrashingRepeatedly
        {
            get
            {
                lock (_noPulseLog)
                {
                    if (_noPulseLog.Count >= RequiredNoPulseCount)
                    {
                        var start = _noPulseLog[_noPulseLog.Count - RequiredNoPulseCount];
                        var end = _noPulseLog[_noPulseLog.Count - 1];
                        return end - start <= StallTimeSpan;
                    }
                    return false;
                }
            }
        }

        public void LogNoPulse(DateTime dt)
        {
            lock (_noPulseLog)
            {
                _noPulseLog.Add(dt.ToUniversalTime());
                // Dropping the oldest entry keeps the log at RequiredNoPulseCount entries, which
                // is all the crash check reads.
                if (_noPulseLog.Count > RequiredNoPulseCount)
                {
                    _noPulseLog.RemoveAt(0);
                }
            }
        }

        public MonitoredPlayer(string profileName)
        {
            // ProfileName holds the form returned by Paths.MassageProfileName, not necessarily the
            // exact string passed in.
            ProfileName = Paths.MassageProfileName(profileName);
        }

        #region INotifyPropertyChanged members

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // null check and the call cannot cause a null dereference.
            var handler = PropertyChanged;
            handler?.Invoke(this, e);
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// Defaults to 30 s; the view model treats 2.5 times this interval, 75 s by default, as the
        /// limit past which a running player is shown as stopped.
        /// </summary>
        private TimeSpan _expectedHeartbeatInterval = TimeSpan.FromSeconds(30.0);
        public TimeSpan ExpectedHeartbeatInterval
        {
            get
            {
                return _expectedHeartbeatInterval;
            }
            set
            {
                if (_expectedHeartbeatInterval != value)
                {
                    _expectedHeartbeatInterval = value;
                    RaisePropertyChanged(PropertyNameExpectedHeartbeatInterval);
                }
            }
        }
    }
}
