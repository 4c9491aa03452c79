using ContentManager.DataModel;

namespace ZalvaTro.WpfBridge.Controls
{
    /// <summary>
    /// One subscription of a channel's deployment, as the channel configuration lists it: the
    /// deployment it follows and the channel that deployment is configured on.
    /// </summary>
    public class SubscriptionViewModel : ConfigurationViewModel
    {
        private string _id;
        private string _name;
        private int _pollingInterval;
        private bool _isHighPriority;
        private ChannelConfigurationViewModel _sourceChannel;

        /// <summary>The subscribed deployment's ID, compared with channel IDs.</summary>
        public string Id
        {
            get { return _id; }
            set { Set(nameof(Id), ref _id, value); }
        }

        public string Name
        {
            get { return _name; }
            set { Set(nameof(Name), ref _name, value); }
        }

        public int PollingInterval
        {
            get { return _pollingInterval; }
            set { Set(nameof(PollingInterval), ref _pollingInterval, value); }
        }

        public bool IsHighPriority
        {
            get { return _isHighPriority; }
            set { Set(nameof(IsHighPriority), ref _isHighPriority, value); }
        }

        /// <summary>The channel whose ID matches <see cref="Id"/>; null when none does.</summary>
        public ChannelConfigurationViewModel SourceChannel
        {
            get { return _sourceChannel; }
            set { Set(nameof(SourceChannel), ref _sourceChannel, value); }
        }

        public void Read(Subscription subscription)
        {
            Id = subscription.DeploymentId;
            Name = subscription.Name;
            PollingInterval = subscription.PollingInterval;
            IsHighPriority = subscription.IsHighPriority;
            MarkClean();
        }
    }
}
