using ContentManager.Util;
using ZalvaTro.Contracts;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Represents client-specific settings for the Remote Player.
    /// </summary>
    [ Serializable( ) ]
    public class SignageServerSettings
    {
        #region PollingInterval

        /// <summary>
        /// Interval (in seconds) to check whether an upstream Signage instance has registered changes to any new, pending or ongoing devices.
        /// </summary>
        public int PollingInterval
        {
            get { return _pollingInterval; }
            set { _pollingInterval = value; }
        }
        /// <summary>
        /// The value is in seconds. AssignTo(DeviceSettings) converts it into the heartbeat
        /// interval.
        /// </summary>
        private int _pollingInterval = 10;     // Default polling (sec)

        #endregion PollingInterval

        #region RemoteDeployPollingInterval

        /// <summary>
        /// Time interval between polling for deployment updates.
        /// <seealso cref="SftpDeployPollingInterval"/>
        /// </summary>
        [ System.Xml.Serialization.XmlIgnore ]
        public TimeSpan RemoteDeployPollingInterval
        {
            get
            {
                return _remoteDeployPollingInterval;
            }
            set
            {
                _remoteDeployPollingInterval = value;
                // Once the interval has been set here, whether directly or through the ticks
                // property, any later SftpDeployPollingInterval value is ignored. This keeps the
                // newer value when both elements are deserialized.
                _remoteDeployPollingIntervalSet = true;
            }
        }
        private TimeSpan _remoteDeployPollingInterval = TimeSpan.FromMinutes( 15 );
        private bool _remoteDeployPollingIntervalSet = false;

        /// <summary>
        /// Interval (in minutes) to check for the next deployment. When zero, devices will never query the server for it's deployment.
        /// This property is provided for backwards-compatibility. With v.5.2 CM and later, se the "RemoteDeployPollingIntervalTicks" property instead.
        /// </summary>
        public int SftpDeployPollingInterval
        {
            // Truncates to whole minutes. For example, 90 seconds reads back as 1.
            get { return ( int ) _remoteDeployPollingInterval.TotalMinutes; }
            set
            {
                // Zero, negative values and any value that arrives after the newer interval is set
                // are ignored. The 15-minute default stays in place in those cases.
                if ( value > 0 && !_remoteDeployPollingIntervalSet )
                    _remoteDeployPollingInterval = TimeSpan.FromMinutes( value );
            }
        }

        /// <summary>
        /// Deployment polling interval represented as a number of ticks.
        /// </summary>
        public long RemoteDeployPollingIntervalTicks
        {
            get
            {
                return RemoteDeployPollingInterval.Ticks;
            }
            set
            {
                // The value goes through RemoteDeployPollingInterval, so it also sets the flag
                // that blocks the older minutes property.
                RemoteDeployPollingInterval = TimeSpan.FromTicks( value );
            }
        }
        #endregion RemoteDeployPollingInterval

        #region DeploymentRecurrences

        /// <summary>
        /// Defines the days-of-week on which the player should check for a new deployment.
        /// If not specified, the player will check on every day.
        /// </summary>
        /// <remarks>
        /// The Recurrence class exposes the following properties:
        ///		IsDailyRecurrence, IsWeeklyRecurrence, IsMonthlyRecurrence.
        /// Only IsWeeklyRecurrence is relevant for Device Recurrences. 
        /// </remarks>
        public List<Recurrence> DeploymentRecurrences
        {
            get { return _deploymentRecurrences; }
            set { _deploymentRecurrences = value; }
        }
        private List<Recurrence> _deploymentRecurrences = null;

        /// <summary>
        /// Path to use for player deployments. If not specified, the default deployment path will be used.
        /// </summary>
        public string CustomDeploymentPath
        {
            get { return _customDeploymentPath; }
            set { _customDeploymentPath = value; }
        }
        private string _customDeploymentPath = null;

        #endregion DeploymentRecurrences

        #region ProxySettings

        /// <summary>
        /// Gets or sets proxy settings used to download controls and updates. Set to <see langword="null"/> to use the system defaults.
        /// </summary>
        public SftpConnectionProperties? ProxySettings
        {
            get { return _proxySettings; }
            set { _proxySettings = value; }
        }
        private SftpConnectionProperties? _proxySettings;

        #endregion ProxySettings

        #region ProxyBypassList

        /// <summary>
        /// Gets or sets URIs that remain unchanged by the proxy.
        /// </summary>
        /// <returns>
        /// An array that contains a list of <see cref="T:System.Uri"/> instances.
        /// </returns>
        public string[]? ProxyBypassList
        {
            get { return _proxyBypassList; }
            set { _proxyBypassList = value; }
        }
        private string[]? _proxyBypassList;

        #endregion ProxyBypassList

        #region PlayLogUploadTime

        /// <summary>
        /// When the play log was last uploaded successfully.
        /// </summary>
        public virtual DateTime PlayLogUploadTime
        {
            get
            {
                // The getter also converts to UTC, so a value read from storage with an
                // unspecified kind is treated as local and converted.
                return _playLogUploadTime.ToUniversalTime( );
            }
            set
            {
                _playLogUploadTime = value.ToUniversalTime( );
            }
        }
        private DateTime _playLogUploadTime = DeploymentData.NullTimestamp;

        #endregion PlayLogUploadTime

        #region StatusUploadTime

        /// <summary>
        /// When the player status file was last uploaded successfully.
        /// </summary>
        /// <seealso cref="PlayLogUploadTime"/>
        /// <seealso cref="DeploymentTime"/>
        /// <seealso cref="AttributesTime"/>
        public virtual DateTime StatusUploadTime
        {
            get
            {
                return _statusUploadTime.ToUniversalTime( );
            }
            set
            {
                _statusUploadTime = value.ToUniversalTime( );
            }
        }
        private DateTime _statusUploadTime = DeploymentData.NullTimestamp;

        #endregion StatusUploadTime

        #region DeploymentTime

        public DateTime DeploymentTime
        {
            get { return _deploymentTime; }
            set { _deploymentTime = value; }
        }
        private DateTime _deploymentTime = DeploymentData.NullTimestamp;

        #endregion DeploymentTime

        #region AttributesTime

        public DateTime AttributesTime
        {
            get { return _attributesTime; }
            set { _attributesTime = value; }
        }
        private DateTime _attributesTime = DeploymentData.NullTimestamp;

        /// <summary>
        /// Forces an attributes download upon the next polling interval.
        /// </summary>
        public void ClearTimestamps( )
        {
            AttributesTime = DeploymentData.NullTimestamp;
            DeploymentTime = DeploymentData.NullTimestamp;
        }

        #endregion AttributesTime

        #region UseSftpDeploy

        /// <summary>
        /// If true, check for deployments remotely via SFTP; otherwise,
        /// poll current local deployment pool (if any).
        /// </summary>
        public bool UseSftpDeploy
        {
            get { return _useSftpDeploy; }
            set { _useSftpDeploy = value; }
        }
        private bool _useSftpDeploy;

        #endregion UseSftpDeploy

        #region SftpDeploymentId

        /// <summary>
        /// Gets the deployment ID to use while polling for available deployments.
        /// </summary>
        /// <remarks>
        /// Use with SftpService to obtain the actual Id used for polling.
        /// </remarks>
        /// <returns>
        /// Returns the raw deployment Id, may be empty, but will never be null.
        /// </returns>
        public string? SftpDeploymentId
        {
            get
            {
                return _sftpDeploymentId;
            }
            set
            {
                // Null is stored as an empty string, so the getter never returns null even though
                // the type allows it.
                if ( value == null )
                    value = string.Empty;
                _sftpDeploymentId = value;
            }
        }
        private string _sftpDeploymentId = string.Empty;

        #endregion SftpDeploymentId

        #region SftpConnectionProperties

        /// <summary>
        /// Gets or sets SFTP connection properties for deployments from server.
        /// </summary>
        public SftpConnectionProperties? SftpConnectionProperties
        {
            get { return _sftpConnectionProperties; }
            set { _sftpConnectionProperties = value; }
        }
        private SftpConnectionProperties? _sftpConnectionProperties;

        #endregion SftpConnectionProperties

        #region SubscriptionStates

        /// <summary>
        /// Gets or sets extra deployment data.
        /// </summary>
        public List<SubscriptionState>? SubscriptionStates
        {
            get { return _subscriptionStates; }
            set
            {
                // The incoming entries are copied into the existing list, which is never replaced.
                // The entries are taken before the list is cleared, so assigning the property's own
                // list keeps its contents.
                var incoming = value == null ? null : new List<SubscriptionState>( value );
                _subscriptionStates.Clear( );
                if (incoming != null)
                {
                    _subscriptionStates.AddRange(incoming);
                    ScrubSubscriptionStates();
                }
            }
        }
        private readonly List<SubscriptionState> _subscriptionStates = new();    // Keep locally-used list for persistence, but send up actual DeploymentSettings

        /// <summary>
        /// Removes duplicate DeploymentIds and keeps the first entry for each in its original
        /// order. Each entry is checked against the kept list, so the cost is quadratic in the list
        /// size.
        /// </summary>
        private void ScrubSubscriptionStates()
        {
            var scrubbedSubscriptionStates = new List<SubscriptionState>();

            foreach (var ss in _subscriptionStates)
            {
                var found = scrubbedSubscriptionStates.Find(test => (test.Subscription.DeploymentId == ss.Subscription.DeploymentId));
                if (found == null)
                {
                    scrubbedSubscriptionStates.Add(ss);
                }
            }
            _subscriptionStates.Clear();
            _subscriptionStates.AddRange(scrubbedSubscriptionStates);
        }


        #endregion SubscriptionStates

        #region OverridingActiveChannelId

        /// <summary>
        /// The active channel id of the channel configuration that this profile will currently play, overriding the active channel Id of the deployment.
        /// </summary>
        /// <remarks>
        /// This is NOT, necessarily, the channel that is currently being played (e.g., as the result of a Signage Duration Change event or a Template change).
        /// </remarks>
        public string? OverridingActiveChannelId
        {
            get
            {
                return _overridingActiveChannelId;
            }
            set
            {
                _overridingActiveChannelId = value;
            }
        }
        private string? _overridingActiveChannelId;

        #endregion OverridingActiveChannelId

        #region OverridingActiveChannelEndDateTime

        /// <summary>
        /// The date and time upon which an override of the active channel of the channel configuration.
        /// </summary>
        /// <remarks>
        /// The channel configuration to which this is applied is the one identified by OverridingActiveChannelId.
        /// </remarks>
        public DateTime OverridingActiveChannelEndDateTime
        {
            get { return _overridingActiveChannelEndDateTime; }
            set                                             
            {
                _overridingActiveChannelEndDateTime = value;
            }
        }
        private DateTime _overridingActiveChannelEndDateTime = PlayerCommandOverrideChannel.EmptyEndTime;


        #endregion OverridingActiveChannelEndDateTime

        /// <summary>
        /// Variables applied to the profile.
        /// </summary>
        /// <remarks>
        /// This property has been designed so that, in this class and descendent classes, it may be marked as virtual.
        /// </remarks>
        [ XmlIgnore ]
        public virtual IDictionary<string, string>? OverridingActiveChannelVariables
        {
            get
            {
                return _overridingActiveChannelVariables;
            }
            set
            {
                _overridingActiveChannelVariables = value;
            }
        }
        private IDictionary<string, string>? _overridingActiveChannelVariables;

        /// <summary>
        /// A "Serialialzable" version of the deployment variables, used for persisting this object.
        /// </summary>
        /// <remarks>
        /// This property has been designed so that, in this class and descendent classes, it may be marked virtual. The virtual modifier
        /// allows descendent classes to override the property setter to provide a more-concrete implementation for an
        /// application builder's IDictionary implementation.
        /// </remarks>
        [ XmlElement( "OverridingActiveChannelVariables" ) ]
        public virtual SerializableDictionary<string, string>? SerializableVariables
        {
            get
            {
                // Returns a new copy on every read, so changes to the result do not affect the
                // stored variables.
                if ( OverridingActiveChannelVariables is null )
                    return null;
                var result = new SerializableDictionary<string, string>( );
                foreach ( KeyValuePair<string, string> kvp in OverridingActiveChannelVariables )
                    ( ( IDictionary<string, string> ) result ).Add( kvp.Key, kvp.Value );
                return result;
            }
            set
            {
                if ( value is null )
                    OverridingActiveChannelVariables = null;
                else
                {
                    // Keys are rebuilt with Event.Comparer, so a duplicate key under that comparer
                    // makes Add throw.
                    IDictionary<string, string> variables = new Dictionary<string, string>( Event.Comparer );
                    foreach ( KeyValuePair<string, string> kvp in value )
                        variables.Add( kvp );
                    OverridingActiveChannelVariables = variables;
                }
            }
        }

        /// <summary>
        /// Transfer Remote Player properties to the common DeviceSettings object.
        /// </summary>
        /// <param name="dest">DeviceSettings object to populate from this Remote properties.</param>
        public virtual void AssignTo( DeviceSettings dest )
        {
            // Assign simple fields
            dest.PlayerHeartbeatInterval = TimeSpan.FromSeconds(PollingInterval);

            // Assign "borrowed" and compound fields
            dest.ProxyBypassList = CollectionsUtil.Clone(ProxyBypassList);

            // A null ProxySettings turns the proxy off entirely. Otherwise a clone is passed, so
            // the destination does not share the instance.
            if (ProxySettings == null)
            {
                dest.UseProxy = false;
                dest.ProxyConnectionProperties = null;
            }
            else
            {
                dest.UseProxy = true;
                dest.ProxyConnectionProperties = ( SftpConnectionProperties ) ProxySettings.Clone( );
            }
        }

        public virtual void AssignTo(ProfileSettings dest)
        {
            // A null or empty override ID removes any override on the profile. The end time and
            // the variables are then ignored.
            if (string.IsNullOrEmpty(OverridingActiveChannelId))
            {
                dest.ChannelOverride = null;
                return;
            }

            // The variables dictionary is shared by reference with this object rather than copied.
            dest.ChannelOverride =
                new ChannelOverride( )
                {
                    ChannelId = OverridingActiveChannelId,
                    EndDateTime = OverridingActiveChannelEndDateTime,
                    Variables = OverridingActiveChannelVariables,
                }
                ;
        }

        /// <summary>
        /// Transfer Remote Player properties to the common DeploymentSettings object.
        /// </summary>
        /// <param name="dest">DeploymentSettings object to populate from this Remote properties.</param>
        public virtual void AssignTo( DeploymentSettings dest )
        {
            // Assign simple fields
            dest.IsRemote = UseSftpDeploy;
            dest.ConnectionProperties = ( SftpConnectionProperties ) SftpConnectionProperties?.Clone( );
            dest.IdRaw = SftpDeploymentId;
            // Assign "borrowed" and compound fields
            dest.PollingInterval = RemoteDeployPollingInterval;
            // A null recurrence list stays null.
            dest.PollingSchedule = DeploymentRecurrences?.ToArray( );
        }
    }
}
