/*
 * Implements IDataAccess on top of NHibernate. Most public operations open their own session from
 * NHibernateSessionManager for the given connection, do their work and dispose the session before
 * returning. Open and OpenInfo build a WorkingDataSet by running many eager-load named queries in
 * a fixed order, then swap any remaining proxies for plain objects. SaveChanges drives
 * SaveChangesImpl, which compares the stored global and company logical versions with the caller's
 * and looks for conflicts when the caller's data is stale. It then applies adds, updates and
 * deletes, writes audit rows, raises the version numbers, and commits only if no other save
 * committed meanwhile. Long operations report phases through OnProgressMade, which raises
 * ProgressMade and, when OperationStatusId is set, also keeps an OperationStatusInfo row current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using ContentManager.Services.SaveConflicts;
using Microsoft.Data.SqlClient;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Criterion;
using NHibernate.Tool.hbm2ddl;
using ContentManager.Services;
using ZALVATRO.CmCpWebShared;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using ContentManager.DataModel.Wayfinding;

namespace ContentManager.Services.DataAccess
{
  /// <summary>
  /// The only instance state is OperationStatusId and the ProgressMade subscribers, both read by
  /// OnProgressMade. One instance can therefore serve several connections, but operations running
  /// on it at the same time share the same status id.
  /// </summary>
  public class NHibernateDataAccess : IDataAccess
  {
    #region Methods - Public

    /// <summary>
    /// Returns a DatabaseInfo describing the target. When RepositoryExists finds no schema, the
    /// info comes back marked as an empty repository at Schema.Latest and no version detection
    /// runs. Otherwise DetectDatabaseSchema fills ConnectionSchema and DatabaseVersion, and any
    /// result other than Schema.Latest sets UnsupportedSchema. Exceptions from session creation,
    /// schema validation or unexpected ADO errors reach the caller.
    /// </summary>
    public DatabaseInfo CheckDatabaseSchema(ConnectionInfo ci)
    {
      if (ci == null)
      {
        throw new ArgumentNullException("ci");
      }
      DatabaseInfo databaseInfo;

      ISession session = null;
      try
      {
        session = NHibernateSessionManager.NewSession(ci);
      }
      catch (Exception)
      {
        if (session != null)
        {
          session.Dispose();
        }
        throw;
      }
      // The session is disposed on every path out of the check, including when RepositoryExists or
      // DetectDatabaseSchema throws.
      using (session)
      {
        if (RepositoryExists(ci, session, out databaseInfo))
        {
          string databaseVersion;
          var schema = DetectDatabaseSchema(ci, session, out databaseVersion);
          databaseInfo.ConnectionSchema = schema;
          if (databaseInfo.ConnectionSchema != Schema.Latest)
          {
            databaseInfo.UnsupportedSchema = true;
          }
          databaseInfo.ConflictResolutionsSupported = true; // Not true for updates later, but ignored in those cases.
          databaseInfo.MultipleCompaniesStored = true; // Not true for updates later, but ignored in those cases.
          databaseInfo.DatabaseVersion = databaseVersion;
        }
      }

      return databaseInfo;
    }

    /// <summary>
    /// Drops and recreates all mapped tables through SchemaExport on the session's own connection,
    /// so any data already stored there is lost. It then inserts the single global DatabaseSettings
    /// row keyed by DatabaseSettings.GlobalUniqueId, which LoadDatabaseSettings looks up later.
    /// Returns false when NHibernate reports an ADO or Hibernate failure, which is logged; other
    /// exception types escape to the caller.
    /// </summary>
    public bool CreateRepository(ConnectionInfo ci)
    {
      if (ci == null)
      {
        throw new ArgumentNullException("ci");
      }
      bool result = false;

      Configuration configuration = NHibernateSessionManager.GetNHibernateConfiguration(ci);

      using (ISession session = NHibernateSessionManager.NewSession(ci))
      {
        try
        {
          // The arguments mean: no script echo to standard output, execute against the database,
          // not drop-only, use the session's connection, and no output writer.
          new SchemaExport(configuration).Execute(false, true, false, session.Connection, null);
          Logging.Logger.Warn(String.Format("Repository reformatted for connection {0}.", ci));

          // The settings row is written in its own transaction after the export. If saving it
          // fails with an ADO or Hibernate error, the new empty tables stay in place without a
          // settings row and the method returns false.
          using (ITransaction transaction = session.BeginTransaction())
          {
            DatabaseSettings globalSettings = new DatabaseSettings
            {
              UniqueId = DatabaseSettings.GlobalUniqueId
            };
            session.Save(globalSettings);
            session.Flush();
            transaction.Commit();
          }

          result = true;
        }
        catch (ADOException ex) // wrapper of SqlException
        {
          Logging.Logger.Error("Unexpected ADO exception while trying to create new repository.", ex);
        }
        catch (HibernateException ex)
        {
          Logging.Logger.Error("Unexpected Hibernate exception while trying to create new repository.", ex);
        }
      }
      return result;
    }

    /// <summary>
    /// Lists every stored company as id and name pairs through the private overload. An empty
    /// repository gives an empty list.
    /// </summary>
    public IList<CompanyInfo> ConnectionCompanies(ConnectionInfo ci)
    {
      Logging.Logger.Debug("ConnectionCompanies");
      if (ci == null)
      {
        throw new ArgumentNullException("ci");
      }
      IList<CompanyInfo> result;
      using (ISession session = NHibernateSessionManager.NewSession(ci))
      {
        result = ConnectionCompanies(session);
      }
      return result;
    }

    /// <summary>
    /// Removes a company and everything below it in one transaction: published-sign rows for its
    /// descendant players, its logical version row, then the location tree through
    /// DeleteLocationRecursive. The company is passed where a Location is expected, so Company
    /// derives from Location. Returns true once committed. On any failure the exception propagates
    /// and the uncommitted transaction is rolled back when it is disposed.
    /// </summary>
    public bool DeleteCompany(ConnectionInfo ci, Guid companyId)
    {
      Logging.Logger.Debug("DeleteCompany");
      if (ci == null)
      {
        throw new ArgumentException("ci");
      }
      using (ISession session = NHibernateSessionManager.NewSession(ci))
      {
        using (ITransaction transaction = session.BeginTransaction())
        {
          Company companyToDelete = session.Get<Company>(companyId);

          if (session.QueryOver<PublishedSignInfo>().RowCount() > 0) // Don't bother if nothing's stored to begin with.
          {
            DeletePublishedSignsForLocation(companyToDelete, session);
          }

          // The company's own logical version row is found by entity id. A company without one is
          // still deleted.
          LogicalVersionData versionToDelete = session.GetNamedQuery("FindLogicalVersion").
                                                       SetGuid("entityId", companyId).UniqueResult<LogicalVersionData>();
          if (versionToDelete != null)
          {
            session.Delete(versionToDelete);
          }

          DeleteLocationRecursive(session, companyToDelete);
          transaction.Commit();
          Logging.Logger.Info(String.Format("Deleted company '{0}' from connection {1}", companyToDelete.Name, ci));
        }
      }
      return true;
    }

    public LockInfo GetLockInfo(ConnectionInfo ci, Guid userId, string systemUserName, string machineName)
    {
      return null;
    }

    /// <summary>
    /// Gets an OperationStatusInfo for the given operationId (or null).
    /// </summary>
    /// <param name="ci"></param>
    /// <param name="operationId"></param>
    /// <returns>OperationStatusInfo</returns>
    public OperationStatusInfo GetOperationStatus(ConnectionInfo ci, Guid operationId)
    {
      // Uses its own session and returns null when no row exists. That is the case when the
      // operation never persisted status, or when an existing row was deleted by the final phase
      // report in OnProgressMade.
      Logging.Logger.DebugFormat("GetOperationStatus {0}", operationId);
      OperationStatusInfo statusInfo;
      using (ISession session = NHibernateSessionManager.NewSession(ci))
      {
        statusInfo = session.Get<OperationStatusInfo>(operationId);
      }
      return statusInfo;
    }

    /// <summary>
    /// Produces the DDL script for the configured mappings without running it: SchemaExport passes
    /// each statement line to the StringWriter. A null connection gives an empty string. An ADO
    /// failure returns the exception's stack trace text in place of the script.
    /// </summary>
    public string GetSchema(ConnectionInfo ci)
    {
      string result = string.Empty;

      if (ci != null)
      {
        Configuration configuration = NHibernateSessionManager.GetNHibernateConfiguration(ci);
        try
        {
          var exporter = new SchemaExport(configuration);
          using (var writer = new StringWriter())
          {
            exporter.Execute(writer.WriteLine, false, false);
            result = writer.ToString();
          }
        }
        catch (ADOException ex) // wrapper of SqlException
        {
          Logging.Logger.Error("Unexpected ADO exception.", ex);
          result = ex.StackTrace;
        }
      }
      return result;
    }

    public void Lock(ConnectionInfo ci, Guid userId, string systemUserName, string machineName)
    {
    }

    /// <summary>
    /// Lightweight open that loads only storage versions, the cloud company id from the settings,
    /// and users and groups, reporting three phases. Unlike Open, it copies only that one settings
    /// value, and only when the stored row flags a cloud database. The rest of dbData.Settings
    /// keeps the WorkingDataSet defaults.
    /// </summary>
    public WorkingDataSet OpenInfo(ConnectionInfo ci, Guid companyId)
    {
      Logging.Logger.Debug("OpenInfo");
      if (ci == null)
      {
        throw new ArgumentException("ci");
      }
      var dbData = new WorkingDataSet();
      var overallTimer = DateTime.Now;

      var currentPhase = 1;
      OnProgressMade("Connecting", currentPhase++, 3, ci);
      using (ISession session = NHibernateSessionManager.NewSession(ci))
      {
        dbData.StorageVersion = FetchLogicalVersions(companyId, session, true);

        OnProgressMade("Loading Connection Information", currentPhase++, 3, ci);
        DatabaseSettings settings = LoadDatabaseSettings(session);
        if (settings != null && settings.IsZalvatroCloudDatabase)
        {
          dbData.Settings.ZalvatroCloudCompanyId = settings.ZalvatroCloudCompanyId;
        }
        LoadUsersAndGroups(session, dbData);

        // Phase 3 of 3 is the final report, which also deletes an existing OperationStatusInfo
        // row.
        OnProgressMade("", currentPhase, 3, ci);
        Logging.Logger.Debug("Time spent opening connection information for \"" + ci + "\": " + (DateTime.Now - overallTimer));
      }

      return dbData;
    }
    
    /// <summary>
    /// Builds the full WorkingDataSet for one company, or only the global data when companyId is
    /// Guid.Empty. Versions come first, then recurrences and behaviors, settings, the company
    /// network, apps, templates and contents, then users, groups and ACLs. EnsureNoProxies runs
    /// last, before the session closes. Phase trace with a company: Connecting 1, Recurrences 2,
    /// Configuration 3, Templates 4, Shared Data 5, and the final report 6 of 6. Without a company
    /// the configuration phase is skipped and the total is 5.
    /// </summary>
    public WorkingDataSet Open(ConnectionInfo ci, Guid companyId)
    {
      Logging.Logger.Debug("Open");
      if (ci == null)
      {
        throw new ArgumentException("ci");
      }
      WorkingDataSet dbData;
      Company company = null;
      var overallTimer = DateTime.Now;

      var totalPhases = (companyId == Guid.Empty) ? 5 : 6;
      var currentPhase = 1;
      try
      {
        dbData = new WorkingDataSet();

        OnProgressMade("Connecting", currentPhase++, totalPhases, ci);
        using (ISession session = NHibernateSessionManager.NewSession(ci))
        {
          // The result includes the last audit entry id. SaveChangesImpl later uses it as the
          // starting point when it replays changes made since the last refresh.
          dbData.StorageVersion = FetchLogicalVersions(companyId, session, true);

          OnProgressMade("Loading Recurrences and Behaviors", currentPhase++, totalPhases, ci);
          var timer = DateTime.Now;
          LoadRecurrencesAndBehaviors(companyId, session);
          Logging.Logger.Debug("Time spent loading recurrences and behaviors: " + (DateTime.Now - timer));

          // A missing settings row leaves the WorkingDataSet's default settings in place.
          DatabaseSettings settings = LoadDatabaseSettings(session);
          if (settings != null)
          {
            dbData.Settings = settings;
          }

          if (companyId != Guid.Empty)
          {
            OnProgressMade("Loading Configuration", currentPhase++, totalPhases, ci);
            var companyTimer = DateTime.Now;
            // LoadCompany returns null when the id matches no company. Open still continues, and
            // dbData.Company ends up null.
            company = LoadCompany(companyId, session);
            string companyName = (company == null) ? "{null}" : company.Name;
            Logging.Logger.Debug(String.Format("Time spent loading network configuration for company '{0}': {1}", companyName, (DateTime.Now - companyTimer)));
          }

          OnProgressMade("Loading Templates and Contents", currentPhase++, totalPhases, ci);
          timer = DateTime.Now;
          // Each loader returns only root items, those whose ParentId is Guid.Empty. Nested
          // categories, apps and templates are reached through their parents' collections.
          dbData.LoadAppCategories(LoadAppCategories(session));
          dbData.LoadApps(LoadSignApps(session));
          dbData.LoadTemplateCategories(LoadTemplateCategories(session));
          dbData.LoadTemplates(LoadTemplates(session));
          dbData.LoadContents(LoadContents(session));
          // Template id to scheduled item id sets, read in the same session as the contents.
          dbData.LoadScheduledContentReferences(QueryScheduledContentReferences(session));
          Logging.Logger.Debug("Time spent loading contents and templates: " + (DateTime.Now - timer));

          OnProgressMade("Loading Shared Data", currentPhase, totalPhases, ci);
          LoadSharedData(session, dbData);

          dbData.Company = company;

          // Runs inside the using block because unproxying works against the session factory while
          // the session is still open.
          EnsureNoProxies(dbData, session.SessionFactory);
        }
      }
      finally
      {
        // The final progress report runs even when loading throws. An existing status row is
        // therefore cleared, and listeners always see the last phase.
        OnProgressMade("", totalPhases, totalPhases, ci);
      }

      Logging.Logger.Debug("Time spent opening database \"" + ci + "\": " + (DateTime.Now - overallTimer));
      LogVersionInformation("Open", string.Empty, ci, dbData.StorageVersion);
      return dbData;
    }

    /// <summary>
    /// When non-empty, each OnProgressMade call also creates, updates or deletes the
    /// OperationStatusInfo row with this id. Guid.Empty turns that persistence off.
    /// </summary>
    public Guid OperationStatusId { get; set; }

    /// <summary>
    /// Reloads one entity with its descendants as a plain object graph; a Company type triggers the
    /// full company eager load. Returns null when no row of that type and id exists.
    /// </summary>
    public ExternallyReferencedLevel Query(ConnectionInfo ci, Type type, Guid id)
    {
      Logging.Logger.Debug(String.Format("Query(Type Guid) type is {0} id is {1}", type, id.ToString()));
      if (ci == null)
      {
        throw new ArgumentException("ci");
      }
      ExternallyReferencedLevel result;
      using (ISession session = NHibernateSessionManager.NewSession(ci))
      {
        result = QueryEntityAndDescendants(type, id, session);
      }
      return result;
    }

    /// <summary>
    /// Guid.Empty returns an empty list without opening a session. The per-item and per-user
    /// history queries below use the same guard.
    /// </summary>
    public IList<CloudAppPublishAuditEvent> QueryAllAppHistoryForItem(ConnectionInfo ci, Guid id)
    {
      Logging.Logger.Debug("QueryAllAppHistoryForItem");
      if (ci == null)
      {
        throw new ArgumentException("ci");
      }
      IList<CloudAppPublishAuditEvent> items = new List<CloudAppPublishAuditEvent>();
      if (Guid.Empty != id)
      {
        using (ISession session = NHibernateSessionManager.NewSession(ci))
        {
            items = session.GetNamedQuery("FindAppPublishHistoryForItem")
                           .SetGuid("appId", id).List<CloudAppPublishAuditEvent>();
        }
      }
      return items;
    }

    public IList<AuditEntry> QueryAllHistory(ConnectionInfo ci)
    {
      Logging.Logger.Debug("FindAllHistory()");
      if (ci == null)
      {
        throw new ArgumentException("ci");
      }
      IList<AuditEntry> items;
      using (ISession session = NHibernateSessionManager.NewSession(ci))
      {
        // Unpaged history is capped at 5000 rows, taken in the named query's ordering.
        items = session.GetNamedQuery("FindHistory").SetMaxResults(5000).List<AuditEntry>();
      }
      return items;
    }

    public IList<AuditEntry> QueryAllUserHistory(ConnectionInfo ci, Guid userId)
    {
      Logging.Logger.Debug("FindAllUserHistory");
      if (ci == null)
      {
        throw new ArgumentException("ci");
      }
      IList<AuditEntry> items = new List<AuditEntry>();
      if (Guid.Empty != userId)
      {
        using (ISession session = NHibernateSessionManager.NewSession(ci))
        {
            items = session.GetNamedQuery("FindHistoryForUser")
                           .SetGuid("userId", userId).List<AuditEntry>();
        }
      }
      return items;
    }

    public IList<AuditEntry> QueryAllHistoryForItem(ConnectionInfo ci, Guid id)
    {
      Logging.Logger.Debug("FindAllHistoryForItem");
      if (ci == null)
      {
        throw new ArgumentException("ci");
      }
      IList<AuditEntry> items = new List<AuditEntry>();
      if (Guid.Empty != id)
      {
        using (ISession session = NHibernateSessionManager.NewSession(ci))
        {
            items = session.GetNamedQuery("FindHistoryForLevel")
                           .SetGuid("levelId", id).List<AuditEntry>();
        }
      }
      return items;
    }

    /// <summary>
    /// startIndex is a zero-based row offset and pageSize a row count. For example, startIndex 50
    /// with pageSize 25 returns the 51st to 75th entries in the query's ordering. Unlike the
    /// per-item variants, there is no id guard here.
    /// </summary>
    public IList<AuditEntry> QueryHistory(ConnectionInfo ci, Int32 startIndex, Int32 pageSize)
    {
      Logging.Logger.Debug("FindHistory");
      if (ci == null)
      {
        throw new ArgumentException("ci");
      }
      IList<AuditEntry> items;
      using (ISession session = NHibernateSessionManager.NewSession(ci))
      {
        items = session.GetNamedQuery("FindHistory").SetFirstResult(startIndex).SetMaxResults(pageSize).List<AuditEntry>();
      }
      return items;
    }

    public IList<AuditEntry> QueryHistoryForItem(ConnectionInfo ci, Guid id, Int32 startIndex, Int32 pageSize)
    {
      Logging.Logger.Debug("FindhistoryForItem");
      if (ci == null)
      {
        throw new ArgumentException("ci");
      }
      IList<AuditEntry> items = new List<AuditEntry>();
      if (System.Guid.Empty != id)
      {
        using (ISession session = NHibernateSessionManager.NewSession(ci))
        {
            items = session.GetNamedQuery("FindHistoryForLevel")
                           .SetGuid("levelId", id)
                           .SetFirstResult(startIndex)
                           .SetMaxResults(pageSize)
                           .List<AuditEntry>();
        }
      }
      return items;
    }

    /// <summary>
    /// Returns null when the audit query gives no value. Otherwise the stored time goes through
    /// ToLocalTime, which treats a value of unspecified kind as UTC, so callers get local time.
    /// </summary>
    public DateTime? QueryLastModification(ConnectionInfo ci)
    {
      Logging.Logger.Debug("FindLastModification");
      if (ci == null)
      {
        throw new ArgumentException("ci");
      }

      DateTime? date;
      using (ISession session = NHibernateSessionManager.NewSession(ci))
      {
        date = (DateTime?)(session.GetNamedQuery("FindLatestModification").UniqueResult());
        date = date == null ? null : (DateTime?)((DateTime)date).ToLocalTime();
      }
      return date;
    }

    public IList<AuditEntry> QueryUserHistory(ConnectionInfo ci, Guid userId, Int32 startIndex, Int32 pageSize)
    {
      Logging.Logger.Debug("FindUserHistory");
      if (ci == null)
      {
        throw new ArgumentException("ci");
      }
      IList<AuditEntry> items = new List<AuditEntry>();
      if (Guid.Empty != userId)
      {
        using (ISession session = NHibernateSessionManager.NewSession(ci))
        {
            items = session.GetNamedQuery("FindHistoryForUser")
                           .SetGuid("userId", userId)
                           .SetFirstResult(startIndex)
                           .SetMaxResults(pageSize)
                           .List<AuditEntry>();
        }
      }
      return items;
    }

    /// <summary>
    /// Single-id wrapper over the batch query. An id with no scheduled references gives an empty
    /// list rather than null.
    /// </summary>
    public IList<CompanyInfo> QueryCompanyReferencesForContent(ConnectionInfo ci, Guid contentId)
    {
      IList<CompanyInfo> references = new List<CompanyInfo>();
      var allReferences = QueryCompanyReferencesForMultipleContents(ci, new List<Guid> { contentId });
      if (allReferences != null && allReferences.ContainsKey(contentId))
      {
        references = allReferences[contentId];
      }
      return references;
    }

    /// <summary>
    /// Maps each content id to the companies that reference it, from rows of company id, company
    /// name and content id. Ids are split into batches of 1000 by a running counter, and each batch
    /// is queried in its own session. For 2500 ids, counter values 0-999, 1000-1999 and 2000-2499
    /// give keys 0, 1 and 2, so there are three queries of 1000, 1000 and 500 ids. Content ids with
    /// no rows are absent from the dictionary.
    /// </summary>
    public IDictionary<Guid, IList<CompanyInfo>> QueryCompanyReferencesForMultipleContents(ConnectionInfo ci, IList<Guid> contentIds)
    {
      var references = new Dictionary<Guid, IList<CompanyInfo>>();
      Logging.Logger.Debug("QueryCompanyReferencesForContents");
      if (ci == null)
      {
        throw new ArgumentException("ci");
      }
      int counter = 0; // Will be used and incremented each time a guid is grouped.
      // The key selector runs once per element while the groups are enumerated. The batching
      // therefore depends on counter starting at zero and on the groups being enumerated only
      // once.
      var counterGroups = contentIds.GroupBy(x => counter++ / 1000);
      foreach (var counterGroup in counterGroups)
      {
        using (ISession session = NHibernateSessionManager.NewSession(ci))
        {
          foreach (object[] row in session.GetNamedQuery("FindCompanyIdsAndNamesForScheduledItems")
                                          .SetParameterList("contentIds", counterGroup).List())
          {
            // Columns are read by position: 0 is the company id, 1 the company name, 2 the content
            // id. The ids are parsed from their string form.
            var companyIdString = row[0].ToString();
            var contentIdString = row[2].ToString();
            var contentIdGuid = new Guid(contentIdString);
            if (!references.ContainsKey(contentIdGuid))
            {
              references[contentIdGuid] = new List<CompanyInfo>();
            }
            references[contentIdGuid].Add(new CompanyInfo(new Guid(companyIdString), row[1].ToString()));
          }
        }
      }
      return references;
    }

    public IList<WebSign> QueryAllWebSigns(ConnectionInfo ci)
    {
      Logging.Logger.Debug("QueryWebSigns");
      if (ci == null)
      {
        throw new ArgumentException("ci");
      }
      IList<WebSign> signs;
      using (ISession session = NHibernateSessionManager.NewSession(ci))
      {
        signs = session.GetNamedQuery("FindWebSigns").List<WebSign>();
      }
      return signs;
    }

    /// <summary>
    /// Retries SaveChangesImpl only when it reports WasBusy. With numTries 2, the first call runs
    /// with attemptNumber 1. If it is busy, the test 1 &lt; 2 passes and attemptNumber becomes 2. A
    /// second busy result fails 2 &lt; 2, so there are at most two attempts. Each attempt re-reads
    /// the versions in a new session, so if another user's save has committed, the retry sees
    /// DataRefreshed true and goes through conflict detection. If it is still busy, the pending
    /// changes are logged and the busy response is returned.
    /// </summary>
    public SaveChangesResponse SaveChanges(ConnectionInfo ci, SaveChangesRequest changesToSave)
    {
      const int numTries = 2;
      int attemptNumber = 1;
      SaveChangesResponse result = new SaveChangesResponse { SaveResult = Result.Error, DataRefreshed = false };
      do
      {
        if (result.WasBusy)
        {
          Logging.Logger.InfoFormat("Another user saved at the same time - attempting to save again. Retry attempt = {0}.", attemptNumber - 1);
        }
        result = SaveChangesImpl(ci, changesToSave);
      } while (result.WasBusy && attemptNumber++ < numTries);

      if (result.WasBusy)
      {
        Logging.Logger.ErrorFormat("Database was busy when attempting to save {0} times - aborting save.", numTries);
        LogPendingChanges(changesToSave);
      }

      return result;
    }

    /// <summary>
    /// Returns true when the caller's global or company version is behind what the database holds
    /// now, as decided by StorageVersionInfo.LessThan. The company checked is the one in
    /// storageVersion.CompanyVersion, or none when that is null.
    /// </summary>
    public bool StorageHasUpdates(ConnectionInfo ci, StorageVersionInfo storageVersion)
    {
      Logging.Logger.Debug("StorageHasUpdates");
      if (ci == null)
      {
        throw new ArgumentNullException("ci");
      }

      bool updated;
      using (ISession session = NHibernateSessionManager.NewSession(ci))
      {
        StorageVersionInfo dbVersionInfo;
        updated = CheckLogicalVersions(session, storageVersion, true, out dbVersionInfo);
      }

      return updated;
    }

    /// <summary>
    /// Narrows a storage-level update down to specific entities. Only when the storage as a whole
    /// has moved on does it compare each given entity's known version with its stored logical
    /// version; any stored version greater than the caller's counts as an update. If none is newer,
    /// entities with no version row are checked for history. Example: for {A:5, B:3}, with A stored
    /// at version 5 and no row for B, the result is true only if B has at least one history entry.
    /// </summary>
    public bool StorageHasUpdatesForEntities(ConnectionInfo ci, StorageVersionInfo storageVersion, IDictionary<Guid, long> entityVersions)
    {
      Logging.Logger.Debug("StorageHasUpdatesForEntities");
      if (ci == null)
      {
        throw new ArgumentException("ci");
      }
      if (entityVersions == null)
      {
        throw new ArgumentException("entityVersions");
      }
      var hasUpdates = false;
      if (this.StorageHasUpdates(ci, storageVersion))
      {
        IList<LogicalVersionData> versions;
        using (var session = NHibernateSessionManager.NewSession(ci))
        {
          versions = session.GetNamedQuery("FindLogicalVersionForIds")
            .SetParameterList("entityIds", entityVersions.Keys.ToList())
            .List<LogicalVersionData>();
        }
        foreach (var v in versions)
        {
          hasUpdates = entityVersions[v.UniqueId] < v.Version;
          if (hasUpdates)
          {
            break;
          }
        }

        // If we found the existing version numbers in the list, then there were updates. However, if one is missing
        // it could be because the entity has been deleted. Need to check for that if count in list does not match.
        if (!hasUpdates)
        {
          var versionsFound = new HashSet<Guid>(versions.Select(v => v.UniqueId));
          foreach (var v in entityVersions.Keys.Where(v => !versionsFound.Contains(v)))
          {
            // A page size of 1 is enough here, because only the existence of a history entry
            // matters.
            var historyEntries = this.QueryHistoryForItem(ci, v, 0, 1);
            if (historyEntries != null && historyEntries.Count > 0)
            {
              hasUpdates = true;
              break;
            }
          }
        }
      }
      return hasUpdates;
    }

    /// <summary>
    /// Re-reads the global row and, when storageVersion carries a company, that company's row. The
    /// fresh values come back through dbVersionInfo, and the method returns true when
    /// storageVersion is behind them. Passing fetchLastModificationId as false skips the extra
    /// audit-id query when only version numbers are compared.
    /// </summary>
    private bool CheckLogicalVersions(ISession session, StorageVersionInfo storageVersion, 
                                      bool fetchLastModificationId, out StorageVersionInfo dbVersionInfo)
    {
      var companyId = storageVersion.CompanyVersion?.UniqueId ?? Guid.Empty;
      dbVersionInfo = FetchLogicalVersions(companyId, session, fetchLastModificationId);
      return storageVersion.LessThan(dbVersionInfo);
    }

    public void Unlock(ConnectionInfo ci, Guid userId, string systemUserName, string machineName)
    {
    }

    /// <summary>
    /// Raised synchronously from OnProgressMade on the calling thread, after any status row has
    /// been committed.
    /// </summary>
    public event EventHandler<ContentManager.Services.DataProviderProgressEventArgs> ProgressMade;

    /// <summary>
    /// Creates or updates the published-sign row keyed by the player's id. In one transaction it
    /// stores the deployment XML together with the storage versions it was built from and the
    /// channel's own logical version. version.CompanyVersion must not be null, because its UniqueId
    /// is read.
    /// </summary>
    public void SetPublishedSign(Channel player, string deploymentDataXml, StorageVersionInfo version, ConnectionInfo connectionInfo)
    {
      using (ISession session = NHibernateSessionManager.NewSession(connectionInfo))
      {
        using (ITransaction transaction = session.BeginTransaction())
        {
          var sign = session.Get<PublishedSignInfo>(player.UniqueId) ??
                     new PublishedSignInfo { UniqueId = player.UniqueId };
          sign.DeploymentXml = deploymentDataXml;
          sign.CompanyId = version.CompanyVersion.UniqueId;
          sign.CompanyVersionNumber = version.CompanyVersionNumber;
          sign.GlobalVersionNumber = version.GlobalVersionNumber;
          sign.LastAuditEntryId = version.LastAuditEntryId;
          sign.ChannelVersionNumber = player.LogicalVersion.Version; 
          session.SaveOrUpdate(sign);
          transaction.Commit();
        }
      }
    }

    /// <summary>
    /// Returns the stored deployment XML for a player id, or null with a logged warning when no row
    /// exists.
    /// </summary>
    public string GetPublishedSignData(Guid playerId, ConnectionInfo connectionInfo)
    {
      string deploymentXml;
      using (var session = NHibernateSessionManager.NewSession(connectionInfo))
      {
        deploymentXml = session.GetNamedQuery("PublishedSignDeploymentForId").SetGuid("channelId", playerId).UniqueResult<string>();
        if (deploymentXml == null)
        {
          Logging.Logger.Warn("GetPublishedSignData did not return one item.");
        }
      }

      return deploymentXml;
    }

    /// <summary>
    /// Same pattern as the audit history queries: an empty id returns an empty list. The paged
    /// variant below uses the same zero-based offset and row count.
    /// </summary>
    public IList<WorkflowAuditEvent> QueryAllWorkflowHistoryForItem(ConnectionInfo ci, Guid id)
    {
      Logging.Logger.Debug("QueryAllWorkflowHistoryForItem");
      if (ci == null)
      {
        throw new ArgumentException("ci");
      }
      IList<WorkflowAuditEvent> events = new List<WorkflowAuditEvent>();
      if (Guid.Empty != id)
      {
        using (ISession session = NHibernateSessionManager.NewSession(ci))
        {
          events = session.GetNamedQuery("FindWorkflowHistoryForItem")
                           .SetGuid("itemId", id).List<WorkflowAuditEvent>();
        }
      }
      return events;
    }

    public IList<WorkflowAuditEvent> QueryWorkflowHistoryForItem(ConnectionInfo ci, Guid id, int startIndex, int pageSize)
    {
      Logging.Logger.Debug("QueryWorkflowHistoryForItem");
      if (ci == null)
      {
        throw new ArgumentException("ci");
      }
      IList<WorkflowAuditEvent> events = new List<WorkflowAuditEvent>();
      if (Guid.Empty != id)
      {
        using (ISession session = NHibernateSessionManager.NewSession(ci))
        {
          events = session.GetNamedQuery("FindWorkflowHistoryForItem")
                          .SetGuid("itemId", id)
                          .SetFirstResult(startIndex)
                          .SetMaxResults(pageSize)
                          .List<WorkflowAuditEvent>();
        }
      }
      return events;
    }

    #endregion Methods - Public

    #region Methods - Private

    /// <summary>
    /// Reads the company id and name by column position, 0 and 1, from the named query. An empty
    /// repository gives an empty list.
    /// </summary>
    private IList<CompanyInfo> ConnectionCompanies(ISession session)
    {
      if (session == null)
      {
        throw new ArgumentNullException("session");
      }
      IList<CompanyInfo> companies = new List<CompanyInfo>();
      foreach (object[] row in session.GetNamedQuery("FindCompanyIdsAndNames").List())
      {
        var companyIdString = row[0].ToString();
        companies.Add(new CompanyInfo(new Guid(companyIdString), row[1].ToString()));
      }
      return companies;
    }

    /// <summary>
    /// Decides whether the stored schema matches what this code expects. Three outcomes lead to
    /// Schema.Unsupported: no metadata row, a stored version that differs from SchemaVersion
    /// ignoring case, or an ADO error whose inner message ends with the quoted metadata table name,
    /// which is how a missing table is recognised. Any other ADO error is rethrown. schemaVersion
    /// returns the stored text, or an empty string when no row was read.
    /// </summary>
    private Schema DetectDatabaseSchema(ConnectionInfo ci, ISession session, out string schemaVersion)
    {
      Schema result = Schema.Latest;
      schemaVersion = string.Empty;
      string errorLocation = "schemametadata";
      string unsupportedSchemaMessage
        = String.Format("Unsupported schema older than 3.5.444 detected for {0}.", ci);
      try
      {
        SchemaMetadata metadata = GetSchemaMetadata(session);
        if (metadata == null)
        {
          Logging.Logger.Warn(unsupportedSchemaMessage);
          result = Schema.Unsupported;
        }
        else
        {
          schemaVersion = metadata.SchemaVersion;
          if (!schemaVersion.Equals(SchemaVersion, StringComparison.InvariantCultureIgnoreCase))
          {
            Logging.Logger.Warn("Unsupported schema version " + schemaVersion + " detected for connection " +
                                ci + ".");
            result = Schema.Unsupported;
          }
          else
          {
            Logging.Logger.Info("Detected schema version " + schemaVersion + " created by" +
                                " Content Manager Desktop " + metadata.ContentManagerVersion
                                + " for connection " + ci);
          }
        }
      }
      catch (ADOException ex) // wrapper of SqlException
      {
        if (ex.InnerException != null &&
            ex.InnerException.Message.EndsWith("'" + errorLocation + "'."))
        {
          Logging.Logger.Warn(unsupportedSchemaMessage);
          result = Schema.Unsupported;
        }
        else
        {
          throw;
        }
      }
      return result;
    }

    /// <summary>
    /// See whether the exception passed in was thrown as a result of deadlock between two o-r a+s save attempts or a result
    /// of this process loosing a race to save bewteen the time it came up with its changes list and the time it began saving.
    /// </summary>
    private bool ExceptionWasDueToDeadlockOrAnotherSave(Exception ex, StorageVersionInfo dbVersionInfo, ConnectionInfo ci)
    {
      // Returns true only in two cases. One is a SqlException with the deadlock number wrapped as
      // the inner exception. The other is a StaleObjectStateException where a fresh read shows the
      // stored versions have moved past dbVersionInfo. Everything else gives false, and the caller
      // then logs it as a real error.
      var saveCausedException = false;

      // If deadlock occurs, transaction is rolled back by NHibernate/SQL....
      var sqlException = ex.InnerException as SqlException;
      if (sqlException != null && sqlException.Number == 1205)    // 1205 is SQL-Server error for "Deadlock"
      {
        Logging.Logger.WarnFormat("Deadlock occurred when saving.", sqlException);
        saveCausedException = true;
      }

      else if (ex is StaleObjectStateException) // Many of these seem to be caused by another save slipping in front of this one...    
      {
        // Any failure while re-checking the versions is logged, and the method falls back to
        // false.
        try
        {
          using (ISession session = NHibernateSessionManager.NewSession(ci))
          {
            StorageVersionInfo afterSaveVersionInfo;
            // The comparison result is both stored in saveCausedException and tested by this
            // condition.
            if (saveCausedException = CheckLogicalVersions(session, dbVersionInfo, false, out afterSaveVersionInfo))
            {
              Logging.Logger.WarnFormat("Another user saved at the same time - possibly causing StaleObjectStateException.");
              LogVersionInformation("Version after save by another user", string.Empty, ci, afterSaveVersionInfo);
            }
          }
        }
        catch (Exception ex2)
        {
          // Travel on with original exception
          Logging.Logger.Error("Unexpected exception when checking StaleObjectStateException.", ex2);
        }
      }
      return saveCausedException;
    }

    /// <summary>
    /// Always asks for the global row (Guid.Empty) and adds the company row only for a non-empty
    /// companyId. Each row of unique id, version and database id is converted to strings and
    /// parsed. Rows that fail to parse are skipped, so the matching version stays null, and a row
    /// whose id is neither empty nor the company is ignored. When requested, LastAuditEntryId is
    /// set from the latest modification id, or 0 when there are no audit rows.
    /// </summary>
    private StorageVersionInfo FetchLogicalVersions(Guid companyId, ISession session, bool includeLastModificationId)
    {
      var versionInfo = new StorageVersionInfo();
      var uniqueIds = new List<Guid> { Guid.Empty };
      if (companyId != Guid.Empty)
      {
        uniqueIds.Add(companyId);
      }
      foreach (object[] row in session.GetNamedQuery("FindRawLogicalVersionInfoForIds")
                                      .SetParameterList("entityIds", uniqueIds).List())
      {
        var uniqueIdString = row[0].ToString();
        var versionString = row[1].ToString();
        var idString = row[2].ToString();
        Guid dataUniqueId;
        if (Guid.TryParse(uniqueIdString, out dataUniqueId))
        {
          int versionNum, databaseId;
          if (Int32.TryParse(versionString, out versionNum) && Int32.TryParse(idString, out databaseId))
          {
            if (dataUniqueId == Guid.Empty)
            {
              versionInfo.GlobalVersion = new LogicalVersionData(dataUniqueId, LogicalVersionType.Global)
              {
                Version = versionNum,
                DatabaseId = databaseId
              };
            }
            else if (companyId != Guid.Empty && dataUniqueId == companyId)
            {
              versionInfo.CompanyVersion = new LogicalVersionData(dataUniqueId, LogicalVersionType.Company)
              {
                Version = versionNum,
                DatabaseId = databaseId
              };
            }
          }
        }
      }
      if (includeLastModificationId)
      {
        versionInfo.LastAuditEntryId = session.GetNamedQuery("FindLatestModificationId").UniqueResult<long?>() ?? 0;
      }
      return versionInfo;
    }

    /// <summary>
    /// Copies the parent id, operation and item type from the saved change onto a new ChangeItem
    /// that carries the merged database version.
    /// </summary>
    private static ChangeItem InitializeChangeItem(ChangeItem changeSaved, ExternallyReferencedLevel item, ISessionFactory sessionFactory)
    {
      return InitializeChangeItem(changeSaved.ParentId, changeSaved.Operation, changeSaved.ItemType, item, sessionFactory);
    }

    /// <summary>
    /// Prepares a persisted entity for the client. The tree is unproxied only when a proxy is
    /// found, the content's serializable set is forced to load, and the children's parent
    /// references are repaired before the ChangeItem is built.
    /// </summary>
    private static ChangeItem InitializeChangeItem(Guid parentId, ChangeOperation operation, Type itemType, ExternallyReferencedLevel item, ISessionFactory sessionFactory)
    {
      if (ObjectHasNHibernateProxies(item))
      {
        item = NHibernateHelpers.UnproxyObjectTree(item, sessionFactory);
      }

      Content content = item as Content;
      if (content != null)
      {
        // Initialize the DbSerializableContentsSet collection to prevent an exception when serializing changes to client.
        // This was likely initialized by the collection sorting event, but will not happen during refresh.
        var initialized = content.DbSerializableContentsSet.Count;   
      }

      ExternallyReferencedLevel.FixParentRefsOfKids(item);
      return new ChangeItem
      {
        Item = item,
        ParentId = parentId,
        Operation = operation,
        ItemType = itemType
      };
    }

    /// <summary>
    /// Replays every audit entry recorded after the caller's LastAuditEntryId as one ChangeItem
    /// each, so an item edited three times yields three items. An entity that still exists comes
    /// back as an Update carrying its current state. One that is gone becomes a Delete carrying
    /// only id and type. A Content id that is not found as Content is retried as ScheduledContent
    /// and, if found, reported under that type.
    /// </summary>
    private List<ChangeItem> GetChangesSinceLastRefresh(Changes changesToSave, ISession session)
    {
      var changes = new List<ChangeItem>();
      var lastVersion = changesToSave.StorageVersion.LastAuditEntryId;
      IList<AuditEntry> auditEntries = session.GetNamedQuery("FindHistoryAfterId").
                                               SetInt64("auditId", lastVersion).List<AuditEntry>();
      foreach (var auditEntry in auditEntries)
      {
        var changeType = auditEntry.LevelType;
        var item = QueryEntityAndDescendants(changeType, auditEntry.LevelId, session);
        if (item == null && typeof(Content).IsAssignableFrom(auditEntry.LevelType))
        {
          item = session.Get<ScheduledContent>(auditEntry.LevelId);
          if (item != null)
          {
            changeType = typeof(ScheduledContent);
          }
        }
        if (item != null)
        {
          var changeItem = InitializeChangeItem(item.ParentId, ChangeOperation.Update, changeType, item, session.SessionFactory);
          changes.Add(changeItem);
        }
        else if (item == null)
        {
          var deletedItem = new ChangeItem
          {
            ItemId = auditEntry.LevelId,
            Operation = ChangeOperation.Delete,
            ItemType = changeType
          };
          changes.Add(deletedItem);
        }
      }
      return changes;
    }

    /// <summary>
    /// Returns the first SchemaMetadata row, or null when the table is empty. A missing table
    /// surfaces here as the ADOException that DetectDatabaseSchema checks for.
    /// </summary>
    private SchemaMetadata GetSchemaMetadata(ISession session)
    {
      SchemaMetadata result = null;
      IList<SchemaMetadata> metadata = session.CreateQuery("from SchemaMetadata").List<SchemaMetadata>();
      if (metadata != null && metadata.Count > 0)
      {
        result = metadata[0];
      }
      return result;
    }

    /// <summary>
    /// Loads the company and its whole network through a fixed sequence of named queries. Only the
    /// first result, the company, is kept. The later queries' lists are discarded; they run for the
    /// collections they fill on entities already in the session. When no company matches, the
    /// method returns null without running the follow-up queries.
    /// </summary>
    private static Company LoadCompany(Guid companyId, ISession session)
    {
      Company c = null;
      IList<Company> companies
        = NHibernateHelpers.ListFromNamedQueryWithGuidParam<Company>("EagerLoadCompany", "companyId", companyId, session);
      if (companies == null || companies.Count == 0)
      {
        return c;
      }

      c = companies[0];

      // Named queries force the network branch to load before other collections
      // No common elements present in the other result sets.
      NHibernateHelpers.ListFromNamedQuery<ResourceDataSource>("EagerLoadResourceDataSource", session);
      NHibernateHelpers.ListFromNamedQuery<ResourceDataSource>("EagerLoadResourceDataSource-Joins", session);
      NHibernateHelpers.ListFromNamedQueryWithGuidParam<Channel>("EagerLoadChannel", "companyId", companyId, session);
      NHibernateHelpers.ListFromNamedQueryWithGuidParam<Machine>("EagerLoadMachine", "companyId", companyId, session);

      // Content references loaded at different levels (e.g. channel, location/machine, schedule), before
      // ScheduledContent.
      NHibernateHelpers.ListFromNamedQueryWithGuidParam<Channel>("EagerLoadChannel-Resources", "companyId", companyId, session);
      NHibernateHelpers.ListFromNamedQueryWithGuidParam<Channel>("EagerLoadChannel-Fonts", "companyId", companyId, session);
      NHibernateHelpers.ListFromNamedQueryWithGuidParam<Location>("EagerLoadLocation", "companyId", companyId, session);
      NHibernateHelpers.ListFromNamedQueryWithGuidParam<Location>("EagerLoadLocation-Playlists", "companyId", companyId, session);
      NHibernateHelpers.ListFromNamedQueryWithGuidParam<Location>("EagerLoadLocation-Locations", "companyId", companyId, session);
      NHibernateHelpers.ListFromNamedQueryWithGuidParam<Location>("EagerLoadLocation-Machines", "companyId", companyId, session);
      NHibernateHelpers.ListFromNamedQueryWithGuidParam<Location>("EagerLoadLocation-Channels", "companyId", companyId, session);
      NHibernateHelpers.ListFromNamedQueryWithGuidParam<Location>("EagerLoadLocation-Resources", "companyId", companyId, session);
      NHibernateHelpers.ListFromNamedQueryWithGuidParam<Location>("EagerLoadLocation-Fonts", "companyId", companyId, session);
      NHibernateHelpers.ListFromNamedQueryWithGuidParam<Company>("EagerLoadCompany-WebSigns", "companyId", companyId, session);

      // Subscriptions, playlists and scheduled content come last, after the channels and locations
      // that reference them.
      NHibernateHelpers.ListFromNamedQueryWithGuidParam<Subscription>("EagerLoadSubscription", "companyId", companyId, session);
      NHibernateHelpers.ListFromNamedQueryWithGuidParam<Playlist>("EagerLoadPlaylist-ScheduledItems", "companyId", companyId, session);
      NHibernateHelpers.ListFromNamedQueryWithGuidParam<Playlist>("EagerLoadPlaylist-Subscriptions", "companyId", companyId, session);
      NHibernateHelpers.ListFromNamedQueryWithGuidParam<ScheduledContent>("EagerLoadScheduledContent", "companyId", companyId, session);
      NHibernateHelpers.ListFromNamedQueryWithGuidParam<ScheduledContent>("EagerLoadScheduledContent-Recurrences", "companyId", companyId, session);
      NHibernateHelpers.ListFromNamedQueryWithGuidParam<ScheduledContent>("EagerLoadScheduledContent-PlayBehaviors", "companyId", companyId, session);
      NHibernateHelpers.ListFromNamedQueryWithGuidParam<ScheduledContent>("EagerLoadScheduledContent-ClickBehaviors", "companyId", companyId, session);
      NHibernateHelpers.ListFromNamedQueryWithGuidParam<ScheduledContent>("EagerLoadScheduledContent-Interruptions", "companyId", companyId, session);
      NHibernateHelpers.ListFromNamedQueryWithGuidParam<ScheduledContent>("EagerLoadScheduledContent-ScheduledContents", "companyId", companyId, session);
      NHibernateHelpers.ListFromNamedQueryWithGuidParam<ScheduledContent>("EagerLoadScheduledContent-Rules", "companyId", companyId, session);
      return c;
    }

    /// <summary>
    /// Returns only the EagerLoadBasicContentTypes result; every other query here runs for its
    /// loading effect. Formats and event-list layouts load before the content queries, and further
    /// layout, item data, wayfinding and map collections load after them.
    /// </summary>
    private static IList<Content> LoadContents(ISession session)
    {
      // Named queries force these Data Formats and Dynamic Urls to load before the LdiplayItems
      NHibernateHelpers.ListFromNamedQuery<DataFormat>("EagerLoadDataFormat", session);
      NHibernateHelpers.ListFromNamedQuery<XmlDataFormat>("EagerLoadXmlDataFormat", session);
      NHibernateHelpers.ListFromNamedQuery<JoinedDataSet>("EagerLoadJoinedDataSets", session);
      NHibernateHelpers.ListFromNamedQuery<FreeFormEventListLayout>("EagerLoadFreeFormEventListLayout-ClickBehaviors", session);
      NHibernateHelpers.ListFromNamedQuery<FreeFormEventListLayout>("EagerLoadFreeFormEventListLayout-HighlightedItemData", session);
      NHibernateHelpers.ListFromNamedQuery<EventListLayout>("EagerLoadEventListLayout", session);
      NHibernateHelpers.ListFromNamedQuery<EventListLayout>("EagerLoadEventListLayout-FooterData", session);
      NHibernateHelpers.ListFromNamedQuery<EventListLayout>("EagerLoadEventListLayout-GroupByBands", session);
      NHibernateHelpers.ListFromNamedQuery<EventListLayout>("EagerLoadEventListLayout-ItemData", session);
      NHibernateHelpers.ListFromNamedQuery<EventListLayout>("EagerLoadEventListLayout-TitleData", session);
      NHibernateHelpers.ListFromNamedQuery<EventListLayout>("EagerLoadEventListLayout-SortRules", session);
      NHibernateHelpers.ListFromNamedQuery<EventListBand>("EagerLoadEventListBand", session);
      NHibernateHelpers.ListFromNamedQuery<EventListBand>("EagerLoadEventListBand-ItemData", session);
      
      NHibernateHelpers.ListFromNamedQuery<Content>("EagerLoadClockContents", session);
      NHibernateHelpers.ListFromNamedQuery<Content>("EagerLoadDetailEventListContents", session);
      NHibernateHelpers.ListFromNamedQuery<Content>("EagerLoadEventListContent-Joins", session);
      NHibernateHelpers.ListFromNamedQuery<Content>("EagerLoadMapContents", session);
      NHibernateHelpers.ListFromNamedQuery<Content>("EagerLoadTextContents", session);
      NHibernateHelpers.ListFromNamedQuery<Content>("EagerLoadYahooWeatherContents", session);
      NHibernateHelpers.ListFromNamedQuery<Content>("EagerLoadSlotTopperContents", session);
      // This is the only list the method returns. Its position among the other content queries is
      // part of the load order.
      IList<Content> contents = NHibernateHelpers.ListFromNamedQuery<Content>("EagerLoadBasicContentTypes", session);
      NHibernateHelpers.ListFromNamedQuery<Content>("EagerLoadContent-AdditionalResources", session);
      NHibernateHelpers.ListFromNamedQuery<Content>("EagerLoadContent-Contents", session);
      NHibernateHelpers.ListFromNamedQuery<NumericUserInput>("EagerLoadNumericUserInput", session);

      NHibernateHelpers.ListFromNamedQuery<ClockLayout>("EagerLoadClockLayout", session);
      NHibernateHelpers.ListFromNamedQuery<ClockLayout>("EagerLoadClockLayout-ItemData", session);
      
      NHibernateHelpers.ListFromNamedQuery<SlotTopperLayout>("EagerLoadSlotTopperLayout-Progressives", session);
      NHibernateHelpers.ListFromNamedQuery<SlotTopperLayout>("EagerLoadSlotTopperLayout-HeaderItemData", session);

      NHibernateHelpers.ListFromNamedQuery<WeatherConditionsLayout>("EagerLoadWeatherConditionsLayout", session);
      NHibernateHelpers.ListFromNamedQuery<WeatherConditionsLayout>("EagerLoadWeatherConditionsLayout-HeaderItemData", session);

      NHibernateHelpers.ListFromNamedQuery<FreeFormItemData>("EagerLoadFreeFormItemData", session);
      NHibernateHelpers.ListFromNamedQuery<FreeFormItemData>("EagerLoadFreeFormItemData-ClickBehaviors", session);
      NHibernateHelpers.ListFromNamedQuery<FreeFormItemData>("EagerLoadFreeFormItemData-Converters", session);
      NHibernateHelpers.ListFromNamedQuery<FreeFormBuiltinData>("EagerLoadFreeFormBuiltinData", session);
      NHibernateHelpers.ListFromNamedQuery<FreeFormItemPaginationOverflow>("EagerLoadFreeFormItemPaginationOverflow", session);
      NHibernateHelpers.ListFromNamedQuery<FreeFormItemPaginationManual>("EagerLoadFreeFormItemPaginationManual", session);

      NHibernateHelpers.ListFromNamedQuery<FieldMapping>("EagerLoadFieldMapping", session);
      NHibernateHelpers.ListFromNamedQuery<Join>("EagerLoadJoin-FieldMappings", session);
      
      NHibernateHelpers.ListFromNamedQuery<Asset>("EagerLoadAsset", session);
      NHibernateHelpers.ListFromNamedQuery<Asset>("EagerLoadAsset-Attributes", session);
      NHibernateHelpers.ListFromNamedQuery<ContentManager.DataModel.Wayfinding.Path>("EagerLoadPath-Locations", session);
      
      NHibernateHelpers.ListFromNamedQuery<FloorData>("EagerLoadFloorData-Paths", session);
      NHibernateHelpers.ListFromNamedQuery<FloorData>("EagerLoadFloorData-Assets", session);
      NHibernateHelpers.ListFromNamedQuery<FloorData>("EagerLoadFloorData-Intersections", session);

      NHibernateHelpers.ListFromNamedQuery<MapContent>("EagerLoadMapContent-FloorUrls", session);
      NHibernateHelpers.ListFromNamedQuery<MapContent>("EagerLoadMapContent-Converters", session);

      NHibernateHelpers.ListFromNamedQuery<YouAreHereMarkerProperties>("EagerLoadYouAreHereMarkerProperties", session);
   
      return contents;
    }

    /// <summary>
    /// Fetches the single settings row written by CreateRepository. Returns null when the row is
    /// missing; UniqueResult throws if more than one row matches.
    /// </summary>
    private static DatabaseSettings LoadDatabaseSettings(ISession session)
    {
      return session.GetNamedQuery("EagerLoadSettings")
                    .SetGuid("uniqueId", DatabaseSettings.GlobalUniqueId).UniqueResult<DatabaseSettings>();
    }

    /// <summary>
    /// Loads text formats, dynamic urls, rules, operations and click behaviors into the session,
    /// and discards the results. Range patterns and click behaviors are filtered by companyId; the
    /// other queries load all rows.
    /// </summary>
    private static void LoadRecurrencesAndBehaviors(Guid companyId, ISession session)
    {
      NHibernateHelpers.ListFromNamedQuery<TextFormat>("EagerLoadTextFormat", session);
      NHibernateHelpers.ListFromNamedQuery<DynamicUrl>("EagerLoadDynamicUrl", session);
      NHibernateHelpers.ListFromNamedQuery<DynamicUrl>("EagerLoadDynamicUrl-Query", session);
      NHibernateHelpers.ListFromNamedQueryWithGuidParam<RangePattern>("EagerLoadRangePatterns", "companyId", companyId, session);
      NHibernateHelpers.ListFromNamedQuery<FreeFormBuiltinData>("EagerLoadFreeFormBuiltinData", session);
      NHibernateHelpers.ListFromNamedQuery<EventListFilterRule>("EagerLoadEventListFilterRules", session);
      NHibernateHelpers.ListFromNamedQuery<EventListSortRule>("EagerLoadEventListSortRules", session);
      NHibernateHelpers.ListFromNamedQuery<BinaryOperation>("EagerLoadBinaryOperations", session);
      NHibernateHelpers.ListFromNamedQuery<ContentAddress>("EagerLoadContentAddress", session);
      NHibernateHelpers.ListFromNamedQueryWithGuidParam<InteractiveClickBehavior>("EagerLoadInteractiveClickBehavior", "companyId", companyId, session);
      NHibernateHelpers.ListFromNamedQueryWithGuidParam<InteractiveClickBehavior>("EagerLoadListClickBehavior", "companyId", companyId, session);
      NHibernateHelpers.ListFromNamedQueryWithGuidParam<InteractiveClickBehavior>("EagerLoadPopupListClickBehavior", "companyId", companyId, session);
      NHibernateHelpers.ListFromNamedQueryWithGuidParam<InteractiveClickBehavior>("EagerLoadPlayContentClickBehavior", "companyId", companyId, session);
    }

    /// <summary>
    /// Loads users and groups first, then ACLs. The ACL entry query runs after LoadAcls has taken
    /// the ACL list, so the entries are filled into the same session instances.
    /// </summary>
    private void LoadSharedData(ISession session, WorkingDataSet data)
    {
      LoadUsersAndGroups(session, data);

      var acls = NHibernateHelpers.ListFromNamedQuery<AccessControlList>("EagerLoadAcl", session);
      data.LoadAcls(acls);
      NHibernateHelpers.ListFromNamedQuery<AccessControlList>("EagerLoadAcl-Entries", session);
    }

    /// <summary>
    /// Returns only top-level apps, those whose ParentId is Guid.Empty.
    /// </summary>
    private static IList<SignApp> LoadSignApps(ISession session)
    {
      var signApps = NHibernateHelpers.ListFromNamedQuery<SignApp>("EagerLoadSignApps", session);
      return signApps.Where(a => a.ParentId == Guid.Empty).ToList();
    }

    /// <summary>
    /// Loads all categories, then their child-category and app collections, and returns only the
    /// roots. The results of the two collection queries are discarded.
    /// </summary>
    private static IList<SignAppCategory> LoadAppCategories(ISession session)
    {
      var categories = NHibernateHelpers.ListFromNamedQuery<SignAppCategory>("EagerLoadSignAppCategories", session);
      NHibernateHelpers.ListFromNamedQuery<SignAppCategory>("EagerLoadSignAppCategories-Categories", session);
      NHibernateHelpers.ListFromNamedQuery<SignAppCategory>("EagerLoadSignAppCategories-Apps", session);
      return categories.Where(c => c.ParentId == Guid.Empty).ToList();
    }

    /// <summary>
    /// Returns only root templates. The queries after the first fill in regions, additional
    /// resources, contents and allowed content types on the templates already in the session.
    /// </summary>
    private static IList<FormatTemplate> LoadTemplates(ISession session)
    {
      var templates = NHibernateHelpers.ListFromNamedQuery<FormatTemplate>("EagerLoadFormatTemplates", session);

      // Named queries force region elements to load before the others.
      NHibernateHelpers.ListFromNamedQuery<FormatTemplateRegion>("EagerLoadFormatTemplateRegions", session);  // No common elements loaded at region level.
      NHibernateHelpers.ListFromNamedQuery<FormatTemplate>("EagerLoadFormatTemplate-FormatTemplateRegions", session);
      NHibernateHelpers.ListFromNamedQuery<FormatTemplate>("EagerLoadFormatTemplate-AdditionalResources", session);
      NHibernateHelpers.ListFromNamedQuery<FormatTemplate>("EagerLoadFormatTemplate-Contents", session);
      NHibernateHelpers.ListFromNamedQuery<FormatTemplateRegion>("EagerLoadFormatTemplateRegion-AllowedContentTypes", session);

      return templates.Where(t => t.ParentId == Guid.Empty).ToList();
    }

    private static IList<FormatTemplateCategory> LoadTemplateCategories(ISession session)
    {
      var categories = NHibernateHelpers.ListFromNamedQuery<FormatTemplateCategory>("EagerLoadFormatTemplateCategories", session);
      NHibernateHelpers.ListFromNamedQuery<FormatTemplateCategory>("EagerLoadFormatTemplateCategories-Categories", session);
      NHibernateHelpers.ListFromNamedQuery<FormatTemplateCategory>("EagerLoadFormatTemplateCategories-Templates", session);
      return categories.Where(c => c.ParentId == Guid.Empty).ToList();
    }

    /// <summary>
    /// Used by both Open and OpenInfo. The group user-id query runs after LoadGroups has received
    /// the groups, so it fills collections on the instances already handed over.
    /// </summary>
    private static void LoadUsersAndGroups(ISession session, WorkingDataSet data)
    {
      var users = NHibernateHelpers.ListFromNamedQuery<User>("EagerLoadUser", session);
      data.LoadUsers(users);

      var groups = NHibernateHelpers.ListFromNamedQuery<Group>("EagerLoadGroup", session);
      data.LoadGroups(groups);

      NHibernateHelpers.ListFromNamedQuery<Group>("EagerLoadGroup-UserIds", session);
    }

    /// <summary>
    /// userString is either empty or a ready-made suffix naming the user, appended directly after
    /// the database name.
    /// </summary>
    private void LogVersionInformation(string operation, string userString, ConnectionInfo ci, StorageVersionInfo versionInfo)
    {
      Logging.Logger.InfoFormat(
        "{0}:  Database '{1}'{2} at global version {3}, company version {4}, last auditentry id {5}",
        operation, ci, userString, versionInfo.GlobalVersionNumber, versionInfo.CompanyVersionNumber,
        versionInfo.LastAuditEntryId);
    }

    /// <summary>
    /// Logs each pending change from its AuditTableItem, so every change item is expected to carry
    /// one. A null LevelType prints as empty.
    /// </summary>
    private static void LogPendingChanges(SaveChangesRequest changesToSave)
    {
      Logging.Logger.Error("Pending changes follow.");
      foreach (ChangeItem item in changesToSave.ChangeItems)
      {
        AuditEntry entry = item.AuditTableItem;

        Logging.Logger.Error(
          string.Format("name = {0}, id = {1}, type = {2}, change = {3}",
                        entry.LevelName, entry.LevelId, entry.LevelType?.Name, entry.Text));
      }
    }

    /// <summary>
    /// Reports a phase in two places. When OperationStatusId is set, a short separate transaction
    /// reads or creates the status row. An existing row is deleted when phaseNumber equals
    /// totalPhases; otherwise the phase, total and status text are stored on it. A row first
    /// created during a final report is not deleted in the same call, so it keeps the final phase.
    /// ProgressMade is raised afterwards whether or not persistence is on.
    /// </summary>
    private void OnProgressMade(string phaseName, int phaseNumber, int totalPhases, ConnectionInfo ci)
    {
      if (OperationStatusId != default(Guid))
      {
        using (ISession session = NHibernateSessionManager.NewSession(ci))
        {
          using (ITransaction transaction = session.BeginTransaction())
          {
            var statusInfo = session.Get<OperationStatusInfo>(OperationStatusId);
            bool statusInfoExists = statusInfo != null;
            if (statusInfo == null)
            {
              statusInfo = new OperationStatusInfo()
              {
                OperationId = OperationStatusId,
              };
              session.Save(statusInfo);
            }

            // Example: Open with a company reports phases 1 to 5 of 6, updating the row each time,
            // and the final report of 6 of 6 deletes it.
            if (statusInfoExists && phaseNumber == totalPhases)
            {
              session.Delete(statusInfo);
            }
            else
            {
              statusInfo.CurrentPhase = phaseNumber;
              statusInfo.TotalPhases = totalPhases;
              statusInfo.Status = phaseName;
            }
            
            transaction.Commit();
          }
        }
      }
      if (ProgressMade != null)
      {
        ProgressMade(this, new DataProviderProgressEventArgs(phaseName, phaseNumber, totalPhases));  
      }
    }

    /// <summary>
    /// Builds the stored counterparts that conflict detection compares against, keyed by item id.
    /// Adds are skipped. Deletes and updates whose row is gone map to null. Updated items that
    /// still exist are reloaded with their descendants, and content categories also pull in their
    /// child content. Moved items are always reloaded; a moved item that also appears among the
    /// changes overwrites the earlier entry.
    /// </summary>
    private IDictionary<Guid, ExternallyReferencedLevel> LoadDbItemsForChanges(SaveChangesRequest changesToSave, ISession session)
    {
      var results = new Dictionary<Guid, ExternallyReferencedLevel>();
      foreach (var change in changesToSave.ChangeItems)
      {
        if (change.Operation != ChangeOperation.Add)
        {
          // A plain Get comes first, so an item that is gone maps to null without running the
          // heavier descendant query.
          var dbItem = (ExternallyReferencedLevel)session.Get(change.ItemType, change.ItemId);
          if(change.Operation == ChangeOperation.Update && dbItem != null)
          {
            dbItem = QueryEntityAndDescendants(change.ItemType, change.ItemId, session);
            if (dbItem is ContentCategory)
            {
              LoadCategoryDbItemsForChanges(session, results, change.Item, dbItem);
            }
          }
          results[change.ItemId] = dbItem;
        }
      }
      foreach (var change in changesToSave.MovedItems)
      {
        var dbItem = QueryEntityAndDescendants(change.ItemType, change.ItemId, session);
        results[change.ItemId] = dbItem;
      }
      return results;
    }

    /// <summary>
    /// Walks a stored content category. Every stored child is attached to dbCategory through
    /// AddReferencedContent. Child categories are loaded with their descendants and walked again,
    /// paired with the user's matching child found by unique id among userCategory.Nodes. Ids that
    /// are in the user's category but no longer in the stored one are loaded into results.
    /// </summary>
    private static void LoadCategoryDbItemsForChanges(ISession session, Dictionary<Guid, ExternallyReferencedLevel> results, ExternallyReferencedLevel userItem, ExternallyReferencedLevel dbItem)
    {
      var dbCategory = (ContentCategory) dbItem;
      foreach (var childId in dbCategory.ChildContentIds)
      {
        var dbChild = session.Get<Content>(childId);
        if (dbChild is ContentCategory)
        {
          QueryEntityAndDescendants(typeof(ContentCategory), childId, session);
          var userCategory = userItem as ContentCategory;
          if (userCategory != null)
          {
            var userChild = (ExternallyReferencedLevel) userCategory.Nodes.FirstOrDefault(s => s.UniqueId == dbChild.UniqueId);
            if (userChild != null)
            {
              LoadCategoryDbItemsForChanges(session, results, userChild, dbChild);
            }
          }
        }
        dbCategory.AddReferencedContent(dbChild);
      }
      var userCat = userItem as ContentCategory;
      if (userCat != null)
      {
        // Descendant, child content items in db that are no longer in category must be retained for performance reasons.
        var dbChildIds = new HashSet<Guid>(dbCategory.ChildContentIds);
        foreach (var id in userCat.ChildContentIds.Where(s => !dbChildIds.Contains(s)))
        {
          var removedContent = session.Get<Content>(id);
          if (removedContent != null)
          {
            results[id] = removedContent;
          }
        }
      }
    }

    /// <summary>
    /// Default overload: a Company type gets the full company eager load.
    /// </summary>
    private static ExternallyReferencedLevel QueryEntityAndDescendants(Type type, Guid id, ISession session)
    {
      return QueryEntityAndDescendants(type, id, session, true);
    }

    // Note:  If editing, be sure to consider updating both this method and
    // SaveConflictService.QuerySavedItem.  It virtually duplicates this logic...
    private static ExternallyReferencedLevel QueryEntityAndDescendants(Type type, Guid id, ISession session, bool loadCompany)
    {
      // When loadCompany is true, Company ids go through LoadRecurrencesAndBehaviors and
      // LoadCompany. Every other type, and a company with loadCompany false, is a plain Get by
      // type and id.
      ExternallyReferencedLevel item = null;
      if (loadCompany && type == typeof(Company))
      {
        LoadRecurrencesAndBehaviors(id, session); // Must happen because LoadCompany does NOT link scheduled content with IDs grabbed here.
        item = LoadCompany(id, session);
      }
      else
      {
        var obj = session.Get(type, id);
        if (obj != null)
        {
          item = (ExternallyReferencedLevel)obj;
        }
      }

      if (item != null)
      {
        // Any result is unproxied against the session factory, including the eagerly loaded
        // company, so callers receive a plain object graph.
        item = NHibernateHelpers.UnproxyObjectTree(item, session.SessionFactory);
      }
      return item;
    }

    /// <summary>
    /// Maps each template id to the set of scheduled item ids that use it, from rows of scheduled
    /// item id and template id. Rows must arrive grouped by template id: a new set starts whenever
    /// the template id differs from the previous row's, and firstItem forces a set for the first
    /// row even when its template id is Guid.Empty. Example: rows (s1,T1), (s2,T1), (s3,T2) give T1
    /// → {s1,s2} and T2 → {s3}. Duplicate scheduled ids within a template collapse in the HashSet.
    /// </summary>
    private IDictionary<Guid, ISet<Guid>> QueryScheduledContentReferences(ISession session)
    {
      Guid currentTemplateId = Guid.Empty;
      var scheduledContents = session.GetNamedQuery("ScheduledItemIdsForCategoriesAndTemplates").List();
      ISet<Guid> scheduledContentIdsForTemplate = null;
      var scheduledContentReferences = new Dictionary<Guid, ISet<Guid>>();
      bool firstItem = true; // Needed because fillers buffer results
      foreach (object[] scheduledContent in scheduledContents)
      {
        Guid scheduledContentId = (Guid)scheduledContent[0];
        Guid templateId = (Guid)scheduledContent[1];
        if (templateId != currentTemplateId || firstItem)
        {
          scheduledContentIdsForTemplate = new HashSet<Guid>();
          scheduledContentReferences[templateId] = scheduledContentIdsForTemplate;
        }
        scheduledContentIdsForTemplate.Add(scheduledContentId);
        firstItem = false;
        currentTemplateId = templateId;
      }
      return scheduledContentReferences;
    }

    /// <summary>
    /// Checks for the schema with NHibernateSchemaValidator. When no schema is found,
    /// connectionData is marked as an empty repository at the latest schema. When one exists,
    /// connectionData is returned unfilled for the caller to complete. Any exception is logged and
    /// rethrown.
    /// </summary>
    private bool RepositoryExists(ConnectionInfo ci, ISession session, out DatabaseInfo connectionData)
    {
      connectionData = new DatabaseInfo();
      bool result;
      try
      {
        var validator = new NHibernateSchemaValidator();
        result = validator.SchemaExists(ci);
        if (!result)
        {
          connectionData.ConnectionSchema = Schema.Latest;
          connectionData.EmptyRepository = true;
          Logging.Logger.Info(string.Format("Repository missing for connection {0}.", ci));
        }
      }
      catch (Exception ex)
      {
        Logging.Logger.Error("Unexpected exception while attempting to connect to \"" + ci + "\".", ex);
        throw;
      }
      return result;
    }

    /// <summary>
    /// Applies one change according to its operation and reports what it touched. globalsChanged is
    /// true for any item type that is not an ICompanyItem. companyId is the item's CompanyId when
    /// it has one, otherwise Guid.Empty. Returns the saved or merged instance for adds and updates,
    /// and null for deletes. A non-empty ChannelId also raises that channel's logical version in
    /// the session.
    /// </summary>
    private static ExternallyReferencedLevel SaveChange(ChangeItem change, bool needsRefresh, ISession session, out bool globalsChanged, out Guid companyId)
    {
      globalsChanged = !typeof(ICompanyItem).IsAssignableFrom(change.ItemType);
      companyId = Guid.Empty;
      if (change.Item is ICompanyItem)
      {
        var ci = (ICompanyItem) change.Item;
        if (ci.CompanyId != null) // Global stuff doesn't have a companyID...
        {
          companyId = (Guid) ci.CompanyId;
        }
      }

      ExternallyReferencedLevel newUserVersion = null;
      switch (change.Operation)
      {
        case ChangeOperation.Add:
          newUserVersion = SaveAddedItem(change, needsRefresh, session);
          break;
        case ChangeOperation.Delete:
          SaveDeletedItem(change, session);
          break;
        case ChangeOperation.Update:
          newUserVersion = SaveUpdatedItem(change, needsRefresh, session);
          break;
      }

      // If we changed something in a channel, up the version number of the channel.
      if (change.ChannelId != Guid.Empty)
      {
        var channel = session.Get<Channel>(change.ChannelId);
        if (channel != null)
        {
          channel.LogicalVersion.Version++;
        }
      }

      return newUserVersion;
    }

    /// <summary>
    /// Runs one save attempt in a single session and transaction, reporting seven phases. It reads
    /// the current versions and rejects saves into a deleted company, then loads the stored
    /// counterparts of changed items. If the caller's data is stale, it looks for conflicts,
    /// returning them without saving, and collects changes made since the last refresh. It applies
    /// changes in add, update, delete order and writes audit rows. Finally it re-checks the
    /// versions and commits only if nobody else committed meanwhile.
    /// </summary>
    private SaveChangesResponse SaveChangesImpl(ConnectionInfo ci, SaveChangesRequest changesToSave)
    {
      Logging.Logger.Debug("SaveChanges");
      if (ci == null)
      {
        throw new ArgumentException("ci");
      }
      if (changesToSave == null)
      {
        throw new ArgumentException("changesToSave");
      }

      var result = new SaveChangesResponse { SaveResult = Result.Error, DataRefreshed = false };

      var totalPhases = 7;
      var currentPhase = 1;
      var overallTimer = DateTime.Now;
      Guid sessionId = Guid.Empty;

      // The company context comes from the caller's version. When that is empty, it can be filled
      // in later from the first saved item that carries a company id.
      var companyId = changesToSave.StorageVersion.CompanyVersion?.UniqueId ?? Guid.Empty;
      // Kept separate from realDbVersionInfo and created before the try, so the catch block always
      // has version objects to compare against. It is filled with the values read at the start of
      // the transaction.
      var dbVersionInfo = new StorageVersionInfo
      {
        CompanyVersion = new LogicalVersionData(companyId, LogicalVersionType.Company),
        GlobalVersion = new LogicalVersionData(Guid.Empty, LogicalVersionType.Global)
      };

      OnProgressMade("Saving Changes", currentPhase++, totalPhases, ci);
      try
      {
        var savedChanges = new List<Tuple<ExternallyReferencedLevel, ChangeItem>>();
        using (ISession session = NHibernateSessionManager.NewSession(ci))
        {
          using (ITransaction transaction = session.BeginTransaction())
          {
            // If company is deleted, StaleObjectStateException will be thrown, not returned by below statement.
            result.DataRefreshed = CheckLogicalVersions(session, changesToSave.StorageVersion, true, out StorageVersionInfo realDbVersionInfo);
            // A company known to the caller but with no version row now means it was deleted. The
            // exception thrown here is caught below and reported as an error.
            if (realDbVersionInfo.CompanyVersion == null && changesToSave.StorageVersion.CompanyVersion != null)
            {
              throw new InvalidOperationException(
                String.Format("Company {0} was deleted by another user - unable to save.", 
                              changesToSave.StorageVersion.CompanyVersion.UniqueId));
            }
            // The chained assignments copy the version numbers just read into dbVersionInfo and
            // into locals used for logging and audit numbering.
            var dbCompanyCurrentVersionNumber = dbVersionInfo.CompanyVersion.Version
              = realDbVersionInfo.CompanyVersionNumber;
            var dbGlobalCurrentVersionNumber = dbVersionInfo.GlobalVersion.Version
              = realDbVersionInfo.GlobalVersionNumber;
            var dbLastUserActionNumber = dbVersionInfo.LastAuditEntryId = realDbVersionInfo.LastAuditEntryId;

            var userString = (changesToSave.User == null) ? string.Empty : String.Format(" (user = '{0}')", changesToSave.User.Name);
            Logging.Logger.InfoFormat("Database '{0}'{1} at global version {2} and company version {3} before save. In-memory data at global version {4} and company version {5}.",
                                   ci, userString, 
                                   dbGlobalCurrentVersionNumber,
                                   dbCompanyCurrentVersionNumber,
                                   changesToSave.StorageVersion.GlobalVersionNumber, 
                                   changesToSave.StorageVersion.CompanyVersionNumber);
            
            // The session id keys the per-session user and diagnostic flag held by
            // NHibernateSessionManager. The finally block removes that data, and the id stays
            // Guid.Empty if the try fails before this line.
            sessionId = session.GetSessionImplementation().SessionId;
            // Go straight to table, not to linked objects, which may not yet be loaded.
            bool diagnosticLogging = changesToSave.DiagnosticAuditLogging;
            NHibernateSessionManager.SetSessionData(sessionId, changesToSave.User, diagnosticLogging);

            var scheduledContentRefs = changesToSave.ContentReferences;
            OnProgressMade("Loading Changed Items from Database", currentPhase++, totalPhases, ci);
            IDictionary<Guid, ExternallyReferencedLevel> dbItems = LoadDbItemsForChanges(changesToSave, session);

            // Conflict detection and the refresh replay run only when the caller's versions were
            // behind the database. Otherwise both phases are skipped, and the phase counter jumps
            // by two so the total stays seven.
            if (result.DataRefreshed)
            {
              // Note - Must query for scheduled content references BEFORE update logic for save takes effect.
              scheduledContentRefs = new ScheduledContentReferences();
              scheduledContentRefs.LoadScheduledContentReferences(QueryScheduledContentReferences(session));

              OnProgressMade("Detecting Save Conflicts", currentPhase++, totalPhases, ci);
              var saveConflictLocator = new SaveConflictLocator(changesToSave, scheduledContentRefs, 
                                                                dbItems, this, ci);
              var conflicts = saveConflictLocator.LocateConflicts();
              if (conflicts.HasConflicts)
              {
                result.SaveConflicts = conflicts;
                // Returning inside the using blocks disposes the transaction without committing,
                // so nothing is written. SaveResult stays Error, with SaveConflicts set.
                return result;
              }

              OnProgressMade("Loading Changed Items Since Last Refresh", currentPhase++, totalPhases, ci);
              var changes = GetChangesSinceLastRefresh(changesToSave, session);
              result.AddChanges(changes);
            }
            else
            {
              currentPhase += 2;
            }

            bool globalsChanged = false;
            OnProgressMade("Applying Changes to Session", currentPhase++, totalPhases, ci);
            // Each change is applied with needsRefresh equal to DataRefreshed, which makes
            // MergeChanges prepare collections before merging.
            foreach (var change in SortChanges(changesToSave.ChangeItems))
            {
              bool anyGlobalsChanged;
              Guid savedChangeCompanyId;
              var newUserVersion = SaveChange(change, result.DataRefreshed, session, out anyGlobalsChanged, out savedChangeCompanyId);
            
              globalsChanged |= anyGlobalsChanged;

              // When the caller had no company, the first company id seen among the saved changes
              // becomes the company whose version is raised.
              if(savedChangeCompanyId != Guid.Empty && companyId == Guid.Empty)
              {
                companyId = savedChangeCompanyId;
              }
              if (newUserVersion != null)
              {
                savedChanges.Add(new Tuple<ExternallyReferencedLevel, ChangeItem>(
                  newUserVersion, change));
              }
              // Session.Save returns the generated audit id. The last one saved becomes
              // dbLastUserActionNumber and, through UpdateVersionInfo, the new version number.
              // With diagnostic logging on, no audit rows are written here, and the number stays
              // at the value read before the save.
              if (!diagnosticLogging)
              {
                dbLastUserActionNumber = (long)session.Save(change.AuditTableItem);
              }
            }
            if (!diagnosticLogging)
            {
              foreach (var auditOnlyItem in changesToSave.AuditOnlyItems)
              {
                dbLastUserActionNumber = (long)session.Save(auditOnlyItem);
              }
            }
            // Workflow and app-publish audit events are saved whether or not diagnostic logging is
            // on.
            foreach (var workflowAuditEvent in changesToSave.WorkflowAuditEvents)
            {
              session.Save(workflowAuditEvent);
            }
            foreach (var appAuditEvent in changesToSave.AppPublishAuditEvents)
            {
              session.Save(appAuditEvent);
            }

            // A second version read in the same transaction. If another save committed since the
            // first read, realDbVersionInfo is now behind, the commit is skipped and WasBusy is
            // set, which SaveChanges uses to retry.
            result.WasBusy = CheckLogicalVersions(session, realDbVersionInfo, false, out StorageVersionInfo afterSaveVersionInfo);
            if (!result.WasBusy)
            {
              // Example: the versions read are global 90, company 100 and audit id 100. Saving two
              // company changes writes audit ids 101 and 102, so the company version becomes 102
              // and LastAuditEntryId becomes 102, while the global version stays 90.
              StorageVersionInfo newDbVersionInfo = UpdateVersionInfo(session, globalsChanged, companyId, realDbVersionInfo, dbLastUserActionNumber);
              
              OnProgressMade("Committing", currentPhase, totalPhases, ci);
              transaction.Commit();
              result.StorageVersion = newDbVersionInfo;
              result.ContentReferences = scheduledContentRefs;
              LogVersionInformation("After SaveChanges", userString, ci, newDbVersionInfo);
              Logging.Logger.Debug("Time spent saving changes to database \"" + ci + "\": " + (DateTime.Now - overallTimer));
              result.SaveResult = Result.Succeeded;
            }
            else
            {
              Logging.Logger.WarnFormat("Another user saved at the same time - aborting database transaction.");
              LogVersionInformation("Version after save by another user", userString, ci, afterSaveVersionInfo);
            }

            foreach (var tuple in savedChanges)
            {
              var newUserVersion = tuple.Item1;
              var change = tuple.Item2;
              // Each merged instance is unproxied and returned to the client as a change item,
              // keeping the original change's operation and type.
              result.AddChange(InitializeChangeItem(change, newUserVersion, session.SessionFactory));
            }
          }
        }
      }
      catch (Exception e)
      {
        result.SaveResult = Result.Error;
        // Busy errors are returned without error logging so that SaveChanges can retry. All other
        // errors are logged together with the pending changes.
        result.WasBusy = ExceptionWasDueToDeadlockOrAnotherSave(e, dbVersionInfo, ci);
        if (!result.WasBusy)
        {
          Logging.Logger.Error("Unexpected exception while saving to database.", e);
          LogPendingChanges(changesToSave);
        }
      }
      finally
      {
        // Runs on every path, including the conflict return. It releases the session data, and the
        // final progress report clears any existing status row.
        NHibernateSessionManager.RemoveSessionData(sessionId);
        OnProgressMade("", totalPhases, totalPhases, ci);
      }
      return result;
    }

    /// <summary>
    /// An added item is saved directly unless the walk finds a visited level with RowVersion above
    /// zero, meaning part of the tree is already stored. In that case the whole item is merged
    /// instead, and the merged instance is returned. The walk stops at the first such level.
    /// </summary>
    private static ExternallyReferencedLevel SaveAddedItem(ChangeItem change, bool needsRefresh, ISession session)
    {
      var item = change.Item;
      Logging.Logger.DebugFormat("Adding item to database: \"{0}\"(id={1}, type={2})",
                                 item.Name, item.UniqueId, item.GetType().Name);
      var hasExistingDescendantItems = false;
      item.IterateLevels(delegate(ILevel level, out bool keepGoing)
        {
          keepGoing = true;
          if (level is ExternallyReferencedLevel)
          {
            ExternallyReferencedLevel descendantLevel = (( ExternallyReferencedLevel) level);
            if (descendantLevel.RowVersion > 0)
            {
              hasExistingDescendantItems = true;
              keepGoing = false;
            }
          }
        });
      if (hasExistingDescendantItems)
      {
        item = MergeChanges(item, needsRefresh, session);
      }
      else
      {
        session.Save(item);
      }
      return item;
    }

    /// <summary>
    /// Deleting something already gone is logged and ignored. A stored object that is not an
    /// ExternallyReferencedLevel throws, which fails the whole save. After the delete,
    /// published-sign rows are removed for a deleted channel, or for every descendant channel and
    /// machine of a deleted location.
    /// </summary>
    private static void SaveDeletedItem(ChangeItem change, ISession session)
    {
      var itemToDelete = session.Get(change.ItemType, change.ItemId);
      if (itemToDelete == null)
      {
        Logging.Logger.InfoFormat("Attempting to delete item (id={0}, type={1}) not in database.",
                               change.ItemId, change.ItemType);
        return;
      }
      else if(!(itemToDelete is ExternallyReferencedLevel))
      {
        throw new InvalidOperationException(
          string.Format("Item (id={0}, type={1}) to be deleted must be of type ExternallyReferencedLevel.",
                        change.ItemId, change.ItemType.Name));
      }
      Logging.Logger.DebugFormat("Deleting item from database: \"{0}\"(id={1}, type={2})",
                                 ((ExternallyReferencedLevel)itemToDelete).Name,
                                 ((ExternallyReferencedLevel)itemToDelete).UniqueId, itemToDelete.GetType().Name);

      session.Delete(itemToDelete);
      var channel = itemToDelete as Channel;
      if (channel != null)
      {
        DeletePublishedSignForChannel(channel.UniqueId, session);
      }
      else
      {
        var location = itemToDelete as Location;
        if (location != null)
        {
          DeletePublishedSignsForLocation(location, session);
        }
      }
    }

    /// <summary>
    /// Machines go into the same list as channels, so Machine derives from Channel. Each player's
    /// published-sign row is removed by its id.
    /// </summary>
    private static void DeletePublishedSignsForLocation(Location location, ISession session)
    {
      var channels = location.DescendantChannels.ToList();
      channels.AddRange(location.DescendantMachines);
      foreach (var player in channels)
      {
        DeletePublishedSignForChannel(player.UniqueId, session);
      }
    }

    /// <summary>
    /// Players without a published-sign row are skipped.
    /// </summary>
    private static void DeletePublishedSignForChannel(Guid channelId, ISession session)
    {
      var publishedSignInfo = session.Get<PublishedSignInfo>(channelId);
      if (publishedSignInfo != null)
      {
        session.Delete(publishedSignInfo);
      }
    }

    /// <summary>
    /// Looks up the stored item without the company eager load. If another user deleted it, the
    /// user's version is merged back in as a new row; otherwise MergeChanges applies the update.
    /// Returns the persistent instance in both cases.
    /// </summary>
    private static ExternallyReferencedLevel SaveUpdatedItem(ChangeItem change, bool needsRefresh, ISession session)
    {
      ExternallyReferencedLevel item = QueryEntityAndDescendants(change.ItemType, change.ItemId, session, false);
      // Changed items had better exist in the database!
      if (item == null)
      {
        Logging.Logger.Info("Re-adding item to database that was deleted: \"" + change.Item.Name +
                            "\" (" + change.Item.UniqueId + ").");
        item = session.Merge(change.Item);
      }
      else
      {
        Logging.Logger.DebugFormat("Updating item in database: \"{0}\"(id={1}, type={2})",
                                   item.Name, item.UniqueId, item.GetType().Name);
        item = MergeChanges(change.Item, needsRefresh, session);
      }
      return item;
    }

    /// <summary>
    /// Sets the new version numbers to the last audit id rather than incrementing them. When a
    /// company is involved, its row is created if needed and always updated. The global row is
    /// created when missing, keeping its default version, or set to the audit id only when a global
    /// item changed. LastAuditEntryId always takes the audit id.
    /// </summary>
    private StorageVersionInfo UpdateVersionInfo(ISession session, bool globalsChanged, Guid companyId, 
                                                 StorageVersionInfo dbVersionInfo, long dbLastAuditEntryId)
    {
      // Contents are always unique to company, not global.
      if (companyId != Guid.Empty)
      {
        if (dbVersionInfo.CompanyVersion == null)
        {
          dbVersionInfo.CompanyVersion = new LogicalVersionData(companyId, LogicalVersionType.Company);
        }
        dbVersionInfo.CompanyVersion.Version = dbLastAuditEntryId;
        session.SaveOrUpdate(dbVersionInfo.CompanyVersion);
      }
      if (dbVersionInfo.GlobalVersion == null)
      {
        dbVersionInfo.GlobalVersion = new LogicalVersionData(Guid.Empty, LogicalVersionType.Global);
        session.Save(dbVersionInfo.GlobalVersion);
      }
      else if (globalsChanged)
      {
        dbVersionInfo.GlobalVersion.Version = dbLastAuditEntryId;
        session.Update(dbVersionInfo.GlobalVersion);
      }
      dbVersionInfo.LastAuditEntryId = dbLastAuditEntryId;
      return dbVersionInfo;
    }

    /// <summary>
    /// Replaces each proxied top-level item in each collection, plus the company and settings, with
    /// an unproxied copy, so the data set holds no lazy objects once the session is closed.
    /// </summary>
    private static void EnsureNoProxies(WorkingDataSet data, ISessionFactory sessionFactory)
    {
      EnsureNoProxiesInCollection(data.Apps, data, sessionFactory);
      EnsureNoProxiesInCollection(data.AppCategories, data, sessionFactory);
      EnsureNoProxiesInCollection(data.Templates, data, sessionFactory);
      EnsureNoProxiesInCollection(data.TemplateCategories, data, sessionFactory);
      EnsureNoProxiesInCollection(data.Contents, data, sessionFactory);
      EnsureNoProxiesInCollection(data.Users, data, sessionFactory);
      EnsureNoProxiesInCollection(data.Groups, data, sessionFactory);
      EnsureNoProxiesInCollection(data.AccessControlLists, data, sessionFactory);
      if (data.Company != null && ObjectHasNHibernateProxies(data.Company))
      {
        data.Company = NHibernateHelpers.UnproxyObjectTree(data.Company, sessionFactory);
      }
      if (data.Settings != null && ObjectHasNHibernateProxies(data.Settings))
      {
        data.Settings = NHibernateHelpers.UnproxyObjectTree(data.Settings, sessionFactory);
      }
    }

    /// <summary>
    /// Replacements are gathered first and applied after the loop, so the enumeration of items is
    /// finished before ReplaceItem changes the data set. Each copy has IsDirty cleared before it
    /// replaces the original.
    /// </summary>
    private static void EnsureNoProxiesInCollection<T>(IEnumerable<T> items, WorkingDataSet data, ISessionFactory sessionFactory) where T : ExternallyReferencedLevel
    {
      var pairs = new List<Tuple<T,T>>();
      foreach (var item in items)
      {
        if (ObjectHasNHibernateProxies(item))
        {
          pairs.Add(new Tuple<T, T>(item, NHibernateHelpers.UnproxyObjectTree(item, sessionFactory)));
        }
      }
      foreach (var pair in pairs)
      {
        Logging.Logger.Debug(String.Format("Removing NHibernate proxy for {0}", pair.Item2));
        pair.Item2.IsDirty = false;
        data.ReplaceItem(pair.Item2);
      }
    }

    /// <summary>
    /// Copies the detached user item's state onto the session's persistent instance and returns
    /// that instance; userItem itself stays detached. When the caller's data was stale, collections
    /// are prepared first. After the merge, the collection dirty state is cleared across the merged
    /// and user copies. A merged Channel also gets its logical version raised.
    /// </summary>
    private static ExternallyReferencedLevel MergeChanges(ExternallyReferencedLevel userItem, bool needsRefresh, ISession session)
    {
      Logging.Logger.Debug(String.Format("Before NHibernate Merge of item: \"{0}\"(id={1}, type={2})",
                                         userItem.Name, userItem.UniqueId, userItem.GetType().Name));

      if (needsRefresh)
      {
        NHibernateHelpers.PrepareCollectionsForMerge(userItem, session.SessionFactory);
      }

      // Note, merge will cause userItem to end up with same collection that's in the DB, if any collections are present ....
      var mergedItem = session.Merge(userItem); // Merge processes all "kids", so we don't have to, right?

      NHibernateHelpers.ClearCollectionDirtyStateAfterMerge(mergedItem, userItem, session.SessionFactory);

      var channel = mergedItem as Channel;
      if (channel != null)
      {
        channel.LogicalVersion.Version++;
      }
      return mergedItem;
    }

    /// <summary>
    /// Returns true if the object itself is a proxy, or if the walk over its dependent persistent
    /// items meets one. The walk stops at the first proxy it finds and logs it.
    /// </summary>
    private static bool ObjectHasNHibernateProxies(BaseLevel t)
    {
      bool hasProxies = false;

      if (!NHibernateHelpers.IsNHibernateProxy(t))
      {
        t.IterateDependentPersistentItems(delegate(ILevel level, out bool keepGoing)
        {
          bool isProxy = false;
          if (level is BaseLevel)
          {
            var bl = (BaseLevel) level;
            isProxy = NHibernateHelpers.IsNHibernateProxy(bl);
            if (isProxy)
            {
              hasProxies = true;
              Logging.Logger.Debug(String.Format("Found proxy for {0}, DatabaseId={1}, UniqueId={2}, Type={3}", bl, bl.DatabaseId, bl.UniqueId, bl.GetType().Name));
            }
          }
          keepGoing = !isProxy;
        });
      }
      else
      {
        hasProxies = true;
      }
      return hasProxies;
    }

    /// <summary>
    /// Returns adds, then updates, then deletes. Within each group the original order is kept,
    /// because Where preserves sequence order. Changes with any other operation value are left out.
    /// </summary>
    private static IEnumerable<ChangeItem> SortChanges(IEnumerable<ChangeItem> changes)
    {
      // Done this way to avoid JIT bug on ARM (Windows on Arm)
      var adds = changes.Where(x => x.Operation == ChangeOperation.Add);
      var updates = changes.Where(x => x.Operation == ChangeOperation.Update);
      var deletes = changes.Where(x => x.Operation == ChangeOperation.Delete);
      var sorted = new List<ChangeItem>(adds);
      sorted.AddRange(updates);
      sorted.AddRange(deletes);
      return sorted;
    }

    /// <summary>
    /// Marks the location for deletion, then its machines, playlists and channels together with
    /// their scheduled items, then recurses into child locations. All deletes stay pending in the
    /// session until the caller commits.
    /// </summary>
    private static void DeleteLocationRecursive(ISession session, Location location)
    {
      session.Delete(location);
      foreach (var machine in location.Machines)
      {
        session.Delete(machine);
        DeleteScheduledItems(session, machine.Playlist);
      }
      foreach (var playlist in location.Playlists)
      {
        session.Delete(playlist);
        DeleteScheduledItems(session, playlist);
      }
      foreach (var channel in location.Channels)
      {
        session.Delete(channel);
        DeleteScheduledItems(session, channel.Playlist);
      }
      foreach (var innerLocation in location.Locations)
      {
        DeleteLocationRecursive(session, innerLocation);
      }
    }

    /// <summary>
    /// A null playlist, such as a machine or channel that has none, is skipped.
    /// </summary>
    private static void DeleteScheduledItems(ISession session, Playlist p)
    {
      if (p != null)
      {
        foreach (var scheduledContent in p.ScheduledItems)
        {
          DeleteScheduledContentRecursive(session, scheduledContent);
        }
      }
    }

    /// <summary>
    /// Deletes a scheduled item and then its nested scheduled items, depth first.
    /// </summary>
    private static void DeleteScheduledContentRecursive(ISession session, ScheduledContent sc)
    {
      session.Delete(sc);
      foreach (var inner in sc.ScheduledContents)
      {
        DeleteScheduledContentRecursive(session, inner);
      }
    }

    #endregion Methods - Private

    #region Fields - Public Static

    /// <summary>
    /// The only stored schema version this code accepts. DetectDatabaseSchema compares it with
    /// SchemaMetadata.SchemaVersion, ignoring case, and marks any other value as Unsupported.
    /// </summary>
    public static readonly string SchemaVersion = "6.5.0.15235";

    #endregion Fields - Public Static
  }
}
