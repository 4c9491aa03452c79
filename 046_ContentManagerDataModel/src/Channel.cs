using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using ZalvaTro.Base;
using ContentManager.DataModel.Apps;
using ContentManager.Util;

namespace ContentManager.DataModel
{

    /// <summary>
    /// A sign channel: a playlist together with the settings of the player that shows it.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof (Machine))]
    [XmlInclude(typeof (CloudApp))]
    public class Channel : ExternallyReferencedLevel, ICompanyItem, ITriggeredBehaviorProvider, IScreenFlushProperties, IVariablesProvider, IResourcesProvider
    {
        #region Constant fields: NameTemplate

        internal const string NameTemplate = "Takeover";

        #endregion

        #region Static fields: system variable names, MinimumIdleTimerDuration

        public static readonly string SystemVariableNameKeyboard = "_KEYBOARD";
        public static readonly string SystemVariableNameUserInput = "_USERINPUT";
        public static readonly string SystemVariableNamePrinter = "_PRINTER";
        public static readonly string SystemVariableNameSoftwareVersion = "_SOFTWAREVERSION";
        public static readonly string SystemVariableNamePlatform = "_PLATFORM";
        public static readonly string SystemVariableNameLanguage = "_LANGUAGE";

        /// <summary>
        /// The shortest idle timer duration that is accepted, apart from zero.
        /// </summary>
        public static readonly TimeSpan MinimumIdleTimerDuration = new TimeSpan(0, 0, 10);

        #endregion

        #region Variable fields

        private string _description = String.Empty;
        private bool _enabled = true;
        private PlayerPlatform _playerPlatform = PlayerPlatform.Inherited;
        private bool _playerAccess;
        private readonly object _lock = new object();
        private DynamicUrl _screenFlushImageUrl;
        private Playlist _playlist;
        private SftpConnectionProperties _sftpConnectionProperties;
        private SftpConnectionProperties _zalvatroServicesConnectionProperties;
        private bool _isDynamicallyActivated;
        private string _activationXPath;
        private string _activationValue;
        private string _customDeploymentPath;
        private string _cloudFolderId;
        private ScalingBehavior _contentScalingBehavior;
        private bool _isTopMost;
        private Size _contentScalingBehaviorCustomSize;
        private bool _deleteUnusedContent;
        private bool _wakeUpPlayer;
        private bool _isHighPriority;
        private Guid? _companyId;
        private LogicalVersionData _logicalVersion;
        private string _syncTypeExpr;
        private string _multicastIPAddressExpr;
        private string _multicastPortExpr;
        private TimeSpan _screenFlushDuration;
        private TimeSpan _screenFlushInterval;
        private Recurrence _screenFlushRecurrence;
        private string _deploymentId = String.Empty;
        private MachineDeploymentType _deploymentType = MachineDeploymentType.Local;
        private DynamicUrl _activationUrl = new DynamicUrl(DeploymentBehavior.DownloadSource);
        private bool _activationImplies = true;
        private EventListFilterOperator _activationOperator = EventListFilterOperator.ExactlyMatches;
        private int _suggestedPollingInterval = 60;
        private bool _isContentAligned = true;
        private ZalvaTro.Base.ContentAlignment _contentAlignment = ZalvaTro.Base.ContentAlignment.MiddleCenter;
        private readonly IDictionary<string, string> _variables = new Dictionary<string, string>(Event.Comparer);
        private readonly Dictionary<Guid, ChannelSignAppConfiguration> _scheduledAppConfigurations = new Dictionary<Guid, ChannelSignAppConfiguration>();
        private IList<ResourceDataSource> _resources = new List<ResourceDataSource>();
        private ICollection<CustomFont> _fonts = new HashSet<CustomFont>();
        private TimeSpan _idleTimerDuration = TimeSpan.Zero;
        private IList<TriggeredBehavior> _triggeredBehaviors = new List<TriggeredBehavior>();
        private int _multicastTtl = 3;
        private readonly Regex _deploymentIdRegex = new Regex("[A-Z0-9_-]*", RegexOptions.IgnoreCase);

        #endregion

        #region Constructors: Channel

        /// <summary>
        /// Constructs the signchannel.
        /// </summary>
        public Channel() : this(Channel.NameTemplate, MachineDeploymentType.Sftp)
        {
        }

        /// <summary>
        /// Constructs the signchannel
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="deploymentType">The deployment type.</param>
        protected Channel(string name, MachineDeploymentType deploymentType) : base(name)
        {
            Playlist = new Playlist();
            DeploymentType = deploymentType;
        }

        #endregion


        #region IHasParentId Members

        /// <summary>
        /// Gets whether it has a parent
        /// </summary>
        public override bool ParentIdSpecified
        {
            get { return true; }
        }

        #endregion


        #region Properties: Enabled

        /// <summary>
        /// Gets or sets whether this signchannel is enabled
        /// </summary>
        [ExternalProperty("property_enabled", 3)]
        public virtual bool Enabled
        {
            get { return _enabled; }
            set { ProcessChange(ref _enabled, value, "Enabled"); }
        }


        #endregion


        #region Properties: Menu


        [XmlElement("Menu")]
        public virtual Playlist Playlist
        {
            get { return _playlist; }
            set
            {
                // The playlist takes on this channel's change-tracking state and parent. The
                // assignment itself is not recorded as a change.
                _playlist = value;
                if (_playlist != null)
                {
                    _playlist.ChangeTrackingEnabled = ChangeTrackingEnabled;
                    _playlist.Parent = this;
                }
            }
        }

        #endregion


        #region Properties: Location

        /// <summary>
        /// Gets or sets the location
        /// </summary>
        [XmlIgnore]
        public virtual Location Location
        {
            get { return (Location) Parent; }
            set { Parent = value; }
        }

        #endregion


        #region IChannel Members

        /// <summary>
        /// Gets or sets the description of the channel
        /// </summary>
        [ExternalProperty("property_description", 1)]
        public virtual string Description
        {
            get { return _description; }

            set { ProcessChange(ref _description, value, "Description"); }
        }


        /// <summary>
        /// Gets or sets the player's local web server access
        /// </summary>
        public virtual bool PlayerAccess
        {
            get { return _playerAccess; }
            set { ProcessChange(ref _playerAccess, value, "Player access"); }
        }


        [ExternalProperty("property_connectionProperties", ExternalPropertyAttribute.TabType.General, false, 1, "deployment", false, false, false)]
        public virtual SftpConnectionProperties SftpConnectionProperties
        {
            get { return _sftpConnectionProperties; }
            set
            {
                // A value that fails SftpConnectionProperties.IsValid is stored as null.
                // EffectiveConnectionProperties then falls back to the parent location.
                SftpConnectionProperties connProps = (SftpConnectionProperties.IsValid(value) ? value : null);
                ProcessChange(ref _sftpConnectionProperties, connProps, "Connection properties");
            }
        }

