/*
 * Immutable snapshot of a cloud channel's id, version, type and name, which the deployment manager
 * uses to restore channel settings when a refresh fails.
 */
namespace ContentPlayerService
{
    public class CloudDeploymentSettings
    {
        public CloudDeploymentSettings(string channelId, string version, string channelType, string channelName)
        {
            ChannelId = channelId;
            ChannelVersion = version;
            ChannelType = channelType;
            ChannelName = channelName;
        }

        public string ChannelId { get; }
        public string ChannelVersion { get; }
        public string ChannelType { get; }
        public string ChannelName { get; }
    }
}
