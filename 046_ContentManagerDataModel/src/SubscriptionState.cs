/*
 * Holds a subscription together with its deployment and attribute timestamps, both starting at
 * DeploymentData.NullTimestamp. ClearTimestamps sets both back to that value. Clone copies the
 * timestamps and clones the subscription, keeping null when there is no subscription.
 */
using System;

namespace ContentManager.DataModel {
	[Serializable]
	public class SubscriptionState : ICloneable
	{
		private Subscription _subscription;
		private DateTime _deploymentTime = DeploymentData.NullTimestamp;
		private DateTime _attributesTime = DeploymentData.NullTimestamp;

		public SubscriptionState() { /* necessary for serialization */ }

		public Subscription Subscription { get { return _subscription; } set { _subscription = value; } }
		public DateTime DeploymentTime { get { return _deploymentTime; } set { _deploymentTime = value; } }
		public DateTime AttributesTime { get { return _attributesTime; } set { _attributesTime = value; } }

		public void ClearTimestamps() {
			AttributesTime = DeploymentTime = DeploymentData.NullTimestamp;
		}

		#region ICloneable Members

		public object Clone() {
			return new SubscriptionState {
				Subscription = (Subscription)Subscription?.Clone(),
				DeploymentTime = DeploymentTime,
				AttributesTime = AttributesTime
			};
		}

		#endregion
	}
}
