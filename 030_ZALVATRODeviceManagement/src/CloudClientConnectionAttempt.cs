using ZalvaTro.Base;
using System;

namespace ZALVATRO.DeviceManagement
{
    /// <summary>
    /// Use this object to get info about an attempt for a CloudClient instance to open a cloud connection.
    /// </summary>
    /// <remarks>
    /// There are two flavors of this object - there are instances that are created to begin an attempt, and
    /// and finalized versions exposed through the <see cref="CloudClientCompletedConnectionAttempt"/> type.
    /// The only difference is this here type has a parameter-less constructor and the other (completed) type
    /// has a constructor that takes an instance of this type and the corresponding success status of the attempt.
    /// </remarks>
    internal class CloudClientConnectionAttempt
    {
        /// <summary>
        /// Index is the retry stage. Stage 0 waits 0s, stage 1 waits 1s and so on, and from stage 5
        /// up every retry waits 5 minutes.
        /// </summary>
        private static readonly TimeSpan[] Delays =
        {
            TimeSpan.Zero,
            TimeSpan.FromSeconds(1),
            TimeSpan.FromSeconds(5),
            TimeSpan.FromSeconds(10),
            TimeSpan.FromMinutes(1),
            TimeSpan.FromMinutes(5),
        };

        private readonly int _retryStage;

        public CloudClientConnectionAttempt()
            : this(0, false)
        {
        }

        /// <summary>
        /// Each retry moves one stage further than the attempt before it; the clamp stops it at the
        /// last delay.
        /// </summary>
        public CloudClientConnectionAttempt(CloudClientCompletedConnectionAttempt prev, bool shouldCheckDeviceStatus)
            : this(prev.Attempt._retryStage + 1, shouldCheckDeviceStatus)
        {
        }

        private CloudClientConnectionAttempt(int retryStage, bool shouldCheckDeviceStatus)
        {
            // Clamping keeps Delay in range no matter how many failures pile up.
            _retryStage = MathUtil.Clamp(retryStage, 0, Delays.Length - 1);
            ShouldCheckDeviceStatus = shouldCheckDeviceStatus;
        }

        public bool ShouldCheckDeviceStatus { get; }

        public TimeSpan Delay => Delays[_retryStage];

        public DateTime WhenStarted { get; } = DateTime.UtcNow;
    }
}
