/*
 * Stores a data set as a folder of XML files, one per entity list plus Company.xml and
 * Settings.xml, and implements the data access interface on top of them. Opening reads each file
 * into a WorkingDataSet and stamps it with the last write time of Company.xml. Saving first
 * compares that stamp with the current write time and reports a conflict if the file changed
 * since; otherwise it rewrites every file and restamps the set. A _lock file in the same folder
 * records which user and machine holds the edit lock, and per-player _deployment.xml and
 * _version.xml files hold published sign data. History queries are reduced to that single
 * Company.xml timestamp, and several queries throw NotSupportedException.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using ContentManager.Services.SaveConflicts;
using ContentManager.Util;
using ZalvaTro.Base;
using ZALVATRO.CmCpWebShared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace ContentManager.Services.DataAccess {
	/// <summary>
	/// Every public method that takes a ConnectionInfo and touches files first checks it for null
	/// and checks that its Path folder exists. The folder is then the whole database.
	/// </summary>
	public class XmlDataAccess : IDataAccess {
		/// <summary>
		/// Only checks that the folder exists; the returned info is fixed and reads no file. It
		/// reports the latest schema, a non-empty repository, no conflict resolution and a single
		/// company.
		/// </summary>
		public DatabaseInfo CheckDatabaseSchema(ConnectionInfo ci) {
			if (ci == null) {
				throw new ArgumentNullException("ci");
			}
			if (!Directory.Exists(ci.Path)) {
				throw new DirectoryNotFoundException(string.Format("Directory {0} for XML database does not exist.", ci.Path));
			}
			return new DatabaseInfo() { 
				ConnectionSchema = ZALVATRO.CmCpWebShared.Schema.Latest,
				EmptyRepository = false,
				ConflictResolutionsSupported = false,
				MultipleCompaniesStored = false
			};
		}

		public bool CreateRepository(ConnectionInfo ci) {
			if (ci == null) {
				throw new ArgumentNullException("ci");
			}
			if (!Directory.Exists(ci.Path)) {
				throw new DirectoryNotFoundException(string.Format("Directory {0} for XML database does not exist.", ci.Path));
			}
			// Every data file is deleted before the new Company.xml is written, so a partly
			// written older database cannot mix with the new one. The lock file and the published
			// sign files are left in place.
			bool ret = false;
			string path = ci.Path;
			DeleteFile(Path.Combine(path, XmlDataAccess.UsersFileName));
			DeleteFile(Path.Combine(path, XmlDataAccess.GroupsFileName));
			DeleteFile(Path.Combine(path, XmlDataAccess.AclsFileName));
			DeleteFile(Path.Combine(path, XmlDataAccess.AppsFileName));
			DeleteFile(Path.Combine(path, XmlDataAccess.AppCategoriesFileName));
			DeleteFile(Path.Combine(path, XmlDataAccess.CompanyFileName));
			DeleteFile(Path.Combine(path, XmlDataAccess.ContentFileName));
			DeleteFile(Path.Combine(path, XmlDataAccess.TemplateFileName));
			DeleteFile(Path.Combine(path, XmlDataAccess.TemplateCategoriesFileName));
			DeleteFile(Path.Combine(path, XmlDataAccess.SettingsFileName));
			// Only an access error while writing the company is caught and turned into a false
			// result; any other exception reaches the caller.
			try {
				SaveCompanyTo(new Company { ContentManagerVersion = ApplicationInfo.ContentManagerVersion }, path, XmlDataAccess.CompanyFileName);
				ret = true;
			} catch (UnauthorizedAccessException e) {
				Logging.Logger.Error("Unauthorized access.", e);
			}
			return ret;
		}

		/// <summary>
		/// Returns at most one company, read from the Name and UniqueId elements of Company.xml. A
		/// missing file, a missing element or malformed XML gives an empty list, and malformed XML
		/// is also logged.
		/// </summary>
		public IList<CompanyInfo> ConnectionCompanies(ConnectionInfo ci) {
			if (ci == null) {
				throw new ArgumentNullException("ci");
			}
			if (!Directory.Exists(ci.Path)) {
				throw new DirectoryNotFoundException(string.Format("Directory {0} for XML database does not exist.", ci.Path));
			}
			IList<CompanyInfo> ret = new List<CompanyInfo>();
			string path = GetCompanyFilePath(ci);
			if(File.Exists(path)){
				XmlDocument doc = new XmlDocument();
				try {
					doc.Load(path);
					XmlNode name = doc.SelectSingleNode("/Company/Name");
					XmlNode uniqueId = doc.SelectSingleNode("/Company/UniqueId");
					if (name != null && uniqueId != null) {
						Guid id;
						// If UniqueId does not parse, TryParse leaves id as Guid.Empty, and the
						// company is still added with that id.
						Guid.TryParse(uniqueId.InnerText, out id);
						ret.Add(new CompanyInfo(id, name.InnerText));
					}
				} catch (XmlException e) {
					Logging.Logger.Error("XML exception.", e);
				}
			}
			return ret;
		}

		/// <summary>
		/// companyId is not used. The only company file in the folder is deleted, and the result is
		/// true even when the file did not exist.
		/// </summary>
		public bool DeleteCompany(ConnectionInfo ci, System.Guid companyId) {
			if (ci == null) {
				throw new ArgumentNullException("ci");
			}
			if (!Directory.Exists(ci.Path)) {
				throw new DirectoryNotFoundException(string.Format("Directory {0} for XML database does not exist.", ci.Path));
			}
			DeleteFile(GetCompanyFilePath(ci));
			return true;
		}

		/// <summary>
		/// Returns null when there is no lock file or when the lock belongs to the caller.
		/// Otherwise it returns the lock held by someone else, so a null result means the caller
		/// may edit.
		/// </summary>
		public LockInfo GetLockInfo(ConnectionInfo ci, Guid userId, string systemUserName, string machineName) {
			if (ci == null) {
				throw new ArgumentNullException("ci");
			}
			if (!Directory.Exists(ci.Path)) {
				throw new DirectoryNotFoundException(string.Format("Directory {0} for XML database does not exist.", ci.Path));
			}
			
			LockInfo info = null;
			string lockFile = Path.Combine(ci.Path, XmlDataAccess.LockFileName);
			// _lock keeps this read from overlapping the read-and-delete in Unlock on the same
			// instance.
			lock (_lock) {
				if (File.Exists(lockFile)) {
					LockInfo currentLock = LockInfo.FromFile(lockFile);
					info = CurrentUserHasLock(userId, systemUserName, machineName, currentLock) ? null : currentLock;
				}
			}
			return info;
		}

		public string GetSchema(ConnectionInfo ci) {
			return string.Empty;
		}

		public OperationStatusInfo GetOperationStatus(ConnectionInfo ci, Guid operationId) {
			return null;
		}

		/// <summary>
		/// Writes a lock file for the caller, overwriting any existing one without checking its
		/// owner. Failures are logged, not thrown, so the caller gets no sign that the lock was not
		/// taken.
		/// </summary>
		public void Lock(ConnectionInfo ci, Guid userId, string systemUserName, string machineName) {
			if (ci == null) {
				throw new ArgumentNullException("ci");
			}
			if (!Directory.Exists(ci.Path)) {
				throw new DirectoryNotFoundException(string.Format("Directory {0} for XML database does not exist.", ci.Path));
			}

			string lockFile = Path.Combine(ci.Path, XmlDataAccess.LockFileName);
			try {
				// DateTime.Now stores local time in the lock record.
				LockInfo info = new LockInfo(ci, userId, systemUserName, machineName, DateTime.Now);
				info.ToFile(lockFile);
			} catch (Exception e) {
				Logging.Logger.Error("Error while creating lock file \"" + lockFile + "\".", e);
			}
		}

		/// <summary>
		/// Loads only settings, users and groups, reporting five progress phases; companyId is not
		/// used. The write time is read before any file is loaded, as in OpenImpl.
		/// </summary>
		public WorkingDataSet OpenInfo(ConnectionInfo ci, Guid companyId) {
			if (ci == null) {
				throw new ArgumentNullException("ci");
			}
			if (!Directory.Exists(ci.Path)) {
				throw new DirectoryNotFoundException(string.Format("Directory {0} for XML database does not exist.", ci.Path));
			}
			
			var dataSet = new WorkingDataSet();
			int phase = 1;
			OnProgressMade("Connecting", phase++, 5);
			string path = ci.Path;
			DateTime whenOpened = GetLastWriteTime(ci);
			OnProgressMade("Loading", phase++, 5);
			var settings = OpenEntityFrom<DatabaseSettings>(path, SettingsFileName);
			
			// From the settings file, only the cloud company id is copied, and only when the file
			// marks the database as a cloud database. The set otherwise keeps its default
			// settings.
			if (settings != null && settings.IsZalvatroCloudDatabase) {
				dataSet.Settings.ZalvatroCloudCompanyId = settings.ZalvatroCloudCompanyId;
			}

			OnProgressMade("Loading", phase++, 5);
			dataSet.LoadUsers(OpenFrom<User>(path, UsersFileName));
			OnProgressMade("Loading", phase++, 5);
			dataSet.LoadGroups(OpenFrom<Group>(path, GroupsFileName));
			OnProgressMade("", phase, 5);

			// Stamps the set with the write time and clears its dirty flags, so it looks freshly
			// loaded.
			Clear(whenOpened, dataSet);
			Logging.Logger.DebugFormat("Opened information for XML Database {0}.", ci);
			return dataSet;
		}

		/// <summary>
		/// companyId is not used; the whole folder is loaded by OpenImpl.
		/// </summary>
		public WorkingDataSet Open(ConnectionInfo ci, Guid companyId) {
			DateTime whenOpened;
			WorkingDataSet ret = OpenImpl(ci, out whenOpened);
			Logging.Logger.InfoFormat("Opened XML Database for {0}, whenOpened={1}",
				ci, whenOpened);
			return ret;
		}

		/// <summary>
		/// XML data access doesn't support this, but since we have a generic
		/// DataAccess interface class this is implemented so that we don't
		/// have an empty method that returns null.
		/// </summary>
		public Guid OperationStatusId { get; set; }

		/// <summary>
		/// Per instance, so it orders lock-file access only among calls made through this object.
		/// </summary>
		private readonly object _lock = new object();

		public ExternallyReferencedLevel Query(ConnectionInfo ci, Type type, Guid id) {
			throw new NotSupportedException("Query not supported for XmlDataAccess.");
		}

		/// <summary>
		/// Produces at most one entry, dated at the UTC last write time of Company.xml. An IO error
		/// while reading that time is logged and gives an empty list. The other history queries
		/// below return this same list and ignore their ids and paging.
		/// </summary>
		public IList<AuditEntry> QueryAllHistory(ConnectionInfo ci) {
			if (ci == null) {
				throw new ArgumentNullException("ci");
			}
			if (!Directory.Exists(ci.Path)) {
				throw new DirectoryNotFoundException(string.Format("Directory {0} for XML database does not exist.", ci.Path));
			}
			IList<AuditEntry> auditEntries = new List<AuditEntry>();
			try {
				if (File.Exists(GetCompanyFilePath(ci))) {
					auditEntries.Add(new AuditEntry(GetLastWriteTime(ci)));
				}
			} catch (IOException e) {
				Logging.Logger.Error("Unexpected exception.", e);
			}
			return auditEntries;
		}

		public IList<AuditEntry> QueryAllUserHistory(ConnectionInfo ci, Guid userId) {
			return QueryAllHistory(ci);
		}

		public IList<AuditEntry> QueryAllHistoryForItem(ConnectionInfo ci, Guid id) {
			return QueryAllHistory(ci);
		}

		public IList<AuditEntry> QueryHistory(ConnectionInfo ci, int startPage, int pageSize) {
			return QueryAllHistory(ci);
		}

		public IList<AuditEntry> QueryHistoryForItem(ConnectionInfo ci, Guid id, int startPage, int pageSize) {
			return QueryAllHistory(ci);
		}

		/// <summary>
		/// The single history entry's date serves as the database's last modification. It is null
		/// when Company.xml does not exist.
		/// </summary>
		public DateTime? QueryLastModification(ConnectionInfo ci) {
			IList<AuditEntry> auditEntries = QueryAllHistory(ci);
			if (auditEntries == null || auditEntries.Count < 1) {
				return null;
			}
			return auditEntries[0].Date;
		}

		public IList<AuditEntry> QueryUserHistory(ConnectionInfo ci, Guid userId, int startPage, int pageSize) {
			return QueryAllHistory(ci);
		}

		public IList<WebSign> QueryAllWebSigns(ConnectionInfo ci) {
			throw new NotSupportedException("QueryAllWebSigns not supported for XmlDataAccess.");
		}

		public IList<CompanyInfo> QueryCompanyReferencesForContent(ConnectionInfo ci, Guid contentId) {
			throw new NotSupportedException("QueryCompanyReferencesForContent not supported for XmlDataAccess.");
		}

		public IDictionary<Guid, IList<CompanyInfo>> QueryCompanyReferencesForMultipleContents(
			ConnectionInfo ci, IList<Guid> contentIds) {

			throw new NotSupportedException("QueryCompanyReferencesForContents not supported for XmlDataAccess.");
		}

		/// <summary>
		/// Rebuilds the full data set, applies the requested changes to it and rewrites every file.
		/// A detected conflict is returned in the response instead of thrown.
		/// </summary>
		public SaveChangesResponse SaveChanges(ConnectionInfo ci, SaveChangesRequest changesToSave) {
			if (ci == null){
				throw new ArgumentNullException("ci");
			}
			if (!Directory.Exists(ci.Path)){
				throw new DirectoryNotFoundException(string.Format("Directory {0} for XML database does not exist.", ci.Path));
			}
			if (changesToSave == null){
				throw new ArgumentNullException("changesToSave");
			}
			// The response starts as an error and stays one unless Save returns; on a conflict
			// only SaveConflicts is filled in.
			var response = new SaveChangesResponse() { SaveResult = Result.Error, DataRefreshed = false };

			var data = new WorkingDataSet();
			// A change that creates a new Company means a fresh repository. The save then starts
			// from an empty set and existing files are not read.
			ChangeItem newCompanyChange = changesToSave.ChangeItems.FirstOrDefault(s => s.Item is Company && s.Item.IsNew);
			bool isEmptyCompanyNew = newCompanyChange != null;
			// For an existing repository the current files are loaded, and dirty flags are cleared
			// before tracking starts, so only the requested changes count as changes.
			if (!isEmptyCompanyNew) {
				DateTime whenOpened;
				data = OpenImpl(ci, out whenOpened);
				data.UpdateReferencesAndClearDirty();
				data.EnableChangeTracking();
				// Settings are serialized with the company once there are apps, either already
				// stored or arriving in a change that is not a delete.
				bool isSignAppAdded = changesToSave.ChangeItems.Where(change => change.Operation != ChangeOperation.Delete && change.ItemType == typeof(SignApp)).Any();
				if(data.Company != null && (data.Apps.Any() || isSignAppAdded)){
					data.Company.SerializationFlags = SerializationFlags.SerializeSettings;
				}
			}else {
				((Company)newCompanyChange.Item).SerializationFlags = SerializationFlags.SerializeSettings;
			}
			// This replaces the stamp OpenImpl just set with the version the client opened.
			// FindSaveConflicts then compares the file's write time against what the client saw,
			// not against this load.
			data.StorageVersion = changesToSave.StorageVersion;
			// Moved items that sit at the root are removed before the changes are applied, so
			// applying the move can place them under their new parent.
			RemoveMovedRootItems(changesToSave.MovedItems, data);
			changesToSave.ApplyChangesToWorkingData(data, new IdentityMap());

			bool dataRefreshed = false;
			WorkingDataSet dataAfterSave = null;
			try {
				response.SaveResult = Save(ci, data, out dataRefreshed, out dataAfterSave);
			} catch (SaveConflictException saveConflictException) {
				response.SaveConflicts = saveConflictException.Conflicts;
			}
			response.DataRefreshed = dataRefreshed;
			if(dataAfterSave != null) {
				response.StorageVersion = dataAfterSave.StorageVersion;
			}
			return response;
		}

		/// <summary>
		/// True when Company.xml was written more than 100 ms after the time encoded in
		/// storageVersion; see CheckLogicalVersions.
		/// </summary>
		public bool StorageHasUpdates(ConnectionInfo ci, StorageVersionInfo storageVersion) {
			if (ci == null) {
				throw new ArgumentNullException("ci");
			}
			if (!Directory.Exists(ci.Path)) {
				throw new DirectoryNotFoundException(string.Format("Directory {0} for XML database does not exist.", ci.Path));
			}
			return CheckLogicalVersions(this, ci, storageVersion).Item1;
		}

		public bool StorageHasUpdatesForEntities(ConnectionInfo ci, StorageVersionInfo storageVersion, IDictionary<Guid, Int64> entityVersions) {
			return StorageHasUpdates(ci, storageVersion);
		}

		/// <summary>
		/// Deletes the lock file only when CurrentUserHasLock matches the caller to the stored
		/// lock. Another user's lock is left alone without any error, and a failed delete is only
		/// logged.
		/// </summary>
		public void Unlock(ConnectionInfo ci, Guid userId, string systemUserName, string machineName) {
			if (ci == null){
				throw new ArgumentNullException("ci");
			}
			if (!Directory.Exists(ci.Path)){
				throw new DirectoryNotFoundException(string.Format("Directory {0} for XML database does not exist.", ci.Path));
			}

			string lockFile = Path.Combine(ci.Path, XmlDataAccess.LockFileName);
			lock (_lock) {
				if (File.Exists(lockFile)){
					LockInfo currentLock = LockInfo.FromFile(lockFile);
					if (CurrentUserHasLock(userId, systemUserName, machineName, currentLock)){
						try{
							File.Delete(lockFile);
						}
						catch (Exception e){
							Logging.Logger.Error("Error while deleting lock file \"" + lockFile + "\".", e);
						}
					}
				}
			}
		}

		public event EventHandler<DataProviderProgressEventArgs> ProgressMade;

		/// <summary>
		/// A null deploymentDataXml removes the player's published files. Otherwise the XML is
		/// written as UTF-16 and the version is stamped with the current UTC time before being
		/// written beside it.
		/// </summary>
		public void SetPublishedSign(Channel player, string deploymentDataXml, StorageVersionInfo version, ConnectionInfo connectionInfo) {
			string signPath = GetPublishedSignPath(player.UniqueId, connectionInfo);
			string versionPath = GetPublishedSignVersionPath(player.UniqueId, connectionInfo);
			if (deploymentDataXml == null) {
				File.Delete(signPath);
				File.Delete(versionPath);
				return;
			}
			File.WriteAllText(signPath, deploymentDataXml, Encoding.Unicode);
			version.LastModified = DateTime.UtcNow;
			new XmlSerializer<StorageVersionInfo>().ToFile(version, versionPath, null);
		}

		/// <summary>
		/// Returns null when nothing is published for the player. StreamReader detects the UTF-16
		/// byte order mark that SetPublishedSign writes, so the text is read back in the same
		/// encoding.
		/// </summary>
		public string GetPublishedSignData(Guid playerId, ConnectionInfo connectionInfo) {
			string signFile = GetPublishedSignPath(playerId, connectionInfo);
			if (!File.Exists(signFile)) {
				return null;
			}
			string ret;
			using (TextReader reader = new StreamReader(signFile)) {
				ret = reader.ReadToEnd();
			}
			return ret;
		}

		public IList<CloudAppPublishAuditEvent> QueryAllAppHistoryForItem(ConnectionInfo ci, Guid id) {
			return new List<CloudAppPublishAuditEvent>();
		}

		public IList<WorkflowAuditEvent> QueryAllWorkflowHistoryForItem(ConnectionInfo ci, Guid id) {
			return new List<WorkflowAuditEvent>();
		}

		public IList<WorkflowAuditEvent> QueryWorkflowHistoryForItem(ConnectionInfo ci, Guid id, int startIndex, int pageSize) {
			return new List<WorkflowAuditEvent>();
		}

		/// <summary>
		/// Published files sit in the database folder, named by the player GUID in its default
		/// string form plus a suffix.
		/// </summary>
		private static string GetPublishedSignPath(Guid playerId, ConnectionInfo connectionInfo) {
			return Path.Combine(connectionInfo.Path, playerId.ToString() + XmlDataAccess.DeploymentFileNameSuffix);
		}

		private static string GetPublishedSignVersionPath(Guid playerId, ConnectionInfo connectionInfo)	{
			return Path.Combine(connectionInfo.Path, playerId.ToString() + XmlDataAccess.VersionFileNameSuffix);
		}

		/// <summary>
		/// Returns whether storage changed, the last modification, and the open time, in that
		/// order. Example: if the stored version encodes 10:00:00.000 and Company.xml was written
		/// at 10:00:02.000, the 2000 ms gap exceeds 100 ms and the result is true. A gap of 50 ms
		/// is treated as no change.
		/// </summary>
		private static Tuple<bool, DateTime, DateTime> CheckLogicalVersions(IDataAccess dal, ConnectionInfo ci, StorageVersionInfo storageVersion) {
			DateTime lastModification = GetLastModification(dal, ci).ToUniversalTime();
			DateTime whenOpened = GetWhenOpened(storageVersion, lastModification);
			bool storageHasUpdates = (lastModification - whenOpened > TimeSpan.FromMilliseconds(100));
			return new Tuple<bool, DateTime, DateTime>(storageHasUpdates, lastModification, whenOpened);
		}

		/// <summary>
		/// The open or save time is kept as ticks in a global logical version with an empty id;
		/// GetWhenOpened turns a version number back into a DateTime. ClearDirty(true) marks the
		/// whole set as unchanged.
		/// </summary>
		private static void Clear(DateTime whenOpened, WorkingDataSet data) {
			var storageVersion = default(StorageVersionInfo);
			var globalVersion = new LogicalVersionData(Guid.Empty, LogicalVersionType.Global);
			globalVersion.Version = whenOpened.Ticks;
			storageVersion.GlobalVersion = globalVersion;
			data.StorageVersion = storageVersion;
			data.ClearDirty(true);
		}

		/// <summary>
		/// The .bak copy is refreshed only when it is missing or older than the file. Example: if
		/// Users.xml was written after Users.xml.bak, the backup is deleted and copied again. Any
		/// failure is only logged as a warning, so loading goes on.
		/// </summary>
		private static void CreateBackUpFile(string path) {
			string backupPath = path + ".bak";
			try {
				FileInfo originalFileInfo = new FileInfo(path);
				FileInfo backupFileInfo = new FileInfo(backupPath);
				if (!backupFileInfo.Exists || backupFileInfo.LastWriteTimeUtc < originalFileInfo.LastWriteTimeUtc) {
					if (backupFileInfo.Exists) {
						backupFileInfo.Delete();
					}
					File.Copy(path, backupPath);
				}
			} catch (Exception e) {
				Logging.Logger.Warn("Unexpected exception while creating backup file: " + backupPath, e);
			}
		}

		/// <summary>
		/// Matches the caller against the stored lock. No lock record counts as the caller's. The
		/// local hasLock is set true as soon as the user id, the system user name (compared only
		/// when both ids are empty) or the computer name differs, and the result is its negation.
		/// </summary>
		private static bool CurrentUserHasLock(Guid userId, string systemUserName, string machineName, LockInfo lockInfo) {
			if (lockInfo == null) {
				return true;
			}
			bool hasLock = false;
			// Different user ids mean another user; an empty caller id against a set lock id is
			// the same case.
			if ((Guid.Empty == userId && Guid.Empty != lockInfo.UserId) ||
					(lockInfo.UserId != userId)) {
				hasLock = true;
			} else if (Guid.Empty == lockInfo.UserId) {
				hasLock = !EqualsHelpers.ObjectEquals(lockInfo.UserName, systemUserName);
			}
			if (!hasLock) {
				hasLock = lockInfo.Computer != machineName;
			}
			return !hasLock;
		}

		/// <summary>
		/// Skips missing files so that clearing an incomplete folder does not throw.
		/// </summary>
		private static void DeleteFile(string path) {
			if (File.Exists(path)) {
				File.Delete(path);
			}
		}

		private static T Deserialize<T>(FileStream fileStream) {
			return new XmlSerializer<T>().FromStream(fileStream);
		}

		/// <summary>
		/// A conflict is recorded against the company level with the file's last modification time.
		/// The caller throws if any conflict is found.
		/// </summary>
		private static SaveConflictData FindSaveConflicts(WorkingDataSet data, IDataAccess dal, ConnectionInfo ci) {
			SaveConflictData saveConflictData = new SaveConflictData();
			var checkVersions = CheckLogicalVersions(dal, ci, data.StorageVersion);
			bool hasConflicts = checkVersions.Item1;
			DateTime lastModification = checkVersions.Item2;
			DateTime whenOpened = checkVersions.Item3;
			if (hasConflicts) {
				var auditEntry = new AuditEntry(lastModification);
				auditEntry.Level = data.Company;
				saveConflictData.AddConflict(auditEntry.LevelName, auditEntry);
				Logging.Logger.Warn(string.Format("Save conflict detected for {0} (lastModification={1}, whenOpened={2}).",
					auditEntry.Level, lastModification, whenOpened));
			}
			return saveConflictData;
		}

		/// <summary>
		/// A zero version number means no open time was recorded. Returning lastMod makes the gap
		/// zero, so such a set is never treated as outdated.
		/// </summary>
		private static DateTime GetWhenOpened(StorageVersionInfo versionInfo, DateTime lastMod) {
			long lng = versionInfo.GlobalVersionNumber;
			if (lng != 0) {
				return new DateTime(lng);
			}
			return lastMod;
		}

		/// <summary>
		/// A missing last modification becomes DateTime.MinValue, which is never more than 100 ms
		/// after any open time.
		/// </summary>
		private static DateTime GetLastModification(IDataAccess dal, ConnectionInfo ci) {
			var ret = dal.QueryLastModification(ci);
			if (!ret.HasValue) {
				return DateTime.MinValue;
			}
			return ret.GetValueOrDefault();
		}

		private static string GetCompanyFilePath(ConnectionInfo ci) {
			return Path.Combine(ci.Path, XmlDataAccess.CompanyFileName);
		}

		/// <summary>
		/// The UTC last write time of Company.xml serves as the version marker for the whole
		/// database. It is DateTime.MinValue when the file is missing.
		/// </summary>
		private static DateTime GetLastWriteTime(ConnectionInfo ci) {
			DateTime lastWrite = DateTime.MinValue;
			string path = GetCompanyFilePath(ci);
			if (File.Exists(path)){
				lastWrite = File.GetLastWriteTime(path);
			}
			return lastWrite.ToUniversalTime();
		}

		private void OnProgressMade(string phaseName, int phaseNumber, int totalPhases) {
			if (ProgressMade != null) {
				ProgressMade(this, new DataProviderProgressEventArgs(phaseName, phaseNumber, totalPhases));
			}
		}

		/// <summary>
		/// A missing file gives null. The read allows other readers and writers, and the backup is
		/// made only after the stream is closed.
		/// </summary>
		private static T OpenEntityFrom<T>(string folderName, string fileName) where T : class {
			T item = null;
			string file = Path.Combine(folderName, fileName);
			if (File.Exists(file)) {
				using (FileStream fileStream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
					item = Deserialize<T>(fileStream);
				}
				CreateBackUpFile(file);
			}
			return item;
		}

		/// <summary>
		/// OpenOrCreate with FileShare.None lets a save create a missing file and keeps other
		/// handles out while it is written.
		/// </summary>
		private static FileStream OpenFile(string path) {
			return File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
		}

		/// <summary>
		/// A missing file gives an empty list rather than null, so the Load methods can take the
		/// result directly.
		/// </summary>
		private static IList<T> OpenFrom<T>(string folderName, string fileName) {
			IList<T> table = new List<T>();
			string file = Path.Combine(folderName, fileName);
			if (File.Exists(file)) {
				using (FileStream fileStream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
					table = Deserialize<List<T>>(fileStream);
				}
				CreateBackUpFile(file);
			}
			return table;
		}

		/// <summary>
		/// Items already in the loaded set with no parent are removed; moved items not found there
		/// are skipped.
		/// </summary>
		private static void RemoveMovedRootItems(IEnumerable<ChangeItem> movedItems, WorkingDataSet data) {
			foreach (ChangeItem change in movedItems) {
				var item = data.FindFromRepository(change.ItemId);
				if (item != null && item.Parent == null) {
					data.RemoveItem(item);
				}
			}
		}

		/// <summary>
		/// Loads every file into a new set, reporting twelve progress phases. The set is stamped
		/// with the write time read before Company.xml is loaded.
		/// </summary>
		private WorkingDataSet OpenImpl(ConnectionInfo ci, out DateTime whenOpened) {
			if (ci == null) {
				throw new ArgumentNullException("ci");
			}
			if (!Directory.Exists(ci.Path)) {
				throw new DirectoryNotFoundException(string.Format("Directory {0} for XML database does not exist.", ci.Path));
			}
			var dataSet = new WorkingDataSet();
			int phase = 1;
			OnProgressMade("Connecting", phase++, 12);
			string path = ci.Path;
			OnProgressMade("Loading", phase++, 12);
			// The marker is read before Company.xml is loaded, so a write during the load shows up
			// as a conflict on the next save.
			whenOpened = GetLastWriteTime(ci);
			dataSet.Company = OpenEntityFrom<Company>(path, XmlDataAccess.CompanyFileName);
			OnProgressMade("Loading", phase++, 12);
			// Settings are sanitized right after loading, so the in-memory set never carries a web
			// sign limit read from the file.
			var settings = OpenEntityFrom<DatabaseSettings>(path, XmlDataAccess.SettingsFileName);
			if (settings != null) {
				SanitizeSettings(settings);
				dataSet.Settings = settings;
			}

			OnProgressMade("Loading", phase++, 12);
			dataSet.LoadContents(OpenFrom<Content>(path, XmlDataAccess.ContentFileName));
			OnProgressMade("Loading", phase++, 12);
			dataSet.LoadTemplates(OpenFrom<FormatTemplate>(path, XmlDataAccess.TemplateFileName));
			OnProgressMade("Loading", phase++, 12);
			dataSet.LoadTemplateCategories(OpenFrom<FormatTemplateCategory>(path, XmlDataAccess.TemplateCategoriesFileName));
			OnProgressMade("Loading", phase++, 12);
			dataSet.LoadApps(OpenFrom<SignApp>(path, XmlDataAccess.AppsFileName));
			OnProgressMade("Loading", phase++, 12);
			dataSet.LoadAppCategories(OpenFrom<SignAppCategory>(path, XmlDataAccess.AppCategoriesFileName));
			OnProgressMade("Loading", phase++, 12);
			dataSet.LoadUsers(OpenFrom<User>(path, XmlDataAccess.UsersFileName));
			OnProgressMade("Loading", phase++, 12);
			dataSet.LoadGroups(OpenFrom<Group>(path, XmlDataAccess.GroupsFileName));
			dataSet.LoadAcls(OpenFrom<AccessControlList>(path, XmlDataAccess.AclsFileName));
			OnProgressMade("Loading", phase++, 12);
			OnProgressMade("", phase, 12);

			Clear(whenOpened, dataSet);
			return dataSet;
		}

		/// <summary>
		/// The conflict check must come first: once files are written, the write time changes and a
		/// conflict could no longer be seen. dataRefreshed is always false, and the saved set
		/// itself is returned.
		/// </summary>
		private Result Save(ConnectionInfo ci, WorkingDataSet data, out bool dataRefreshed, out WorkingDataSet dataAfterSave) {
			var connectionInfo = ci;
			SaveConflictData saveConflictData = FindSaveConflicts(data, this, ci);
			if (saveConflictData != null && saveConflictData.HasConflicts) {
				throw new SaveConflictException(saveConflictData);
			}
			string path = connectionInfo.Path;
			int phase = 1;
			OnProgressMade("Saving users to " + path, phase++, 11);
			SerializeListToFile(path, XmlDataAccess.UsersFileName, data.Users);
			OnProgressMade("Saving groups to " + path, phase++, 11);
			SerializeListToFile(path, XmlDataAccess.GroupsFileName, data.Groups);
			OnProgressMade("Saving content to " + path, phase++, 11);
			SerializeListToFile(path, XmlDataAccess.ContentFileName, data.Contents);
			OnProgressMade("Saving templates to " + path, phase++, 11);
			SerializeListToFile(path, XmlDataAccess.TemplateFileName, data.Templates);
			OnProgressMade("Saving template categories to " + path, phase++, 11);
			SerializeListToFile(path, XmlDataAccess.TemplateCategoriesFileName, data.TemplateCategories);
			OnProgressMade("Saving apps to " + path, phase++, 11);
			SerializeListToFile(path, XmlDataAccess.AppsFileName, data.Apps);
			OnProgressMade("Saving app categories to " + path, phase++, 11);
			SerializeListToFile(path, XmlDataAccess.AppCategoriesFileName, data.AppCategories);
			OnProgressMade("Saving company to " + path, phase++, 11);
			// Company.xml is written before the ACLs and settings, and its write time becomes the
			// new version marker.
			SerializeEntityToFile(path, XmlDataAccess.CompanyFileName, data.Company);
			// Published files are cleaned up using the set being saved, so players and channels
			// deleted in this save lose their files now.
			RemoveDeletedSigns(ci, data);
			OnProgressMade("Saving ACLs to " + path, phase++, 11);
			SerializeListToFile(path, XmlDataAccess.AclsFileName, data.AccessControlLists);
			OnProgressMade("Saving settings to " + path, phase++, 11);
			SanitizeSettings(data.Settings);
			SerializeEntityToFile(path, XmlDataAccess.SettingsFileName, data.Settings);
			// Reading the write time after all files are written makes the next save from this set
			// compare against this save's own write.
			DateTime whenOpened = GetLastWriteTime(connectionInfo);
			Clear(whenOpened, data);
			Logging.Logger.Info(string.Format("Saved XML database to {0}, whenOpened={1}",
				connectionInfo, whenOpened));
			OnProgressMade("", phase, 11);

			dataAfterSave = data;
			dataRefreshed = false;
			return Result.Succeeded;
		}

		/// <summary>
		/// Collects ids from the names of published files, then deletes both files for each id that
		/// matches neither a channel nor a machine in the set. The HashSet holds each id once,
		/// although each player usually has two files.
		/// </summary>
		private static void RemoveDeletedSigns(ConnectionInfo ci, WorkingDataSet data) {
			HashSet<Guid> deletedSignIds = new HashSet<Guid>();
			string path = ci.Path;
			List<string> filenames = new List<string>(Directory.GetFiles(path, "*" + DeploymentFileNameSuffix));
			filenames.AddRange(Directory.GetFiles(path, "*" + VersionFileNameSuffix));
			// The default GUID string is 36 characters. Names shorter than that are parsed whole
			// and fail, and names that do not start with a GUID are skipped.
			int guidLength = Guid.Empty.ToString().Length;
			foreach (string filename in filenames) {
				string filenameWithoutPath = Path.GetFileName(filename);
				Guid id;
				if (Guid.TryParse(filenameWithoutPath.Substring(0, Math.Min(filenameWithoutPath.Length, guidLength)), out id)) {
					bool deleted = data.FindChannel(id) == null && data.FindMachine(id) == null;
					if (deleted) {
						deletedSignIds.Add(id);
					}
				}
			}

			foreach (var id in deletedSignIds) {
				string signFile = GetPublishedSignPath(id, ci);
				string versionFile = GetPublishedSignVersionPath(id, ci);
				if (File.Exists(signFile)) {
					DeletePublishedSignFile(signFile);
				}
				if (File.Exists(versionFile)) {
					DeletePublishedSignFile(versionFile);
				}
			}
		}

		/// <summary>
		/// A file that cannot be deleted is only logged, so one failure does not stop the save.
		/// </summary>
		private static void DeletePublishedSignFile(string signFile) {
			try {
				File.Delete(signFile);
			} catch (Exception exc) {
				Logging.Logger.Warn(String.Format("Unable to delete published file for deleted player or channel at path \"{0}\".", signFile), exc);
			}
		}

		/// <summary>
		/// Applied both after loading and before saving, so the stored file and the in-memory
		/// settings agree.
		/// </summary>
		private static void SanitizeSettings(DatabaseSettings settings) {
			// XML data access never limits web signs.
			settings.MaximumWebSignsFromLicense = 0;
		}

		/// <summary>
		/// Used only when creating a repository; writes the company through the same truncating
		/// Serialize as a normal save.
		/// </summary>
		private static void SaveCompanyTo(Company company, string folderName, string fileName) {
			using (FileStream fileStream = OpenFile(Path.Combine(folderName, fileName))) {
				Serialize(company, fileStream);
			}
		}

		private static void SerializeEntityToFile<T>(string rootPath, string fileName, T item) {
			using (FileStream fileStream = OpenFile(Path.Combine(rootPath, fileName))) {
				Serialize(item, fileStream);
			}
		}

		/// <summary>
		/// The collection is copied into a List so the serializer always sees the same list type
		/// that OpenFrom reads back.
		/// </summary>
		private static void SerializeListToFile<T>(string rootPath, string fileName, IEnumerable<T> collection) {
			using (FileStream fileStream = OpenFile(Path.Combine(rootPath, fileName))) {
				Serialize(new List<T>(collection), fileStream);
			}
		}

		/// <summary>
		/// Uses the framework XmlSerializer with CheckCharacters off, so characters not allowed in
		/// XML are still written. The writer is created first, then the stream is emptied, so the
		/// new document replaces the old content.
		/// </summary>
		private static void Serialize<T>(T data, FileStream fileStream) {
			var dataSerializer = new System.Xml.Serialization.XmlSerializer(typeof (T));
			XmlWriter writer = XmlWriter.Create(fileStream,
				new XmlWriterSettings { CheckCharacters = false, Indent = true });
			// Truncating to zero length matters when the new document is shorter; otherwise the
			// tail of the old one would remain after it.
			fileStream.Position = 0;
			fileStream.SetLength(0);
			fileStream.Flush();
			dataSerializer.Serialize(writer, data);
			fileStream.Flush();
		}

		private const string CompanyFileName = "Company.xml";
		private const string ContentFileName = "AvailableContent.xml";
		private const string TemplateFileName = "AvailableTemplates.xml";
		private const string TemplateCategoriesFileName = "TemplateCategories.xml";
		private const string UsersFileName = "Users.xml";
		private const string GroupsFileName = "Groups.xml";
		private const string AclsFileName = "Acls.xml";
		private const string AppsFileName = "Apps.xml";
		private const string AppCategoriesFileName = "AppCategories.xml";
		private const string SettingsFileName = "Settings.xml";
		/// <summary>
		/// Lock record written by Lock and removed by Unlock, kept in the database folder.
		/// </summary>
		private const string LockFileName = "_lock";
		/// <summary>
		/// Appended to a player GUID to name its published deployment and version files;
		/// RemoveDeletedSigns searches the folder by these suffixes.
		/// </summary>
		private const string DeploymentFileNameSuffix = "_deployment.xml";
		private const string VersionFileNameSuffix = "_version.xml";
	}
}