        /// <summary>
        /// Gets or sets the player platform
        /// </summary>
        /// 
        [XmlIgnore]
        public virtual PlayerPlatform PlayerPlatform
        {
            get { return _playerPlatform; }
            set { ProcessChange(ref _playerPlatform, value, "Player platform"); }
        }

        /// <summary>
        /// Gets or sets the player platform ., this field will only be used by the xml serializer and not by the web services
        /// </summary>
        [XmlElement("PlayerPlatform")]
        public virtual string SerializablePlayerPlatform
        {
            get { return _playerPlatform.ToString(); }
            // Enum text that cannot be parsed becomes Undefined, not Inherited, so it does not
            // fall back to the location.
            set { _playerPlatform = EnumUtils.Convert(this, value, PlayerPlatform.Undefined); }
        }

        /// <summary>
        /// Gets the effective player platform.
        /// </summary>
        /// Note: if player platform is Inherited, the parent will be checked (Location). The global
        /// setting our setting of the parent will be returned.
        /// <returns>A tuple containing the effective player platform and the location or channel on which the setting was defined.</returns>
        public virtual Tuple<PlayerPlatform, ExternallyReferencedLevel> GetEffectivePlayerPlatform()
        {
            // Returns this channel's own value together with this channel unless it is Inherited
            // and a location exists. Inherited with no location is returned as it is.
            var playerPlatform = Tuple.Create(PlayerPlatform, (ExternallyReferencedLevel) this);

            if (playerPlatform.Item1 == PlayerPlatform.Inherited && Location != null)
                playerPlatform = Location.GetEffectivePlayerPlatform();

            return playerPlatform;
        }

        #endregion


        #region IPlayerChannel Members

        /// <summary>
        /// Gets or sets the ZalvaTro Services connection properties
        /// </summary>
        public virtual SftpConnectionProperties ZalvatroServicesConnectionProperties
        {
            get { return (_zalvatroServicesConnectionProperties); }
            set
            {
                // Invalid properties are stored as null, the same as for SftpConnectionProperties.
                SftpConnectionProperties connProps = (SftpConnectionProperties.IsValid(value) ? value : null);
                ProcessChange(ref _zalvatroServicesConnectionProperties, connProps, "ZalvaTro Services Connection properties");
            }
        }

        /// <summary>
        /// deployment ID used to link with remote deloyment configuration
        /// </summary>
        [ExternalProperty("property_connectionDeploymentId", ExternalPropertyAttribute.TabType.General, true, 0, "deployment", false, false, false)]
        public virtual string DeploymentId
        {
            get { return _deploymentId; }
            set
            {
                // Null passes without validation. The regex is not anchored and "*" can match
                // nothing, so IsMatch succeeds on any string; in practice only the 50-character
                // limit is enforced.
                if ((value != null) && ((value.Length > 50) || (!_deploymentIdRegex.IsMatch(value))))
                
                    throw new ArgumentException("Deployment ID cannot be longer than 50 characters or has invalid characters.");
                
                ProcessChange(ref _deploymentId, value, "Remote deployment ID");
            }
        }


        /// <summary>
        /// The full path where the channel should be deployed.
        /// </summary>
        public virtual string CustomDeploymentPath
        {
            get { return _customDeploymentPath; }
            set { ProcessChange(ref _customDeploymentPath, value, "Custom deployment path");}
        }

        /// <summary>
        /// the users cloud folder id - populated when deployed to gladiator cloud
        /// </summary>
        public virtual string CloudFolderId
        {
            get { return _cloudFolderId; }
            set { ProcessChange(ref _cloudFolderId, value, "Cloud folder id");}
        }


        /// <summary>
        /// Gets or sets the suggested polling interval, used by the remote sign channel in seconds
        /// </summary>
        public virtual int SuggestedPollingInterval
        {
            get { return _suggestedPollingInterval; }
            set
            {
                // The fourth argument is the readable form of the value that ProcessChange gets
                // for the change log, for example 60 becomes a one-minute text.
                ProcessChange(ref _suggestedPollingInterval, value, "Suggested polling interval", TimeUtil.FriendlyTimeSpan(TimeSpan.FromSeconds(value)));
            }
        }

        
        /// <summary>
        /// Gets the polling interval.
        /// </summary>
        /// <value>The polling interval.</value>
        [ExternalProperty("property_pollingInterval")]
        [XmlIgnore]
        public virtual TimeSpan PollingInterval
        {
            get
            {
                return
                    (TimeSpan.FromSeconds(SuggestedPollingInterval));
            }
            set
            {
                // Fractional seconds are cut off by the int cast, for example 90.9 s becomes 90.
                SuggestedPollingInterval = (int)value.TotalSeconds;
            }
        }

        #region Player Variables

        /// <summary>
        /// Gets or sets the variables.
        /// </summary>
        /// <value>The variables.</value>
        [XmlIgnore()]
        [ExternalProperty("property_variables")]
        public virtual IDictionary<string, string> Variables
        {
            get { return _variables; }
            set
            {
                ProcessDictionaryChange(_variables, value, "Variables");
            }
        }

        /// <summary>
        /// DB: Gets or sets the dictionary Variables in a JSON serialized form for persistence.
        /// </summary>
        /// <value>Variables as a serialized string, when deserialized the strings are of the form {property key},{property value}.</value>
        [XmlIgnore()]
        public virtual string DbSerializableVariables
        {
            get
            {
                return (JsonDictionarySerializer.Serialize(_variables));
            }
            set
            {
                JsonDictionarySerializer.Deserialize(value, _variables);
            }
        }

        /// <summary>
        /// XML: Gets or sets the dictionary Variables in a serialized form for exporting XML.
        /// </summary>
        /// <value>Variables as a serialized dictionary array of arrays.</value>
        [XmlArray("Variables")]
        public virtual string[][] SerializedVariables
        {
            get
            {
                // Each entry becomes a two-element array of key and value, for example {"A":"1"}
                // becomes [["A","1"]].
                var array = new string[_variables.Keys.Count][];

                int i = 0;
                foreach (var key in _variables.Keys)
                {
                    var newValue = _variables[key];

                    array[i] = new[] { key, newValue };
                    i++;
                }

                return array;
            }
            set
            {
                // Existing variables are cleared before loading. Each pair must have at least two
                // entries, and a later duplicate key overwrites an earlier one.
                _variables.Clear();
                if (value != null)
                {
                    foreach (var pair in value)
                    {
                        var key = pair[0];
                        var newValue = pair[1];

                        _variables[key] = newValue;
                    }
                }
            }
        }

        /// <summary>
        /// Iterates over all resource sets defined for this channel.
        /// </summary>
        public virtual IEnumerable<ResourceDataSource> ScanResourceSets()
        {
            foreach (var resourceSource in Resources)
                yield return resourceSource;
        }

        #endregion
        #endregion

