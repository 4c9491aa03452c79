/*
 * Adapts an IDataLookupHelper to the wider IDataProviderHelper contract, so code that expects a
 * provider can be given a lookup helper for reads. The wrapper holds only the helper reference.
 * Property reads and most Find queries forward to the helper. The nine Guid lookups for ACLs,
 * apps, app categories, content, groups, regions, templates, template categories and users go
 * through the helper's IEntityLookupHelper interface. Writes, saving, workflow actions, history,
 * connection and impersonation members throw NotImplementedException. The events accept
 * subscriptions and drop them, so no handler is ever called.
 */
using System;
using System.Collections.Generic;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using ContentManager.Services.DataRepair;
using ContentManager.Services.SaveConflicts;
using ZalvaTro.Base;
using ZALVATRO.CmCpWebShared;

namespace ContentManager.Services
{
	public sealed class DataProviderLookupHelperWrapper : IDataProviderHelper
	{
		/// <summary>
		/// The single wrapped lookup helper, set once in the constructor and never null afterwards,
		/// so the forwarding members need no null checks.
		/// </summary>
		private IDataLookupHelper Helper { get; }

		/// <summary>
		/// Fails fast with ArgumentNullException on a null helper instead of deferring the error to
		/// the first forwarded call.
		/// </summary>
		public DataProviderLookupHelperWrapper(IDataLookupHelper helper)
		{
			Helper = helper ?? throw new ArgumentNullException(nameof(helper));
		}

		/// <summary>
		/// The empty add and remove accessors discard every subscriber, so attaching a handler
		/// causes no error, but the handler never runs and no connection failure is reported
		/// through this wrapper.
		/// </summary>
		public event EventHandler<DataProviderEventArgs> ConnectionFailed
		{
			add { }
			remove { }
		}

		/// <summary>
		/// As with ConnectionFailed, progress handlers are accepted and then dropped, so no
		/// progress is ever reported.
		/// </summary>
		public event EventHandler<DataProviderProgressEventArgs> ProgressMade
		{
			add { }
			remove { }
		}

