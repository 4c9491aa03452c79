using System;

namespace ZalvaTro.WebServicesShared
{
    /// <summary>
    /// Exception to report custom errors of the web services.
    /// </summary>
    public class ZalvatroServicesException : Exception
    {
        /// <summary>
        /// The error code or null.
        /// </summary>
        public readonly string ErrorCode;

        /// <summary>
        /// errorCode may be null.
        /// </summary>
        public ZalvatroServicesException(string errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }
    }
}