        #region Scheduled Signage Apps
        
        [XmlIgnore]
        public virtual IDictionary<Guid, ChannelSignAppConfiguration> ScheduledAppConfigurations => _scheduledAppConfigurations;


        public virtual void SetScheduledAppConfiguration(Guid schAppId, ChannelSignAppConfiguration appConfig, bool markChanged = true)
        {
            if (appConfig == null) throw new ArgumentNullException(nameof(appConfig));

            bool changed = false;
            // add new
            if (!_scheduledAppConfigurations.ContainsKey(schAppId))
            {
                _scheduledAppConfigurations[schAppId] = appConfig;
                changed = true;
            }
            else if (!_scheduledAppConfigurations[schAppId].Equals(appConfig))
            {
                // update, keeping old unique id:
                var oldItem = _scheduledAppConfigurations[schAppId];
                // Assign copies every field from appConfig, including its UniqueId, so the stored
                // item's own id is saved here and put back afterwards. That keeps the existing
                // database row identity for an updated configuration.
                var oldUniqueId = oldItem.UniqueId;

                // The stored instance is updated in place rather than replaced, so callers holding
                // the old reference see the new values.
                _scheduledAppConfigurations[schAppId].Assign(appConfig);
                oldItem.UniqueId = oldUniqueId;
                changed = true;
            }

            // The ids are written to the stored item. On an update the stored item is oldItem,
            // so it takes this channel's id rather than the one copied from appConfig.
            if (changed)
            {
                // configure
                var storedConfig = _scheduledAppConfigurations[schAppId];
                storedConfig.ChannelId = UniqueId;
                storedConfig.ScheduledSignAppId = schAppId;

                // Loaders pass markChanged false so that filling the dictionary from XML or the
                // database does not count as a user edit.
                if (markChanged)
                    MarkChanged("Scheduled app configurations");
            }
        }

        /// <summary>
        /// Deletes the scheduled app configuration by the provided schedule id
        /// </summary>
        /// <param name="schAppId"></param>
        /// <returns></returns>
        public virtual bool TryDeleteScheduledAppConfiguration(Guid schAppId)
        {
            var result = _scheduledAppConfigurations.Remove(schAppId);
            if (result)
                MarkChanged("Scheduled app configurations");
            return result;
        }

        [XmlIgnore]
        public virtual string DbSerializableScheduledAppConfigurations51
        {
            // never used
            get => null;
            set
            {
                // only deserialize when dictionary isn't already loaded from 5.2 DTO (faster)
                if (value != null && !_scheduledAppConfigurations.Any())
                {
                    _scheduledAppConfigurations.Clear();
                    // Entries whose parameter map is null are dropped. A null or malformed string
                    // throws from the JSON deserializer, and the dictionary stays empty.
                    var deserialized = System.Text.Json.JsonSerializer.Deserialize<Dictionary<Guid, Dictionary<string, string>>>(value).Where(kv => kv.Value != null);
                    foreach (var kv in deserialized)
                    {
                        var schAppId = kv.Key;
                        var config = kv.Value;

                        var newConfig = new ChannelSignAppConfiguration
                        {
                            Parameters = config
                        };
                        SetScheduledAppConfiguration(schAppId, newConfig, false);
                    }
                }
            }
        }

        /// <summary>
        /// Serialized version of <see cref="ScheduledAppConfigurations"/>.
        /// </summary>
        [XmlElement("ScheduledAppConfigurations52")]
        public virtual SerializableDictionary<Guid, ChannelSignAppConfiguration> SerializedScheduledAppConfigurations
        {
            get => new SerializableDictionary<Guid, ChannelSignAppConfiguration>(_scheduledAppConfigurations);
            set
            {
                // A null value leaves the current configurations untouched; a non-null value
                // replaces them all.
                if (value != null)
                {
                    _scheduledAppConfigurations.Clear();
                    foreach (var kv in (value))
                    {
                        SetScheduledAppConfiguration(kv.Key, kv.Value, false);
                    }
                }
            }
        }

        [XmlArray("ScheduledAppConfigurations")]
        public virtual SerializableKeyValuePair<string, SerializableKeyValuePair<string, string>[]>[] SerializedScheduledAppConfigurations51
        {
            get => null;
            set
            {
                // only deserialize when dictionary isn't already loaded from 5.2 DTO (faster)
                if (value != null && !_scheduledAppConfigurations.Any())
                {
                    _scheduledAppConfigurations.Clear();
                    foreach (var schAppKv in value)
                    {
                        // Keys that are not valid GUIDs and entries without parameters are skipped
                        // silently rather than failing the whole load.
                        if (Guid.TryParse(schAppKv.Key, out var schAppId) && schAppKv.Value != null)
                        {
                            // The parameter keys use the same comparer as the variables, so
                            // lookups ignore whatever differences that comparer ignores. Two keys
                            // that count as equal under it make ToDictionary throw.
                            var config = schAppKv.Value.ToDictionary(configKv => configKv.Key, configKv => configKv.Value, Event.Comparer);
                            var newConfig = new ChannelSignAppConfiguration
                            {
                                Parameters = config
                            };
                            SetScheduledAppConfiguration(schAppId, newConfig, false);
                        }
                    }
                }
            }
        }
        #endregion


        #region IVariablesProvider Members

