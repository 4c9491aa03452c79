/*
 * Carries one deployment's settings: restart behavior, start timing, cleanup and wake-up choices,
 * target profile and reporting info. It also ships the content, templates, apps, users, groups and
 * access lists reached through the base class's WorkingData. XML goes through array-typed
 * properties whose setters load into WorkingData. IsLite switches Company.SerializationFlags, and
 * the Specified properties keep content, templates and apps out of lite output. App and
 * scheduled-app infos live in lists created on first use and found by parsing each string Id as a
 * Guid. The target machine is set through Machine and read back through FindMachine.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    [Serializable]
    public class DeploymentData : BaseDataLookupHelper, IDeploymentDataContainer
    {
        public enum RestartBehavior
        {
            Immediate,
            WhenSequenceRegionContentEnds,
            WhenTemplateEnds
        }

        public static readonly DateTime NullTimestamp = new DateTime(1973, 4, 22);

        /// <summary>
        /// Returns the instance itself, so this object acts as its own deployment container.
        /// </summary>
        public DeploymentData Deployment => this;

        public override StorageVersionInfo StorageVersion { get; set; }

        /// <summary>
        /// A playlist is deployable when it has scheduled items, or a non-null subscription
        /// collection with at least one entry. Because &amp;&amp; binds tighter than ||, a playlist
        /// with no scheduled items but one subscription returns true. A null playlist throws.
        /// </summary>
        public static bool CanDeploy(Playlist playlist)
        {
            if (playlist == null)
            {
                throw new ArgumentNullException(nameof(playlist));
            }
            return playlist.ScheduledItems.Any()
                || playlist.Subscriptions != null && playlist.Subscriptions.Any();
        }

        /// <summary>
        /// Uses the machine chosen by FindMachine; a null Playlist there reaches the null check
        /// above and throws ArgumentNullException.
        /// </summary>
        public bool CanDeploy()
        {
            return CanDeploy(FindMachine().Playlist);
        }

        /// <summary>
        /// Enum view used in code; XmlIgnore keeps it out of XML, where the string property below
        /// stands in under the same element name.
        /// </summary>
        [XmlIgnore]
        public RestartBehavior InterruptionBehavior
        {
            get => _interruptionBehavior;
            set => _interruptionBehavior = value;
        }

        /// <summary>
        /// Writes the enum name; on read, EnumUtils.Convert is given Immediate as the fallback
        /// value.
        /// </summary>
        [XmlElement(nameof(InterruptionBehavior))]
        public string SerializableInterruptionBehavior
        {
            get => InterruptionBehavior.ToString();
            set => _interruptionBehavior = EnumUtils.Convert(this, value, RestartBehavior.Immediate);
        }

        public bool PlayContentImmediately
        {
            get => _playContentImmediately;
            set => _playContentImmediately = value;
        }

        public DateTime PlayContentWhen
        {
            get => _playContentWhen;
            set => _playContentWhen = value;
        }

        public bool WantUnusedContentDeleted
        {
            get => _wantUnusedContentDeleted;
            set => _wantUnusedContentDeleted = value;
        }

        public bool WakeUpPlayer
        {
            get => _wakeUpPlayer;
            set => _wakeUpPlayer = value;
        }

        public string TargetProfileName
        {
            get => _targetProfileName;
            set => _targetProfileName = value;
        }

        public DeploymentReportingInfo ReportingInfo
        {
            get => _reportingInfo;
            set => _reportingInfo = value;
        }

        /// <summary>
        /// Serialized as AdditionalContentIds. The setter replaces the whole set, so duplicate ids
        /// in the array collapse to one, and a null array makes the HashSet constructor throw.
        /// </summary>
        [XmlArray("AdditionalContentIds")]
        public Guid[] SerializableAdditionalContentIds
        {
            get => _appContentFeedIds.ToArray();
            set => _appContentFeedIds = new HashSet<Guid>(value);
        }

        /// <summary>
        /// Resolves each stored id with FindContent and drops ids that find nothing, returning a
        /// new list in set enumeration order.
        /// </summary>
        public IEnumerable<Content> AppContentFeedItems
        {
            get {
                var contents = new List<Content>();
                foreach (var aId in _appContentFeedIds)
                {
                    var c = FindContent(aId);
                    if (c != null)
                    {
                        contents.Add(c);
                    }
                }
                return contents;
            }
        }

        /// <summary>
        /// The getter requires every LiteDeployment bit to be set. The setter replaces the whole
        /// flag value with FullDeployment when true or FullController when false, rather than
        /// toggling one bit.
        /// </summary>
        [XmlIgnore]
        public bool IsLite
        {
            get => (Company.SerializationFlags & SerializationFlags.LiteDeployment) == SerializationFlags.LiteDeployment;
            set => Company.SerializationFlags = (value
                ? SerializationFlags.FullDeployment
                : SerializationFlags.FullController);
        }

        /// <summary>
        /// Prefers the machine assigned through the Machine setter; otherwise takes the company's
        /// first machine, and First throws InvalidOperationException when there are none.
        /// </summary>
        public virtual Machine FindMachine()
        {
            return _machine ?? Company.Machines.First();
        }

        /// <summary>
        /// XmlSerializer consults a member's Specified property, so in lite mode AvailableContent
        /// is not written; the template and app pairs below work the same way.
        /// </summary>
        [XmlIgnore]
        public bool AvailableContentSpecified => !IsLite;

        /// <summary>
        /// Reading copies the current contents into a new array; writing hands the array to
        /// WorkingData.LoadContents.
        /// </summary>
        public Content[] AvailableContent
        {
            get => Contents.ToArray();
            set => WorkingData.LoadContents(value);
        }

        [XmlIgnore]
        public bool AvailableTemplatesSpecified => !IsLite;

        public FormatTemplate[] AvailableTemplates
        {
            get => Templates.ToArray();
            set => WorkingData.LoadTemplates(value);
        }

        [XmlIgnore]
        public bool AvailableAppsSpecified => !IsLite;

        public SignApp[] AvailableApps
        {
            get => Apps.ToArray();
            set => WorkingData.LoadApps(value);
        }

        /// <summary>
        /// Stays null until an info is created or an array is read in. The getter returns a copy,
        /// and a null array resets the list to null.
        /// </summary>
        [XmlArray("AppInfos")]
        public virtual DeploymentDataAppInfo[] SerializableAppInfos
        {
            get => _appInfos?.ToArray();
            set => _appInfos = value == null
                ? null
                : new List<DeploymentDataAppInfo>(value);
        }

        private void EnsureAppInfosCreated()
        {
            if (_appInfos == null)
            {
                _appInfos = new List<DeploymentDataAppInfo>();
            }
        }

        /// <summary>
        /// Linear search that parses each Id with new Guid, so an entry with a null or malformed Id
        /// throws when reached. Returns false when the list was never created.
        /// </summary>
        public bool TryGetAppInfo(Guid appId, out DeploymentDataAppInfo? result)
        {
            if (_appInfos == null)
            {
                result = null;
                return false;
            }

            result = _appInfos.FirstOrDefault(info => new Guid(info.Id!) == appId);
            return result != null;
        }

        /// <summary>
        /// New entries store the Guid in its default string form, which new Guid parses back, so a
        /// second call with the same id finds the entry instead of adding another.
        /// </summary>
        public DeploymentDataAppInfo GetOrCreateAppInfo(Guid appId)
        {
            if (!TryGetAppInfo(appId, out var result))
            {
                EnsureAppInfosCreated();
                result = new DeploymentDataAppInfo { Id = appId.ToString() };
                _appInfos!.Add(result);
            }
            return result;
        }

        /// <summary>
        /// Same scheme as AppInfos but kept in a separate list, so lookups in one list never see
        /// entries of the other.
        /// </summary>
        [XmlArray("ScheduledAppInfos")]
        public virtual DeploymentDataAppInfo[] SerializableScheduledAppInfos
        {
            get => _scheduledAppInfos?.ToArray();
            set => _scheduledAppInfos = value == null
                ? null
                : new List<DeploymentDataAppInfo>(value);
        }

        private void EnsureScheduledAppInfosCreated()
        {
            if (_scheduledAppInfos == null)
            {
                _scheduledAppInfos = new List<DeploymentDataAppInfo>();
            }
        }

        public bool TryGetScheduledAppInfo(Guid scheduledAppId, out DeploymentDataAppInfo? result)
        {
            if (_scheduledAppInfos == null)
            {
                result = null;
                return false;
            }

            result = _scheduledAppInfos.FirstOrDefault(info => new Guid(info.Id!) == scheduledAppId);
            return result != null;
        }

        public DeploymentDataAppInfo GetOrCreateScheduledAppInfo(Guid scheduledAppId)
        {
            if (!TryGetScheduledAppInfo(scheduledAppId, out var result))
            {
                EnsureScheduledAppInfosCreated();
                result = new DeploymentDataAppInfo { Id = scheduledAppId.ToString() };
                _scheduledAppInfos!.Add(result);
            }
            return result;
        }

        public void UpdateReferences()
        {
            WorkingData.UpdateReferencesAndClearDirty();
        }

        /// <summary>
        /// The getter returns null, so the assigned machine is only observable through FindMachine.
        /// </summary>
        public Machine? Machine
        {
            get => null;
            set => _machine = value;
        }

        /// <summary>
        /// These Add and Set methods forward to WorkingData and pass its bool result back
        /// unchanged.
        /// </summary>
        public bool AddItemToRepository<T>(T item) where T : Content
        {
            return WorkingData.AddItemToRepository(item);
        }

        public bool AddGroup(Group group)
        {
            return WorkingData.AddGroup(group);
        }

        public bool AddUser(User user)
        {
            return WorkingData.AddUser(user);
        }

        /// <summary>
        /// The set ignores an id that is already present.
        /// </summary>
        public void AddAppContentFeedId(Guid id)
        {
            _appContentFeedIds.Add(id);
        }

        public bool SetAccessControlList(Machine player, AccessControlList accessControlList)
        {
            return WorkingData.SetAclForEntity(player, accessControlList);
        }

        /// <summary>
        /// Stored in WorkingData.Settings rather than in a field of this class.
        /// </summary>
        public Guid ZalvatroCloudCompanyId
        {
            get => WorkingData.Settings.ZalvatroCloudCompanyId;
            set => WorkingData.Settings.ZalvatroCloudCompanyId = value;
        }

        /// <summary>
        /// Like AvailableContent, these properties read as array copies and load through
        /// WorkingData on write.
        /// </summary>
        public User[] SerializableUsers
        {
            get => Users.ToArray();
            set => WorkingData.LoadUsers(value);
        }

        public Group[] SerializableGroups
        {
            get => Groups.ToArray();
            set => WorkingData.LoadGroups(value);
        }

        public AccessControlList[] SerializableAccessControlLists
        {
            get => AccessControlLists.ToArray();
            set => WorkingData.LoadAcls(value);
        }

        #region Private fields
        private RestartBehavior _interruptionBehavior;
        private DateTime _playContentWhen;
        /// <summary>
        /// Defaults to true, unlike the other flags.
        /// </summary>
        private bool _playContentImmediately = true;
        private bool _wantUnusedContentDeleted;
        private bool _wakeUpPlayer;
        private string? _targetProfileName;
        private DeploymentReportingInfo? _reportingInfo;
        private HashSet<Guid> _appContentFeedIds = new HashSet<Guid>();
        private List<DeploymentDataAppInfo>? _appInfos;
        private List<DeploymentDataAppInfo>? _scheduledAppInfos;
        private Machine? _machine;
        #endregion
    }
}
