/*
 * Wraps a single, swappable IDataProviderHelper for the open connection and forwards most queries,
 * edits, workflow and audit calls to it, adding null checks, DataChanged notifications and save
 * locking. The connection changes only through the private ConnectionInfo setter, which asks the
 * factory for a new helper and hands it to the Helper setter. The Helper setter unhooks and
 * disposes the old helper, then relays the new one's connection, progress and send events. Most
 * read queries return null or an empty collection when no helper is open, while edits, moves and
 * workflow calls assume one exists and throw otherwise. SaveTo copies the whole company into a
 * second helper for another connection, lets ConflictsDetected listeners resolve clashes, saves
 * under the same lock as Save, and may then adopt that helper as the current one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ContentManager.Services.DataAccess;
using ZALVATRO.CmCpWebShared;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ZalvaTro.Base;
using ContentManager.DataModel.Security;
using ContentManager.Services.DataRepair;
using ContentManager.Services.SaveConflicts;
using ZALVATRO.UtilWebApiClient;

namespace ContentManager.Services
{
	public sealed class DataProvider : IDataProviderService
	{
		private readonly IHttpClientFactory _httpClientFactory;
		/// <summary>
		/// Default collaborators for the three-argument constructor; the six-argument constructor
		/// replaces all four. Every helper built in HelperForConnectionInfo receives these same
		/// instances.
		/// </summary>
		private readonly IDataProviderHelperFactory _factory = new DataProviderHelperFactory();
		private readonly IDataAccessFactory _dataAccessFactory = new DataAccessFactory();
		private readonly INotificationService _notificationService = new NotificationService();
		private readonly IDirectoryLookupHelper _directoryLookupHelper = new ActiveDirectoryLookupHelper();
		/// <summary>
		/// The current helper, or null before any connection is chosen. Assign it only through
		/// Helper so the old helper is released and events are rewired.
		/// </summary>
		private IDataProviderHelper _helper;
		/// <summary>
		/// Serialises Save and the final write in SaveTo. IsSaving is true only while one of those
		/// helper saves runs inside this lock.
		/// </summary>
		readonly object _saveLock = new object();
		private bool _isSaving;

		/// <summary>
		/// AccessTokenContainer and _httpClientFactory are set before ConnectionInfo. The
		/// ConnectionInfo setter builds the helper at once and passes both to the factory, so
		/// reversing the order would give the first helper null values.
		/// </summary>
		public DataProvider(ConnectionInfo ci, IAccessTokenContainer accessTokenContainer, IHttpClientFactory httpClientFactory)
		{
			AccessTokenContainer = accessTokenContainer;
			_httpClientFactory = httpClientFactory;
			ConnectionInfo = ci;
		}

		/// <summary>
		/// No connection is set here, so Helper stays null until Open, NewCompany or
		/// ResetToDefaultConnection assigns one. Until then the null-checked queries return empty
		/// results and the unchecked forwards throw.
		/// </summary>
		public DataProvider(IDataProviderHelperFactory factory, IDataAccessFactory dataAccessFactory, INotificationService notificationService, IDirectoryLookupHelper directoryLookupHelper, IAccessTokenContainer accessTokenContainer, IHttpClientFactory httpClientFactory)
		{
			_factory = factory;
			_dataAccessFactory = dataAccessFactory;
			_notificationService = notificationService;
			_directoryLookupHelper = directoryLookupHelper;
			AccessTokenContainer = accessTokenContainer;
			_httpClientFactory = httpClientFactory;
		}

		/// <summary>
		/// Raised only while Open or Reopen is running, because the relay handler is attached to
		/// the helper just for that call. The helper, not this provider, is passed on as sender.
		/// </summary>
		public event EventHandler<DatabaseLockedEventArgs> DatabaseLocked;

		/// <summary>
		/// Builds a helper for ConnectionInfo.AppDataConnection through the private setter, which
		/// disposes the current helper.
		/// </summary>
		public void ResetToDefaultConnection()
		{
			ConnectionInfo = ConnectionInfo.AppDataConnection;
		}

		/// <summary>
		/// Like every forward written as Helper.X without a null check, this throws when no
		/// connection has been opened.
		/// </summary>
		public bool StorageHasUpdates(StorageVersionInfo storageVersion)
		{
			return Helper.StorageHasUpdates(storageVersion);
		}

		public StorageVersionInfo StorageVersion
		{
			get { return Helper.StorageVersion; }
		}

		public IEnumerable<IWorkflowItem> FindWorkflowItemsForCriteria(WorkflowTaskSearchCriteria searchCriteria)
		{
			return Helper.FindWorkflowItemsForCriteria(searchCriteria);
		}

		public IEnumerable<Channel> FindChannelsAndMachinesForVariableValues(IDictionary<string, ISet<string>> variableValues)
		{
			return Helper.FindChannelsAndMachinesForVariableValues(variableValues);
		}

		public IEnumerable<ContentTreeItem> FindApprovedFilteredContentItems(IEnumerable<Content> contentItems, Predicate<Content> predicate)
		{
			return Helper.FindApprovedFilteredContentItems(contentItems, predicate);
		}

		/// <summary>
		/// The single place where the current helper changes. The old helper loses this provider's
		/// handlers and is disposed before the new one, which may be null, receives them.
		/// </summary>
		private IDataProviderHelper Helper
		{
			get { return _helper; }
			set
			{
				Dispose(_helper);
				_helper = value;
				AddHelperListeners(_helper);
			}
		}

		#region Logged In User

		public string GetClient()
		{
			return _helper.GetClient();
		}
		#endregion

		#region IDataProviderHelper Members

		/// <summary>
		/// Reads Helper once into a local, so the null check and the read see the same instance.
		/// Returns false when no connection is open; Save and Open both branch on this value.
		/// </summary>
		public bool IsDirty
		{
			get
			{
				bool isDirty = false;
				IDataProviderHelper helper = Helper;
				if (helper != null)
				{
					isDirty = helper.IsDirty;
				}
				return isDirty;
			}
		}

		/// <summary>
		/// Returns a fresh empty list when no helper exists; otherwise returns whatever list the
		/// helper gives.
		/// </summary>
		public IList<AuditEntry> PendingChanges
		{
			get
			{
				IList<AuditEntry> ret = new List<AuditEntry>();
				if (Helper != null)
				{
					ret = Helper.PendingChanges;
				}
				return ret;
			}
		}

		/// <summary>
		/// Uses a temporary read-only helper for the given connection, disposed when the using
		/// block ends. The current helper and its connection are left as they were.
		/// </summary>
		public DatabaseInfo CheckDatabaseSchema(ConnectionInfo connectionInfo)
		{
			using (var helper = HelperForConnectionInfo(connectionInfo))
			{
				helper.ReadOnly = true;
				return helper.CheckDatabaseSchema(connectionInfo);
			}
		}

		/// <summary>
		/// The getter is null-safe, but the setter throws when no connection is open.
		/// </summary>
		public User User
		{
			get { return Helper?.User; }
			set { Helper.User = value; }
		}

		/// <summary>
		/// Defaults to true when no helper exists, unlike IsSecured, which defaults to false.
		/// SaveTo checks this value for the source side before copying anything.
		/// </summary>
		public bool IsAdministrator
		{
			get
			{
				var ret = true;
				var helper = Helper;
				if (helper != null)
				{
					ret = helper.IsAdministrator;
				}
				return ret;
			}
		}

		public void Impersonate(User user)
		{
			Helper.Impersonate(user);
		}

		public void UndoImpersonation()
		{
			Helper.UndoImpersonation();
		}

		/// <summary>
		/// Reads Helper twice; false when no helper exists.
		/// </summary>
		public bool IsImpersonating
		{
			get { return Helper != null && Helper.IsImpersonating; }
		}

		public bool IsSecured
		{
			get
			{
				var ret = false;
				var helper = Helper;
				if (helper != null)
				{
					ret = helper.IsSecured;
				}
				return ret;
			}
		}

		public Company Company
		{
			get { return Helper?.Company; }
		}

		/// <summary>
		/// After closing the helper, null is passed to the private setter. That asks the factory
		/// for a helper for a null connection, installs whatever comes back, and disposes the
		/// closed helper.
		/// </summary>
		public void Close()
		{
			Helper?.Close();
			ConnectionInfo = null;
		}

		#region Templates

		#region Collections

		/// <summary>
		/// Returns an empty list without a helper. SaveTo iterates this to copy template categories
		/// with their descendants.
		/// </summary>
		public IEnumerable<FormatTemplateCategory> TemplateCategories
		{
			get
			{
				var helper = Helper;
				return helper != null ? helper.TemplateCategories : new List<FormatTemplateCategory>();
			}
		}
		#endregion

		#endregion

		#region Apps

		#region Collections

		public IEnumerable<SignAppCategory> AppCategories
		{
			get
			{
				var helper = Helper;
				return helper != null ? helper.AppCategories : new List<SignAppCategory>();
			}
		}

		#endregion

		#endregion

		#region Security

		/// <summary>
		/// Returns null, not an empty sequence, when no helper exists. FindUsers is the empty-safe
		/// form.
		/// </summary>
		public IEnumerable<User> Users
		{
			get { return Helper?.Users; }
		}

		public IEnumerable<Group> Groups
		{
			get { return Helper?.Groups; }
		}

		public IEnumerable<AccessControlList> AccessControlLists
		{
			get { return Helper?.AccessControlLists; }
		}

		#endregion

		#region Add

		/// <summary>
		/// The copy is made by the helper and raises no DataChanged here, unlike AddContent.
		/// </summary>
		public Content CopyContent(Content orig)
		{
			return Helper.CopyContent(orig);
		}

		public Content CopyContent(Content orig, string[] nameTemplates)
		{
			return Helper.CopyContent(orig, nameTemplates);
		}

		public FormatTemplate CopyTemplate(FormatTemplate orig, FormatTemplateCategory targetCategory)
		{
			return Helper.CopyTemplate(orig, targetCategory);
		}

		public FormatTemplate CopyTemplate(FormatTemplate orig, FormatTemplateCategory targetCategory, string[] nameTemplates)
		{
			return Helper.CopyTemplate(orig, targetCategory, nameTemplates);
		}

		public FormatTemplateCategory CopyTemplateCategory(FormatTemplateCategory orig, FormatTemplateCategory targetCategory)
		{
			return Helper.CopyTemplateCategory(orig, targetCategory);
		}

		public FormatTemplateCategory CopyTemplateCategory(FormatTemplateCategory orig, FormatTemplateCategory targetCategory, string[] nameTemplates)
		{
			return Helper.CopyTemplateCategory(orig, targetCategory, nameTemplates);
		}

		/// <summary>
		/// Applies the given conflicts through the helper; throws when no connection is open.
		/// </summary>
		public void MergeSaveConflicts(SaveConflictData conflicts)
		{
			Helper.MergeSaveConflicts(conflicts);
		}

		#endregion

		#region Auditting

		/// <summary>
		/// Paging arguments pass through unchecked. Returns an empty list when no helper exists, as
		/// do the other audit queries below.
		/// </summary>
		public IList<AuditEntry> FindActivity(Guid userId, Int32 startIndex, Int32 pageSize)
		{
			if (Helper != null)
			{
				return Helper.FindActivity(userId, startIndex, pageSize);
			}
			return new List<AuditEntry>();
		}

		public IList<AuditEntry> FindHistory(Guid id, Int32 startIndex, Int32 pageSize)
		{
			if (Helper != null)
			{
				return Helper.FindHistory(id, startIndex, pageSize);
			}
			return new List<AuditEntry>();
		}

		public IList<AuditEntry> FindHistory(Int32 startIndex, Int32 pageSize)
		{
			if (Helper != null)
			{
				return Helper.FindHistory(startIndex, pageSize);
			}
			return new List<AuditEntry>();
		}

		public IList<AuditEntry> FindAllActivity(Guid userId)
		{
			if (Helper != null)
			{
				return Helper.FindAllActivity(userId);
			}
			return new List<AuditEntry>();
		}

		public IList<AuditEntry> FindAllHistory(Guid id)
		{
			if (Helper != null)
			{
				return Helper.FindAllHistory(id);
			}
			return new List<AuditEntry>();
		}

		public IList<AuditEntry> FindAllHistory()
		{
			if (Helper != null)
			{
				return Helper.FindAllHistory();
			}
			return new List<AuditEntry>();
		}

		public IList<WorkflowAuditEvent> FindAllWorkflowHistory(Guid itemId)
		{
			if (Helper != null)
			{
				return Helper.FindAllWorkflowHistory(itemId);
			}
			return new List<WorkflowAuditEvent>();
		}

		public IList<WorkflowAuditEvent> FindWorkflowHistory(Guid itemId, Int32 startIndex, Int32 pageSize)
		{
			if (Helper != null)
			{
				return Helper.FindWorkflowHistory(itemId, startIndex, pageSize);
			}
			return new List<WorkflowAuditEvent>();
		}

		/// <summary>
		/// The return type is IEnumerable, but the empty fallback is still a List.
		/// </summary>
		public IEnumerable<CloudAppPublishAuditEvent> FindAllAppPublishHistory(Guid itemId)
		{
			if(Helper != null)
			{
				return Helper.FindAllAppPublishHistory(itemId);
			}
			return new List<CloudAppPublishAuditEvent>();
		}

		/// <summary>
		/// Returns null rather than an empty entry when no helper exists.
		/// </summary>
		public AuditEntry FindLastModification(Guid id)
		{
			if (Helper != null)
			{
				return Helper.FindLastModification(id);
			}
			return null;
		}

		#endregion

		#endregion

		/// <summary>
		/// Builds a temporary provider for connInfo only to probe it. A single-company store that
		/// already has a company means a new company would replace its data. For example, one
		/// existing company gives true, and an empty or null list gives false. Multi-company
		/// providers always give false.
		/// </summary>
		public static bool NewCompanyReplacesData(ConnectionInfo connInfo, IAccessTokenContainer accessTokenContainer, IHttpClientFactory httpClientFactory)
		{
			var ret = false;
			var tempDataProvider = new DataProvider(connInfo, accessTokenContainer, httpClientFactory);
			if (!tempDataProvider.MultiCompanyProvider)
			{
				var tempCompanies = tempDataProvider.ConnectionCompanies(connInfo);
				ret = (tempCompanies != null && tempCompanies.Count > 0);
			}
			return ret;
		}

		/// <summary>
		/// A null connection gives null without building a helper. Otherwise a read-only temporary
		/// helper reports the store's last change and is disposed afterwards.
		/// </summary>
		public DateTime? FindLastModification(ConnectionInfo connectionInfo)
		{
			DateTime? ret = null;
			if (connectionInfo != null)
			{
				using (var helper = HelperForConnectionInfo(connectionInfo))
				{
					if (helper != null)
					{
						helper.ReadOnly = true;
						ret = helper.FindLastModification(connectionInfo);
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Same temporary read-only helper pattern, looking up the last audit entry for one item id
		/// in another store.
		/// </summary>
		public AuditEntry FindLastModification(ConnectionInfo connectionInfo, Guid id)
		{
			AuditEntry ret = null;
			if (connectionInfo != null)
			{
				using (var helper = HelperForConnectionInfo(connectionInfo))
				{
					if (helper != null)
					{
						helper.ReadOnly = true;
						ret = helper.FindLastModification(id);
					}
				}
			}
			return ret;
		}

		#region Level

		/// <summary>
		/// Returns null when no connection is open or when the helper finds nothing, as do the
		/// single-item lookups below.
		/// </summary>
		public ExternallyReferencedLevel Find(Guid id)
		{
			return Helper?.Find(id);
		}
		#endregion

		#region Schedule

		public ScheduledContent FindScheduledItem(Guid id)
		{
			return Helper?.FindScheduledItem(id);
		}
		#endregion

		#region Company

		public Company FindCompany(Guid id)
		{
			return Helper?.FindCompany(id);
		}
		#endregion

		#region Locations

		public Location FindLocation(Guid id)
		{
			return Helper?.FindLocation(id);
		}
		#endregion

		#region Channels

		public Channel FindChannel(Guid id)
		{
			return Helper?.FindChannel(id);
		}
		#endregion

		#region Subscriptions

		public Subscription FindSubscription(Guid id)
		{
			return Helper?.FindSubscription(id);
		}
		#endregion

		#region Playlists

		public Playlist FindPlaylist(Guid id)
		{
			return Helper?.FindPlaylist(id);
		}

		#endregion

		#region ResourceSets

		public ResourceDataSource FindResourceSet(Guid id)
		{
			return Helper?.FindResourceSet(id);
		}
		#endregion

		#region Channels

		public Channel FindChannelByName(String name)
		{
			return Helper?.FindChannelByName(name);
		}
		#endregion

		#region Machines

		public Machine FindMachine(Guid id)
		{
			return Helper?.FindMachine(id);
		}

		public Machine FindMachineByName(String name)
		{
			return Helper?.FindMachineByName(name);
		}
		#endregion

		#region Content

		public Content FindContent(Guid id)
		{
			return Helper?.FindContent(id);
		}

		public Content FindContentByName(String name)
		{
			return Helper?.FindContentByName(name);
		}

		/// <summary>
		/// These id and item lists fall back to a new empty list when no helper exists, so callers
		/// can iterate without checks.
		/// </summary>
		public IList<Guid> FindContents()
		{
			var helper = Helper;
			return helper != null ? helper.FindContents() : new List<Guid>();
		}

		public IList<Guid> FindSubContents()
		{
			var helper = Helper;
			return helper != null ? helper.FindSubContents() : new List<Guid>();
		}

		public IList<Guid> FindTopCategories()
		{
			var helper = Helper;
			return helper != null ? helper.FindTopCategories() : new List<Guid>();
		}

		public IList<Guid> FindContentCategories()
		{
			var helper = Helper;
			return helper != null ? helper.FindContentCategories() : new List<Guid>();
		}

		public IList<Content> FindContentItems()
		{
			var helper = Helper;
			return helper != null ? helper.FindContentItems() : new List<Content>();
		}

		public IList<ContentCategory> FindContentCategoryItems()
		{
			var helper = Helper;
			return helper != null ? helper.FindContentCategoryItems() : new List<ContentCategory>();
		}

		/// <summary>
		/// SaveTo does not use this list; published sign data is carried over through
		/// Company.WebSigns instead.
		/// </summary>
		public IList<WebSign> FindAllWebSigns()
		{
			if (Helper != null)
			{
				return Helper.FindAllWebSigns();
			}
			return new List<WebSign>();
		}

		public IList<ILevel> FindContentReferences(Content content)
		{
			if (Helper != null)
			{
				return Helper.FindContentReferences(content);
			}
			return new List<ILevel>();
		}

		/// <summary>
		/// Returns an empty dictionary when no helper exists; otherwise returns the helper's map
		/// from each content's id to the levels that reference it.
		/// </summary>
		public IDictionary<Guid, IList<ILevel>> FindContentReferences(IEnumerable<Content> contents)
		{
			if (Helper != null)
			{
				return Helper.FindContentReferences(contents);
			}
			return new Dictionary<Guid, IList<ILevel>>();
		}
		#endregion

		#region Templates

		/// <summary>
		/// Same null fallback as the other lookups, written as an explicit check.
		/// </summary>
		public FormatTemplateRegion FindRegion(Guid id)
		{
			if (Helper != null)
			{
				return Helper.FindRegion(id);
			}
			return null;
		}

		public FormatTemplate FindTemplate(Guid id)
		{
			return Helper?.FindTemplate(id);
		}

		public FormatTemplate FindTemplateByName(String name)
		{
			return Helper?.FindTemplateByName(name);
		}

		public FormatTemplateCategory FindTemplateCategory(Guid id)
		{
			return Helper?.FindTemplateCategory(id);
		}

		public IList<FormatTemplateCategory> FindTemplateCategories()
		{
			var helper = Helper;
			return helper != null ? helper.FindTemplateCategories() : new List<FormatTemplateCategory>();
		}

		public IList<FormatTemplate> FindTemplateItems()
		{
			var helper = Helper;
			return helper != null ? helper.FindTemplateItems() : new List<FormatTemplate>();
		}
		#endregion

		#region Apps

		public SignApp FindApp(Guid id)
		{
			return Helper?.FindApp(id);
		}

		public SignApp FindAppByName(String name)
		{
			return Helper?.FindAppByName(name);
		}

		public IList<Guid> FindApps()
		{
			var helper = Helper;
			return helper != null ? helper.FindApps() : new List<Guid>();
		}

		public IList<SignApp> FindAppItems()
		{
			var helper = Helper;
			return helper != null ? helper.FindAppItems() : new List<SignApp>();
		}

		public SignAppCategory FindAppCategory(Guid id)
		{
			return Helper?.FindAppCategory(id);
		}

		public IList<SignAppCategory> FindAppCategories()
		{
			var helper = Helper;
			return helper != null ? helper.FindAppCategories() : new List<SignAppCategory>();
		}
		#endregion

		#region Security

		public User FindUser(Guid id)
		{
			if (Helper != null)
			{
				return Helper.FindUser(id);
			}
			return null;
		}

		/// <summary>
		/// ToList copies the helper's Users into a new list. SaveTo can then iterate it while
		/// writing into another helper.
		/// </summary>
		public ICollection<User> FindUsers()
		{
			var helper = Helper;
			if (helper != null)
			{
				return helper.Users.ToList();
			}
			return new List<User>();
		}

		/// <summary>
		/// Same snapshot approach as FindUsers, so the null-returning Groups property is never
		/// enumerated directly.
		/// </summary>
		public ICollection<Group> FindGroups()
		{
			var helper = Helper;
			if (helper != null)
			{
				return helper.Groups.ToList();
			}
			return new List<Group>();
		}

		public Group FindGroup(Guid id)
		{
			if (Helper != null)
			{
				return Helper.FindGroup(id);
			}
			return null;
		}

		public IList<Group> FindGroupsForUser(User user)
		{
			if (Helper != null)
			{
				return Helper.FindGroupsForUser(user);
			}
			return new List<Group>();
		}

		public Subject FindSubject(Guid id)
		{
			if (Helper != null)
			{
				return Helper.FindSubject(id);
			}
			return null;
		}

		/// <summary>
		/// ACL snapshot used by SaveTo; empty when no helper exists.
		/// </summary>
		public ICollection<AccessControlList> FindAccessControlLists()
		{
			var helper = Helper;
			if (helper != null)
			{
				return helper.AccessControlLists.ToList();
			}
			return new List<AccessControlList>();
		}

		public AccessControlList FindAcl(Guid id)
		{
			return Helper?.FindAcl(id);
		}

		public AccessControlList FindAclForLevel(ExternallyReferencedLevel level)
		{
			return Helper?.FindAclForLevel(level);
		}
		#endregion

		#region Scheduled Occurrences

		/// <summary>
		/// Returns null, not an empty collection, when no helper exists.
		/// </summary>
		public ICollection<ScheduledContent> FindScheduledOccurrences(Content item)
		{
			return Helper?.FindScheduledOccurrences(item);
		}

		/// <summary>
		/// Returns an empty zero-capacity list when no helper exists, so
		/// DeleteSubscriptionsForChannel then does nothing.
		/// </summary>
		public ICollection<Subscription> FindSubscriptions(Channel channel)
		{
			var helper = Helper;
			return helper != null ? helper.FindSubscriptions(channel) : new List<Subscription>(0);
		}
		#endregion

		/// <summary>
		/// Raised after each successful add, update, move or delete done through this provider, and
		/// by UpdateLevel and AddLevel, which only notify.
		/// </summary>
		public event EventHandler<DataChangedEventArgs> DataChanged;

		/// <summary>
		/// deleted is true only for subscriptions removed in DeleteSubscriptionsForChannel. Every
		/// other call goes through the one-argument overload with false.
		/// </summary>
		private void OnDataChanged(ILevel item, Boolean deleted)
		{
			DataChanged?.Invoke(this, new DataChangedEventArgs(item, deleted));
		}

		private void OnDataChanged(ILevel item)
		{
			OnDataChanged(item, false);
		}

		public event EventHandler<DataProviderEventArgs> ConnectionFailed;

		/// <summary>
		/// Re-raises the helper's failure with this provider as sender, keeping the helper's
		/// ConnectionInfo.
		/// </summary>
		private void OnConnectionFailed(ConnectionInfo connectionInfo)
		{
			ConnectionFailed?.Invoke(this, new DataProviderEventArgs(connectionInfo));
		}

		public event EventHandler<DataProviderProgressEventArgs> ProgressMade;

		/// <summary>
		/// Rebuilds the progress arguments from the helper's phase name, number and total, with
		/// this provider as sender.
		/// </summary>
		private void OnProgressMade(string phaseName, int phaseNumber, int totalPhases)
		{
			ProgressMade?.Invoke(this, new DataProviderProgressEventArgs(phaseName, phaseNumber, totalPhases));
		}

		public event EventHandler<AsyncCompletedEventArgs> SendCompleted;

		/// <summary>
		/// Passes the helper's AsyncCompletedEventArgs object on unchanged, with this provider as
		/// sender.
		/// </summary>
		private void OnSendCompleted(AsyncCompletedEventArgs args)
		{
			if (SendCompleted != null)
			{
				SendCompleted(this, args);
			}
		}

		public event EventHandler<ConflictsDetectedEventArgs> ConflictsDetected;

		/// <summary>
		/// Listeners may set each conflict's Resolution, or set Cancel; the chosen resolutions are
		/// then applied to newHelper. With no subscriber nothing is applied, and SaveTo goes on to
		/// save with the target keeping whatever it already held for those items.
		/// </summary>
		private void OnConflictsDetected(IDataProviderHelper newHelper, IDictionary<Guid, AccessControlList> conflictAcls, ConflictsDetectedEventArgs args)
		{
			var handler = ConflictsDetected;
			if (handler != null)
			{
				handler(this, args);
				// Cancel skips every resolution, and SaveTo then returns Canceled without saving.
				if (!args.Cancel)
				{
					foreach (var conflict in args.Conflicts)
					{
						// The hard cast throws for a conflict whose AffectedObject is not a
						// BaseLevel.
						BaseLevel affectedObject = (BaseLevel)conflict.AffectedObject;
						// Copy adds a renamed copy beside the existing item; only
						// templates and non-category content can be copied, other types are left
						// out.
						if (conflict.Resolution == ResolutionType.Copy)
						{
							var ft = affectedObject as FormatTemplate;
							if (ft != null)
							{
								newHelper.CopyTemplate(ft, null);
							}
							else
							{
								var ct = affectedObject as Content;
								if (ct != null && !(affectedObject is ContentCategory))
								{
									newHelper.CopyContent(ct);
								}
							}
						}
						else if (conflict.Resolution == ResolutionType.Replace)
						{
							// Every Replace sets IsNew before the type dispatch, including for
							// types that no branch below handles.
							affectedObject.IsNew = true;
							var ft = affectedObject as FormatTemplate;
							if (ft != null)
							{
								// Templates go through ReplaceTemplate, which prefers updating an
								// already attached target copy.
								ReplaceTemplate(newHelper, ft);
							}
							else
							{
								var ftc = affectedObject as FormatTemplateCategory;
								if (ftc != null)
								{
									newHelper.UpdateTemplateCategory(ftc);
								}
								else
								{
									var ct = affectedObject as Content;
									if (ct != null)
									{
										newHelper.UpdateContent(ct);
									}
									else
									{
										var cu = affectedObject as User;
										if (cu != null)
										{
											newHelper.UpdateUser(cu);
										}
										else
										{
											var cg = affectedObject as Group;
											if (cg != null)
											{
												newHelper.UpdateGroup(cg);
											}
											else
											{
												// Settings are copied into the target's own settings
												// object. The last argument is true only for a
												// single-company target, matching
												// SaveDatabaseSettingsToNewHelper.
												var cds = affectedObject as DatabaseSettings;
												if (cds != null)
												{
													DatabaseSettings.CloneThenCopySettings(cds, newHelper.Settings,
														!newHelper.MultiCompanyProvider);
												}
											}
										}
									}

								}
							}
							// After a Replace, an ACL that the target rejected earlier for this
							// item's id is applied now. ACLs for ignored or copied items stay
							// unapplied.
							var conflictParentItem = conflict.AffectedObject as BaseLevel;
							var conflictId = conflictParentItem.UniqueId;
							AccessControlList acl;
							if (conflictAcls.TryGetValue(conflictId, out acl))
							{
								newHelper.UpdateAcl(acl);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// If the target holds this id attached under a parent, Assign overwrites that object in
		/// place. A missing or parentless template goes through UpdateTemplate instead.
		/// </summary>
		private static void ReplaceTemplate(IDataProviderHelper newHelper, FormatTemplate updatedTemplate)
		{
			var existingTemplate = newHelper.FindTemplate(updatedTemplate.UniqueId);
			if (existingTemplate?.Parent != null)
			{
				existingTemplate.Assign(updatedTemplate);
			}
			else
			{
				newHelper.UpdateTemplate(updatedTemplate);
			}
		}

		/// <summary>
		/// The getter returns null without a helper. The setter always builds and installs a new
		/// helper, even for a connection equal to the current one.
		/// </summary>
		public ConnectionInfo ConnectionInfo
		{
			get { return Helper?.ConnectionInfo; }
			private set { Helper = HelperForConnectionInfo(value); }
		}

		/// <summary>
		/// Passes every shared service to the factory, so each helper built here uses the same
		/// collaborators and token container as the current one.
		/// </summary>
		private IDataProviderHelper HelperForConnectionInfo(ConnectionInfo connectionInfo)
		{
			return _factory.GetHelperForConnectionInfo(connectionInfo, _dataAccessFactory, _notificationService, _directoryLookupHelper, AccessTokenContainer, _httpClientFactory);
		}

		public IAccessTokenContainer AccessTokenContainer { get; set; }

		/// <summary>
		/// Builds a read-only helper for ci and returns its lookup view for the company ac. Returns
		/// null only when the factory gives no helper.
		/// </summary>
		public IDataLookupHelper OpenInfo(ConnectionInfo ci, CompanyInfo ac)
		{
			IDataLookupHelper retValue = null;
			var helper = HelperForConnectionInfo(ci);
			if (helper != null)
			{
				helper.ReadOnly = true;
				retValue = helper.OpenInfo(ci, ac);
			}
			return retValue;
		}

		/// <summary>
		/// Throws when no helper is open. DatabaseLocked is relayed only while the helper reopens,
		/// and the finally block detaches it even when Reopen throws.
		/// </summary>
		public bool Reopen ()
		{
			var nonNullHelper = Helper;

			if (nonNullHelper == null)
			{
				throw new InvalidOperationException("Cannot reopen an initialized IDataProviderHelper");
			}

			nonNullHelper.DatabaseLocked += DataHelper_DatabaseLocked;
			
			try
			{
				return nonNullHelper.Reopen ();
			}
			finally
			{
				nonNullHelper.DatabaseLocked -= DataHelper_DatabaseLocked;
			}
		}

		public void Open(User user, ConnectionInfo ci, CompanyInfo ac)
		{
			var helper = Helper;

			// A switch is needed when no helper exists or when the connection differs by Equals.
			// The previous connection is kept so that a failed open can fall back to it.
			bool mightNeedConnection = helper == null || !helper.ConnectionInfo.Equals(ci);
			ConnectionInfo previousConnection = helper?.ConnectionInfo;
			if (mightNeedConnection)
			{
				// Installs a helper for ci; the setter disposes the old one.
				ConnectionInfo = ci;

				helper = Helper;
			}

			helper.User = user;

			// A company load is forced after a switch or when there are unsaved edits. Otherwise
			// it happens only when ac or the loaded company is null, or their ids differ. For
			// example, on the same connection with no edits and ac.Id equal to the loaded
			// company's UniqueId, helper.Open is skipped and only User changes.
			bool needCompany = mightNeedConnection || IsDirty;

			if (!needCompany)
			{
				var helperCompany = helper.Company;
				needCompany = helperCompany == null || ac == null || !ac.Id.Equals(helperCompany.UniqueId);
			}

			if (needCompany)
			{
				helper.DatabaseLocked += DataHelper_DatabaseLocked;
				try
				{
					helper.Open(user, ci, ac);
				}
				catch
				{
					// On failure, a helper is rebuilt for the previous connection (null if there
					// was none) and the exception is rethrown. The setter disposes the helper that
					// failed.
					ConnectionInfo = previousConnection;
					throw;
				}
				finally
				{
					helper.DatabaseLocked -= DataHelper_DatabaseLocked;
				}
			}
		}

		private void DataHelper_DatabaseLocked(object sender, DatabaseLockedEventArgs e)
		{
			DatabaseLocked?.Invoke(sender, e);
		}

		/// <summary>
		/// Works on a temporary helper for connInfo, so a company can be deleted from a store other
		/// than the open one.
		/// </summary>
		public void DeleteCompany(ConnectionInfo connInfo, Guid companyId)
		{
			using (var helper = HelperForConnectionInfo(connInfo))
			{
				helper.DeleteCompany(connInfo, companyId);
			}
		}

		/// <summary>
		/// Unlike the other connection probes, this helper is not placed in a using block.
		/// </summary>
		public bool CreateRepository(ConnectionInfo ci)
		{
			return HelperForConnectionInfo(ci).CreateRepository(ci);
		}

		public string GetSchema(ConnectionInfo ci)
		{
			string retValue;
			using (var helper = HelperForConnectionInfo(ci))
			{
				retValue = helper.GetSchema(ci);
			}
			return retValue;
		}

		/// <summary>
		/// Read-only temporary helper listing the companies stored at ci; NewCompanyReplacesData
		/// relies on it.
		/// </summary>
		public IList<CompanyInfo> ConnectionCompanies(ConnectionInfo ci)
		{
			using (var helper = HelperForConnectionInfo(ci))
			{
				helper.ReadOnly = true;
				return helper.ConnectionCompanies(ci);
			}
		}

		/// <summary>
		/// Only raises DataChanged; nothing is written through the helper.
		/// </summary>
		public void UpdateLevel(ILevel level)
		{
			OnDataChanged(level);
		}

		/// <summary>
		/// Throws when no helper exists. Save calls this whenever IsDirty is false, so Save also
		/// throws without a connection.
		/// </summary>
		public bool StorageHasUpdates()
		{
			var nonNullHelper = Helper;

			if (nonNullHelper == null)
			{
				throw new InvalidOperationException("Cannot reopen an initialized IDataProviderHelper");
			}

			return nonNullHelper.StorageHasUpdates();
		}

		public bool StorageHasUpdates(IEnumerable<Guid> entityIds)
		{
			var nonNullHelper = Helper;

			if (nonNullHelper == null)
			{
				throw new InvalidOperationException("Cannot reopen an initialized IDataProviderHelper");
			}

			return nonNullHelper.StorageHasUpdates(entityIds);
		}

		public Result Save()
		{
			bool dataReopened;
			return Save(out dataReopened);
		}

		/// <summary>
		/// Under _saveLock, unsaved edits are written through the helper. Clean data is reopened
		/// only when storage has changed, and dataRefreshed tells the caller which happened. For
		/// example, with IsDirty false and storage changed, Reopen runs, dataRefreshed takes its
		/// result, and Succeeded is returned.
		/// </summary>
		public Result Save(out bool dataRefreshed)
		{
			Result retValue = Result.Succeeded;

			dataRefreshed = false;

			lock (_saveLock)
			{
				if (IsDirty)
				{
					// The finally block resets IsSaving, so a throwing helper save cannot leave
					// the flag set.
					IsSaving = true;
					var helper = Helper;
					try
					{
						retValue = helper.Save(out dataRefreshed);
					}
					finally
					{
						IsSaving = false;
					}
				}
				else if (StorageHasUpdates())
				{
					dataRefreshed = Reopen();
				}
			}

			return retValue;
		}

		public bool IsSaving
		{
			get { return _isSaving; }
			private set { _isSaving = value; }
		}

		/// <summary>
		/// Switches helper only when the connection differs. Returns false if the factory gave no
		/// helper.
		/// </summary>
		public bool NewCompany(User user, ConnectionInfo connInfo)
		{
			if (Helper == null || !Helper.ConnectionInfo.Equals(connInfo))
			{
				ConnectionInfo = connInfo;
			}

			return Helper?.NewCompany(user, connInfo) ?? false;
		}

		/// <summary>
		/// Copies the current company into another connection. The target helper becomes the
		/// current one only after a successful save with closeAfterSave false; otherwise it is
		/// disposed at the end.
		/// </summary>
		public Result SaveTo(User newUser, ConnectionInfo connectionInfo, Boolean independent, Boolean closeAfterSave)
		{
			var retValue = Result.Error;

			var helper = HelperForConnectionInfo(connectionInfo);
			// Opens the target without a company to read its settings and security before anything
			// is created there.
			var entityLookupHelper = helper.OpenInfo(connectionInfo, null);
			var isZalvatroCloudTargetProvider = entityLookupHelper.Settings?.IsZalvatroCloudDatabase ?? false;
			var isZalvatroCloudSourceProvider = Settings?.IsZalvatroCloudDatabase ?? false;
			// On the target, the new user counts as an administrator if the target is unsecured or
			// the user is flagged as one. A null user on a secured target fails.
			var isAdministrator = !entityLookupHelper.IsSecured || (newUser?.IsAdministrator ?? false);

			// Both the source check (IsAdministrator, which is true with no helper) and the target
			// check must pass, or the attempt is logged and rejected.
			if (!IsAdministrator || !isAdministrator)
			{
				Logging.Logger.Error($"Non-administrator attempting to save to connection \"{connectionInfo}\".");
				throw new InvalidOperationException($"Non-administrator attempting to save to connection \"{connectionInfo}\".");
			}

			Logging.Logger.Info($"Administrator is saving to connection \"{connectionInfo}\". Keeping all permissions.");

			// Listeners are attached before NewCompany, so the target's progress and failures are
			// relayed during the copy.
			AddHelperListeners(helper);

			// The target company is created as the source's current User; failure disposes the
			// target helper and returns Error.
			if (!helper.NewCompany(User, connectionInfo))
			{
				helper.Dispose();
				return Result.Error;
			}

			var toSaveComp = Company;
			var idMap = new Dictionary<Guid, Guid>();

			// An independent copy gives the levels new ids. CopyLevel fills idMap from old to new
			// ids, and the copied web signs' player ids are rewritten through it.
			if (independent)
			{
				toSaveComp = BaseLevel.CopyLevel(Company, idMap);
				UpdateWebSignIds(toSaveComp, idMap);
			}

			Company.CloneThenCopyCompany(toSaveComp, helper.Company);
			// From here the target acts as newUser, which later adds and the save run under.
			helper.User = newUser;

			var conflicts = new List<Conflict>();
			var conflictAcls = new Dictionary<Guid, AccessControlList>();

			// Categories, apps, users and groups offer only Ignore or Replace. Content and
			// templates, which can also be copied beside the original, offer every resolution.
			var copyResolutions = new[] { ResolutionType.Ignore, ResolutionType.Replace };
			var allResolutions = (ResolutionType[])Enum.GetValues(typeof(ResolutionType));
			var erroredItems = new List<ILevel>();
			var workflowHelper = new SaveToWorkflowHelper();

			// The item-by-item copy runs for a single-company target, or for any connection other
			// than the current one. Saving a multi-company store back to its own connection goes
			// straight to the save.
			if (!helper.MultiCompanyProvider || !connectionInfo.Equals(ConnectionInfo))
			{
				var dbSettingsConflictOccurred = SaveDatabaseSettingsToNewHelper(connectionInfo, helper, conflicts, isZalvatroCloudTargetProvider);
				workflowHelper.Initialize(Company, helper.Settings.WorkflowEnabled, dbSettingsConflictOccurred);
				workflowHelper.SetWorkflowStatusOnScheduledAppConfigurations(helper.Company);
				// Users, groups and ACLs are copied unless settings conflicted and either side is
				// a cloud database. For example, with a settings conflict and a cloud source,
				// !target (true) && !source (false) gives false, so security is not copied.
				var independentAppsAndContent = !dbSettingsConflictOccurred || (!isZalvatroCloudTargetProvider && !isZalvatroCloudSourceProvider);

				foreach (var content in FindContentItems())
				{
					// The workflow helper adds the content. A false result sends the item to
					// validation, which records a conflict or an unresolvable error.
					if (!workflowHelper.AddContentToTargetProvider(helper, content))
						ValidateImportedContentOrTemplate(content, helper, allResolutions, conflicts, erroredItems);
				}

				foreach (var category in FindContentCategoryItems())
				{
					// Clones are added so that the target never shares objects with the source; a
					// null result means the target refused the item.
					if (helper.AddContent((Content)category.Clone()) == null)
						ValidateImportedContentOrTemplate(category, helper, copyResolutions, conflicts, erroredItems);
				}

				foreach (var template in FindTemplateItems())
				{
					if (helper.AddTemplate((FormatTemplate)template.Clone()) == null)
						ValidateImportedContentOrTemplate(template, helper, allResolutions, conflicts, erroredItems);
				}

				// Template categories are handled together with their descendant templates, so a
				// refused category still lets its templates through.
				foreach (var category in TemplateCategories)
				{
					SaveFormatTemplateCategoryToNewHelper(helper, conflicts, allResolutions, erroredItems, category);
				}

				foreach (var app in FindAppItems())
				{
					// As with content, a false result from the workflow helper leads to a
					// validation check.
					if (!workflowHelper.AddAppToTargetProvider(helper, app))
						ValidateImportedApp(app, helper, copyResolutions, conflicts, erroredItems);
				}
				
				foreach (var category in AppCategories)
				{
					SaveAppCategoryToNewHelper(helper, conflicts, copyResolutions, erroredItems, category);
				}

				if (independentAppsAndContent)
				{
					foreach (var user in FindUsers())
					{
						// A user the target refuses becomes an ItemExists conflict that defaults
						// to Ignore.
						if (!helper.AddUser((User)user.Clone()))
							conflicts.Add(new Conflict(user, user.Name, ConflictType.ItemExists, ResolutionType.Ignore, copyResolutions));
					}

					foreach (var group in FindGroups())
					{
						if (!helper.AddGroup((Group)group.Clone()))
							conflicts.Add(new Conflict(group, group.Name, ConflictType.ItemExists, ResolutionType.Ignore, copyResolutions));
					}

					foreach (var acl in FindAccessControlLists())
					{
						AccessControlList newAcl;
						// For an independent copy, an ACL whose level was given a new id is copied
						// and pointed at that new id; otherwise it is cloned unchanged.
						if (idMap.ContainsKey(acl.LevelId))
						{
							newAcl = BaseLevel.CopyLevel(acl);
							newAcl.LevelId = idMap[newAcl.LevelId]; ;
						}
						else
						{
							newAcl = (AccessControlList)acl.Clone();
						}
						// Rejected ACLs are held by level id and applied only for items later
						// resolved as Replace; a second ACL for the same level is logged and
						// dropped.
						if (!helper.AddAcl(newAcl))
						{
							if (!conflictAcls.ContainsKey(newAcl.LevelId))
								conflictAcls.Add(newAcl.LevelId, newAcl);
							else
								Logging.Logger.WarnFormat("Duplicate AccessControlList found for {0}", newAcl);
						}
					}
				}
				
				// Listeners are asked only when something conflicted or errored;
				// OnConflictsDetected then applies their choices to the target.
				if (conflicts.Count > 0 || erroredItems.Count > 0)
				{
					var args = new ConflictsDetectedEventArgs(conflicts, erroredItems);
					OnConflictsDetected(helper, conflictAcls, args);
					if (args.Cancel)
					{
						retValue = Result.Canceled;
					}
				}
			}

			// A cancelled copy is never saved; the target helper is disposed further down.
			if (retValue != Result.Canceled)
			{
				helper.Company.UpdateReferences(helper, false);
				// Same lock and IsSaving handling as Save, so a regular Save cannot run during
				// this write.
				lock (_saveLock)
				{
					IsSaving = true;
					try
					{
						retValue = helper.Save();
					}
					finally
					{
						IsSaving = false;
					}
				}
			}

			if (retValue == Result.Succeeded && !closeAfterSave)
			{
				// With !independent the ids were kept, so each sign's player is looked up by its
				// original id.
				SavePublishedSigns(helper, idMap, !independent);

				// A secured target with no user yet gets one. Either the target user equal to the
				// source's logged-in user is chosen, or, for a cloud target without users, a clone
				// of newUser or of the current User.
				if (helper.User == null && helper.IsSecured)
				{
					User userToSet = null;
					if (helper.Users.Any())
					{
						// Helper is still the source helper here, so this matches the source's
						// logged-in user among the target's users.
						userToSet = helper.Users.FirstOrDefault(x => x.Equals(Helper.User));
					}
					else if (helper.Settings.IsZalvatroCloudDatabase)
					{
						userToSet = isZalvatroCloudTargetProvider ? (User)newUser?.Clone() : (User)User?.Clone();
					}

					if (userToSet != null)
					{
						helper.User = userToSet;
					}
				}

				// The setter disposes the previous helper and adds listeners to the new one;
				// AddHelperListeners detaches them first, so each is held only once.
				Helper = helper;
			}
			else
			{
				// Reached on error, on cancel, or when closeAfterSave is true.
				helper.Dispose();
			}

			return retValue;
		}

		/// <summary>
		/// For each web sign in the source company, the player is found in the target, and the
		/// source's published data for the original player id is written against it, tagged with
		/// the target's StorageVersion. Signs whose player is unmapped, absent from the target, or
		/// whose data is blank are skipped.
		/// </summary>
		private void SavePublishedSigns(IDataProviderHelper newHelper, Dictionary<Guid, Guid> idMap, bool idsAreReused)
		{
			foreach (var sign in Company.WebSigns)
			{
				var origPlayerId = sign.PlayerId;
				var mappedPlayerId = origPlayerId;

				// When idsAreReused is true, the || short-circuits before TryGetValue, so
				// mappedPlayerId keeps the original id.
				if (idsAreReused || idMap.TryGetValue(sign.PlayerId, out mappedPlayerId))
				{
					var signPlayer = newHelper.FindMachine(mappedPlayerId);
					if(signPlayer != null)
					{
						var publishedData = GetPublishedSignData(origPlayerId);
						if(!string.IsNullOrWhiteSpace(publishedData))
						{
							newHelper.SetPublishedSign(signPlayer, publishedData, newHelper.StorageVersion);
						}
					}
				}
			}
		}

		/// <summary>
		/// Player ids missing from idMap are left unchanged.
		/// </summary>
		private static void UpdateWebSignIds(Company newCompany, Dictionary<Guid, Guid> idMap)
		{
			foreach (var sign in newCompany.WebSigns)
			{
				Guid mappedPlayerId;
				if (idMap.TryGetValue(sign.PlayerId, out mappedPlayerId))
				{
					sign.PlayerId = mappedPlayerId;
				}
			}
		}

		/// <summary>
		/// Item1 flags a problem among the descendant apps, and Item2 lists apps to add one by one.
		/// If that flag is set, a descendant category already exists, or the target refuses the
		/// category, the category becomes an Ignore-only conflict and those apps are added
		/// individually.
		/// </summary>
		private static void SaveAppCategoryToNewHelper(IDataProviderHelper newHelper, List<Conflict> conflicts, ResolutionType[] allResolutions, List<ILevel> errors, SignAppCategory sac)
		{
			var descendantApps = ImportValidator.ValidateDescendantApps(newHelper, sac, allResolutions, conflicts, errors);
			var descendantCategoriesAlreadyExist = ImportValidator.DescendantCategoriesExist(newHelper.FindAppCategory, sac);
			var copyError = descendantApps.Item1 || descendantCategoriesAlreadyExist;

			// The || short-circuits, so the category is added only when no copy error was found.
			if (copyError || newHelper.AddAppCategory((SignAppCategory)sac.Clone()) == null)
			{
				var copyResolutions = new[] { ResolutionType.Ignore };
				conflicts.Add(new Conflict(sac, sac.Name, ConflictType.ItemExists, ResolutionType.Ignore, copyResolutions));

				foreach (var app in descendantApps.Item2)
				{
					newHelper.AddApp((SignApp)app.Clone());
				}
			}
		}

		/// <summary>
		/// Same flow as the app version for template categories. This provider is passed in so the
		/// validator can look things up on the source side.
		/// </summary>
		private void SaveFormatTemplateCategoryToNewHelper(IDataProviderHelper newHelper, List<Conflict> conflicts, ResolutionType[] allResolutions, List<ILevel> errors, FormatTemplateCategory ftc)
		{
			var descendantTemplates = ImportValidator.ValidateDescendantTemplates(this, newHelper, ftc, allResolutions, conflicts, errors);
			var descendantCategoriesAlreadyExist = ImportValidator.DescendantCategoriesExist(newHelper.FindTemplateCategory, ftc);
			var copyError = descendantTemplates.Item1 || descendantCategoriesAlreadyExist;

			if (copyError || newHelper.AddTemplateCategory((FormatTemplateCategory)ftc.Clone()) == null)
			{
				var copyResolutions = new[] { ResolutionType.Ignore };
				conflicts.Add(new Conflict(ftc, ftc.Name, ConflictType.ItemExists, ResolutionType.Ignore, copyResolutions));

				foreach (var template in descendantTemplates.Item2)
				{
					newHelper.AddTemplate((FormatTemplate)template.Clone());
				}
			}
		}

		/// <summary>
		/// A single-company target takes the source settings with the flag true. A multi-company
		/// target that already has changes, or is a cloud database, gets a settings conflict. An
		/// empty multi-company target takes the settings with the flag false. Returns true only in
		/// the conflict case.
		/// </summary>
		private bool SaveDatabaseSettingsToNewHelper(ConnectionInfo connectionInfo, IDataProviderHelper newHelper, List<Conflict> conflicts, bool isTargetZalvatroCloudDatabase)
		{
			var dbSettingsConflicted = false;
			if (!newHelper.MultiCompanyProvider)
			{
				DatabaseSettings.CloneThenCopySettings(Settings, newHelper.Settings, true);
			}
			else if (newHelper.FindLastModification(connectionInfo).HasValue || isTargetZalvatroCloudDatabase) //if target db does not have last mo date (empty), just save settings
			{
				var dbSettingsConflict = ImportValidator.DetermineConflictForDatabaseSettings(this, newHelper, Settings);
				conflicts.Add(dbSettingsConflict);
				dbSettingsConflicted = true;
			}
			else
			{
				DatabaseSettings.CloneThenCopySettings(Settings, newHelper.Settings, false);
			}
			return dbSettingsConflicted;
		}

		/// <summary>
		/// An unresolvable problem puts the app in errors; otherwise a non-null conflict is
		/// recorded, and null means there is nothing to report.
		/// </summary>
		private static void ValidateImportedApp(SignApp app, IDataLookupHelper helper, ResolutionType[] allResolutions, IList<Conflict> conflicts, IList<ILevel> errors)
		{
			bool unresolvableError;
			var conflict = ImportValidator.CanImportApp(helper, app, allResolutions, out unresolvableError);
			if (unresolvableError)
			{
				errors.Add(app);
			}
			else if (conflict != null)
			{
				conflicts.Add(conflict); 
			}
		}
		
		/// <summary>
		/// Same rule for content and templates. This provider is passed so the validator can
		/// compare against the source.
		/// </summary>
		private void ValidateImportedContentOrTemplate(Content content, IDataLookupHelper helper, ResolutionType[] allResolutions, IList<Conflict> conflicts, IList<ILevel> errors)
		{
			bool unresolvableError;
			var conflict = ImportValidator.CanImportContentOrTemplate(this, helper, content, allResolutions, out unresolvableError);
			if (unresolvableError)
			{
				errors.Add(content);
			}
			else if (conflict != null)
			{
				conflicts.Add(conflict);
			}
		}

		/// <summary>
		/// Wires only the three events relayed for the helper's whole life; DatabaseLocked is
		/// attached per call in Open and Reopen.
		/// </summary>
		private void AddHelperListeners(IDataProviderHelper dataHelper)
		{
			if (dataHelper != null)
			{
				// Detached first, so a helper that already has them (SaveTo) holds each only once.
				dataHelper.ConnectionFailed -= Helper_ConnectionFailed;
				dataHelper.ConnectionFailed += Helper_ConnectionFailed;
				dataHelper.ProgressMade -= Helper_ProgressMade;
				dataHelper.ProgressMade += Helper_ProgressMade;
				dataHelper.SendCompleted -= Helper_SendCompleted;
				dataHelper.SendCompleted += Helper_SendCompleted;
			}
		}

		/// <summary>
		/// Removes this provider's handlers before disposing, so a released helper no longer calls
		/// back into it.
		/// </summary>
		private void Dispose(IDataProviderHelper dataHelper)
		{
			if (dataHelper != null)
			{
				dataHelper.ConnectionFailed -= Helper_ConnectionFailed;
				dataHelper.ProgressMade -= Helper_ProgressMade;
				dataHelper.SendCompleted -= Helper_SendCompleted;
				dataHelper.Dispose();
			}
		}

		/// <summary>
		/// DataChanged carries the object returned by the helper and is raised only when that
		/// object is not null.
		/// </summary>
		public Content AddContent(Content content)
		{
			var retVal = Helper.AddContent(content);
			if (retVal != null)
			{
				OnDataChanged(retVal);
			}
			return retVal;
		}

		/// <summary>
		/// Update returns only a bool, so the event carries the caller's content object.
		/// </summary>
		public bool UpdateContent (Content content)
		{
			var retVal = Helper.UpdateContent (content);
			if (retVal)
			{
				OnDataChanged (content);
			}
			return retVal;
		}

		/// <summary>
		/// The event names sourceContent, the caller's object from the other lookup helper.
		/// </summary>
		public bool UpdateContent (IDataLookupHelper sourceDataHelper, Content sourceContent)
		{
			var retVal = Helper.UpdateContent (sourceDataHelper, sourceContent);
			if (retVal)
			{
				OnDataChanged (sourceContent);
			}
			return retVal;
		}

		/// <summary>
		/// Detaches the item from its parent first. An ExternallyReferencedLevel is then deleted
		/// through the helper; any other item counts as deleted once detached. For example, another
		/// level with a parent goes through DeleteChild and returns true, even if DeleteChild
		/// matched no parent type.
		/// </summary>
		public bool Delete(ILevel item)
		{
			var retVal = false;
			if (item != null)
			{
				var parent = item.Parent;
				if (parent != null)
				{
					DeleteChild(parent, item);
				}
				
				if (item is ExternallyReferencedLevel)
				{
					retVal = DeleteItem((item as ExternallyReferencedLevel));
				}
				else
				{
					retVal = true;
					OnDataChanged(item);
				}
			}

			return retVal;
		}

		/// <summary>
		/// Subscriptions are removed only after the helper confirms the delete: those of a channel,
		/// or of every descendant channel of a location.
		/// </summary>
		public bool DeleteItem(ExternallyReferencedLevel item)
		{
			var retVal = false;
			if (item != null)
			{
				var helper = Helper;
				// With no helper, retVal stays false, so no subscriptions are touched and no event
				// is raised.
				if (helper != null)
				{
					retVal = helper.DeleteItem(item);
				}
				
				if (retVal)
				{
					var channel = item as Channel;
					if (channel != null)
					{
						DeleteSubscriptionsForChannel(channel);
					}
					else
					{
						var location = item as Location;
						if (location != null)
						{
							foreach (var chan in location.DescendantChannels)
							{
								DeleteSubscriptionsForChannel(chan);
							}
						}
					}

					OnDataChanged (item);
				}
			}

			return retVal;
		}

		/// <summary>
		/// Each subscription is removed from its nearest Machine ancestor and announced with
		/// deleted set to true.
		/// </summary>
		private void DeleteSubscriptionsForChannel(Channel channel)
		{
			var subs = FindSubscriptions(channel);
			foreach (var sub in subs)
			{
				var machine = sub.FindFirstAncestor<Machine>();
				machine.DeleteChildLevel(sub);
				OnDataChanged(sub, true);
			}
		}

		#region Templates

		/// <summary>
		/// Add methods raise DataChanged with the helper's returned object, and only when it is not
		/// null.
		/// </summary>
		public FormatTemplate AddTemplate(FormatTemplate template)
		{
			var retVal = Helper.AddTemplate(template);
			if (retVal != null)
			{
				OnDataChanged(retVal);
			}
			return retVal;
		}

		public FormatTemplateCategory AddTemplateCategory(FormatTemplateCategory category)
		{
			var retVal = Helper.AddTemplateCategory(category);
			if (retVal != null)
			{
				OnDataChanged(retVal);
			}
			return retVal;
		}

		/// <summary>
		/// Update methods raise DataChanged with the caller's object when the helper reports
		/// success.
		/// </summary>
		public bool UpdateTemplate(FormatTemplate template)
		{
			var retVal = Helper.UpdateTemplate(template);
			if (retVal)
			{
				OnDataChanged(template);
			}
			return retVal;
		}

		public bool UpdateTemplateCategory(FormatTemplateCategory category)
		{
			var retVal = Helper.UpdateTemplateCategory(category);
			if (retVal)
			{
				OnDataChanged(category);
			}
			return retVal;
		}
		#endregion
		#region Apps

		public SignApp AddApp(SignApp app)
		{
			var retVal = Helper.AddApp(app);
			if (retVal != null)
			{
				OnDataChanged(retVal);
			}
			return retVal;
		}

		public SignAppCategory AddAppCategory(SignAppCategory category)
		{
			var retVal = Helper.AddAppCategory(category);
			if (retVal != null)
			{
				OnDataChanged(retVal);
			}
			return retVal;
		}

		/// <summary>
		/// Records the audit event through the helper and raises no DataChanged.
		/// </summary>
		public void AddAppPublishAuditEvent(CloudAppPublishAuditEvent publishEvent)
		{
			Helper.AddAppPublishAuditEvent(publishEvent);
		}

		public bool UpdateApp(SignApp app)
		{
			var retVal = Helper.UpdateApp(app);
			if (retVal)
			{
				OnDataChanged(app);
			}
			return retVal;
		}

		public bool UpdateAppCategory(SignAppCategory category)
		{
			var retVal = Helper.UpdateAppCategory(category);
			if (retVal)
			{
				OnDataChanged(category);
			}
			return retVal;
		}

		#endregion
		#region Security

		#region Users

		/// <summary>
		/// Users, groups and ACLs follow the same rule: a true result from the helper raises
		/// DataChanged for the caller's object.
		/// </summary>
		public bool AddUser(User user)
		{
			var retVal = Helper.AddUser(user);
			if (retVal)
			{
				OnDataChanged(user);
			}
			return retVal;
		}

		public bool UpdateUser(User user)
		{
			var retVal = Helper.UpdateUser(user);
			if (retVal)
			{
				OnDataChanged(user);
			}
			return retVal;
		}
		#endregion

		#region Group

		public bool AddGroup(Group group)
		{
			var retVal = Helper.AddGroup(group);
			if (retVal)
			{
				OnDataChanged(group);
			}
			return retVal;
		}

		public bool UpdateGroup(Group group)
		{
			var retVal = Helper.UpdateGroup(group);
			if (retVal)
			{
				OnDataChanged(group);
			}
			return retVal;
		}

		#endregion
		#region Acl

		public bool AddAcl(AccessControlList acl)
		{
			var retVal = Helper.AddAcl(acl);
			if (retVal)
			{
				OnDataChanged(acl);
			}
			return retVal;
		}

		public bool UpdateAcl(AccessControlList acl)
		{
			var retVal = Helper.UpdateAcl(acl);
			if (retVal)
			{
				OnDataChanged(acl);
			}
			return retVal;
		}

		/// <summary>
		/// DataChanged names the level, not the ACL, because the level's permissions are what
		/// changed.
		/// </summary>
		public bool SetAclForEntity(ExternallyReferencedLevel level, AccessControlList acl)
		{
			var retVal = Helper.SetAclForEntity(level, acl);
			if (retVal)
			{
				OnDataChanged(level);
			}
			return retVal;
		}
		#endregion
		#endregion
		#region Add

		/// <summary>
		/// A Company is a root, so it only triggers DataChanged. Any other level is attached to its
		/// Parent, and the event names the parent. No helper call is made here.
		/// </summary>
		public void AddLevel(ILevel level)
		{
			if (level is Company)
			{
				OnDataChanged(level);
			}
			else if (level.Parent != null)
			{
				level.Parent.AddChildLevel(level);
				OnDataChanged(level.Parent);
			}
			else
			{
				// A non-company level without a parent is rejected before anything changes.
				throw new ArgumentException("Parent not defined", "level");
			}
		}

		/// <summary>
		/// Same rules as AddLevel; nextSiblingId tells the parent where to insert the child.
		/// </summary>
		public void AddLevel(ILevel level, Guid nextSiblingId)
		{
			if (level is Company)
			{
				OnDataChanged(level);
			}
			else if (level.Parent != null)
			{
				level.Parent.AddChildLevel(level, nextSiblingId);
				OnDataChanged(level.Parent);
			}
			else
			{
				throw new ArgumentException("Parent not defined", "level");
			}
		}

		#endregion

		public Boolean IsLocked(out LockInfo lockInfo)
		{
			return Helper.IsLocked(out lockInfo);
		}

		/// <summary>
		/// Both directions throw when no helper exists; temporary helpers set this themselves
		/// instead.
		/// </summary>
		public bool ReadOnly
		{
			get { return Helper.ReadOnly; }
			set { Helper.ReadOnly = value; }
		}

		public IEnumerable<ExternallyReferencedLevel> DeletedItems
		{
			get { return Helper.DeletedItems; }
		}

		public ExternallyReferencedLevel Query(Type t, Guid id)
		{
			return Helper.Query(t, id);
		}

		/// <summary>
		/// False without a helper, unlike MultiCompanyProvider, which throws.
		/// </summary>
		public Boolean ConflictResolutionsSupported
		{
			get { return (Helper != null && Helper.ConflictResolutionsSupported); }
		}

		public Boolean MultiCompanyProvider
		{
			get { return Helper.MultiCompanyProvider; }
		}

		/// <summary>
		/// Dispatches on the parent's type. A Location deletes the child by its type and always
		/// raises DataChanged for itself. A Machine deletes from its Playlist. A Playlist or a
		/// schedule region deletes directly. A CategoryBase deletes without raising. Other parent
		/// types do nothing.
		/// </summary>
		private void DeleteChild(ILevel parent, ILevel child)
		{
			if (parent == null)
			{
				throw new ArgumentNullException("parent");
			}
			
			if (child == null)
			{
				throw new ArgumentNullException("child");
			}
			
			var location = parent as Location;
			if (location != null)
			{
				var loc = child as Location;
				if (loc != null)
				{
					location.DeleteLocation(loc);
				}
				else
				{
					var machine = child as Machine;
					if (machine != null)
					{
						location.DeletePlayer(machine);
					}
					else
					{

						var pline = child as Playlist;
						if (pline != null)
						{
							location.DeletePlaylist(pline);
						}
						else
						{

							var channel = child as Channel;
							if (channel != null)
							{
								location.DeleteChannel(channel);
							}
						}
					}
				}
				OnDataChanged(parent);
			}
			else
			{
				var machine = parent as Machine;
				if (machine != null)
				{
					// For a Machine parent, the child is removed from the machine's Playlist, not
					// from the machine; a machine without a playlist leaves the child in place.
					var playlist = machine.Playlist;
					if (playlist != null)
					{
						playlist.DeleteChildLevel(child);
						OnDataChanged(playlist);
					}
				}
				else
				{
					var playlist = parent as Playlist;
					if (playlist != null)
					{
						playlist.DeleteChildLevel(child);
						OnDataChanged(parent);
					}
					else
					{
						//schedule
						var target = parent as ScheduledFormatTemplateRegion;
						if (target != null)
						{
							// The hard cast throws if the child under a schedule region is not
							// ScheduledContent.
							target.DeleteContent((ScheduledContent)child);
							OnDataChanged(parent);
						}
						else
						{
							var cat = parent as CategoryBase;
							if (cat != null)
							{
								// Category deletions raise no DataChanged here.
								cat.DeleteChildLevel(child);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Disposes the helper but keeps it as Helper, with the relay handlers still attached.
		/// </summary>
		public void Dispose()
		{
			Helper?.Dispose();
		}

		private void Helper_ConnectionFailed(object sender, DataProviderEventArgs e)
		{
			OnConnectionFailed(e.ConnectionInfo);
		}

		private void Helper_ProgressMade(object sender, DataProviderProgressEventArgs e)
		{
			OnProgressMade(e.PhaseName, e.PhaseNumber, e.TotalPhases);
		}

		private void Helper_SendCompleted(object sender, AsyncCompletedEventArgs e)
		{
			OnSendCompleted(e);
		}
		#region Database Settings

		/// <summary>
		/// Null without a helper. SaveTo reads this for the source and copies it into the target.
		/// </summary>
		public DatabaseSettings Settings
		{
			get { return Helper?.Settings; }
		}
		#endregion

		#region SetPlayerSignData

		public void SetPublishedSign(Channel player, String deploymentDataXml, StorageVersionInfo version)
		{
			Helper.SetPublishedSign(player, deploymentDataXml, version);
		}

		/// <summary>
		/// SavePublishedSigns calls this on the source helper with each sign's original player id.
		/// </summary>
		public String GetPublishedSignData(Guid playerId)
		{
			return Helper.GetPublishedSignData(playerId);
		}
		#endregion

		#region Move


		/// <summary>
		/// The helper returns the moved item, or null when the move fails; only a non-null result
		/// raises DataChanged. The other moves follow the same rule.
		/// </summary>
		public Channel MoveChannel(Channel channel, Location targetLocation, Int32 index)
		{
			var retVal = Helper.MoveChannel(channel, targetLocation, index);
			if (retVal != null)
			{
				OnDataChanged(retVal);
			}
			return retVal;
		}
		public Machine MoveMachine(Machine machine, Location targetLocation, int index)
		{
			var retVal = Helper.MoveMachine(machine, targetLocation, index);
			if (retVal != null)
			{
				OnDataChanged(retVal);
			}
			return retVal;
		}

		public Playlist MovePlaylist(Playlist playlist, Location targetLocation, Int32 index)
		{
			var retVal = Helper.MovePlaylist(playlist, targetLocation, index);
			if (retVal != null)
			{
				OnDataChanged(retVal);
			}
			return retVal;
		}

		public Location MoveLocation(Location location, Location targetLocation, Int32 index)
		{
			var retVal = Helper.MoveLocation(location, targetLocation, index);
			if (retVal != null)
			{
				OnDataChanged(retVal);
			}
			return retVal;
		}

		public ScheduledContent MoveScheduledContent(ScheduledContent scheduledContent, Playlist targetPlaylist, Int32 index)
		{
			var retVal = Helper.MoveScheduledContent(scheduledContent, targetPlaylist, index);
			if (retVal != null)
			{
				OnDataChanged(retVal);
			}
			return retVal;
		}

		/// <summary>
		/// This overload places the item relative to another scheduled item instead of a playlist.
		/// </summary>
		public ScheduledContent MoveScheduledContent(ScheduledContent scheduledContent, ScheduledContent targetScheduledContent, Int32 index)
		{
			var retVal = Helper.MoveScheduledContent(scheduledContent, targetScheduledContent, index);
			if (retVal != null)
			{
				OnDataChanged(retVal);
			}
			return retVal;
		}

		public FormatTemplate MoveTemplate(FormatTemplate template, FormatTemplateCategory targetCategory)
		{
			var retVal = Helper.MoveTemplate(template, targetCategory);
			if (retVal != null)
			{
				OnDataChanged(retVal);
			}
			return retVal;
		}

		public FormatTemplateCategory MoveTemplateCategory(FormatTemplateCategory category, FormatTemplateCategory targetCategory)
		{
			var retVal = Helper.MoveTemplateCategory(category, targetCategory);
			if (retVal != null)
			{
				OnDataChanged(retVal);
			}
			return retVal;
		}

		public SignApp MoveApp(SignApp app, SignAppCategory targetCategory)
		{
			var retVal = Helper.MoveApp(app, targetCategory);
			if (retVal != null)
			{
				OnDataChanged(retVal);
			}
			return retVal;
		}

		public SignAppCategory MoveAppCategory(SignAppCategory category, SignAppCategory targetCategory)
		{
			var retVal = Helper.MoveAppCategory(category, targetCategory);
			if (retVal != null)
			{
				OnDataChanged(retVal);
			}
			return retVal;
		}
		#endregion

		#region Workflow

		/// <summary>
		/// Request, reject, cancel and revert go straight to the helper and raise no DataChanged.
		/// </summary>
		public void RequestApproval(IWorkflowItem item, string comments)
		{
			Helper.RequestApproval(item, comments);
		}

		public void RejectItem(IWorkflowItem item, string comments)
		{
			Helper.RejectItem(item, comments);
		}

		/// <summary>
		/// HandleApprovedItem runs only when the helper approves the item.
		/// </summary>
		public bool AutoApproveItem(IWorkflowItem item)
		{
			var retVal = Helper.AutoApproveItem(item);
			if (retVal)
			{
				HandleApprovedItem(item);
			}
			return retVal;
		}

		public bool ApproveItem(IWorkflowItem item, string comments)
		{
			var retVal = Helper.ApproveItem(item, comments);
			if (retVal)
			{
				HandleApprovedItem(item);
			}
			return retVal;
		}

		/// <summary>
		/// Only content items raise DataChanged, using the content found by RelatedItemId. Apps and
		/// other workflow items raise nothing, and neither does content that is not found.
		/// </summary>
		private void HandleApprovedItem(IWorkflowItem item)
		{
			if (item is Content)
			{
				var content = FindContent(item.RelatedItemId);
				if (content != null)
				{
					OnDataChanged(content);
				}
			}
		}

		public void CancelApprovalRequest(IWorkflowItem item, string comments)
		{
			Helper.CancelApprovalRequest(item, comments);
		}

		public void RevertToApproved(IWorkflowItem item)
		{
			Helper.RevertToApproved(item);
		}

		/// <summary>
		/// The working copy comes from the helper; CommitWorkingCopy hands it back to the helper.
		/// </summary>
		public IWorkflowItem CreateWorkingCopy(IWorkflowItem originalItem)
		{
			return Helper.CreateWorkingCopy(originalItem);
		}

		public void CommitWorkingCopy(IWorkflowItem workingCopy)
		{
			Helper.CommitWorkingCopy(workingCopy);
		}

		/// <summary>
		/// Both out flags come straight from the helper.
		/// </summary>
		public void SetNewScheduledAppsAndContentToApproved(out bool contentsUpdated, out bool appsUpdated)
		{
			Helper.SetNewScheduledAppsAndContentToApproved(out contentsUpdated, out appsUpdated);
		}
		#endregion

		#region DataRepair
		/// <summary>
		/// A temporary helper for ci performs the repair. ProgressMade is relayed only during the
		/// call and detached in finally before the using block disposes the helper.
		/// </summary>
		public IEnumerable<RepairItem> Repair(User user, ConnectionInfo ci, CompanyInfo ac)
		{
			using (var helper = HelperForConnectionInfo(ci))
			{
				helper.ProgressMade += Helper_ProgressMade;
				try
				{
					return helper.Repair(user, ci, ac);
				}
				finally
				{
					helper.ProgressMade -= Helper_ProgressMade;
				}
			}
		}
		
		#endregion

		#region External Ids

		/// <summary>
		/// Passes the external users and groups to the helper; throws when no connection is open.
		/// </summary>
		public void SetExternalUsersAndGroups(IEnumerable<User> users, IEnumerable<Group> groups)
		{
			Helper.SetExternalUsersAndGroups(users, groups);
		}

		public void SetUsersAndGroupsForLoggedInUser()
		{
			Helper.SetUsersAndGroupsForLoggedInUser();
		}

		#endregion
	}
}
