using System;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;

namespace ContentPlayerService
{
    /// <summary>
    /// A new deployment arrived for a channel; attributes and activation data may be null.
    /// </summary>
    public class DeploymentReceivedEventArgs : EventArgs
    {
        public DeploymentReceivedEventArgs(string destChannelId, DeploymentData newData, DeploymentAttributes newAttributes, DynamicActivationData newActivationData)
        {
            DestChannelId = Paths.MassageChannelId(destChannelId);
            NewData = newData ?? throw new ArgumentNullException(nameof(newData));
            NewAttributes = newAttributes;
            NewActivationData = newActivationData;
        }

        public string DestChannelId { get; }

        public DeploymentData NewData { get; }

        public DeploymentAttributes NewAttributes { get; }

        public DynamicActivationData NewActivationData { get; }
    }
}
