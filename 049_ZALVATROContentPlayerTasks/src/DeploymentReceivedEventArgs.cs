/*
 * Event data for a received deployment: the destination channel, the new deployment data, and
 * attributes and activation data.
 */
using System;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;

namespace ZALVATRO.ContentPlayerTasks
{
	public class DeploymentReceivedEventArgs : EventArgs
	{
		public DeploymentReceivedEventArgs(string destChannelId, DeploymentData newData, DeploymentAttributes newAttributes, DynamicActivationData newActivationData)
		{
			DestChannelId = Paths.MassageChannelId(destChannelId);
			// Deployment data is required, and null throws ArgumentNullException; attributes and
			// activation data are stored even when null.
			NewData = newData ?? throw new ArgumentNullException("newData");
			NewAttributes = newAttributes;
			NewActivationData = newActivationData;
		}

		public string DestChannelId { get; }

		public DeploymentData NewData { get; }

		public DeploymentAttributes NewAttributes { get; }

		public DynamicActivationData NewActivationData { get; }
	}
}