        /// <summary>
        /// Gets the value of the specified variable.
        /// </summary>
        /// <param name="name">The variable name.</param>
        /// <param name="dataHelper">Data helper</param>
        /// <param name="value">The corresponding value, if known.</param>
        /// <returns>True if a value corresponding to the name is known by the provider, false otherwise.</returns>
        public virtual bool TryGetVariableValue(string name, IDataLookupHelper dataHelper, out string value)
        {
            bool result = false;
            lock (_lock)
            {
                // A channel value overrides a location value of the same name. The parent chain is
                // searched while this channel's lock is held.
                result = _variables.TryGetValue(name, out value);
                if (!result)
                {
                    var parentLocation = Parent as Location;
                    if (parentLocation != null)
                    {
                        result = parentLocation.TryGetVariableValue(name, dataHelper, out value);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Collects all variables within this dictionary which aren't overwritten by this IVariablesProvider.
        /// </summary>
        /// <param name="dict">Target dictionary</param>
        /// <param name="settings">Database settings</param>
        public virtual void CollectAllVariables(IDictionary<string, Tuple<ILevel, string>> dict, DatabaseSettings settings)
        {
            lock (_lock)
            {
                var parentLocation = Parent as Location;

                if (parentLocation != null)
                {
                    // The parent writes first and the channel's entries then overwrite them, so
                    // the channel wins on duplicate names.
                    parentLocation.CollectAllVariables(dict, settings);
                }

                foreach (var value in _variables)
                {
                    dict[value.Key] = new Tuple<ILevel, string>(this, value.Value);
                }
            }
        }

        #endregion

        #region IResourcesProvider Members

        public virtual void CollectAllResourceDataSources(IList<ResourceDataSource> resources, DatabaseSettings settings)
        {
            lock (_lock)
            {
                // Unlike variables, resources are not deduplicated: the channel's own resources
                // come first, followed by every ancestor's.
                foreach (var resource in Resources)
                {
                    resources.Add(resource);
                }

                var parentLocation = Parent as Location;
                if (parentLocation != null)
                {
                    parentLocation.CollectAllResourceDataSources(resources, settings);
                }
            }
        }

        #endregion

        #region IFontsProvider Members

        public virtual void CollectAllFonts(IList<CustomFont> fonts)
        {
            lock (_lock)
            {
                // Fonts are likewise appended channel first, then the location's, with no
                // deduplication.
                if (Fonts.Any())
                {
                    foreach (var font in Fonts)
                    {
                        fonts.Add(font);
                    }
                }

                var parentLocation = Parent as Location;
                if (parentLocation != null)
                {
                    parentLocation.CollectAllFonts(fonts);
                }
            }
        }

        #endregion


        #region Methods: EffectivePlayerConnectionProperties

        /// <summary>
        /// Gets the active player connection properties.
        /// </summary>
        /// <value>The player connection properties.</value>
        public virtual Tuple<ExternallyReferencedLevel, SftpConnectionProperties> EffectiveConnectionProperties()
        {
            SftpConnectionProperties connProps = SftpConnectionProperties;
            var location = this.Location;
            Tuple<ExternallyReferencedLevel, SftpConnectionProperties> cp = null;

            // The location is only asked when this channel has no valid properties of its own. A
            // location result with null properties is thrown away, and this channel is returned
            // with its own (invalid or null) value.
            if (!SftpConnectionProperties.IsValid(connProps))
            {
                cp = (location != null ? location.EffectiveConnectionProperties() : null);
            }

            return ((cp != null) && (cp.Item2 != null) ? cp : Tuple.Create((ExternallyReferencedLevel)this, connProps));
        }

        #endregion


        #region Properties: Content scaling and alignment

        /// <summary>
        /// Gets or sets how content is scaled on the player's screen.
        /// </summary>
        [ExternalProperty("property_contentScalingBehavior", ExternalPropertyAttribute.TabType.General, false, 100, "scaling", false, false, false)]
        [XmlIgnore]
        public virtual ScalingBehavior ContentScalingBehavior
        {
            get { return _contentScalingBehavior; }
            set { ProcessChange(ref _contentScalingBehavior, value, "Scaling behavior"); }
        }

        /// <summary>
        /// Gets or sets the content scaling behavior for the xml serializer.
        /// </summary>
        [XmlElement("ContentScalingBehavior")]
        public virtual string SerializableContentScalingBehavior
        {
            get { return ContentScalingBehavior.ToString(); }
            // Text that cannot be parsed falls back to FitToScreen, and change tracking is
            // skipped.
            set { _contentScalingBehavior = EnumUtils.Convert(this, value, ScalingBehavior.FitToScreen); }
        }

        /// <summary>
        /// Gets or sets the custom size used when scaling content.
        /// </summary>
        [ExternalProperty("property_contentScalingBehaviorCustomSize", ExternalPropertyAttribute.TabType.General, false, 110, "scaling", false, false, false)]
        public virtual Size ContentScalingBehaviorCustomSize
        {
            get { return _contentScalingBehaviorCustomSize; }
            set { ProcessChange(ref _contentScalingBehaviorCustomSize, value, "Custom size", Forms.SizeToText(value)); }
        }

        [Obsolete("Legacy code to support 3.4 and older. Use IsContentAligned property instead")]
        public virtual bool IsContentCentered
        {
            get { return IsContentAligned; }
            set { IsContentAligned = value; }
        }

        /// <summary>
        /// Gets or sets whether the content is aligned.
        /// </summary>
        [ExternalProperty("property_isContentAligned", ExternalPropertyAttribute.TabType.General, false, 100, "e_alignment", false, false, false)]
        public virtual bool IsContentAligned
        {
            get { return _isContentAligned; }
            set { ProcessChange(ref _isContentAligned, value, "Is content aligned"); }
        }

        /// <summary>
        /// Gets or sets the content alignment.
        /// </summary>
        [ExternalProperty("property_contentAlignment", ExternalPropertyAttribute.TabType.General, false, 100, "e_alignment", false, false, false)]
        public virtual ZalvaTro.Base.ContentAlignment ContentAlignment
        {
            get { return _contentAlignment; }
            set { ProcessChange(ref _contentAlignment, value, "Content alignment"); }
        }

        /// <summary>
        /// Gets or sets whether the player stays on top of other windows.
        /// </summary>
        [ExternalProperty("property_isTopMost")]
        public virtual bool IsTopMost
        {
            get { return _isTopMost; }
            set { ProcessChange(ref _isTopMost, value, "Is always on top"); }
        }

        [XmlIgnore]
        public virtual string SerializableContentAlignment
        {
            get { return _contentAlignment.ToString(); }
            // Unlike the other enum text setters this uses Enum.Parse, which throws on unknown or
            // null text instead of using a default.
            set { _contentAlignment = (ZalvaTro.Base.ContentAlignment)Enum.Parse(typeof(ZalvaTro.Base.ContentAlignment), value); }
        }

        #endregion


        #region Properties: Deployment type

        /// <summary>
        /// Gets or sets the deployment type.
        /// </summary>
        [ExternalProperty("property_connectionType")]
        [XmlIgnore]
        public virtual MachineDeploymentType DeploymentType
        {
            get { return _deploymentType; }
            set { ProcessChange(ref _deploymentType, value, "Deployment type"); }
        }

        /// <summary>
        /// Gets whether this channel is deployed as a cloud app.
        /// </summary>
        [XmlIgnore]
        public virtual bool IsCloudApp
        {
            get { return DeploymentType == MachineDeploymentType.CloudApp; }
        }

        [XmlElement("DeploymentType")]
        public virtual string SerializableDeploymentType
        {
            get { return DeploymentType.ToString(); }
            // Unknown text falls back to Local. A new channel made with the parameterless
            // constructor uses Sftp instead.
            set { _deploymentType = EnumUtils.Convert(this, value, MachineDeploymentType.Local); }
        }

        #endregion


        #region Properties: Activation

        [ExternalProperty("property_isDynamicallyActivated", ExternalPropertyAttribute.TabType.Advanced, 0, "channelActivation")]
        public virtual bool IsDynamicallyActivated
        {
            get { return _isDynamicallyActivated; }
            set { ProcessChange(ref _isDynamicallyActivated, value, "Is dynamically activated"); }
        }

        [ExternalProperty("property_activationImplication", ExternalPropertyAttribute.TabType.Advanced, 10, "channelActivation")]
        public virtual bool ActivationImplies
        {
            get { return _activationImplies; }
            set { ProcessChange(ref _activationImplies, value, "Activation implies"); }
        }

        [ExternalProperty("property_activationDataLocation", ExternalPropertyAttribute.TabType.Advanced, 20, "channelActivation")]
        public virtual DynamicUrl ActivationUrl
        {
            get { return _activationUrl; }
            set { ProcessChange(ref _activationUrl, value, "Activation URL", Changed); }
        }

        [ExternalProperty("property_activationDataXPath", ExternalPropertyAttribute.TabType.Advanced, 30, "channelActivation")]
        public virtual string ActivationXPath
        {
            get { return _activationXPath; }
            set { ProcessChange(ref _activationXPath, value, "Activation XPath"); }
        }

        [ExternalProperty("property_expressionOperator", ExternalPropertyAttribute.TabType.Advanced, 40, "channelActivation")]
        [XmlIgnore]
        public virtual EventListFilterOperator ActivationOperator
        {
            get { return _activationOperator; }
            set { ProcessChange(ref _activationOperator, value, "Activation Operator"); }
        }

        [XmlElement("ActivationOperator")]
        public virtual string SerializableActivationOperator
        {
            get { return ActivationOperator.ToString(); }
            // The fallback here is Equals, while a new channel defaults to ExactlyMatches.
            set { _activationOperator = EnumUtils.Convert(this, value, EventListFilterOperator.Equals); }
        }

        [ExternalProperty("property_activationValue", ExternalPropertyAttribute.TabType.Advanced, 50, "channelActivation")]
        public virtual string ActivationValue
        {
            get { return _activationValue; }
            set { ProcessChange(ref _activationValue, value, "Activation value"); }
        }

        #endregion


        #region Properties: Resources, Fonts

        [XmlIgnore]
        [ExternalProperty("property_resources")]
        public virtual IEnumerable<ResourceDataSource> Resources
        {
            get { return _resources; }
            set { ProcessListChange(_resources, value, "Resources"); }
        }

        [XmlIgnore]
        [ExternalProperty("property_fonts", ExternalPropertyAttribute.TabType.Advanced)]
        public virtual IEnumerable<CustomFont> Fonts
        {
            get { return _fonts; }
            set { ProcessListChange(_fonts, value, "Additional fonts"); }
        }

        [XmlArray("Resources")]
        public virtual ResourceDataSource[] SerializableResources
        {
            get { return _resources.ToArray(); }
            // A null array throws in the List constructor. This setter also bypasses change
            // tracking.
            set { _resources = new List<ResourceDataSource>(value); }
        }

        [XmlArray("Fonts")]
        public virtual CustomFont[] SerializableFonts
        {
            get { return _fonts.ToArray(); }
            // The replacement is a List, where the field started as a HashSet, so duplicate fonts
            // are no longer removed after an XML load.
            set { _fonts = new List<CustomFont>(value); }
        }

        #endregion


        #region IChanged Members

        /// <summary>
        /// Gets the nodes of the playlist
        /// </summary>
        [XmlIgnore]
        public override IList<ILevel> Nodes
        {
            get { return Playlist.Nodes; }
        }

        /// <summary>
        /// Gets the change log for this file
        /// </summary>
        public override IEnumerable<KeyValuePair<string, string>> ChangeLog
        {
            get
            {
                var change = new Dictionary<string, string>();

                foreach (var kv in base.ChangeLog)
                {
                    change[kv.Key] = kv.Value;
                }

                // Channel entries take precedence; a playlist entry is only added when the channel
                // has no entry with the same key.
                var playlistChanges = Playlist.ChangeLog;
                // append playlist changes
                if (playlistChanges != null && playlistChanges.Any())
                {
                    foreach (var kv in playlistChanges)
                    {
                        if (!change.ContainsKey(kv.Key))
                        {
                            change[kv.Key] = kv.Value;
                        }
                    }
                }

                return change;
            }
        }


        /// <summary>
        /// Adds a child level to this level without marking it as 'changed'
        /// </summary>
        public override void AddChildLevelWithoutMakingDirty(ExternallyReferencedLevel child)
        {
            Playlist.AddChildLevelWithoutMakingDirty(child);
        }

        /// <summary>
        /// Internally adds the child
        /// Marks the channel as 'Changed'
        /// </summary>
        public override void AddChildLevel(ILevel child)
        {
            Playlist.AddChildLevel(child);
            MarkChanged("Playlist");
        }

        /// <summary>
        /// Internally adds the child
        /// Marks the channel as 'Changed'
        /// </summary>
        public override void AddChildLevel(ILevel child, Guid nextChildId)
        {
            Playlist.AddChildLevel(child, nextChildId);
            MarkChanged("Playlist");
        }

        /// <summary>
        /// Deletes the child
        /// Marks the channel as 'Changed'
        /// </summary>
        public override void DeleteChildLevel(ILevel child)
        {
            Playlist.DeleteChildLevel(child);
            MarkChanged("Playlist");
        }

        /// <summary>
        /// Deletes the child without marking the channel as 'Changed'
        /// </summary>
        public override void DeleteChildLevelWithoutMakingDirty(ExternallyReferencedLevel child)
        {
            Playlist.DeleteChildLevelWithoutMakingDirty(child);
        }

        /// <summary>
        /// Replace the child
        /// Marks the channel as 'Changed'
        /// </summary>
        public override void ReplaceChildLevel(ILevel child)
        {
            Playlist.ReplaceChildLevel(child);
            MarkChanged("Playlist");
        }

        /// <summary>
        /// Replace cthe child without recursively marking the tree as dirty or touching the DstaCreated or DateLastModified properties.
        /// </summary>
        /// <param name="child">The child object to replace.</param>
        public override void ReplaceChildLevelWithoutMakingDirty(ExternallyReferencedLevel child)
        {
            Playlist.ReplaceChildLevelWithoutMakingDirty(child);
        }

        /// <summary>
        /// This function is invoked after an object is deserialized from an XML file
        /// Children must be updated first and only after that the parent
        /// Because of this, the more specialized objects will override the base method to specify additional references
        /// </summary>
        public override void UpdateReferences(IEntityLookupHelper data, bool clearDirty = true)
        {
            Playlist.UpdateReferences(data, clearDirty);
        }


        /// <summary>
        /// Method that iterates over the parent locations. First the direct parent of the player is returned.
        /// If the first parent should apply to the second parent the iteration will be continued. If the
        /// iterator function returns false or no location parent is known it will break.
        /// </summary>
        /// <param name="iterator">Function called to continue or stop the iteration over the locations.</param>
        public virtual void IterateParentLocations(LevelIterator<Location> iterator)
        {
            if (iterator != null)
            {
                Location location = Parent as Location;
                if (location != null)
                {
                    // Each level decides whether to continue; iteration also stops at the first
                    // parent that is not a Location.
                    iterator(location, out bool continueIterator);
                    if (continueIterator)
                        location.IterateParentLocations(iterator);
                }
            }
        }
        #endregion


        #region IPlayer Members


        /// <summary>
        /// Gets or sets the idle timer duration
        /// </summary>
        [XmlIgnore]
        [ExternalProperty("property_idleTimerDuration", ExternalPropertyAttribute.TabType.Advanced)]
        public virtual TimeSpan IdleTimerDuration
        {
            get { return _idleTimerDuration; }
            set
            {
                // Equal values return early, so the warning is logged only when the value actually
                // changes.
                if (value != IdleTimerDuration)
                {
                    // Zero is allowed and turns the timer off. Any other value below the minimum
                    // is raised to it, for example 3 s becomes 10 s, and a warning is logged.
                    if ((value != TimeSpan.Zero) && (value.TotalSeconds < MinimumIdleTimerDuration.TotalSeconds))
                    {
                        Logging.Logger.Warn("Invalid value for idle timer duration: \"" + value + "\". It must be at least " + (MinimumIdleTimerDuration.TotalSeconds) + " seconds.");
                        value = MinimumIdleTimerDuration;
                    }

                    ProcessChange(ref _idleTimerDuration, value, "Idle timer duration");
                }
            }
        }

        /// <summary>
        /// Gets or sets the  delete unused content
        /// </summary>
        public virtual bool DeleteUnusedContent
        {
            get { return (_deleteUnusedContent); }
            set { ProcessChange(ref _deleteUnusedContent, value, "Delete unused content"); }
        }


        /// <summary>
        /// Gets or sets the  wake up player
        /// </summary>
        [ExternalProperty("property_wakeUpPlayer")]
        public virtual bool WakeUpPlayer
        {
            get { return (_wakeUpPlayer); }
            set { ProcessChange(ref _wakeUpPlayer, value, "Wake up player"); }
        }

        /// <summary>
        /// Gets or sets the  is high priority
        /// </summary>
        [ExternalProperty("property_isHighPriority")]
        public virtual bool IsHighPriority
        {
            get { return (_isHighPriority); }
            set { ProcessChange(ref _isHighPriority, value, "Is high-priority"); }
        }

        /// <summary>
        /// Gets or sets the channel's player idle timer duration as a number of Ticks.
        /// </summary>
        /// <remarks>This value is mainly used for NHibernate mapping and is not meant to be exploited by the player.</remarks>
        /// <value>The number of ticks representing the channel's sleep time.</value>
        public virtual long IdleTimerDurationTicks
        {
            get { return _idleTimerDuration.Ticks; }
            // This setter writes the field directly, so database loads skip the minimum check and
            // change tracking.
            set { _idleTimerDuration = new TimeSpan(value); }
        }

        #endregion


        #region IMulticastProperties Members


        /// <summary>
        /// Gets or sets the synchronization type expression.
        /// </summary>
        /// <value>The sync type.</value>
        [XmlIgnore]
        public virtual string SyncTypeExpr
        {
            get { return (_syncTypeExpr); }
            set { ProcessChange(ref _syncTypeExpr, value, "Sync type"); }
        }

        /// <summary>
        /// Gets or sets the multicast IP address expression.
        /// </summary>
        /// <value>The multicast IP address.</value>
        [XmlIgnore]
        public virtual string MulticastIPAddressExpr
        {
            get { return (_multicastIPAddressExpr); }
            set { ProcessChange(ref _multicastIPAddressExpr, value, "Multicast IP address"); }
        }


        /// <summary>
        /// Gets or sets the multicast port expression.
        /// </summary>
        /// <value>The multicast port.</value>
        [XmlIgnore]
        public virtual string MulticastPortExpr
        {
            get { return (_multicastPortExpr); }
            set { ProcessChange(ref _multicastPortExpr, value, "Multicast port"); }
        }


        /// <summary>
        /// Gets or sets the multicast time-to-live property.
        /// </summary>
        /// <value>The multicast TTL.</value>
        public virtual int MulticastTtl
        {
            // A stored value of zero or less reads as 3, so MulticastTtl is always positive.
            get { return (_multicastTtl <= 0 ? (3) : _multicastTtl); }
            set
            {
                // Values of zero or less are stored as 3, for example -1 becomes 3.
                var ttl = (value > 0 ? value : 3);
                ProcessChange(ref _multicastTtl, ttl, "Multicast TTL");
            }
        }

        #region IScreenFlushProperties Members

        /// <summary>
        /// Gets or sets the duration of screen flush in a volatile form.
        /// </summary>
        /// <value>The duration of the screen flush.</value>
        [XmlIgnore]
        public virtual TimeSpan ScreenFlushDuration
        {
            get { return (_screenFlushDuration); }
            set
            {
                // A negative duration throws. Zero is allowed.
                if (value < TimeSpan.Zero)
                    throw new ArgumentException("Duration value must be greater than or equal to zero, not " + value);

                ProcessChange(ref _screenFlushDuration, value, "Screen flush duration");
            }
        }

        /// <summary>
        /// Gets or sets the duration of screen flush for database persistence.
        /// </summary>
        /// <value>The duration of the screen flush.</value>
        public virtual long ScreenFlushDurationTicks
        {
            get { return (_screenFlushDuration.Ticks); }
            // The ticks setters write the field directly, so database loads skip the sign check
            // and change tracking.
            set { _screenFlushDuration = TimeSpan.FromTicks(value); }
        }

        /// <summary>
        /// Gets or sets the interval on which screen flushes are scheduled.
        /// </summary>
        /// <value>The screen flush interval.</value>
        [XmlIgnore]
        public virtual TimeSpan ScreenFlushInterval
        {
            get { return (_screenFlushInterval); }
            set
            {
                if (value < TimeSpan.Zero)
                    throw new ArgumentException("Interval value must be greater than or equal to zero, not " + value);

                ProcessChange(ref _screenFlushInterval, value, "Screen flush interval");
            }
        }

        /// <summary>
        /// Gets or sets the screen flush interval in ticks for database persistence.
        /// </summary>
        /// <value>The screen flush interval.</value>
        public virtual long ScreenFlushIntervalTicks
        {
            get { return (_screenFlushInterval.Ticks); }
            set { _screenFlushInterval = TimeSpan.FromTicks(value); }
        }

        /// <summary>
        /// Gets or sets the recurrence on which the screen flush repeats.
        /// </summary>
        /// <value>The screen flush recurrence.</value>
        public virtual Recurrence ScreenFlushRecurrence
        {
            get { return (_screenFlushRecurrence); }
            set
            {
                ProcessChange(ref _screenFlushRecurrence, value, "Screen flush recurrence", Changed);
            }
        }

        /// <summary>
        /// Gets or sets the screen flush image URL.
        /// </summary>
        /// <value>The screen flush image URL.</value>
        public virtual DynamicUrl ScreenFlushImageUrl
        {
            get { return (_screenFlushImageUrl); }
            set { ProcessChange(ref _screenFlushImageUrl, value, "Screen flush image URL", Changed); }
        }

        #endregion

        #endregion

        #region Methods: IsAppAware

        /// <summary>
        /// Determines whether this signchannel is aware of the generic sign app scheduling.
        /// </summary>
        /// <returns><c>true</c> if app aware; otherwise, <c>false</c>.</returns>
        public virtual bool IsAppAware(IDataLookupHelper dataHelper)
        {
            var result = true;
            // Without the variable the channel is treated as app-aware. "true" turns that off; any
            // text that is not a boolean also counts as not app-aware.
            if (TryGetVariableValue("AppsBackwardsCompatible", dataHelper, out var appBackwardsCompat))
            {
                if (Boolean.TryParse(appBackwardsCompat, out var compatMode))
                    result = !compatMode;
                else result = false;
            }

            return result;
        }

        #endregion

        #region Triggered Behaviors

        [XmlIgnore]
        public virtual IEnumerable<TriggeredBehavior> TriggeredBehaviors
        {
            // Recreates the list if it was left null, so callers never get null.
            get => _triggeredBehaviors ?? (_triggeredBehaviors = new List<TriggeredBehavior>());
            set
            {
                ProcessListChange(_triggeredBehaviors, value, "Triggered behaviors");
                // Every behaviour assigned here is flagged as a company item; triggers with no
                // behaviour are skipped.
                foreach (var behavior in _triggeredBehaviors.Select(trigger => trigger.Behavior).Where(behavior => behavior != null))
                {
                    behavior.IsCompanyItem = true;
                }
            }
        }

        [XmlArray(nameof(TriggeredBehaviors))]
        public virtual TriggeredBehavior[] SerializableTriggeredBehaviors
        {
            get => TriggeredBehaviors.ToArray();
            // A null array keeps the existing behaviours. Unlike the TriggeredBehaviors setter,
            // this does not set IsCompanyItem on the behaviours.
            set { if (value != null) _triggeredBehaviors = new List<TriggeredBehavior>(value); }
        }

        public virtual bool SupportsLegacyClickBehaviors => false;

        [XmlIgnore]
        public virtual IEnumerable<InteractiveClickBehavior> PlayBehaviors
        {
            // A trigger with a null behaviour still yields a null entry here.
            get { return TriggeredBehaviors.Where(trigger => trigger.Event is PlayTriggerEvent).Select(trigger => trigger.Behavior); }
            set { throw new InvalidOperationException("Cannot set play behaviors."); }
        }

        [XmlIgnore]
        public virtual IEnumerable<InteractiveClickBehavior> ClickBehaviors
        {
            get { return TriggeredBehaviors.Where(trigger => trigger.Event is InteractiveTriggerEvent).Select(trigger => trigger.Behavior); }
            set { throw new InvalidOperationException("Cannot set click behaviors."); }
        }
        #endregion

        #region Channel Maintenance

        public virtual bool ContainsContent(Content content, IDataLookupHelper dataHelper)
        {
            bool result = false;
            // Scheduled app configurations are checked before the playlist. The playlist is only
            // searched when no app references the content, and a null playlist counts as "not
            // contained".
            result = HasAppContentReference(content, dataHelper, result);
            if (!result)
                result = Playlist?.ContainsContent(content) == true;
            return result;
        }

        private bool HasAppContentReference(Content content, IDataLookupHelper dataHelper, bool result)
        {
            foreach (var appConfigKv in ScheduledAppConfigurations)
            {
                // Configurations whose scheduled item cannot be found, or is not a
                // ScheduledSignApp, are ignored.
                if (dataHelper.FindScheduledItem(appConfigKv.Key) is ScheduledSignApp schApp)
                {
                    // A manifest without metadata passes null meta parameters. The loop stops at
                    // the first reference it finds.
                    result |= appConfigKv.Value.HasContentReference(content.UniqueId, schApp.App.Manifest?.MetaParameters);
                    if (result)
                        break;
                }
            }

            return result;
        }

        public virtual IEnumerable<ScheduledContent> FindExpiredScheduledContent(DateTime expireDate) => Playlist.FindExpiredScheduledContent(expireDate);

        #endregion


        #region Overrides



        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                var dependentItems = new List<ILevel>(base.DependentPersistentItems);
                if (Playlist != null)
                    dependentItems.Add(Playlist);
                if (SftpConnectionProperties != null)
                    dependentItems.Add(SftpConnectionProperties);
                if (ZalvatroServicesConnectionProperties != null)
                    dependentItems.Add(ZalvatroServicesConnectionProperties);
                if (ActivationUrl != null)
                    dependentItems.Add(ActivationUrl);
                if (ScreenFlushRecurrence != null)
                    dependentItems.Add(ScreenFlushRecurrence);
                if (ScreenFlushImageUrl != null)
                    dependentItems.Add(ScreenFlushImageUrl);
                // Collection children are added without null checks, so a null element in any of
                // them is passed on.
                dependentItems.AddRange(Resources);
                dependentItems.AddRange(ScheduledAppConfigurations.Values);
                dependentItems.AddRange(Fonts);
                dependentItems.AddRange(TriggeredBehaviors);
                return dependentItems;
            }
        }

        public override void SetRowVersion(IDictionary<Guid, int> versionData)
        {
            base.SetRowVersion(versionData);
            Playlist.SetRowVersion(versionData);
        }

        public override IDictionary<Guid, int> GetDatabaseVersionData()
        {
            var versionData = base.GetDatabaseVersionData();
            var menuData = Playlist.GetDatabaseVersionData();
            foreach (var kv in menuData)
            {
                // Playlist row versions overwrite base entries that have the same id.
                versionData[kv.Key] = kv.Value;
            }
            return versionData;
        }

        public override bool IsNew
        {
            set
            {
                base.IsNew = value;
                // Setting IsNew to true drops the cached logical version so the getter builds a
                // fresh one for this UniqueId; cloning goes through Assign instead, which copies
                // or clones the source's logical version.
                if (value) _logicalVersion = null; // force new logical version - new instances have new logical version (different from cloned instances where no setter of IsNew is occuring)
            }
        }

        public override bool IsDirtyNonRecursive
        {
            get
            {
                // The playlist's own dirty state counts, so edits inside the playlist make the
                // channel dirty.
                return base.IsDirtyNonRecursive || Playlist.IsDirtyNonRecursive;
            }
        }

        #region Logical version tracking

        public virtual LogicalVersionData LogicalVersion
        {
            // Created lazily from UniqueId, so it never returns null; reading it before UniqueId
            // is final ties the version data to the earlier id.
            get => _logicalVersion ?? (_logicalVersion = new LogicalVersionData(UniqueId, LogicalVersionType.Channel));
            // Assigning null does not clear the version; it is replaced by a fresh one for the
            // current UniqueId.
            set => _logicalVersion = value ?? new LogicalVersionData(UniqueId, LogicalVersionType.Channel);
        }

        #endregion Logical version tracking

        public override List<AuditEntry> PendingChanges(User user)
        {
            // mark signapp configurations as changed
            if (ScheduledAppConfigurations.Values.Any(config => config.IsDirty))
                MarkChanged("Scheduled app configurations");

            if (TriggeredBehaviors.Any(trigger => trigger.IsDirty))
                MarkChanged("Triggers");

            return base.PendingChanges(user);
        }

        #region IAssignable Members

        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);
                Channel other = (Channel)source;
                // CompanyId is set before Playlist and TriggeredBehaviors, so its setter still
                // updates the old playlist and behaviours. The new ones get the source's own
                // values.
                CompanyId = other.CompanyId;
                Description = other.Description;
                Enabled = other.Enabled;
                // When cloning, child objects are deep-copied; otherwise the source's instances
                // are shared between the two channels.
                Playlist = (Cloning ? Clone(other.Playlist) : other.Playlist);
                _logicalVersion = (Cloning ? Clone(other.LogicalVersion) : other.LogicalVersion);
                ContentScalingBehavior = other.ContentScalingBehavior;
                ContentScalingBehaviorCustomSize = other.ContentScalingBehaviorCustomSize;
                IsContentAligned = other.IsContentAligned;
                ContentAlignment = other.ContentAlignment;
                IsTopMost = other.IsTopMost;
                IdleTimerDuration = other.IdleTimerDuration;
                SftpConnectionProperties = (Cloning ? Clone(other.SftpConnectionProperties) : other.SftpConnectionProperties);
                ZalvatroServicesConnectionProperties = (Cloning ? Clone(other.ZalvatroServicesConnectionProperties) : other.ZalvatroServicesConnectionProperties);
                DeploymentId = other.DeploymentId;
                DeploymentType = other.DeploymentType;
                PlayerPlatform = other.PlayerPlatform;
                PlayerAccess = other.PlayerAccess;
                CustomDeploymentPath = other.CustomDeploymentPath;
                CloudFolderId = other.CloudFolderId;
                SuggestedPollingInterval = other.SuggestedPollingInterval;
                DeleteUnusedContent = other.DeleteUnusedContent;
                WakeUpPlayer = other.WakeUpPlayer;
                IsHighPriority = other.IsHighPriority;
                IsDynamicallyActivated = other.IsDynamicallyActivated;
                ActivationImplies = other.ActivationImplies;
                ActivationUrl = (Cloning ? Clone(other.ActivationUrl) : other.ActivationUrl);
                ActivationXPath = other.ActivationXPath;
                ActivationOperator = other.ActivationOperator;
                ActivationValue = other.ActivationValue;
                Resources = (Cloning ? CloneEnumerable(other.Resources) : other.Resources);
                Variables = (Cloning ? CloneDictionary(other.Variables) : other.Variables);
                
                // Configurations are merged into this channel. Entries this channel has that the
                // source lacks are kept, and each added or changed one marks the channel as
                // changed.
                foreach (var appConfigKv in other.ScheduledAppConfigurations)
                {
                    var newConfig = Cloning ? Clone(appConfigKv.Value) : appConfigKv.Value;
                    SetScheduledAppConfiguration(appConfigKv.Key, newConfig);
                }

                SyncTypeExpr = other.SyncTypeExpr;
                MulticastIPAddressExpr = other.MulticastIPAddressExpr;
                MulticastPortExpr = other.MulticastPortExpr;
                MulticastTtl = other.MulticastTtl;
                ScreenFlushDuration = other.ScreenFlushDuration;
                ScreenFlushInterval = other.ScreenFlushInterval;
                ScreenFlushImageUrl = (Cloning ? Clone(other.ScreenFlushImageUrl) : other.ScreenFlushImageUrl);
                ScreenFlushRecurrence = (Cloning ? Clone(other.ScreenFlushRecurrence) : other.ScreenFlushRecurrence);
                Fonts = (Cloning ? CloneEnumerable(other.Fonts) : other.Fonts);
                TriggeredBehaviors = (Cloning ? CloneEnumerable(other.TriggeredBehaviors) : other.TriggeredBehaviors);
            }
        }

