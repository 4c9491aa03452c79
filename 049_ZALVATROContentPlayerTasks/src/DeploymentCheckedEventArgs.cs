/*
 * Event data for a finished deployment check: the channel, the new data and attributes, and
 * whether commands were downloaded.
 */
using System;
using ContentManager.DataModel;
using ContentManager.Util;

namespace ZALVATRO.ContentPlayerTasks
{
	public class DeploymentCheckedEventArgs : EventArgs
	{
		public DeploymentCheckedEventArgs(string channelId, DeploymentData newData, DeploymentAttributes newAttributes, bool didDownloadCommands)
		{
			// The channel id is stored in its massaged form, not as it was passed in.
			ChannelId = Paths.MassageChannelId(channelId);
			NewData = newData;
			NewAttributes = newAttributes;
			DidDownloadCommands = didDownloadCommands;
		}

		public string ChannelId { get; }

		public DeploymentAttributes NewAttributes { get; }

		public DeploymentData NewData { get; }

		public bool DidDownloadCommands { get; }
	}
}
