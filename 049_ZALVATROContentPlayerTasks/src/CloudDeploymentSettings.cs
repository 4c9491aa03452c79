/*
 * An immutable snapshot of a cloud channel's id, version, type and name; CloudDeploymentManager
 * copies it back into the device settings when a deployment check fails.
 */
namespace ZALVATRO.ContentPlayerTasks
{
	public class CloudDeploymentSettings
	{
		public CloudDeploymentSettings(string channelId, string version, string channelType, string channelName) {
			ChannelId = channelId;
			ChannelVersion = version;
			ChannelType = channelType;
			ChannelName = channelName;
		}

		public string ChannelId {
			get;
		}

		public string ChannelVersion {
			get;
		}

		public string ChannelType {
			get;
		}

		public string ChannelName {
			get;
		}
	}
}
