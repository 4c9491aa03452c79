using System;

namespace ZALVATRO.ContentManagerShared.Upload
{
    /// <summary>
    /// This class contains all of the information required to return a useful error message regarding why an upload might not work.
    /// </summary>
    public class QuotaExceededException : Exception
    {
        /// <summary>
        /// Values are stored as given. ZalvatroDriveUploader throws this once BytesUsed reaches
        /// MaxBytes, so BytesUsed may equal MaximumBytes.
        /// </summary>
        public QuotaExceededException(long bytesUsed, long maxBytes) : base("Maximum storage quota has been exceeded.")
        {
            BytesUsed = bytesUsed;
            MaximumBytes = maxBytes;
        }

        /// <summary>
        /// A quota report of the amount of storage that is currently used.
        /// </summary>
        public long BytesUsed { get; private set; }

        /// <summary>
        /// The maximum quota storage available.
        /// </summary>
        public long MaximumBytes { get; private set; }
    }
}
