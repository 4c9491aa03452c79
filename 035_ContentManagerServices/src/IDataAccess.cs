/*
 * Declares the storage operations a content manager backend offers: schema checks, company listing
 * and deletion, locking, opening working data sets, audit and workflow history queries, saving
 * changes and published sign data. Every method receives the ConnectionInfo it acts on, so the
 * connection is chosen per call. Only the settable OperationStatusId property and the ProgressMade
 * event sit outside that per-call pattern.
 */
using System;
using System.Collections.Generic;

using ContentManager.DataModel;

using ZALVATRO.CmCpWebShared;
using ZALVATRO.UtilWebApiClient;

namespace ContentManager.Services
{
    public interface IDataAccess
    {
        DatabaseInfo CheckDatabaseSchema(ConnectionInfo ci);

        bool CreateRepository(ConnectionInfo ci);

        IList<CompanyInfo> ConnectionCompanies(ConnectionInfo ci);

        bool DeleteCompany(ConnectionInfo ci, Guid companyId);

        /// <summary>
        /// GetLockInfo, Lock and Unlock all name the lock holder by the same three values: user id,
        /// system user name and machine name.
        /// </summary>
        LockInfo GetLockInfo(ConnectionInfo ci, Guid userId, string systemUserName, string machineName);

        OperationStatusInfo GetOperationStatus(ConnectionInfo ci, Guid operationId);

        string GetSchema(ConnectionInfo ci);

        void Lock(ConnectionInfo ci, Guid userId, string systemUserName, string machineName);

        /// <summary>
        /// OpenInfo and Open share one signature, and both return a WorkingDataSet for a single
        /// company.
        /// </summary>
        WorkingDataSet OpenInfo(ConnectionInfo ci, Guid companyId);

        WorkingDataSet Open(ConnectionInfo ci, Guid companyId);

        Guid OperationStatusId { get; set; }

        ExternallyReferencedLevel Query(ConnectionInfo ci, Type type, Guid id);

        IList<CloudAppPublishAuditEvent> QueryAllAppHistoryForItem(ConnectionInfo ci, Guid id);

        IList<AuditEntry> QueryAllHistory(ConnectionInfo ci);

        IList<AuditEntry> QueryAllUserHistory(ConnectionInfo ci, Guid userId);

        IList<AuditEntry> QueryAllHistoryForItem(ConnectionInfo ci, Guid id);

        IList<WorkflowAuditEvent> QueryAllWorkflowHistoryForItem(ConnectionInfo ci, Guid id);

        /// <summary>
        /// Each paged query takes a startIndex and a pageSize, and each has an All counterpart
        /// above that takes no paging arguments.
        /// </summary>
        IList<AuditEntry> QueryHistory(ConnectionInfo ci, int startIndex, int pageSize);

        IList<AuditEntry> QueryHistoryForItem(ConnectionInfo ci, Guid id, int startIndex,int pageSize);

        IList<WorkflowAuditEvent> QueryWorkflowHistoryForItem(ConnectionInfo ci, Guid id, int startIndex, int pageSize);

        DateTime? QueryLastModification(ConnectionInfo ci);

        IList<AuditEntry> QueryUserHistory(ConnectionInfo ci, Guid userId,int startIndex,int pageSize);

        IList<CompanyInfo> QueryCompanyReferencesForContent(ConnectionInfo ci, Guid contentId);

        /// <summary>
        /// Batch form of QueryCompanyReferencesForContent, returning one CompanyInfo list per Guid
        /// key.
        /// </summary>
        IDictionary<Guid, IList<CompanyInfo>> QueryCompanyReferencesForMultipleContents(ConnectionInfo ci, 
            IList<Guid> contentIds);

        IList<WebSign> QueryAllWebSigns(ConnectionInfo ci);

        SaveChangesResponse SaveChanges(ConnectionInfo ci, SaveChangesRequest changesToSave);

        bool StorageHasUpdates(ConnectionInfo ci, StorageVersionInfo storageVersion);

        /// <summary>
        /// Unlike StorageHasUpdates, this also receives a version number for each entity id, passed
        /// as a map from Guid to long.
        /// </summary>
        bool StorageHasUpdatesForEntities(ConnectionInfo ci, StorageVersionInfo storageVersion,
            IDictionary<Guid, long> entityVersions);

        void Unlock(ConnectionInfo ci, Guid userId, string systemUserName, string machineName);

        event EventHandler<DataProviderProgressEventArgs> ProgressMade;

        /// <summary>
        /// The two published sign members take the ConnectionInfo as their last parameter rather
        /// than their first.
        /// </summary>
        void SetPublishedSign(Channel player, string deploymentDataXml, StorageVersionInfo version,
            ConnectionInfo connectionInfo);

        string GetPublishedSignData(Guid playerId, ConnectionInfo connectionInfo);
    }
}
