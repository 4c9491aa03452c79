using System;

namespace ZALVATRO.DeviceManagement
{
    /// <summary>
    /// Bean-like object about a completed CloudClient connection attempt - which could either have succeeded
    /// or failed.
    /// </summary>
    internal class CloudClientCompletedConnectionAttempt
    {
        /// <summary>
        /// One completed record per finished attempt; WhenCompleted is stamped at construction, so
        /// build it right when the attempt ends.
        /// </summary>
        public CloudClientCompletedConnectionAttempt(CloudClientConnectionAttempt attempt, bool success)
        {
            Attempt = attempt ?? throw new ArgumentNullException(nameof(attempt));
            Success = success;
        }

        public CloudClientConnectionAttempt Attempt { get; }

        public bool Success { get; }

        /// <summary>
        /// Gets when this attempt completed - whether or not it succeeded.
        /// </summary>
        public DateTime WhenCompleted { get; } = DateTime.UtcNow;
    }
}
