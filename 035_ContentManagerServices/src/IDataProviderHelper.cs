/*
 * Defines a per-company data session. A caller opens a company over a ConnectionInfo, then adds,
 * updates, copies, moves and deletes entities, saves the pending changes and gets back a single
 * Result. The same contract covers audit history queries and an approval workflow for items.
 * IDataProviderService extends the helper with level-based add, update and delete, events for
 * changes and conflicts, and saving to another connection. IsDirtyItem pairs an entity id with a
 * flag that marks whether the entity is new.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using ContentManager.DataModel.Serialization;
using ContentManager.Services.DataAccess;
using ContentManager.Services.DataRepair;
using ContentManager.Services.SaveConflicts;

using ZALVATRO.CmCpWebShared;
using ZALVATRO.UtilWebApiClient;

using ZalvaTro.Base;

namespace ContentManager.Services
{
    /// <summary>
    /// Outcome returned by Save and SaveTo: success, cancellation or failure.
    /// </summary>
    public enum Result
    {
        Succeeded,
        Canceled,
        Error
    }

    /// <summary>
    /// A value type with public mutable fields, so assigning it copies both the id and the IsNew
    /// flag, and changing the copy leaves the original untouched.
    /// </summary>
    public struct IsDirtyItem
    {
        public Guid UniqueId;
        public bool IsNew;

    }

    /// <summary>
    /// Encapsulates a set of data object related operations with a provider.
    /// This includes managing a transaction over the provider and includes its interface.
    /// </summary>
    public interface IDataProviderHelper : IDataLookupHelper, IEntityLookupHelper, IDisposable
    {
        /// <summary>
        /// SendCompleted has the same event type as INotificationService.SendCompleted.
        /// </summary>
        event EventHandler<DataProviderEventArgs> ConnectionFailed;
        event EventHandler<DataProviderProgressEventArgs> ProgressMade;
        event EventHandler<DatabaseLockedEventArgs> DatabaseLocked;
        event EventHandler<AsyncCompletedEventArgs> SendCompleted;

        /// <summary>
        /// ConnectionInfo is read-only here, while AccessTokenContainer can be replaced after
        /// construction.
        /// </summary>
        ConnectionInfo ConnectionInfo { get; }

        IAccessTokenContainer AccessTokenContainer { get; set; }

        /// <summary>
        /// This overload checks against a StorageVersionInfo given by the caller; the parameterless
        /// overload and the entity-id overload further down take no version.
        /// </summary>
        bool StorageHasUpdates(StorageVersionInfo storageVersion);

        /// <summary>
        /// These members take an explicit ConnectionInfo, which need not be the same as the
        /// helper's own ConnectionInfo property.
        /// </summary>
        IList<CompanyInfo> ConnectionCompanies(ConnectionInfo connectionInfo);

        bool CreateRepository(ConnectionInfo ci);

        void DeleteCompany(ConnectionInfo connInfo, Guid companyId);

        string GetSchema(ConnectionInfo connInfo);

        string GetClient();

        bool NewCompany(User user, ConnectionInfo connInfo);
        /// <summary>
        /// ReadOnly can be set, whereas IsDirty and IsSaving can only be read.
        /// </summary>
        bool ReadOnly { get; set; }

        /// <summary>
        /// Returns whether the data is locked and hands back the LockInfo through the out
        /// parameter.
        /// </summary>
        bool IsLocked(out LockInfo lockInfo);

        bool Reopen();

        /// <summary>
        /// Open takes the acting user and the company; OpenInfo instead returns an
        /// IDataLookupHelper, the lookup interface that this helper itself extends.
        /// </summary>
        void Open(User user, ConnectionInfo ci, CompanyInfo ac);

        IDataLookupHelper OpenInfo(ConnectionInfo connectionInfo, CompanyInfo companyInfo);

        bool IsDirty { get; }

        /// <summary>
        /// PendingChanges lists changes as AuditEntry records, the same type that the history
        /// queries return.
        /// </summary>
        IList<AuditEntry> PendingChanges { get; }
        void MergeSaveConflicts(SaveConflictData conflicts);

        bool IsSaving { get; }

        Result Save();
        /// <summary>
        /// This overload also reports, through its out flag, whether data was refreshed while
        /// saving.
        /// </summary>
        Result Save(out bool dataRefreshed);

        void Close();

        /// <summary>
        /// The Add methods for content, templates, apps and their categories return an entity,
        /// while the ACL, user and group adds return a bool.
        /// </summary>
        bool AddAcl(AccessControlList acl);

        Content AddContent(Content content);

        FormatTemplate AddTemplate(FormatTemplate template);

        FormatTemplateCategory AddTemplateCategory(FormatTemplateCategory category);
        
        SignApp AddApp(SignApp app);

        SignAppCategory AddAppCategory(SignAppCategory category);

        bool AddUser(User user);

        bool AddGroup(Group group);

        bool SetAclForEntity(ExternallyReferencedLevel level, AccessControlList acl);

        bool UpdateContent(Content content);

        bool UpdateTemplate(FormatTemplate template);

        bool UpdateTemplateCategory(FormatTemplateCategory category);

        bool UpdateApp(SignApp app);

        bool UpdateAppCategory(SignAppCategory category);

        bool UpdateUser(User user);

        bool UpdateGroup(Group group);

        bool UpdateAcl(AccessControlList acl);

        /// <summary>
        /// This overload takes its content from another IDataLookupHelper, such as one returned by
        /// OpenInfo.
        /// </summary>
        bool UpdateContent(IDataLookupHelper sourceDataHelper, Content sourceContent);

        Content CopyContent(Content orig);

        /// <summary>
        /// The nameTemplates overloads of CopyContent, CopyTemplate and CopyTemplateCategory each
        /// take an extra string array of name templates.
        /// </summary>
        Content CopyContent(Content orig, string[] nameTemplates);

        /// <summary>
        /// Template copies need a target category, while content copies do not.
        /// </summary>
        FormatTemplate CopyTemplate(FormatTemplate orig, FormatTemplateCategory targetCategory);

        FormatTemplate CopyTemplate(FormatTemplate orig, FormatTemplateCategory targetCategory, string[] nameTemplates);

        FormatTemplateCategory CopyTemplateCategory(FormatTemplateCategory orig, FormatTemplateCategory targetCategory);

        FormatTemplateCategory CopyTemplateCategory(FormatTemplateCategory orig, FormatTemplateCategory targetCategory, string[] nameTemplates);

        /// <summary>
        /// DeleteItem accepts any ExternallyReferencedLevel, the same base type that Query returns
        /// and that DeletedItems lists.
        /// </summary>
        bool DeleteItem(ExternallyReferencedLevel item);

        /// <summary>
        /// Fetch the list of id's that have been deleted after last save.
        /// </summary>
        IEnumerable<ExternallyReferencedLevel> DeletedItems { get; }

        /// <summary>
        /// Looks up one entity by its runtime Type and its id.
        /// </summary>
        ExternallyReferencedLevel Query(Type t, Guid id);

        /// <summary>
        /// The id-only overload returns an AuditEntry, while the ConnectionInfo-only overload
        /// returns just an optional timestamp, the same return type as
        /// IDataAccess.QueryLastModification.
        /// </summary>
        AuditEntry FindLastModification(Guid id);

        DateTime? FindLastModification(ConnectionInfo connectionInfo);

        AuditEntry FindLastModification(ConnectionInfo connectionInfo, Guid id);

        /// <summary>
        /// The paged methods take startIndex and pageSize, and the FindAll methods return unpaged
        /// lists. Activity methods are keyed by user id and history methods by level id.
        /// </summary>
        IList<AuditEntry> FindHistory(int startIndex, int pageSize);

        IList<AuditEntry> FindHistory(Guid levelId, int startIndex, int pageSize);

        IList<AuditEntry> FindActivity(Guid userId, int startIndex, int pageSize);

        IList<AuditEntry> FindAllHistory();

        IList<AuditEntry> FindAllHistory(Guid levelId);

        IList<AuditEntry> FindAllActivity(Guid userId);

        IList<WorkflowAuditEvent> FindAllWorkflowHistory(Guid itemId);

        IList<WorkflowAuditEvent> FindWorkflowHistory(Guid itemId, int startIndex, int pageSize);

        /// <summary>
        /// App publish history comes back as an IEnumerable rather than an IList, and
        /// AddAppPublishAuditEvent takes one event of that same type.
        /// </summary>
        IEnumerable<CloudAppPublishAuditEvent> FindAllAppPublishHistory(Guid itemId);

        void AddAppPublishAuditEvent(CloudAppPublishAuditEvent publishEvent);

        /// <summary>
        /// Checks that need no version: one for the whole storage, and one for the given entity ids
        /// only.
        /// </summary>
        bool StorageHasUpdates();

        bool StorageHasUpdates(IEnumerable<Guid> entityIds);

        /// <summary>
        /// Capability flags that a caller can read before relying on multiple companies or on
        /// conflict resolution.
        /// </summary>
        bool MultiCompanyProvider { get; }

        bool ConflictResolutionsSupported { get; }

        void Impersonate(User u);

        void UndoImpersonation();

        DatabaseInfo CheckDatabaseSchema(ConnectionInfo connInfo);

        /// <summary>
        /// Same shape as IDataAccess.SetPublishedSign and GetPublishedSignData, without the
        /// ConnectionInfo parameter.
        /// </summary>
        void SetPublishedSign(Channel player, string deploymentDataXml, StorageVersionInfo version);

        string GetPublishedSignData(Guid playerId);

        /// <summary>
        /// The Move methods return the moved entity. Channel, machine, playlist, location and
        /// scheduled content moves also take an index in the target, while template and app moves
        /// take only a target category.
        /// </summary>
        Channel MoveChannel(Channel channel, Location targetLocation, int index);

        Machine MoveMachine(Machine machine, Location targetLocation, int index);

        Playlist MovePlaylist(Playlist playlist, Location targetLocation, int index);

        Location MoveLocation(Location location, Location targetLocation, int index);

        /// <summary>
        /// Two overloads: one moves the item into a playlist, the other places it relative to
        /// another ScheduledContent.
        /// </summary>
        ScheduledContent MoveScheduledContent(ScheduledContent scheduledContent, Playlist targetPlaylist, int index);

        ScheduledContent MoveScheduledContent(ScheduledContent scheduledContent, ScheduledContent targetScheduledContent, int index);

        FormatTemplate MoveTemplate(FormatTemplate template, FormatTemplateCategory targetCategory);

        FormatTemplateCategory MoveTemplateCategory(FormatTemplateCategory category, FormatTemplateCategory targetCategory);

        SignApp MoveApp(SignApp app, SignAppCategory targetCategory);

        SignAppCategory MoveAppCategory(SignAppCategory category, SignAppCategory targetCategory);

        /// <summary>
        /// Workflow operations on an IWorkflowItem; each takes a comments string except
        /// AutoApproveItem and RevertToApproved.
        /// </summary>
        void RequestApproval(IWorkflowItem item, string comments);

        void RejectItem(IWorkflowItem item, string comments);

        /// <summary>
        /// Approves the item if the user has publish permission, otherwise 
        /// only request approval.
        /// </summary>
        /// <remarks>
        /// This method is just a overall convenience for the UI developers in that 
        /// no checks are needed to deal with user permissions.
        /// </remarks>
        /// <param name="item"></param>
        /// <param name="comments"></param>
        /// <returns>True if the item was approved, false if the approval was only requested</returns>
        bool ApproveItem(IWorkflowItem item, string comments);

        bool AutoApproveItem(IWorkflowItem item);

        void CancelApprovalRequest(IWorkflowItem item, string comments);

        void RevertToApproved(IWorkflowItem item);

        /// <summary>
        /// CreateWorkingCopy returns a new IWorkflowItem built from an original, and
        /// CommitWorkingCopy takes such a copy back.
        /// </summary>
        IWorkflowItem CreateWorkingCopy(IWorkflowItem originalItem);

        void CommitWorkingCopy(IWorkflowItem workingCopy);

        /// <summary>
        /// Reports through two out flags whether contents and apps, respectively, were updated.
        /// </summary>
        void SetNewScheduledAppsAndContentToApproved(out bool contentsUpdated, out bool appsUpdated);

        /// <summary>
        /// Repair takes the same user, connection and company arguments as Open and yields
        /// RepairItem results.
        /// </summary>
        IEnumerable<RepairItem> Repair(User user, ConnectionInfo ci, CompanyInfo ac);
    }

    /// <summary>
    /// Encapsulates a set of data object related operations with a provider.
    /// This includes managing a transaction over the provider and includes its interface.
    /// </summary>
    public interface IDataProviderService : IDataProviderHelper, IDataLookupHelper, IEntityLookupHelper, IDisposable
    {
        /// <summary>
        /// Events added on top of the inherited ones: conflict detection and data changes.
        /// </summary>
        event EventHandler<ConflictsDetectedEventArgs> ConflictsDetected;

        event EventHandler<DataChangedEventArgs> DataChanged;

        void AddLevel(ILevel level);

        /// <summary>
        /// AddLevel overload that also takes a nextSiblingId.
        /// </summary>
        void AddLevel(ILevel level, Guid nextSiblingId);

        void UpdateLevel(ILevel level);

        /// <summary>
        /// Saves as the given user to the given connection, with independent and closeAfterSave
        /// passed as flags; the outcome comes back as a Result.
        /// </summary>
        Result SaveTo(User newUser, ConnectionInfo connectionInfo, bool independent, bool closeAfterSave);

        void ResetToDefaultConnection();

        /// <summary>
        /// Returns a bool, like DeleteItem on the helper.
        /// </summary>
        bool Delete(ILevel level);
    }
}