        #endregion

        #endregion


        #region ICompanyItem Members

        [XmlIgnore]
        public virtual Guid? CompanyId
        {
            get { return _companyId; }
            set
            {
                _companyId = value;
                foreach (var behavior in TriggeredBehaviors.Select(trigger => trigger.Behavior).Where(behavior => behavior != null))
                {
                    behavior.CompanyId = value;
                }

                // Throws when the playlist is null; the constructors always create one.
                Playlist.CompanyId = value;
            }
        }

        [XmlIgnore]
        public virtual bool IsCompanyItem
        {
            get { return true; }
            // The value is ignored because a channel is always a company item.
            set { } // required to comply to the interface, however irrelevant since we always return true in the getter
        }
        #endregion


        #region XML only serialization properties

        private ResourceDataSource FirstResourceEnsured
        {
            get
            {
                // Creates an empty first resource on demand so the legacy XML fields below have
                // something to write into.
                if (_resources.Count == 0)
                {
                    _resources.Add(new ResourceDataSource());
                }
                return _resources[0];
            }
        }

        private ResourceDataSource FirstResource
        {
            get
            {
                if (_resources.Count > 0)
                {
                    return _resources[0];
                }
                return null;
            }
        }

        /// <summary>
        /// Gets or sets the channel URL from which variables can be retrieved.
        /// </summary>
        /// 
        /// <remarks>
        /// This information is not meant to be stored.
        /// </remarks>
        public virtual DynamicUrl ResourcesUrl
        {
            get { return FirstResource == null ? null : FirstResource.DynamicUrl; }
            set
            {
                // Null, or zero ticks below, leaves the resource list alone, so a missing legacy
                // element does not create an empty resource.
                if (value != null)
                {
                    FirstResourceEnsured.DynamicUrl = value;
                }
            }
        }


        public virtual DataFormat ResourcesDataFormat
        {
            get { return FirstResource == null ? null : FirstResource.DataFormat; }
            set
            {
                if (value != null) 
                {
                    FirstResourceEnsured.DataFormat = value; 
                }

            }
        }

        /// <summary>
        /// Gets or sets the variables' update interval as a number of ticks.
        /// </summary>
        /// 
        /// <remarks>
        /// This information is not meant to be stored.
        /// </remarks>
        public virtual long ResourcesUpdateIntervalTicks
        {
            // With no resources this reports 0 ticks.
            get { return FirstResource == null ? 0L : FirstResource.UpdateInterval.Ticks; }
            set
            {
                if (value != 0)
                {
                    FirstResourceEnsured.UpdateIntervalTicks = value;
                }
            }
        }

        #endregion


    }
}
