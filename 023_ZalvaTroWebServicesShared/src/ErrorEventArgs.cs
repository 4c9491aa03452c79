using System;

namespace ZalvaTro.WebServicesShared
{
    /// <summary>
    /// Provides data for the async completed event of the web service proxies.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the error that occurred.
        /// </summary>
        public readonly Exception Error;

        /// <summary>
        /// Error may be null.
        /// </summary>
        public ErrorEventArgs(Exception error)
        {
            Error = error;
        }
    }
}
