using System;
using ContentManager.Util;

namespace ZalvaTro.ContentPlayerShared.DeploymentManagement
{
    /// <summary>
    /// Arguments for when a failure occurs.
    /// </summary>
    public class DeploymentErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Public mutable field, left unset by both constructors. Setting it is up to whoever
        /// raises the error.
        /// </summary>
        public DateTime? TimeoutUntil;

        /// <summary>
        /// Constructor for a generic error.
        /// </summary>
        public DeploymentErrorEventArgs(string message, Exception exception)
        {
            Message = message;
            Exception = exception;
            // HasChannelId lets handlers tell a generic error apart from a channel error whose id
            // massages to null or empty.
            HasChannelId = false;
            ChannelId = null;
        }

        /// <summary>
        /// Constructor for an error on a specific channel.
        /// </summary>
        public DeploymentErrorEventArgs(string message, Exception exception, string channelId)
        {
            Message = message;
            Exception = exception;
            HasChannelId = true;
            // The id is normalized the same way as DeploymentConfiguration.ChannelId, so it can be
            // compared with configuration ids directly.
            ChannelId = Paths.MassageChannelId(channelId);
        }

        public string Message { get; }
        public Exception Exception { get; }
        public bool HasChannelId { get; }
        public string ChannelId { get; }
    }
}