		/// <summary>
		/// These state and connection properties throw NotImplementedException on read, and
		/// AccessTokenContainer and ReadOnly also throw on write, so code holding the wrapper must
		/// not query connection details, dirty state, pending changes or save status.
		/// </summary>
		public ConnectionInfo ConnectionInfo => throw new NotImplementedException();
		public IAccessTokenContainer AccessTokenContainer { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public bool ReadOnly { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public bool IsDirty => throw new NotImplementedException();
		public IList<AuditEntry> PendingChanges => throw new NotImplementedException();
		public bool IsSaving => throw new NotImplementedException();
		public IEnumerable<ExternallyReferencedLevel> DeletedItems => throw new NotImplementedException();
		public bool MultiCompanyProvider => throw new NotImplementedException();
		public bool ConflictResolutionsSupported => throw new NotImplementedException();

		/// <summary>
		/// The collection properties from here through AppCategories return whatever the helper
		/// returns; the wrapper adds no copying or filtering of its own, so each result reflects
		/// the helper's current state.
		/// </summary>
		public IEnumerable<AccessControlList> AccessControlLists
		{
			get
			{
				return Helper.AccessControlLists;
			}
		}

		public Company Company
		{
			get
			{
				return Helper.Company;
			}
		}

		public IEnumerable<Group> Groups
		{
			get
			{
				return Helper.Groups;
			}
		}

		/// <summary>
		/// Security flags are read from the helper on every access rather than cached, so they
		/// follow any change made in the helper.
		/// </summary>
		public bool IsAdministrator
		{
			get
			{
				return Helper.IsAdministrator;
			}
		}

		public bool IsImpersonating
		{
			get
			{
				return Helper.IsImpersonating;
			}
		}

		public bool IsSecured
		{
			get
			{
				return Helper.IsSecured;
			}
		}

		/// <summary>
		/// This is the only writable forwarded property: setting User here changes the wrapped
		/// helper's user, so the change is seen by anyone else using that same helper.
		/// </summary>
		public User User
		{
			get
			{
				return Helper.User;
			}
			set
			{
				Helper.User = value;
			}
		}

		public IEnumerable<User> Users
		{
			get
			{
				return Helper.Users;
			}
		}

		public DatabaseSettings Settings
		{
			get
			{
				return Helper.Settings;
			}
		}

		public StorageVersionInfo StorageVersion
		{
			get
			{
				return Helper.StorageVersion;
			}
		}

		public IEnumerable<FormatTemplateCategory> TemplateCategories
		{
			get
			{
				return Helper.TemplateCategories;
			}
		}

		public IEnumerable<SignAppCategory> AppCategories
		{
			get
			{
				return Helper.AppCategories;
			}
		}

		public string GetClient() => throw new NotImplementedException();
		/// <summary>
		/// The nine Guid lookups from here to FindUser cast the helper to IEntityLookupHelper
		/// before calling it. A helper that does not implement that interface therefore fails with
		/// InvalidCastException when one of these methods is called, not at construction. Each
		/// method returns whatever the helper returns for an unknown id.
		/// </summary>
		public AccessControlList FindAcl(Guid id) => ((IEntityLookupHelper)Helper).FindAcl(id);
		public SignApp FindApp(Guid id) => ((IEntityLookupHelper)Helper).FindApp(id);
		public SignAppCategory FindAppCategory(Guid id) => ((IEntityLookupHelper)Helper).FindAppCategory(id);
		public Content FindContent(Guid id) => ((IEntityLookupHelper)Helper).FindContent(id);
		public Group FindGroup(Guid id) => ((IEntityLookupHelper)Helper).FindGroup(id);
		public FormatTemplateRegion FindRegion(Guid id) => ((IEntityLookupHelper)Helper).FindRegion(id);
		public FormatTemplate FindTemplate(Guid id) => ((IEntityLookupHelper)Helper).FindTemplate(id);
		public FormatTemplateCategory FindTemplateCategory(Guid id) => ((IEntityLookupHelper)Helper).FindTemplateCategory(id);
		public User FindUser(Guid id) => ((IEntityLookupHelper)Helper).FindUser(id);
		/// <summary>
		/// From here to DeleteItem, the Add, Approve, Cancel, schema, Close, Commit, Copy, Create
		/// and Delete members, along with ConnectionCompanies, all throw NotImplementedException,
		/// so nothing can be changed or persisted through the wrapper.
		/// </summary>
		public bool AddAcl(AccessControlList acl) => throw new NotImplementedException();
		public SignApp AddApp(SignApp app) => throw new NotImplementedException();
		public SignAppCategory AddAppCategory(SignAppCategory category) => throw new NotImplementedException();
		public void AddAppPublishAuditEvent(CloudAppPublishAuditEvent publishEvent) => throw new NotImplementedException();
		public Content AddContent(Content content) => throw new NotImplementedException();
		public bool AddGroup(Group group) => throw new NotImplementedException();
		public FormatTemplate AddTemplate(FormatTemplate template) => throw new NotImplementedException();
		public FormatTemplateCategory AddTemplateCategory(FormatTemplateCategory category) => throw new NotImplementedException();
		public bool AddUser(User user) => throw new NotImplementedException();
		public bool ApproveItem(IWorkflowItem item, string comments) => throw new NotImplementedException();
		public bool AutoApproveItem(IWorkflowItem item) => throw new NotImplementedException();
		public void CancelApprovalRequest(IWorkflowItem item, string comments) => throw new NotImplementedException();
		public DatabaseInfo CheckDatabaseSchema(ConnectionInfo connInfo) => throw new NotImplementedException();
		public void Close() => throw new NotImplementedException();
		public void CommitWorkingCopy(IWorkflowItem workingCopy) => throw new NotImplementedException();
		public IList<CompanyInfo> ConnectionCompanies(ConnectionInfo connectionInfo) => throw new NotImplementedException();
		public Content CopyContent(Content orig) => throw new NotImplementedException();
		public Content CopyContent(Content orig, string[] nameTemplates) => throw new NotImplementedException();
		public FormatTemplate CopyTemplate(FormatTemplate orig, FormatTemplateCategory targetCategory) => throw new NotImplementedException();
		public FormatTemplate CopyTemplate(FormatTemplate orig, FormatTemplateCategory targetCategory, string[] nameTemplates) => throw new NotImplementedException();
		public FormatTemplateCategory CopyTemplateCategory(FormatTemplateCategory orig, FormatTemplateCategory targetCategory) => throw new NotImplementedException();
		public FormatTemplateCategory CopyTemplateCategory(FormatTemplateCategory orig, FormatTemplateCategory targetCategory, string[] nameTemplates) => throw new NotImplementedException();
		public bool CreateRepository(ConnectionInfo ci) => throw new NotImplementedException();
		public IWorkflowItem CreateWorkingCopy(IWorkflowItem originalItem) => throw new NotImplementedException();
		public void DeleteCompany(ConnectionInfo connInfo, Guid companyId) => throw new NotImplementedException();
		public bool DeleteItem(ExternallyReferencedLevel item) => throw new NotImplementedException();
		/// <summary>
		/// Dispose does nothing, and in particular it does not dispose the wrapped helper, so the
		/// helper's lifetime stays with whoever created it.
		/// </summary>
		public void Dispose()
		{
		}
		/// <summary>
		/// Find and FindAclForLevel call the helper directly, without the IEntityLookupHelper cast
		/// used by the id lookups above.
		/// </summary>
		public ExternallyReferencedLevel Find(Guid id) => Helper.Find(id);
		public AccessControlList FindAclForLevel(ExternallyReferencedLevel level) => Helper.FindAclForLevel(level);
		/// <summary>
		/// Activity and history queries throw here and in FindHistory, FindLastModification,
		/// FindWorkflowHistory and FindAllAppPublishHistory, so only the helper's current entities
		/// can be reached, not audit records.
		/// </summary>
		public IList<AuditEntry> FindActivity(Guid userId, int startIndex, int pageSize) => throw new NotImplementedException();
		public IList<AuditEntry> FindAllActivity(Guid userId) => throw new NotImplementedException();
		public IList<AuditEntry> FindAllHistory() => throw new NotImplementedException();
		public IList<AuditEntry> FindAllHistory(Guid levelId) => throw new NotImplementedException();
		/// <summary>
		/// From FindAllWebSigns on, the name, category, list and reference queries forward
		/// unchanged to the helper, so any null-on-missing or empty-result behaviour comes from the
		/// helper.
		/// </summary>
		public IList<WebSign> FindAllWebSigns() => Helper.FindAllWebSigns();
		public IList<WorkflowAuditEvent> FindAllWorkflowHistory(Guid itemId) => throw new NotImplementedException();
		public SignApp FindAppByName(string name) => Helper.FindAppByName(name);
		public IList<SignAppCategory> FindAppCategories() => Helper.FindAppCategories();
		public IList<SignApp> FindAppItems() => Helper.FindAppItems();
		/// <summary>
		/// The predicate is passed straight through: the wrapper neither applies it nor checks it
		/// for null.
		/// </summary>
		public IEnumerable<ContentTreeItem> FindApprovedFilteredContentItems(IEnumerable<Content> contentItems, Predicate<Content> predicate) => Helper.FindApprovedFilteredContentItems(contentItems, predicate);
		public IList<Guid> FindApps() => Helper.FindApps();
		public Channel FindChannel(Guid id) => Helper.FindChannel(id);
		public Channel FindChannelByName(string name) => Helper.FindChannelByName(name);
		/// <summary>
		/// The dictionary of variable values goes to the helper untouched, so all matching rules
		/// are the helper's.
		/// </summary>
		public IEnumerable<Channel> FindChannelsAndMachinesForVariableValues(IDictionary<string, ISet<string>> variableValues) => Helper.FindChannelsAndMachinesForVariableValues(variableValues);
		public Company FindCompany(Guid id) => Helper.FindCompany(id);
		public Content FindContentByName(string name) => Helper.FindContentByName(name);
		public IList<Guid> FindContentCategories() => Helper.FindContentCategories();
		public IList<ContentCategory> FindContentCategoryItems() => Helper.FindContentCategoryItems();
		public IList<Content> FindContentItems() => Helper.FindContentItems();
		public IList<ILevel> FindContentReferences(Content content) => Helper.FindContentReferences(content);
		/// <summary>
		/// This overload covers many contents at once and returns the helper's Guid-keyed
		/// dictionary, unlike the single-content list form above.
		/// </summary>
		public IDictionary<Guid, IList<ILevel>> FindContentReferences(IEnumerable<Content> contents) => Helper.FindContentReferences(contents);
		public IList<Guid> FindContents() => Helper.FindContents();
		public IList<Group> FindGroupsForUser(User user) => Helper.FindGroupsForUser(user);
		public IList<AuditEntry> FindHistory(int startIndex, int pageSize) => throw new NotImplementedException();
		public IList<AuditEntry> FindHistory(Guid levelId, int startIndex, int pageSize) => throw new NotImplementedException();
		public AuditEntry FindLastModification(Guid id) => throw new NotImplementedException();
		public DateTime? FindLastModification(ConnectionInfo connectionInfo) => throw new NotImplementedException();
		public AuditEntry FindLastModification(ConnectionInfo connectionInfo, Guid id) => throw new NotImplementedException();
		public Location FindLocation(Guid id) => Helper.FindLocation(id);
		public Machine FindMachine(Guid id) => Helper.FindMachine(id);
		public Machine FindMachineByName(string name) => Helper.FindMachineByName(name);
		public Playlist FindPlaylist(Guid id) => Helper.FindPlaylist(id);
		public ResourceDataSource FindResourceSet(Guid id) => Helper.FindResourceSet(id);
		public ScheduledContent FindScheduledItem(Guid id) => Helper.FindScheduledItem(id);
		public ICollection<ScheduledContent> FindScheduledOccurrences(Content item) => Helper.FindScheduledOccurrences(item);
		public IList<Guid> FindSubContents() => Helper.FindSubContents();
		public Subject FindSubject(Guid id) => Helper.FindSubject(id);
		public Subscription FindSubscription(Guid id) => Helper.FindSubscription(id);
		public ICollection<Subscription> FindSubscriptions(Channel channel) => Helper.FindSubscriptions(channel);
		public FormatTemplate FindTemplateByName(string name) => Helper.FindTemplateByName(name);
		public IList<FormatTemplateCategory> FindTemplateCategories() => Helper.FindTemplateCategories();
		public IList<FormatTemplate> FindTemplateItems() => Helper.FindTemplateItems();
		public IList<Guid> FindTopCategories() => Helper.FindTopCategories();
		public IList<WorkflowAuditEvent> FindWorkflowHistory(Guid itemId, int startIndex, int pageSize) => throw new NotImplementedException();
		public IEnumerable<CloudAppPublishAuditEvent> FindAllAppPublishHistory(Guid itemId) => throw new NotImplementedException();
		/// <summary>
		/// Workflow search forwards to the helper, so workflow items can be found through the
		/// wrapper but cannot be approved, rejected or committed.
		/// </summary>
		public IEnumerable<IWorkflowItem> FindWorkflowItemsForCriteria(WorkflowTaskSearchCriteria searchCriteria) => Helper.FindWorkflowItemsForCriteria(searchCriteria);
		/// <summary>
		/// Published sign data, schema, web-sign alias lookup and Impersonate all throw;
		/// impersonation state can still be read through IsImpersonating, which forwards.
		/// </summary>
		public string GetPublishedSignData(Guid playerId) => throw new NotImplementedException();
		public StorageVersionInfo GetPublishedSignVersion(Guid playerId) => throw new NotImplementedException();
		public string GetSchema(ConnectionInfo connInfo) => throw new NotImplementedException();
		public WebSign GetWebSignForSignAlias(string signAlias, Guid companyId) => throw new NotImplementedException();
		public void Impersonate(User u) => throw new NotImplementedException();
		/// <summary>
		/// IsLocked throws before lockInfo is assigned, so callers never receive a lock result from
		/// the wrapper.
		/// </summary>
		public bool IsLocked(out LockInfo lockInfo) => throw new NotImplementedException();
		public void MergeSaveConflicts(SaveConflictData conflicts) => throw new NotImplementedException();
		/// <summary>
		/// Every Move member throws, so locations, channels, machines, playlists, scheduled items,
		/// templates and categories cannot be reordered or moved through the wrapper.
		/// </summary>
		public SignApp MoveApp(SignApp app, SignAppCategory targetCategory) => throw new NotImplementedException();
		public SignAppCategory MoveAppCategory(SignAppCategory category, SignAppCategory targetCategory) => throw new NotImplementedException();
		public Channel MoveChannel(Channel channel, Location targetLocation, int index) => throw new NotImplementedException();
		public Location MoveLocation(Location location, Location targetLocation, int index) => throw new NotImplementedException();
		public Machine MoveMachine(Machine machine, Location targetLocation, int index) => throw new NotImplementedException();
		public Playlist MovePlaylist(Playlist playlist, Location targetLocation, int index) => throw new NotImplementedException();
		public ScheduledContent MoveScheduledContent(ScheduledContent scheduledContent, Playlist targetPlaylist, int index) => throw new NotImplementedException();
		public ScheduledContent MoveScheduledContent(ScheduledContent scheduledContent, ScheduledContent targetScheduledContent, int index) => throw new NotImplementedException();
		public FormatTemplate MoveTemplate(FormatTemplate template, FormatTemplateCategory targetCategory) => throw new NotImplementedException();
		public FormatTemplateCategory MoveTemplateCategory(FormatTemplateCategory category, FormatTemplateCategory targetCategory) => throw new NotImplementedException();
		/// <summary>
		/// Company creation, Open, OpenInfo, Query, RejectItem, Reopen, Repair, RequestApproval and
		/// RevertToApproved all throw NotImplementedException.
		/// </summary>
		public bool NewCompany(User user, ConnectionInfo connInfo) => throw new NotImplementedException();
		public void Open(User user, ConnectionInfo ci, CompanyInfo ac) => throw new NotImplementedException();
		public IDataLookupHelper OpenInfo(ConnectionInfo connectionInfo, CompanyInfo companyInfo) => throw new NotImplementedException();
		public ExternallyReferencedLevel Query(Type t, Guid id) => throw new NotImplementedException();
		public void RejectItem(IWorkflowItem item, string comments) => throw new NotImplementedException();
		public bool Reopen() => throw new NotImplementedException();
		public IEnumerable<RepairItem> Repair(User user, ConnectionInfo ci, CompanyInfo ac) => throw new NotImplementedException();
		public void RequestApproval(IWorkflowItem item, string comments) => throw new NotImplementedException();
		public void RevertToApproved(IWorkflowItem item) => throw new NotImplementedException();
		/// <summary>
		/// Both Save overloads throw; since IsDirty and PendingChanges also throw, there is no way
		/// to detect or commit changes through the wrapper.
		/// </summary>
		public Result Save() => throw new NotImplementedException();
		public Result Save(out bool dataRefreshed) => throw new NotImplementedException();
		public bool SetAclForEntity(ExternallyReferencedLevel level, AccessControlList acl) => throw new NotImplementedException();
		/// <summary>
		/// Setting users and groups, auto-approving new scheduled items and publishing sign data
		/// all throw, so membership and approval state cannot be changed here, even though User can
		/// be set.
		/// </summary>
		public void SetExternalUsersAndGroups(IEnumerable<User> users, IEnumerable<Group> groups) => throw new NotImplementedException();
		public void SetUsersAndGroupsForLoggedInUser() => throw new NotImplementedException();
		public void SetNewScheduledAppsAndContentToApproved(out bool contentsUpdated, out bool appsUpdated) => throw new NotImplementedException();
		public void SetPublishedSign(Channel player, string deploymentDataXml, StorageVersionInfo version) => throw new NotImplementedException();
		/// <summary>
		/// StorageVersion forwards, but every StorageHasUpdates overload throws.
		/// </summary>
		public bool StorageHasUpdates(StorageVersionInfo storageVersion) => throw new NotImplementedException();
		public bool StorageHasUpdates() => throw new NotImplementedException();
		public bool StorageHasUpdates(IEnumerable<Guid> entityIds) => throw new NotImplementedException();
		public void UndoImpersonation() => throw new NotImplementedException();
		/// <summary>
		/// Every Update member throws, including the overload that takes another lookup helper as
		/// its source.
		/// </summary>
		public bool UpdateAcl(AccessControlList acl) => throw new NotImplementedException();
		public bool UpdateApp(SignApp app) => throw new NotImplementedException();
		public bool UpdateAppCategory(SignAppCategory category) => throw new NotImplementedException();
		public bool UpdateContent(Content content) => throw new NotImplementedException();
		public bool UpdateContent(IDataLookupHelper sourceDataHelper, Content sourceContent) => throw new NotImplementedException();
		public bool UpdateGroup(Group group) => throw new NotImplementedException();
		public bool UpdateTemplate(FormatTemplate template) => throw new NotImplementedException();
		public bool UpdateTemplateCategory(FormatTemplateCategory category) => throw new NotImplementedException();
		public bool UpdateUser(User user) => throw new NotImplementedException();
		/// <summary>
		/// SendCompleted and DatabaseLocked accept and discard handlers like the events above;
		/// because DatabaseLocked never fires, no handler is ever asked for a
		/// DatabaseLockedEventArgs.Override answer.
		/// </summary>
		public event EventHandler<System.ComponentModel.AsyncCompletedEventArgs> SendCompleted
		{
			add { }
			remove { }
		}

		public event EventHandler<DatabaseLockedEventArgs> DatabaseLocked
		{
			add { }
			remove { }
		}
	}
}
