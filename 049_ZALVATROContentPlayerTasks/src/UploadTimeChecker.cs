using ContentManager.Util;
using static Logging;
using System;

namespace ZALVATRO.ContentPlayerTasks
{
    /// <summary>
    /// Handles initial uploads for failover players. Initial uploads are restart-dependent 
    /// - not relative to the status signal time. The failover player will hit the
    /// initial upload if:
    ///   - The last successful upload is not known, OR
    ///   - The last successful and the current upload are both in the
    ///     same service execution
    /// </summary>
    public class UploadTimeChecker
    {
        /// <summary>
        /// Decides whether an upload is due. The first upload in a service run waits a randomized
        /// delay after start; later uploads wait the full interval after the last one.
        /// </summary>
        private readonly TimeSpan _interval;
        private readonly String _actionName;

        /// <summary>
        /// This initializer is always overwritten by the constructor.
        /// </summary>
        DateTime _serviceStartTimeUtc = DateTime.UtcNow;
        readonly TimeSpan _initialInterval;

        public UploadTimeChecker(TimeSpan interval, DateTime serviceStartTimeUtc, String actionName)
        {
            if (interval <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException("interval", interval, "Interval must be positive.");
            }
            _interval = interval;
            _serviceStartTimeUtc = serviceStartTimeUtc;
            _actionName = actionName;

            // Upload takes place between (SignalInterval minus InitialMax) + LastUpload 
            // So the phased validation date will vary around the middle of that:
            //  - On a very short interval, the range will be between TimeFromNow and InitialMax
            //      - If the interval is less than one minute
            //          - The initial limit will be clipped to 60 seconds
            //  - On longer intervals, the range is:
            //      - From  (Interval Minus InitialMax) / 2 to
            //      - Until Interval Plus ((Interval Minus InitialMax) / 2 )
            TimeSpan InitialMax = TimeSpan.FromSeconds(60);

            // Intervals under 60 seconds use a fixed 60-second initial delay, which is longer than
            // the interval itself.
            if (_interval < InitialMax)
            {
                _initialInterval = InitialMax;
            }
            else
            {
                // The initial delay falls evenly between 60 seconds and the interval. For a
                // 10-minute interval it lies between 1 and 10 minutes, which spreads out the first
                // uploads across players.
                TimeSpan RandomTradeoff = TimeUtil.TimeSpanMultiply(
                    (_interval - InitialMax),
                    ThreadSafeRandom.NextDouble());
                _initialInterval = InitialMax + RandomTradeoff;
            }
        }
        public bool Check(DateTime signalTime, DateTime lastUploadTime)
        {
            // Comparisons are in UTC. lastUploadTime is used as given, so it is expected to be UTC
            // already.
            DateTime currentTime = signalTime.ToUniversalTime();
            bool InitialUpload = IsInitialUpload(lastUploadTime);
            DateTime validForSignalTime = (InitialUpload) ? _serviceStartTimeUtc + _initialInterval : lastUploadTime + _interval;
            // Strictly after: an upload is not due at exactly the boundary time.
            bool timeToUpload = currentTime > validForSignalTime;

            if (Logging.IsDebugEnabled && timeToUpload)
            {
                Logging.Logger.Debug(
                    String.Format("{0}: _serviceStartTimeUtc is {1}, utcNow is {2}",
                    _actionName,
                    _serviceStartTimeUtc,
                    currentTime) +
                    String.Format(", lastUploadTime is {0}, isInitialUpload is {1}",
                    lastUploadTime,
                    InitialUpload) +
                    String.Format(", _initialInterval is {0}, _interval is {1}",
                    _initialInterval,
                    _interval));
            }

            return timeToUpload;
        }

        private bool IsInitialUpload(DateTime lastUploadTime)
        {
            // A last upload from before this service started, or DateTime.MinValue when none is
            // known, counts as the initial upload.
            return lastUploadTime < _serviceStartTimeUtc;
        }
    }
}
