/*
 * Tracks connection attempts so that each new attempt can carry a longer retry delay after a bad
 * previous one. Callers pair BeginAttempt with EndAttempt. EndAttempt stores the outcome, and the
 * next BeginAttempt reads it under the shared lock to either advance the retry stage or start
 * fresh.
 */
using System;

namespace ZALVATRO.DeviceManagement
{
    /// <summary>
    /// Use this class to create instances of <see cref="CloudClientConnectionAttempt"/> with various progressive
    /// delay times between consecutive failures.
    /// </summary>
    /// <remarks>This maintains an internal state machine to maintain the progressive delayed retry strategy.</remarks>
    internal class CloudClientConnectionRetryStrategy
    {
        private readonly object _lock = new object();
        private CloudClientCompletedConnectionAttempt _prevCompletedAttempt;
        private int _consecutiveFailCount;

        public CloudClientConnectionAttempt BeginAttempt()
        {
            lock (_lock)
            {
                if (PrevAttemptFailedOrTerminatedQuickly)
                {
                    _consecutiveFailCount += 1;

                    // Every tenth consecutive failure, such as the 10th or the 20th, also asks the
                    // attempt to check the device status.
                    bool shouldCheckDeviceStatus = (_consecutiveFailCount % 10) == 0;

                    return new CloudClientConnectionAttempt(_prevCompletedAttempt, shouldCheckDeviceStatus);
                }

                // In any other case the count resets, and stage 0 gives no delay.
                _consecutiveFailCount = 0;
                return new CloudClientConnectionAttempt();
            }
        }

        private bool PrevAttemptFailedOrTerminatedQuickly
        {
            get
            {
                lock (_lock)
                {
                    var minConnectionDuration = TimeSpan.FromMinutes(1);

                    // A successful attempt still counts as failed when the next attempt begins
                    // less than a minute after it was ended.
                    return (_prevCompletedAttempt != null)
                        && (!_prevCompletedAttempt.Success
                            || (DateTime.UtcNow - _prevCompletedAttempt.WhenCompleted < minConnectionDuration));
                }
            }
        }

        public void EndAttempt(CloudClientConnectionAttempt attempt, bool success)
        {
            lock (_lock)
            {
                _prevCompletedAttempt = new CloudClientCompletedConnectionAttempt(attempt, success);
            }
        }
    }
}
