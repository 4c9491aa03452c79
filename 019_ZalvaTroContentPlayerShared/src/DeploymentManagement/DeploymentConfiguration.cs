using ContentManager.DataModel;
using ContentManager.Util;
using System;

namespace ZalvaTro.ContentPlayerShared.DeploymentManagement
{
    /// <summary>
    /// Describes a unit of deployment for the player.
    /// </summary>
    [Serializable()]
    public class DeploymentConfiguration
    {
        private string _channelId;
        private readonly DeploymentSettings _settings = new DeploymentSettings();
        private readonly DeploymentStatus _status = new DeploymentStatus();

        /// <summary>
        /// A parameterless constructor is kept for serialization. It defaults to the main channel
        /// id.
        /// </summary>
        public DeploymentConfiguration()
        {
            ChannelId = "(default)";
        }

        /// <summary>
        /// Any of the data arguments may be null. FindOrCreateConfiguration passes null for all
        /// three.
        /// </summary>
        public DeploymentConfiguration(string channelId, DeploymentData deploymentData, DeploymentAttributes attributes, DynamicActivationData activationData)
        {
            ChannelId = channelId;
            Data = deploymentData;
            Attributes = attributes;
            ActivationData = activationData;
        }

        /// <summary>
        /// The id of this channel. This is the name of the channel directory.
        /// </summary>
        public string ChannelId
        {
            get => _channelId;
            // Every id is normalized on assignment, so lookups and comparisons always see the
            // massaged form.
            set => _channelId = Paths.MassageChannelId(value);
        }

        /// <summary>
        /// Symbolizes the current deployment.
        /// </summary>
        public DeploymentData Data
        {
            get;
            set;
        }

        /// <summary>
        /// Specific attributes of current deployment.
        /// </summary>
        public DeploymentAttributes Attributes
        {
            get;
            set;
        }

        /// <summary>
        /// If this channel uses dynamic activation and determines itself to be inactive, these will be non-null.
        /// </summary>
        public DynamicActivationData ActivationData
        {
            get;
            set;
        }

        /// <summary>
        /// The current settings for this channel.
        /// </summary>
        public DeploymentSettings Settings
        {
            get => _settings;
            // Copies into the existing instance instead of replacing it, so references already
            // handed out by SettingsFor stay current. Null is ignored.
            set
            {
                if (value != null)
                {
                    _settings.Assign(value);
                }
            }
        }

        /// <summary>
        /// The current status for this channel.
        /// </summary>
        public DeploymentStatus Status
        {
            get => _status;
            // Same copy-in rule as Settings. Null is ignored, so the status object is never
            // replaced.
            set
            {
                if (value != null)
                {
                    _status.Assign(value);
                }
            }
        }
    }
}
