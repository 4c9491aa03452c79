/*
 * Represents a subscription to a channel: a polling interval, a priority, a deployment id and
 * optional SFTP connection properties. AssignChannelProperties fills these values from a channel.
 * Setters pass through ProcessChange so edits are tracked, and Assign copies all of them from
 * another subscription.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel {
	[Serializable]
	public class Subscription : ExternallyReferencedLevel, ICompanyItem {
		private int _pollingInterval = 60;
		private bool _isHighPriority = false;
		private Guid _channelUniqueId = Guid.Empty;
		private string _deploymentId;
		private SftpConnectionProperties _connectionProperties;

		#region Properties

		public virtual int PollingInterval {
			get => _pollingInterval;
			set => ProcessChange(ref _pollingInterval, value, "Polling interval");
		}

		public virtual bool IsHighPriority {
			get => _isHighPriority;
			set => ProcessChange(ref _isHighPriority, value, "Is high-priority");
		}

		[ExternalProperty(popupText: "property_channelId")]
		public virtual Guid ChannelUniqueId
		{
			get => _channelUniqueId;
			set => ProcessChange(ref _channelUniqueId, value, "Channel");
		}

		public virtual void AssignChannelProperties(Channel channel) {
			// The connection properties found for the channel are cloned so the subscription
			// doesn't share them; when none are found the result is null.
			PollingInterval = channel.SuggestedPollingInterval;
			DeploymentId = channel.DeploymentId;
			IsHighPriority = channel.IsHighPriority;
			var props = SftpConnectionProperties.FindRemoteConnectionProperties(channel);
			ConnectionProperties = (SftpConnectionProperties)props?.Clone();
		}

		[ExternalProperty(popupText: "property_deploymentId")]
		public virtual string DeploymentId
		{
			get => _deploymentId;
			set => ProcessChange(ref _deploymentId, value, "Channel ID");
		}

		[ExternalProperty(popupText: "property_connectionProperties")]
		public virtual SftpConnectionProperties ConnectionProperties
		{
			get => _connectionProperties;
			set {
				// Values that SftpConnectionProperties.IsValid rejects are stored as null.
				var connectionProps = SftpConnectionProperties.IsValid(value) ? value : null;
				ProcessChange(ref _connectionProperties, connectionProps, "Connection properties");
			}
		}

		/// <summary>
		/// Adds the connection properties to the base's dependents when they are set.
		/// </summary>
		protected override IList<ILevel> DependentPersistentItems {
			get {
				var dependents = new List<ILevel>(base.DependentPersistentItems);
				if(ConnectionProperties != null) {
					dependents.Add(ConnectionProperties);
				}

				return dependents;
			}
		}

		#endregion

		#region ICloneable Members

		public override void Assign(object source) {
			if(this != source) {
				base.Assign(source);
				var subscription = (Subscription)source;
				CompanyId = subscription.CompanyId;
				PollingInterval = subscription.PollingInterval;
				ChannelUniqueId = subscription.ChannelUniqueId;
				IsHighPriority = subscription.IsHighPriority;
				DeploymentId = subscription.DeploymentId;
				// Deep-copied only while Cloning; otherwise the object is shared with the source.
				ConnectionProperties = Cloning ? this.Clone(subscription.ConnectionProperties) : subscription.ConnectionProperties;
			}
		}

		public override bool Equals(object obj) {
			bool ret;
			var sub = obj as Subscription;
			if (sub != null) {
				// When both subscriptions have a channel id, only the ids are compared. Otherwise
				// equality needs matching connection properties and DeploymentIds that are equal
				// ignoring case. For example, if one side has Guid.Empty, the second test is used
				// even when the other side has an id.
				if (ChannelUniqueId != Guid.Empty && sub.ChannelUniqueId != Guid.Empty) {
					ret = ChannelUniqueId.Equals(sub.ChannelUniqueId);
				} else {
					ret = SftpConnectionPropertiesComparer.Default.Equals(ConnectionProperties, sub.ConnectionProperties) && String.Compare(DeploymentId, sub.DeploymentId, true) == 0;
				}
			}
			else {
				ret = false;
			}
			return ret;
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		#endregion

    #region ICompanyItem

    [XmlIgnore]
    public virtual Guid? CompanyId { get; set; }

    [XmlIgnore]
    public virtual bool IsCompanyItem { get => true; set { } }

    #endregion ICompanyItem
  }
}
