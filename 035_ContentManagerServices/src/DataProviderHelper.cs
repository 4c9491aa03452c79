/*
 * Wraps a storage back end so that callers can open, edit, save, lock and query company data. The
 * DataAccess property builds the back end lazily from the factory and ConnectionInfo, and nearly
 * every storage call routes its failures through HandleDataAccessException, which logs and often
 * rethrows. Open locks a single-user database, then loads a working data set and turns on change
 * tracking. Edits go to WorkingData and are mirrored into EntityIdentityMap, and Save sends the
 * pending changes and applies the response to both. Close releases the lock and clears state.
 * While Impersonate is in effect, saves are refused and the previous user keeps ownership of the
 * lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Principal;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using ContentManager.Services.DataAccess;
using ContentManager.Services.DataRepair;
using ContentManager.Services.SaveConflicts;
using ContentManager.Services.WorkflowManagement;
using ZALVATRO.CmCpWebShared;
using ZALVATRO.UtilWebApiClient;
using ZalvaTro.Base;
using static Logging;

namespace ContentManager.Services
{
    public class DataProviderHelper : BaseDataLookupHelper, IDataProviderHelper
    {
        #region Fields

        /// <summary>
        /// Cached result of the schema check made through DatabaseInformation; it decides
        /// MultiCompanyProvider and ConflictResolutionsSupported, and nothing here resets it.
        /// </summary>
        private DatabaseInfo _databaseInfo;
        /// <summary>
        /// Backing field for the lazily built DataAccess property. Close and Dispose(bool) test or
        /// use it differently, since reading the property can construct a back end.
        /// </summary>
        private IDataAccess _dataAccess;
        /// <summary>
        /// Set at the end of Dispose(bool), so that a second Dispose or the finalizer returns early
        /// without calling Close again.
        /// </summary>
        private bool _isDisposed;
        private readonly IHttpClientFactory _httpClientFactory;
        private bool _isSaving;
        /// <summary>
        /// The user that was active before Impersonate. PreviousUserId reads it, so that IsLocked
        /// and Unlock keep identifying the real user while another user is being impersonated.
        /// </summary>
        private User _previousUser;
        /// <summary>
        /// Raised by Open when IsLocked reports an existing lock. A handler that sets Override lets
        /// Open go ahead and take the lock; otherwise Open throws DatabaseLockedException.
        /// </summary>
        public event EventHandler<DatabaseLockedEventArgs> DatabaseLocked;
        /// <summary>
        /// Monitor object shared by Open's lock-check section and by both Dispose methods. Monitor
        /// locks are reentrant, so Dispose() can call Dispose(bool) while already holding it.
        /// </summary>
        private readonly object _lock = new object();

        #endregion

        #region Constructors
        /// <summary>
        /// Leaves the factory, the notification service and ConnectionInfo null. DataAccess then
        /// stays null, and the storage methods below fall back to their default results.
        /// </summary>
        public DataProviderHelper()
        {
        }

        public DataProviderHelper(ConnectionInfo ci, IDataAccessFactory dalFactory, INotificationService notificationService, IDirectoryLookupHelper directoryLookupHelper, IAccessTokenContainer accessTokenContainer, IHttpClientFactory httpClientFactory)
        {
            // While we allow a null DAL in our constructor so that calls to things like NewCompany can be
            // made before we try to connect to the datastore, we do want to assign the ConnectionInfo so
            // that if a user tries to save w/o setting a valid DAL first, we'll know where the intended
            // target was.
            ConnectionInfo = ci;

            DataAccessFactory = dalFactory;
            // A null notification service or directory lookup helper is replaced by a default
            // instance. The SendCompleted subscription made here is removed in Dispose(true).
            NotificationSvc = notificationService ?? new NotificationService();
            NotificationSvc.SendCompleted += NotificationSvc_SendCompleted;
            DirectoryLookupHelper = directoryLookupHelper ?? new ActiveDirectoryLookupHelper();
            AccessTokenContainer = accessTokenContainer;
            _httpClientFactory = httpClientFactory;
        }
        /// <summary>
        /// Returns the client identifier. For hosted storage it is the remote connection name,
        /// URI-escaped, so "North Office" becomes "North%20Office". Otherwise it is the "client"
        /// query value of an absolute Settings.WebPlayerUrl. It is null when neither applies.
        /// </summary>
        public string GetClient()
        {
            string client = null;
            if (ConnectionInfo.StorageType == StorageType.Hosted)
            {
                client = Uri.EscapeDataString(ConnectionInfo.RemoteConnectionName);
            }
            else if (Uri.TryCreate(Settings?.WebPlayerUrl, UriKind.Absolute, out var webPlayerUrl))
            {
                // FromUri may yield null, and an empty container keeps the ContainsKey check below
                // valid.
                var query = QueryContainer.FromUri(webPlayerUrl) ?? new QueryContainer();
                if (query.Pairs.ContainsKey("client"))
                {
                    client = query.Pairs["client"];
                }
            }
            return client;
        }

        /// <summary>
        /// The finalizer passes false, so the event unsubscriptions are skipped, but Dispose(bool)
        /// still runs Close.
        /// </summary>
        ~DataProviderHelper()
        {
            Dispose(false);
        }
        #endregion

        #region Properties

        public IAccessTokenContainer AccessTokenContainer { get; set; }
        /// <summary>
        /// When true, Open neither checks nor takes the database lock, and Close does not unlock.
        /// OpenInfo sets it to true, and no method here sets it back.
        /// </summary>
        public bool ReadOnly { get; set; }
        public ConnectionInfo ConnectionInfo { get; set; }

        public IEnumerable<ExternallyReferencedLevel> DeletedItems => WorkingData.DeletedItems;

        /// <summary>
        /// Closes the current company, unlocking if this helper holds the lock, and installs a new
        /// Company flagged IsNew. The connInfo argument is used only on the multi-company path. The
        /// method always returns true.
        /// </summary>
        public virtual bool NewCompany(User user, ConnectionInfo connInfo)
        {
            // Close the old company ...
            Close();

            // Create a new one to replace it.
            WorkingData.Company = new Company {IsNew = true};

            // The new company is captured before Open, because Open replaces WorkingData with
            // whatever the back end loads for Guid.Empty. The captured company is then put back
            // and flagged IsNew again.
            Company c = Company;
            if (MultiCompanyProvider)
            {
                // Link this new company with the working data ...
                Open(user, connInfo, null);
                Company = c;
                Company.IsNew = true;
            }
            else
            {
                // On a single-company store no reopen happens, so change tracking is started
                // directly on the new working data.
                WorkingData.EnableChangeTracking();
            }

            return true;
        }

        /// <summary>
        /// Passes the given version straight to the back end. Unlike the parameterless overload, it
        /// neither checks for a missing DataAccess nor catches exceptions.
        /// </summary>
        public virtual bool StorageHasUpdates(StorageVersionInfo storageVersion)
        {
            return DataAccess.StorageHasUpdates(ConnectionInfo, storageVersion);
        }

        /// <summary>
        /// Unlocks only when the helper is writable and a back end has already been built. Testing
        /// the field rather than the property avoids creating a back end just to unlock. It then
        /// clears the working data and the identity map.
        /// </summary>
        public virtual void Close()
        {
            if (ReadOnly == false && _dataAccess != null)
            {
                Unlock();
            }

            WorkingData.Close();
            EntityIdentityMap.Clear();
        }

        public event EventHandler<DataProviderEventArgs> ConnectionFailed
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Re-raised from the back end's own ProgressMade through DataAccess_ProgressMade, with
        /// this helper as the sender.
        /// </summary>
        public event EventHandler<DataProviderProgressEventArgs> ProgressMade;

        private void OnProgressMade(string phaseName, int phaseNumber, int totalPhases)
        {
            ProgressMade?.Invoke(this, new DataProviderProgressEventArgs(phaseName, phaseNumber, totalPhases));
        }

        /// <summary>
        /// Forwarded from NotificationSvc.SendCompleted, which the constructor wires up.
        /// </summary>
        public event EventHandler<AsyncCompletedEventArgs> SendCompleted;

        private void OnSendCompleted(AsyncCompletedEventArgs args)
        {
            SendCompleted?.Invoke(this, args);
        }

        public virtual bool IsSaving
        {
            get { return _isSaving; }
            protected set { _isSaving = value;  }
        }

        public virtual Result Save()
        {
            bool refreshNeeded;

            // The refresh flag is discarded; callers that need it use the overload below.
            return Save(out refreshNeeded);
        }

        /// <summary>
        /// With no back end or no ConnectionInfo, it does nothing and returns Succeeded with
        /// dataRefreshed false. Save conflicts are not returned as a result but thrown as
        /// SaveConflictException, which carries the conflict data for MergeSaveConflicts.
        /// </summary>
        public virtual Result Save(out bool dataRefreshed)
        {
            Result result = Result.Succeeded;

            dataRefreshed = false;
            SaveConflictData saveConflicts = null;

            if (DataAccess != null && ConnectionInfo != null)
            {
                // Reading DataAccess in the condition above may construct the back end on first
                // use.
                result = SaveChangesInternal(WorkingData, EntityIdentityMap, DataAccess, ConnectionInfo, out dataRefreshed, out saveConflicts);
            }

            if (saveConflicts != null)
            {
                // Whatever result the save produced is discarded when conflicts exist.
                throw new SaveConflictException(saveConflicts);
            }

            return result;
        }

        /// <summary>
        /// Shared by Save and Repair. It returns Canceled during impersonation; otherwise it stamps
        /// the company, sends the pending changes, and on success applies the response to the given
        /// working data and identity map. Back-end exceptions are logged, not rethrown, and become
        /// Result.Error.
        /// </summary>
        private Result SaveChangesInternal(WorkingDataSet workingData, IdentityMap identityMap, IDataAccess dal, ConnectionInfo ci, out bool dataRefreshed, out SaveConflictData saveConflicts)
        {
            Company c = workingData.Company;

            dataRefreshed = false;
            saveConflicts = null;

            // Saves are refused while impersonating, so that actions taken during permission
            // testing are never written; no conflicts are reported.
            if (IsImpersonating)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("Save changes ignored during permission testing.");
                }
                return Result.Canceled;
            }

            if (dal == null)
            {
                // Repair passes a null dal, so a separate back end is built from ci here. It is
                // not stored in _dataAccess and gets no progress subscription.
                dal = DataAccessFactory.GetDataAccessForConnectionInfo(ci, AccessTokenContainer, _httpClientFactory);
            }

            if (c != null)
            {
                // The running application version is written onto the company before every save.
                c.ContentManagerVersion = ApplicationInfo.ContentManagerVersion;

                // Apps are not supported with ODDS (so far?), so there is no need to save the additional
                // serialization types unless the working data holds apps.
                if (!(dal is XmlDataAccess) || workingData.Apps.Any())
                {
                    // Once set, FullController is never cleared here. A company that had apps once
                    // keeps the flag on later XML saves.
                    c.SerializationFlags = ContentManager.DataModel.SerializationFlags.FullController;
                }
            }

            Result result;

            try
            {
                // Collects the pending changes tracked in the working data into one request.
                SaveChangesRequest req = SaveChangesRequest.GetPendingChanges(workingData);
                SaveChangesResponse resp = dal.SaveChanges(ci, req);
                result = resp.SaveResult;
                if (result == Result.Succeeded)
                {
                    dataRefreshed = resp.DataRefreshed;
                    // Server-side results are applied only after a successful save, and the
                    // working data and the identity map are updated together so that they stay in
                    // step.
                    resp.ApplyChangesToWorkingData(workingData, identityMap);
                }
                else if (resp.SaveConflicts != null && resp.SaveConflicts.HasConflicts)
                {
                    // A failed result without conflicts is simply returned; only conflict data
                    // leaves through the out parameter.
                    saveConflicts = resp.SaveConflicts;
                }
            }
            catch (Exception ex)
            {
                // rethrow is false here, so the exception is logged (unless it is an SSO-required
                // one) and the caller sees Result.Error instead.
                HandleDataAccessException(ci, ex, false);
                result = Result.Error;
            }

            return result;
        }

        public virtual void MergeSaveConflicts(SaveConflictData conflictData)
        {
            // The processor receives the working data, the identity map and this helper's Query
            // method, which reads single items from storage.
            MergeSaveConflictsProcessor processor = new MergeSaveConflictsProcessor(WorkingData, Query, EntityIdentityMap);
            processor.MergeSaveConflicts(conflictData);
        }

        /// <summary>
        /// Returns true only when the back end reports the repository was created. A missing
        /// DataAccess, a refused schema or any exception (logged, not rethrown) yields false.
        /// </summary>
        public virtual bool CreateRepository(ConnectionInfo ci)
        {
            bool created = false;
            if (DataAccess != null)
            {
                try
                {
                    // CheckDatabaseSchema rethrows its own failures, and the catch below then logs
                    // them a second time without rethrowing.
                    DatabaseInfo dbInfo = CheckDatabaseSchema(ci);
                    // Reformatting is refused for an unknown schema or anything older than
                    // Latest. Those cases are only logged, and false is returned.
                    if (dbInfo.ConnectionSchema == Schema.Unknown)
                    {
                        Logger.Error("Unable to reformat the storage for databases with an unsupported schema.");
                    }
                    else if (dbInfo.ConnectionSchema < Schema.Latest)
                    {
                        Logger.Error("Unable to reformat the storage for legacy databases.");
                    }
                    else {
                        created = DataAccess.CreateRepository(ci);
                    }
                }
                catch (Exception ex)
                {
                    // Log and display the exception.
                    HandleDataAccessException(ci, ex, false);
                }
            }
            return created;
        }

        /// <summary>
        /// Deletes straight in storage by id, bypassing the working data; failures are logged and
        /// rethrown.
        /// </summary>
        public virtual void DeleteCompany(ConnectionInfo connInfo, Guid companyId)
        {
            if (DataAccess != null && connInfo != null)
            {
                try
                {
                    // Can't use WorkingData, since multi-company datastores only open the associated company with each
                    // connection.  Open one with the given id that can be written ...
                    DataAccess.DeleteCompany(connInfo, companyId);
                }
                catch (Exception ex)
                {
                    // Log and display the exception.
                    HandleDataAccessException(connInfo, ex, true);
                }
            }
        }

        public virtual string GetSchema(ConnectionInfo connInfo)
        {
            // An empty string is what callers get when no back end exists.
            string schema = String.Empty;
            if (DataAccess != null)
            {
                try
                {
                    schema = DataAccess.GetSchema(connInfo);
                }
                catch (Exception ex)
                {
                    // Log and display the exception.
                    HandleDataAccessException(connInfo, ex, true);
                }
            }
            return schema;
        }

        /// <summary>
        /// Requires an open company and a ConnectionInfo. If IsDirty is true, or else if storage
        /// reports newer data, it reopens the same company for the current User. The storage query
        /// is skipped when already dirty. It returns whether Open was called.
        /// </summary>
        public virtual bool Reopen()
        {
            if (Company == null || ConnectionInfo == null)
            {
                throw new InvalidOperationException("Cannot reopen with no Company or ConnectionInfo data");
            }

            // Don't overwrite changes
            bool updates = IsDirty;
            if ( !updates )
            {
                updates = StorageHasUpdates();
            }

            if ( updates )
            {
                // Captured before Open, because Open replaces the working data that Company is
                // read from.
                CompanyInfo ci = new CompanyInfo(Company);
                Open(User, ConnectionInfo, ci);
            }

            return updates;
        }

        /// <summary>
        /// Checks and takes the lock for writable access, then loads the company's working data,
        /// assigns the user and reloads the identity map. DataAccess is evaluated before
        /// ConnectionInfo is set to ci, so a back end exists only if one was built earlier or the
        /// previous ConnectionInfo can produce one. Once built, it is not rebuilt for a new ci.
        /// </summary>
        public virtual void Open(User user, ConnectionInfo ci, CompanyInfo ac)
        {
            if (DataAccess != null)
            {
                lock (_lock)
                {
                    // This needs to be set to make our locking option work.
                    ConnectionInfo = ci;

                    if (ReadOnly == false)
                    {
                        LockInfo lockInfo;
                        // IsLocked reports a lock only for single-user databases, so multi-user
                        // stores go straight to Lock, which also does nothing for them.
                        if (IsLocked(out lockInfo))
                        {
                            DatabaseLockedEventArgs args = new DatabaseLockedEventArgs(lockInfo);
                            OnDatabaseLocked(this, args);

                            // We were asked to open the database for full access, but it's locked for reading only.
                            if (!args.Override)
                            {
                                throw new DatabaseLockedException(lockInfo);
                            }
                        }

                        Lock();
                    }
                }

                // Guid.Empty is sent when no company is named.
                Guid companyId = ac != null ? ac.Id : Guid.Empty;

                try
                {
                    var workingData = DataAccess.Open(ci, companyId);

                    if (workingData != null)
                    {
                        // References are fixed up and dirty flags cleared before tracking is
                        // enabled, so tracking starts from the loaded state. Only then is the set
                        // assigned to WorkingData.
                        workingData.UpdateReferencesAndClearDirty();
                        workingData.EnableChangeTracking();
                        WorkingData = workingData;
                    }
                    else {
                        // A null load is treated as a failure. The catch below logs and rethrows
                        // it, so User and the identity map are not updated.
                        throw new InvalidOperationException("No data returned from data access Open.");
                    }
                }
                catch (Exception ex)
                {
                    HandleDataAccessException(ci, ex, true);
                }

                // Set only after a successful load, then the identity map is reloaded for the new
                // working data.
                User = user;
                LoadIdentityMap();
            }
        }

        /// <summary>
        /// Loads company data without taking a lock or enabling change tracking, and marks the
        /// helper ReadOnly for good. It returns this helper as the lookup, or null when no back end
        /// exists.
        /// </summary>
        public virtual IDataLookupHelper OpenInfo(ConnectionInfo ci, CompanyInfo ac)
        {
            IDataLookupHelper dlh = null;
            if (DataAccess != null)
            {
                ReadOnly = true;

                try
                {
                    Guid companyId = ac == null ? Guid.Empty : ac.Id;
                    WorkingData = DataAccess.OpenInfo(ci, companyId);
                }
                catch (Exception ex)
                {
                    // Log and display the exception.
                    HandleDataAccessException(ci, ex, true);
                }

                dlh = this;
            }
            return dlh;
        }

        /// <summary>
        /// Returns an empty list when no back end exists; back-end failures are logged and
        /// rethrown.
        /// </summary>
        public virtual IList<CompanyInfo> ConnectionCompanies(ConnectionInfo connectionInfo)
        {
            IList<CompanyInfo> companies = new List<CompanyInfo>();

            if (DataAccess != null)
            {
                try
                {
                    companies = DataAccess.ConnectionCompanies(connectionInfo);
                }
                catch (Exception ex)
                {
                    // Log and display the exception.
                    HandleDataAccessException(connectionInfo, ex, true);
                }
            }

            return companies;
        }

        #endregion

        #region IDisposable Pattern Implementation

        public void Dispose()
        {
            lock (_lock)
            {
                Dispose(true);
                // This object will be cleaned up by the Dispose method.
                // Therefore, you should call GC.SupressFinalize to
                // take this object off the finalization queue 
                // and prevent finalization code for this object
                // from executing a second time.
                GC.SuppressFinalize(this);
            }
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the 
        // runtime from inside the finalizer and you should not reference 
        // other objects. Only unmanaged resources can be disposed.

        protected virtual void Dispose(bool disposing)
        {
            lock (_lock)
            {
                // Check to see if Dispose has already been called.
                if (_isDisposed)
                {
                    return;
                }

                // If disposing equals true, dispose all managed 
                // and unmanaged resources.
                if (disposing)
                {
                    // Dispose managed resources.
                    if (DataAccess != null)
                    {
                        // Reading DataAccess here can build a back end solely to unsubscribe from
                        // it, if none existed yet and ConnectionInfo is set.
                        DataAccess.ProgressMade -= DataAccess_ProgressMade;
                    }

                    if (NotificationSvc != null)
                    {
                        NotificationSvc.SendCompleted -= NotificationSvc_SendCompleted;
                    }
                }

                // Call the appropriate methods to clean up 
                // unmanaged resources here.
                // If this is a finalizer disposing will be set to false.
                Close();

                // Note disposing has been done.
                _isDisposed = true;
            }
        }

        #endregion
        #region New item Add update Delete logic

        /// <summary>
        /// Returns null when the working data refuses the item. Unlike the Update methods, the add
        /// helpers do not touch EntityIdentityMap.
        /// </summary>
        public virtual Content AddContent(Content content)
        {
            if (!WorkingData.AddContent(content))
            {
                return null;
            }

            return content;
        }

        public virtual FormatTemplate AddTemplate(FormatTemplate template)
        {
            if (!WorkingData.AddTemplate(template))
            {
                return null;
            }
            return template;
        }

        public virtual FormatTemplateCategory AddTemplateCategory(FormatTemplateCategory category)
        {
            if (!WorkingData.AddTemplateCategory(category))
            {
                return null;
            }
            return category;
        }

        public virtual SignApp AddApp(SignApp app)
        {
            if (!WorkingData.AddApp(app))
            {
                return null;
            }
            return app;
        }

        public virtual SignAppCategory AddAppCategory(SignAppCategory category)
        {
            if (!WorkingData.AddAppCategory(category))
            {
                return null;
            }
            return category;
        }

        public void AddAppPublishAuditEvent(CloudAppPublishAuditEvent publishEvent)
        {
            // The working data's result, if any, is not passed on.
            WorkingData.AddAppPublishEvent(publishEvent);
        }

        public bool AddUser(User user)
        {
            return WorkingData.AddUser(user);
        }

        public bool AddGroup(Group group)
        {
            return WorkingData.AddGroup(group);
        }

        public bool AddAcl(AccessControlList acl)
        {
            return WorkingData.AddAcl(acl);
        }
        #endregion

        #region Audit Functions

        /// <summary>
        /// Takes a one-entry page starting at index 0 from FindHistory and returns that entry, or
        /// null when the item has no history. FindHistory's exceptions reach the caller.
        /// </summary>
        public AuditEntry FindLastModification(Guid id)
        {
            AuditEntry lastModification = null;

            IList<AuditEntry> history = FindHistory(id, 0, 1);
            if (history != null && history.Count > 0)
            {
                lastModification = history[0];
            }
            return lastModification;
        }

        /// <summary>
        /// The ci argument is ignored; the lookup always uses the current ConnectionInfo.
        /// </summary>
        public virtual AuditEntry FindLastModification(ConnectionInfo ci, Guid id)
        {
            return FindLastModification(id);
        }

        /// <summary>
        /// Asks storage for its overall last-modified time. The result is null when no back end
        /// exists, and failures are logged and rethrown.
        /// </summary>
        public virtual DateTime? FindLastModification(ConnectionInfo connectionInfo)
        {
            DateTime? lastModified = null;

            if (DataAccess != null)
            {
                try
                {
                    lastModified = DataAccess.QueryLastModification(connectionInfo);
                }
                catch (Exception ex)
                {
                    // Log and display the exception.
                    HandleDataAccessException(connectionInfo, ex, true);
                }
            }

            return lastModified;
        }

        /// <summary>
        /// Each audit query below follows the same shape. It returns an empty list without a back
        /// end or ConnectionInfo; otherwise it returns the back end's result, and failures are
        /// logged and rethrown. startIndex and pageSize are handed to storage unchanged.
        /// </summary>
        public virtual IList<AuditEntry> FindActivity(Guid userId, int startIndex, int pageSize)
        {
            IList<AuditEntry> history = new List<AuditEntry>();

            if (DataAccess != null && ConnectionInfo != null)
            {
                try
                {
                    history = DataAccess.QueryUserHistory(ConnectionInfo, userId, startIndex, pageSize);
                }
                catch (Exception ex)
                {
                    // Log and display the exception.
                    HandleDataAccessException(ConnectionInfo, ex, true);
                }
            }

            return history;
        }

        public virtual IList<AuditEntry> FindAllActivity(Guid userId)
        {
            IList<AuditEntry> history = new List<AuditEntry>();

            if (DataAccess != null && ConnectionInfo != null)
            {
                try
                {
                    history = DataAccess.QueryAllUserHistory(ConnectionInfo, userId);
                }
                catch (Exception ex)
                {
                    // Log and display the exception.
                    HandleDataAccessException(ConnectionInfo, ex, true);
                }
            }

            return history;
        }

        public virtual IList<AuditEntry> FindHistory(Guid id, int startIndex, int pageSize)
        {
            IList<AuditEntry> history = new List<AuditEntry>();

            if (DataAccess != null && ConnectionInfo != null)
            {
                try
                {
                    history = DataAccess.QueryHistoryForItem(ConnectionInfo, id, startIndex, pageSize);
                }
                catch (Exception ex)
                {
                    // Log and display the exception.
                    HandleDataAccessException(ConnectionInfo, ex, true);
                }
            }

            return history;
        }

        public virtual IList<AuditEntry> FindHistory(int startIndex, int pageSize)
        {
            IList<AuditEntry> history = new List<AuditEntry>();

            if (DataAccess != null && ConnectionInfo != null)
            {
                try
                {
                    history = DataAccess.QueryHistory(ConnectionInfo, startIndex, pageSize);
                }
                catch (Exception ex)
                {
                    // Log and display the exception.
                    HandleDataAccessException(ConnectionInfo, ex, true);
                }
            }

            return history;
        }

        public virtual IList<AuditEntry> FindAllHistory(Guid id)
        {
            IList<AuditEntry> history = new List<AuditEntry>();

            if (DataAccess != null && ConnectionInfo != null)
            {
                try
                {
                    history = DataAccess.QueryAllHistoryForItem(ConnectionInfo, id);
                }
                catch (Exception ex)
                {
                    // Log and display the exception.
                    HandleDataAccessException(ConnectionInfo, ex, true);
                }
            }

            return history;
        }

        public virtual IList<AuditEntry> FindAllHistory()
        {
            IList<AuditEntry> history = new List<AuditEntry>();

            if (DataAccess != null && ConnectionInfo != null)
            {
                try
                {
                    history = DataAccess.QueryAllHistory(ConnectionInfo);
                }
                catch (Exception ex)
                {
                    // Log and display the exception.
                    HandleDataAccessException(ConnectionInfo, ex, true);
                }
            }

            return history;
        }

        public IList<WorkflowAuditEvent> FindAllWorkflowHistory(Guid itemId)
        {
            IList<WorkflowAuditEvent> eventList = new List <WorkflowAuditEvent>();
            if (DataAccess != null && ConnectionInfo != null)
            {
                try
                {
                    eventList = DataAccess.QueryAllWorkflowHistoryForItem(ConnectionInfo, itemId);
                }
                catch (Exception ex)
                {
                    HandleDataAccessException(ConnectionInfo, ex, true);
                }
            }

            return eventList;
        }

        public IList<WorkflowAuditEvent> FindWorkflowHistory(Guid itemId, int startIndex, int pageSize)
        {
            IList<WorkflowAuditEvent> eventList = new List<WorkflowAuditEvent>();
            if (DataAccess != null && ConnectionInfo != null)
            {
                try
                {
                    eventList = DataAccess.QueryWorkflowHistoryForItem(ConnectionInfo, itemId, startIndex, pageSize);
                }
                catch (Exception ex)
                {
                    HandleDataAccessException(ConnectionInfo, ex, true);
                }
            }

            return eventList;
        }

        /// <summary>
        /// Declared as IEnumerable, but the value is always the list from storage or the empty
        /// default.
        /// </summary>
        public IEnumerable<CloudAppPublishAuditEvent> FindAllAppPublishHistory(Guid itemId)
        {
            IList<CloudAppPublishAuditEvent> eventList = new List<CloudAppPublishAuditEvent>();
            if (DataAccess != null && ConnectionInfo != null)
            {
                try
                {
                    eventList = DataAccess.QueryAllAppHistoryForItem(ConnectionInfo, itemId);
                }
                catch (Exception ex)
                {
                    HandleDataAccessException(ConnectionInfo, ex, true);
                }
            }

            return eventList;
        }
        #endregion

        /// <summary>
        /// Single-company stores, and helpers without a back end, return the base lookup.
        /// Multi-company stores query storage instead, and a null result there is normalised to an
        /// empty list. Exceptions are rethrown before that normalisation.
        /// </summary>
        public override IList<WebSign> FindAllWebSigns()
        {
            IList<WebSign> signs = base.FindAllWebSigns();
            if ( DataAccess != null && MultiCompanyProvider )
            {
                try
                {
                    // Save the ci to distinguish between local & remote sign ids
                    // Exception occurs when re-directed to the web site for credentials if the
                    // connection is not saved.
                    signs = DataAccess.QueryAllWebSigns(ConnectionInfo);
                }
                catch (Exception ex)
                {
                    // Log and display the exception.
                    HandleDataAccessException(ConnectionInfo, ex, true);
                }
                if ( signs == null )
                {
                    signs = new List<WebSign>(0);
                }
            }
            return signs;
        }

        /// <summary>
        /// On multi-company stores, adds the other companies that use each content item as
        /// references. For content A used by our company X and by company Y, X is dropped, dict[A]
        /// is cleared and then holds a Company for Y only. If only X uses A, dict[A] keeps the base
        /// references.
        /// </summary>
        public override IDictionary<Guid, IList<ILevel>> FindContentReferences(IEnumerable<Content> contents)
        {
            IDictionary<Guid, IList<ILevel>> dict = base.FindContentReferences(contents);
            // Don't add company references for single company datastores
            // SQLite does not support this incidentally.  We may rethink this requirement later.
            if (DataAccess != null && contents != null && MultiCompanyProvider)
            {
                IDictionary<Guid, IList<CompanyInfo>> companyRefs = new Dictionary<Guid, IList<CompanyInfo>>();
                try
                {
                    List<Guid> ids = contents.Select(s => s.UniqueId).ToList();
                    // An empty contents sequence skips the storage call, leaving companyRefs
                    // empty.
                    if (ids.Any())
                    {
                        companyRefs = DataAccess.QueryCompanyReferencesForMultipleContents(ConnectionInfo, ids);
                    }
                }
                catch (Exception ex)
                {
                    // Log and display the exception.
                    HandleDataAccessException(ConnectionInfo, ex, true);
                }
                if ( companyRefs != null && companyRefs.Count > 0 )
                {
                    foreach (var kvp in companyRefs)
                    {
                        // Works on a copy, so removing our company does not alter the collection
                        // returned by storage.
                        IList<CompanyInfo> companyIds = new List<CompanyInfo>(kvp.Value);

                        // Do not include our company in the external references we create
                        if (Company != null)
                        {
                            CompanyInfo companyInfo = new CompanyInfo(Company);
                            // Relies on CompanyInfo equality to match the entry for the current
                            // company.
                            companyIds.Remove(companyInfo);
                        }

                        if (companyIds.Count > 0)
                        {
                            if (!dict.ContainsKey(kvp.Key))
                            {
                                dict[kvp.Key] = new List<ILevel>();
                            }

                            IList<ILevel> l = dict[kvp.Key];
                            // Company references replace, rather than extend, whatever the base
                            // lookup found for this content id.
                            l.Clear();
                            foreach (CompanyInfo ci in companyIds)
                            {
                                // Only the id and name are filled in; the Company serves as a
                                // reference entry, not a loaded company.
                                Company company = new Company { UniqueId = ci.Id, Name = ci.Name };
                                l.Add(company);
                            }
                        }
                    }
                }
            }

            return dict;
        }

        /// <summary>
        /// When the lookup finds nothing and storage holds several companies, the company is read
        /// from storage by id. A null from Query casts to null.
        /// </summary>
        public override Company FindCompany(Guid id)
        {
            Company company = base.FindCompany(id);
            if (company == null && MultiCompanyProvider)
            {
                company = (Company)Query(typeof(Company), id);
            }
            return company;
        }


        #region Update update logic

        public bool UpdateContent(Content content)
        {
            // Update(content) would be dead simple, but since this content might be a newly created one
            // that has not yet been saved, it might be paired up with a different reference.  We have to
            // perform this nastiness to pick up changes correctly.
            return Update(content, _ => WorkingData.UpdateContent(content));
        }

        /// <summary>
        /// Syncs the sub-content of sourceContent into this helper before updating the item itself.
        /// It compares the Guids of its Contents entries, leaving out the "Alternate" and "Event
        /// List" keys; duplicate Guids collapse in the sets. For actual {A,B} and source {B,C}: B
        /// is updated recursively from sourceDataHelper, A is deleted here and C is added. When the
        /// item is unknown here, only the final update runs.
        /// </summary>
        public bool UpdateContent(IDataLookupHelper sourceDataHelper, Content sourceContent)
        {
            // When updating content, it can happen that one of the attached alternate, zone, or event list content
            // items has been dissasociated or added from this source content item, breaking the entity identity
            // map.  We must handle this case by next looping through any new or deleted contents and taking action
            // to ensure the final write-back will update the other contents correctly.
            Content actual = FindContent(sourceContent.UniqueId);
            if (actual != null)
            {
                // Find the complete list of contents for the original
                HashSet<Guid> sourceContents =
                    new HashSet<Guid>(sourceContent.Contents.Where(
                        pair => pair.Key != "Alternate" && pair.Key != "Event List").Select(pair => pair.Value));
                HashSet<Guid> actualContents =
                    new HashSet<Guid>(actual.Contents.Where(
                        pair => pair.Key != "Alternate" && pair.Key != "Event List").Select(pair => pair.Value));

                HashSet<Guid> intersect = new HashSet<Guid>(sourceContents);
                intersect.IntersectWith(actualContents);

                // Step through updating each item that is common to both lists to reflect the latest data.
                foreach (Guid id in intersect)
                {
                    // The shared sub-content is taken from the source helper, and the recursion
                    // applies the same add and delete sync to its own children.
                    Content subcontent = sourceDataHelper.FindContent(id);
                    UpdateContent(sourceDataHelper, subcontent);
                }

                // Step through this for delete items
                foreach (Guid id in actualContents)
                {
                    if (!sourceContents.Contains(id))
                    {
                        Content subcontent = FindContent(id);
                        if (subcontent != null)
                        {
                            // Removed from both the working data and the identity map, so the next
                            // save writes the deletion.
                            DeleteItem(subcontent);
                            EntityIdentityMap.DeleteItem(subcontent);
                        }
                    }
                }

                // Step through this for new items
                foreach (Guid id in sourceContents)
                {
                    if (!actualContents.Contains(id))
                    {
                        Content subcontent = sourceDataHelper.FindContent(id);
                        if (subcontent != null)
                        {
                            AddContent(subcontent);
                            // The added item is also recorded in the identity map, so that later
                            // saves and queries can find it.
                            EntityIdentityMap.UpdateItem(subcontent);
                        }
                    }
                }
            }

            return Update(sourceContent, _ => WorkingData.UpdateContent(sourceContent));
        }

        public bool UpdateUser(User user)
        {
            return Update(user, _ => WorkingData.UpdateUser(user));
        }

        public bool UpdateGroup(Group group)
        {
            return Update(group, _ => WorkingData.UpdateGroup(group));
        }

        /// <summary>
        /// The identity map is changed only when the working data actually deleted the item.
        /// </summary>
        public bool DeleteItem(ExternallyReferencedLevel item)
        {
            bool deleted = WorkingData.DeleteItem(item);
            if ( deleted )
            {
                EntityIdentityMap.DeleteItem(item);
            }
            return deleted;
        }

        public bool SetAclForEntity(ExternallyReferencedLevel level, AccessControlList acl)
        {
            // Goes straight to the working data; the identity map is not refreshed here.
            return WorkingData.SetAclForEntity(level, acl);
        }

        public bool UpdateAcl(AccessControlList acl)
        {
            return Update(acl, _ => WorkingData.UpdateAcl(acl));
        }

        public bool UpdateTemplate(FormatTemplate template)
        {
            return Update(template, _ => WorkingData.UpdateTemplate(template));
        }

        public bool UpdateTemplateCategory(FormatTemplateCategory category)
        {
            return Update(category, _ => WorkingData.UpdateTemplateCategory(category));
        }

        public bool UpdateApp(SignApp app)
        {
            return Update(app, _ => WorkingData.UpdateApp(app));
        }

        public bool UpdateAppCategory(SignAppCategory category)
        {
            return Update(category, _ => WorkingData.UpdateAppCategory(category));
        }

        /// <summary>
        /// Runs the working-data update and, only when it succeeds, refreshes the item in
        /// EntityIdentityMap. The delegate's result is returned unchanged.
        /// </summary>
        private bool Update<T>(T item, Func<T, bool> updateFunction) where T : ExternallyReferencedLevel
        {
            bool result = updateFunction.Invoke(item);
            if (result)
            {
                // Most attributes that get modified are references to other content(s) and may not
                // be reflected in the entity identity map.  We must update the map in order for
                // the data access layer to find them on the next save, and we can't defer it until
                // then because once some items have been added to the working data set, Query searches it
                // straight away.
                EntityIdentityMap.UpdateItem(item);
            }
            return result;
        }
        #endregion

        #region Item Queryies
        /// <summary>
        /// True when the company's own flag is set or any audit entry is pending. PendingChanges is
        /// consulted only when the company is not dirty; with no company, the pending entries alone
        /// decide.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                bool isDirty = false;
                if (Company != null)
                {
                    isDirty = Company.IsDirty;
                }
                if (!isDirty)
                {
                    isDirty = PendingChanges.Count > 0;
                }
                return isDirty;
            }
        }
         
        /// <summary>
        /// Recomputed from the working data on every access rather than cached.
        /// </summary>
        public virtual IList<AuditEntry> PendingChanges => WorkingData.GetAuditEntries();

        public Content CopyContent(Content orig)
        {
            return WorkingData.CopyContent(orig);
        }

        public Content CopyContent(Content orig, string[] nameTemplates)
        {
            return WorkingData.CopyContent(orig, nameTemplates);
        }

        public FormatTemplate CopyTemplate(FormatTemplate orig, FormatTemplateCategory targetCategory)
        {
            return WorkingData.CopyTemplate(orig, targetCategory);
        }

        public FormatTemplate CopyTemplate(FormatTemplate orig, FormatTemplateCategory targetCategory, string[] nameTemplates)
        {
            return WorkingData.CopyTemplate(orig, targetCategory, nameTemplates);
        }

        public FormatTemplateCategory CopyTemplateCategory(FormatTemplateCategory orig, FormatTemplateCategory targetCategory)
        {
            return WorkingData.CopyTemplateCategory(orig, targetCategory);
        }

        public FormatTemplateCategory CopyTemplateCategory(FormatTemplateCategory orig, FormatTemplateCategory targetCategory, string[] nameTemplates)
        {
            return WorkingData.CopyTemplateCategory(orig, targetCategory, nameTemplates);
        }

        /// <summary>
        /// Reads a single item of the given type directly from storage. It returns null without a
        /// ConnectionInfo or back end, and failures are logged and rethrown.
        /// </summary>
        public virtual ExternallyReferencedLevel Query(Type t, Guid id)
        {
            ExternallyReferencedLevel level = null;
            if (ConnectionInfo != null && DataAccess != null)
            {
                try
                {
                    level = DataAccess.Query(ConnectionInfo, t, id);
                }
                catch (Exception ex)
                {
                    // Log and display the exception.
                    HandleDataAccessException(ConnectionInfo, ex, true);
                }
            }
            return level;
        }

        public virtual bool ConflictResolutionsSupported
        {
            // Reading this can trigger the schema check in DatabaseInformation. False here makes
            // the helper treat the store as single-user and use locking.
            get { return DatabaseInformation.ConflictResolutionsSupported; }
        }

        /// <summary>
        /// Compares the storage version recorded in the working data with storage. It returns false
        /// without a back end or ConnectionInfo, and failures are logged and rethrown.
        /// </summary>
        public virtual bool StorageHasUpdates()
        {
            bool updated = false;
            if (DataAccess != null && ConnectionInfo != null)
            {
                try
                {
                    updated = DataAccess.StorageHasUpdates(ConnectionInfo, WorkingData.StorageVersion);
                }
                catch (Exception ex)
                {
                    // Log and display the exception.
                    HandleDataAccessException(ConnectionInfo, ex, true);
                }
            }

            return updated;
        }

        /// <summary>
        /// Builds a map from id to logical version, trying machines first and then channels. For
        /// ids [m1, c1, x], with machine m1 at 5, channel c1 at 3 and x matching neither, the map
        /// is {m1:5, c1:3}. A repeated id makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public virtual bool StorageHasUpdates(IEnumerable<Guid> entityIds)
        {
            bool updated = false;
            Dictionary<Guid, long> versionMap = new Dictionary<Guid, long>();
            foreach (Guid id in entityIds)
            {
                Machine machine = FindMachine(id);
                if (machine != null)
                {
                    versionMap.Add(id, machine.LogicalVersion.Version);
                }
                else
                {
                    Channel channel = FindChannel(id);
                    if (channel != null)
                    {
                        versionMap.Add(id, channel.LogicalVersion.Version);
                    }
                }
            }

            if (DataAccess != null && ConnectionInfo != null)
            {
                try
                {
                    updated = DataAccess.StorageHasUpdatesForEntities(ConnectionInfo, WorkingData.StorageVersion, versionMap);
                }
                catch (Exception ex)
                {
                    // Log and display the exception.
                    HandleDataAccessException(ConnectionInfo, ex, true);
                }
            }

            return updated;
        }

        public virtual bool MultiCompanyProvider
        {
            // Like ConflictResolutionsSupported, this reads the cached database information and
            // may trigger the schema check.
            get { return DatabaseInformation.MultipleCompaniesStored; }
        }

        /// <summary>
        /// Only single-user databases are checked; otherwise the result is false with a null
        /// lockInfo. The requester is identified by the pre-impersonation user when there is one,
        /// else the current User, together with the Windows account name and the machine name. Any
        /// non-null LockInfo counts as locked.
        /// </summary>
        public virtual bool IsLocked(out LockInfo lockInfo)
        {
            lockInfo = null;

            if (SingleUserDatabase)
            {
                Guid previous = PreviousUserId;
                if (Guid.Empty == previous)
                {
                    previous = User?.UniqueId ?? Guid.Empty;
                }

                string systemUserName = GetSystemUserName();

                if (DataAccess != null && ConnectionInfo != null)
                {
                    try
                    {
                        lockInfo = DataAccess.GetLockInfo(ConnectionInfo, previous, systemUserName, Environment.MachineName);
                    }
                    catch (Exception ex)
                    {
                        // Log and display the exception.
                        HandleDataAccessException(ConnectionInfo, ex, true);
                    }
                }
            }

            return lockInfo != null;
        }

        /// <summary>
        /// Takes the lock at most once per hold, and only on single-user databases. It sends the
        /// current User's id, which is Guid.Empty when none is set. Open calls this before
        /// assigning its user argument, so the id is that of the User set beforehand.
        /// </summary>
        public virtual void Lock()
        {
            if (!DatabaseIsLocked && SingleUserDatabase)
            {
                Guid current = User?.UniqueId ?? Guid.Empty;

                string systemUserName = GetSystemUserName();

                if (DataAccess != null && ConnectionInfo != null)
                {
                    try
                    {
                        DataAccess.Lock(ConnectionInfo, current, systemUserName, Environment.MachineName);
                        // Set only after the back end accepted the lock. On an exception it stays
                        // false and the exception is rethrown.
                        DatabaseIsLocked = true;
                    }
                    catch (Exception ex)
                    {
                        // Log and display the exception.
                        HandleDataAccessException(ConnectionInfo, ex, true);
                    }
                }
            }
        }

        /// <summary>
        /// Releases only a lock this helper took. The pre-impersonation user is preferred, so
        /// unlocking during impersonation names the same real user that IsLocked checks for.
        /// </summary>
        public virtual void Unlock()
        {
            if (DatabaseIsLocked && SingleUserDatabase)
            {
                Guid current = PreviousUserId;
                if (Guid.Empty == current)
                {
                    current = User?.UniqueId ?? Guid.Empty;
                }

                string systemUserName = GetSystemUserName();

                if (DataAccess != null && ConnectionInfo != null)
                {
                    try
                    {
                        DataAccess.Unlock(ConnectionInfo, current, systemUserName, Environment.MachineName);
                        // Cleared only when the back-end unlock succeeds, so a failed unlock
                        // leaves the helper believing it still holds the lock.
                        DatabaseIsLocked = false;
                    }
                    catch (Exception ex)
                    {
                        // Log and display the exception.
                        HandleDataAccessException(ConnectionInfo, ex, true);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the current Windows identity's account name and disposes the identity once the
        /// name is copied out.
        /// </summary>
        private static string GetSystemUserName()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return identity.Name;
            }
        }

        /// <summary>
        /// Guid.Empty whenever no impersonation is active.
        /// </summary>
        private Guid PreviousUserId => _previousUser?.UniqueId ?? Guid.Empty;

        /// <summary>
        /// Records the real user and switches User. IsImpersonating makes saves return Canceled and
        /// routes workflow notifications to a DummyNotificationService. Calls do not nest: a second
        /// call records the already impersonated user as the one to restore.
        /// </summary>
        public void Impersonate(User u)
        {
            _previousUser = User;
            IsImpersonating = true;
            User = u;
        }

        /// <summary>
        /// Clears the impersonation state first, then restores the earlier user. An AdGroupUser is
        /// restored as is, without a lookup. Any other user is looked up again by id, and if none
        /// was recorded, User becomes null.
        /// </summary>
        public void UndoImpersonation()
        {
            Guid previousUserId = PreviousUserId;
            User previousUser = _previousUser;

            User defaultUser = null;
            _previousUser = null;
            IsImpersonating = false;

            if (previousUser is AdGroupUser)
                defaultUser = previousUser;
            else
            {
                if (previousUserId != Guid.Empty)
                {
                    // Attempt to locate the previous user ...
                    defaultUser = FindUser(previousUserId);

                    // Turns out the previous user has been deleted.
                    if (defaultUser == null && Users.Any())
                    {
                        // The exception is thrown only when the user list is non-empty. With an
                        // empty list, a missing previous user just leaves User null.
                        throw new UserDeletedException(previousUserId);
                    }
                }
            }

            User = defaultUser;
        }

        #endregion

        /// <summary>
        /// Unlike DatabaseInformation, it does not cache and queries storage on each call. It
        /// returns null without a back end, and failures are logged and rethrown.
        /// </summary>
        public DatabaseInfo CheckDatabaseSchema(ConnectionInfo connectionInfo)
        {
            DatabaseInfo dbInfo = null;
            if (DataAccess != null)
            {
                try
                {
                    dbInfo = DataAccess.CheckDatabaseSchema(connectionInfo);
                }
                catch (Exception ex)
                {
                    HandleDataAccessException(connectionInfo, ex, true);
                }
            }
            return dbInfo;
        }

        public void SetPublishedSign(Channel player, string deploymentDataXml, StorageVersionInfo version)
        {
            // Calls the back end directly, with no null check or logging, so any failure reaches
            // the caller as is.
            DataAccess.SetPublishedSign(player, deploymentDataXml, version, ConnectionInfo);
        }

        public string GetPublishedSignData(Guid playerId)
        {
            return DataAccess.GetPublishedSignData(playerId, ConnectionInfo);
        }

        #region Move Items

        public Channel MoveChannel(Channel channel, Location targetLocation, int index)
        {
            // The move helpers pass straight through to the working data and return its result;
            // the identity map is not touched.
            return WorkingData.MoveChannel(channel, targetLocation, index);
        }

        public Machine MoveMachine(Machine machine, Location targetLocation, int index)
        {
            return WorkingData.MoveMachine(machine, targetLocation, index);
        }

        public Location MoveLocation(Location location, Location targetLocation, int index)
        {
            return WorkingData.MoveLocation(location, targetLocation, index);
        }

        public Playlist MovePlaylist(Playlist playlist, Location targetLocation, int index)
        {
            return WorkingData.MovePlaylist(playlist, targetLocation, index);
        }

        public ScheduledContent MoveScheduledContent(ScheduledContent scheduledContent, Playlist targetPlaylist, int index)
        {
            return WorkingData.MoveScheduledContent(scheduledContent, targetPlaylist, index);
        }

        public ScheduledContent MoveScheduledContent(ScheduledContent scheduledContent, ScheduledContent targetScheduledContent, int index)
        {
            return WorkingData.MoveScheduledContent(scheduledContent, targetScheduledContent, index);
        }

        public FormatTemplate MoveTemplate(FormatTemplate template, FormatTemplateCategory targetCategory)
        {
            return WorkingData.MoveTemplate(template, targetCategory);
        }

        public FormatTemplateCategory MoveTemplateCategory(FormatTemplateCategory category, FormatTemplateCategory targetCategory)
        {
            return WorkingData.MoveTemplateCategory(category, targetCategory);
        }

        public SignApp MoveApp(SignApp app, SignAppCategory targetCategory)
        {
            return WorkingData.MoveApp(app, targetCategory);
        }

        public SignAppCategory MoveAppCategory(SignAppCategory category, SignAppCategory targetCategory)
        {
            return WorkingData.MoveAppCategory(category, targetCategory);
        }

        #endregion

        #region Workflow
        public void RequestApproval(IWorkflowItem item, string comments)
        {
            // Each workflow call builds a fresh manager for the item's kind through
            // CreateWorkflowManager; no manager is kept between calls.
            WorkflowManager manager = CreateWorkflowManager(item);
            manager.RequestApproval(item, comments);
        }

        public void RejectItem(IWorkflowItem item, string comments)
        {
            WorkflowManager manager = CreateWorkflowManager(item);
            manager.RejectItem(item, comments);
        }

        public bool AutoApproveItem(IWorkflowItem item)
        {
            return CreateWorkflowManager(item).AutoApproveItem(item);
        }

        public bool ApproveItem(IWorkflowItem item, string comments)
        {
            return CreateWorkflowManager(item).ApproveItem(item, comments);
        }

        public void CancelApprovalRequest(IWorkflowItem item, string comments)
        {
            WorkflowManager manager = CreateWorkflowManager(item);
            manager.CancelApprovalRequest(item, comments);
        }

        public void RevertToApproved(IWorkflowItem item)
        {
            WorkflowManager manager = CreateWorkflowManager(item);
            manager.RevertToApproved(item);
        }

        public IWorkflowItem CreateWorkingCopy(IWorkflowItem originalItem)
        {
            WorkflowManager manager = CreateWorkflowManager(originalItem);
            return manager.CreateWorkingCopy(originalItem);
        }

        public void CommitWorkingCopy(IWorkflowItem workingCopy)
        {
            WorkflowManager manager = CreateWorkflowManager(workingCopy);
            manager.CommitWorkingCopy(workingCopy);
        }

        public void SetNewScheduledAppsAndContentToApproved(out bool contentsUpdated, out bool appsUpdated)
        {
            WorkingData.SetNewScheduledAppsAndContentToApproved(out contentsUpdated, out appsUpdated);
        }



        /// <summary>
        /// Loads a fresh, independent copy of the company, runs the repair executor on it and, when
        /// it reports fixes, saves that copy through a separately built back end. The current
        /// WorkingData and identity map are left untouched. A Canceled save during impersonation
        /// still returns the repairs found.
        /// </summary>
        public IEnumerable<RepairItem> Repair(User user, ConnectionInfo ci, CompanyInfo ac)
        {
            List<RepairItem> repairs = new List<RepairItem>();
            WorkingDataSet newWorkingData = null;
            Guid companyId = ac?.Id ?? Guid.Empty;

            try
            {
                // Opens through the existing DataAccess with ci. Without a back end this raises
                // NullReferenceException, which is logged and rethrown like any open failure.
                newWorkingData = DataAccess.Open(ci, companyId);
                newWorkingData.User = user;
                newWorkingData.EnableChangeTracking();

                IEnumerable<RepairItem> fixes = RepairExecutor.Execute(newWorkingData);
                if (fixes != null)
                {
                    repairs.AddRange(fixes);
                }
            }
            catch (Exception ex)
            {
                HandleDataAccessException(ci, ex, true);
            }

            if (newWorkingData != null && repairs.Any())
            {
                // Top-level references are fixed up and a new identity map is loaded from the
                // repaired copy, because SaveChangesInternal applies the save response to that
                // map.
                WorkingDataSet.UpdateTopLevelReferences(newWorkingData.Company, newWorkingData, false);
                IdentityMap newMap = new IdentityMap();
                newMap.Load(newWorkingData);

                SaveConflictData conflictData;
                bool refreshNeeded;
                Result result = SaveChangesInternal(newWorkingData, newMap, null, ci, out refreshNeeded, out conflictData);
                if (conflictData != null)
                {
                    throw new SaveConflictException(conflictData);
                }

                // A save conflict was already thrown above, so this catches the remaining failure,
                // the logged exception turned into Result.Error.
                if (result == Result.Error)
                {
                    throw new Exception("Unexpected error saving repairs to database.");
                }
            }

            return repairs;
        }

        private WorkflowManager CreateWorkflowManager(IWorkflowItem item)
        {
            // Impersonation swaps in a DummyNotificationService in place of NotificationSvc; the
            // working data, this helper and the directory lookup are always passed.
            return WorkflowManagerFactory.CreateManagerForWorkflowItem(item, WorkingData, this,
                IsImpersonating ? new DummyNotificationService() : NotificationSvc,
                DirectoryLookupHelper);
        }
        #endregion
        #region Private Members

        /// <summary>
        /// Built at most once, on the first read that has both a factory and a ConnectionInfo.
        /// Later changes to ConnectionInfo do not rebuild it. Its ProgressMade is subscribed so
        /// that progress reaches this helper's own event.
        /// </summary>
        protected IDataAccess DataAccess
        {
            get
            {
                // Construct the data access class if necessary ...
                if (_dataAccess == null && DataAccessFactory != null && ConnectionInfo != null)
                {
                    IDataAccess dataAccess = DataAccessFactory.GetDataAccessForConnectionInfo(ConnectionInfo, AccessTokenContainer, _httpClientFactory);
                    _dataAccess = dataAccess;
                    dataAccess.ProgressMade += DataAccess_ProgressMade;
                }

                return _dataAccess;
            }
        }

        protected void OnDatabaseLocked(object sender, DatabaseLockedEventArgs e)
        {
            DatabaseLocked?.Invoke(sender, e);
        }

        // Asking for the database information will create the database if it does not exist
        private DatabaseInfo DatabaseInformation
        {
            get
            {
                if (_databaseInfo == null && ConnectionInfo != null)
                {
                    // The check's exceptions are logged and rethrown here, so nothing is cached
                    // and the next read retries. A missing back end with a ConnectionInfo set
                    // surfaces as NullReferenceException through the same path.
                    try
                    {
                        _databaseInfo = DataAccess.CheckDatabaseSchema(ConnectionInfo);
                    }
                    catch (Exception ex)
                    {
                        // Log and display the exception.
                        HandleDataAccessException(ConnectionInfo, ex, true);
                    }
                }

                // When the schema check fails, an empty DatabaseInfo is cached. Its flags then
                // decide MultiCompanyProvider and SingleUserDatabase until this helper is
                // replaced, because later calls do not retry the check. With no ConnectionInfo
                // set yet, an empty DatabaseInfo is returned without being cached.
                if (_databaseInfo == null && ConnectionInfo == null)
                {
                    return new DatabaseInfo();
                }
                return _databaseInfo ?? (_databaseInfo = new DatabaseInfo());
            }
        }

        /// <summary>
        /// Logs every data-access failure except those for which the SSO check reports that sign-in
        /// is required. The message names the connection through its string form. Callers choose
        /// whether the exception propagates.
        /// </summary>
        private static void HandleDataAccessException(ConnectionInfo ci, Exception ex, bool rethrow)
        {
            if (!ZALVATRO.CmCpWebShared.Security.IsSsoRequired(ex))
            {
                string msg = string.Format("An unexpected exception occurred when executing a data access operation on {0}.", ci);
                Logger.Error(msg, ex);
            }

            if (rethrow)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Tracks whether this helper currently holds the single-user lock; only Lock sets it and
        /// only Unlock clears it.
        /// </summary>
        private bool DatabaseIsLocked { get; set; }

        private IDataAccessFactory DataAccessFactory { get; set; }

        private INotificationService NotificationSvc { get; set; }

        private IDirectoryLookupHelper DirectoryLookupHelper { get; set; }

        /// <summary>
        /// A store without conflict resolution is treated as single-user, which turns on locking in
        /// IsLocked, Lock and Unlock.
        /// </summary>
        private bool SingleUserDatabase => ConflictResolutionsSupported == false;

        private void DataAccess_ProgressMade(object sender, DataProviderProgressEventArgs e)
        {
            // Copies the phase fields into a new event args instance, so subscribers see this
            // helper rather than the back end as the sender.
            OnProgressMade(e.PhaseName, e.PhaseNumber, e.TotalPhases);
        }

        private void NotificationSvc_SendCompleted(object sender, AsyncCompletedEventArgs e)
        {
            OnSendCompleted(e);
        }

        #endregion
    }
}
