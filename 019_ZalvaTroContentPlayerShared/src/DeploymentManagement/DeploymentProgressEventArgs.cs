/*
 * Carries a progress message and an optional channel id. Time defaults to the local time at
 * construction.
 */
using System;

namespace ZalvaTro.ContentPlayerShared.DeploymentManagement
{
    public class DeploymentProgressEventArgs : EventArgs
    {
        public DateTime Time { get; internal set; } = DateTime.Now;
        public readonly string Message;
        public readonly string ChannelId;

        public DeploymentProgressEventArgs(string message, string channelId)
        {
            Message = message;
            ChannelId = channelId;
        }
    }
}
