/*
 * Implements IDataAccess by sending each operation to a remote web API under api/data instead of
 * querying a database. Each call builds a new WebApiClient from the ConnectionInfo in
 * CreateWebApiClient, forms a relative path, and goes through GetObjectInternal or one of the
 * PostObjectInternal overloads, which block the caller until the asynchronous request finishes.
 * Open and SaveChanges also start PollForStatus on a background task, which reports server-side
 * phases through the ProgressMade event, and cancel it once their request ends. The access token
 * container, the HTTP client factory and the optional version string are handed unchanged to every
 * client.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using ContentManager.Services.DataAccess;
using ContentManager.Services.WebApiDataService;
using ContentManager.Util;
using ZALVATRO.CmCpWebShared;
using ZALVATRO.UtilWebApiClient;
using static Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZalvaTro.Base;

namespace ContentManager.Services.DataAccess
{
	public class HostedDataAccess : IDataAccess
	{
		/// <summary>
		/// Only httpClientFactory is null-checked; accessTokenContainer and version may be null and
		/// are passed on to each WebApiClient as they are.
		/// </summary>
		public HostedDataAccess(IAccessTokenContainer accessTokenContainer, IHttpClientFactory httpClientFactory, string version = null)
		{
			_accessTokenContainer = accessTokenContainer;
			_httpClientFactory = httpClientFactory ?? throw new ArgumentNullException("httpClientFactory");
			_version = version;
		}

		public DatabaseInfo CheckDatabaseSchema(ConnectionInfo ci)
		{
			var client = CreateWebApiClient(ci);

			var result = GetObjectInternal<DatabaseInfo>(client, "api/data/databaseinfo", "");

			if (result != null)
			{
				// UnsupportedService is true whenever ServiceVersion differs, ignoring case, from
				// this literal; a null ServiceVersion also counts as unsupported, because
				// Equals(null) returns false.
				result.UnsupportedService = !"6.0.0.0".Equals(result.ServiceVersion, StringComparison.InvariantCultureIgnoreCase);
			}

			return result;
		}

		public bool CreateRepository(ConnectionInfo ci)
		{
			var client = CreateWebApiClient(ci);

			// The repository endpoint takes no payload, so an empty string is posted and the
			// server's bool is returned.
			string data = string.Empty;
			return PostObjectInternal<string, bool>(client, "api/data/repository", data);
		}

		public IList<CompanyInfo> ConnectionCompanies(ConnectionInfo ci)
		{
			var client = CreateWebApiClient(ci);
			var result = GetObjectInternal<CompanyInfo[]>(client, "api/data/companies", "");
			return result.ToList();
		}

		public bool DeleteCompany(ConnectionInfo ci, Guid companyId)
		{
			var client = CreateWebApiClient(ci);
			string path = $"api/data/deletecompany/{companyId}";
			// The company id is sent both in the path and as the POST body.
			return PostObjectInternal<Guid, bool>(client, path, companyId);
		}

		public LockInfo GetLockInfo(ConnectionInfo ci, Guid userId, string systemUserName, string machineName)
		{
			var client = CreateWebApiClient(ci);

			// Uses LockOperation.None with the lockinfo endpoint, whereas Lock and Unlock post
			// Lock or Unlock to lockstatus.
			var lockRequest = new LockRequest(userId, systemUserName, machineName, LockOperation.None);

			var result = PostObjectInternal<LockRequest, LockInfo>(client, "api/data/lockinfo", lockRequest);

			return result;
		}

		public OperationStatusInfo GetOperationStatus(ConnectionInfo ci, Guid operationId)
		{
			var client = CreateWebApiClient(ci);

			string path = $"api/data/operationstatus/{operationId}";

			var result = GetObjectInternal<OperationStatusInfo>(client, path, "");

			return result;
		}

		public string GetSchema(ConnectionInfo ci)
		{
			var client = CreateWebApiClient(ci);

			var result = GetObjectInternal<string>(client, "api/data/schema", "");

			return result;
		}

		public void Lock(ConnectionInfo ci, Guid userId, string systemUserName, string machineName)
		{
			var client = CreateWebApiClient(ci);

			var lockRequest = new LockRequest(userId, systemUserName, machineName, LockOperation.Lock);

			// Posts to the same endpoint as Unlock; only the LockOperation in the request differs.
			PostObjectInternal(client, "api/data/lockstatus", lockRequest);
		}

		public WorkingDataSet OpenInfo(ConnectionInfo ci, Guid companyId)
		{
			var client = CreateWebApiClient(ci);

			string path = $"api/data/info/{companyId}";

			var result = GetObjectInternal<WorkingDataSet>(client, path, "");

			return result;
		}

		public WorkingDataSet Open(ConnectionInfo ci, Guid companyId)
		{
			System.DateTime start = System.DateTime.Now;
			var client = CreateWebApiClient(ci);
			WorkingDataSet wds;

			// The token source lives only for this call, and the finally block cancels it so the
			// polling task stops whether the download returns or throws.
			using (var ctpSource = new CancellationTokenSource())
			{
				try
				{
					string path = $"api/data/workingdata/{companyId}";

					var cToken = ctpSource.Token;

					// client.UniqueId is passed as the operation id to poll, which ties the
					// progress reports to this client's request; the returned task is not awaited.
					var result = Task.Factory.StartNew(() =>
						{
							PollForStatus(ci, client.UniqueId, cToken);
						}, cToken);

					wds = GetObjectInternal<WorkingDataSet>(client, path, "");
				}
				finally
				{
					// Reports phase 1 of 1 with an empty name, so listeners see completion even
					// when the request fails.
					OnProgressMade("", 1, 1);
					ctpSource.Cancel();
				}
			}
			// Logged only on success; an exception from the fetch runs the finally block and then
			// skips this line.
			Logger.Info($"HostedDataAccess Open completed for {ci} (elapsed time={System.DateTime.Now - start})");
			return wds;
		}

		public Guid OperationStatusId { get; set; }

		/// <summary>
		/// Maps the runtime type to an endpoint segment with IsAssignableFrom, so subclasses are
		/// accepted and the first matching check wins. For example, a subclass of Channel is
		/// fetched from api/data/channel/{id}. A null or unmatched type fails every check and
		/// throws InvalidOperationException.
		/// </summary>
		public ExternallyReferencedLevel Query(ConnectionInfo ci, Type type, Guid id)
		{
			ExternallyReferencedLevel result;
			if (typeof(DataModel.Security.AccessControlList).IsAssignableFrom(type))
			{
				result = QueryEntity<AccessControlList>(ci, "accesscontrollist", id);
			}
			else if (typeof(Channel).IsAssignableFrom(type))
			{
				result = QueryEntity<Channel>(ci, "channel", id);
			}
			else if (typeof(Content).IsAssignableFrom(type))
			{
				result = QueryEntity<Content>(ci, "content", id);
			}
			else if (typeof(Location).IsAssignableFrom(type))
			{
				result = QueryEntity<Location>(ci, "location", id);
			}
			else if (typeof(Playlist).IsAssignableFrom(type))
			{
				result = QueryEntity<Playlist>(ci, "playlist", id);
			}
			else if (typeof(ScheduledContent).IsAssignableFrom(type))
			{
				result = QueryEntity<ScheduledContent>(ci, "scheduledcontent", id);
			}
			else if (typeof(Subscription).IsAssignableFrom(type))
			{
				result = QueryEntity<Subscription>(ci, "subscription", id);
			}
			else if (typeof(Subject).IsAssignableFrom(type))
			{
				result = QueryEntity<Subject>(ci, "subject", id);
			}
			else if (typeof(FormatTemplateCategory).IsAssignableFrom(type))
			{
				result = QueryEntity<FormatTemplateCategory>(ci, "templatecategory", id);
			}
			else if (typeof(ContentManager.DataModel.Apps.SignAppCategory).IsAssignableFrom(type))
			{
				result = QueryEntity<SignAppCategory>(ci, "appcategory", id);
			}
			else
			{
				throw new InvalidOperationException($"Incorrect type {type?.Name} passed to Query.");
			}

			return result;
		}

		public IList<AuditEntry> QueryAllHistory(ConnectionInfo ci)
		{
			return QueryHistoryInternal(ci, "api/data/history");
		}

		public IList<AuditEntry> QueryAllUserHistory(ConnectionInfo ci, Guid userId)
		{
			string path = $"api/data/userhistory/{userId}";
			return QueryHistoryInternal(ci, path);
		}

		public IList<AuditEntry> QueryAllHistoryForItem(ConnectionInfo ci, Guid id)
		{
			string path = $"api/data/itemhistory/{id}";
			return QueryHistoryInternal(ci, path);
		}

		public IList<AuditEntry> QueryHistory(ConnectionInfo ci, int startIndex, int pageSize)
		{
			return QueryPageHistoryInternal(ci, "api/data/historypage", startIndex, pageSize);
		}

		public IList<AuditEntry> QueryHistoryForItem(ConnectionInfo ci, Guid id, int startIndex, int pageSize)
		{
			string path = $"api/data/itemhistorypage/{id}";
			return QueryPageHistoryInternal(ci, path, startIndex, pageSize);
		}

		public DateTime? QueryLastModification(ConnectionInfo ci)
		{
			var client = CreateWebApiClient(ci);
			return GetObjectInternal<DateTime?>(client, "api/data/lastmodification", "");
		}

		public IList<AuditEntry> QueryUserHistory(ConnectionInfo ci, Guid userId, int startIndex, int pageSize)
		{
			string path = $"api/data/userhistorypage/{userId}";
			return QueryPageHistoryInternal(ci, path, startIndex, pageSize);
		}

		public IList<CompanyInfo> QueryCompanyReferencesForContent(ConnectionInfo ci, Guid contentId)
		{
			var client = CreateWebApiClient(ci);

			string path = $"api/data/contentreferences/{contentId}";
			var result = GetObjectInternal<CompanyInfo[]>(client, path, "");
			return result.ToList();
		}

		public IList<WebSign> QueryAllWebSigns(ConnectionInfo ci)
		{
			var client = CreateWebApiClient(ci);

			string path = $"api/data/websigns";
			var result = GetObjectInternal<WebSign[]>(client, path, "");
			return result.ToList();
		}

		public IDictionary<Guid, IList<CompanyInfo>> QueryCompanyReferencesForMultipleContents(ConnectionInfo ci, IList<Guid> contentIds)
		{
			var client = CreateWebApiClient(ci);

			const string path = "api/data/contentreferences";
			// The ids are posted as an array, and each array in the reply is turned into a list; a
			// null reply gives an empty dictionary.
			var result = PostObjectInternal<Guid[], SerializableDictionary<Guid, CompanyInfo[]>>(client, path, contentIds.ToArray());

			var retVal = new Dictionary<Guid, IList<CompanyInfo>>();
			if (result != null)
			{
				foreach (var kvp in result)
				{
					retVal.Add(kvp.Key, kvp.Value.ToList());
				}
			}

			return retVal;
		}

		public SaveChangesResponse SaveChanges(ConnectionInfo ci, SaveChangesRequest changesToSave)
		{
			System.DateTime start = System.DateTime.Now;
			const string path = "api/data/workingdata";

			var client = CreateWebApiClient(ci);
			SaveChangesResponse response;

			using (var ctpSource = new CancellationTokenSource())
			{
				try
				{
					var cToken = ctpSource.Token;

					Task.Factory.StartNew(() =>
					{
						PollForStatus(ci, client.UniqueId, cToken);
					}, cToken);

					// Reports phase 0 of 1 before posting; the finally block later reports 1 of 1.
					OnProgressMade("Save Changes in progress...", 0, 1);

					// The request is prepared before posting, and the response is fixed up after
					// it is deserialized.
					changesToSave.PrepareForSerialization();

					System.DateTime now = DateTime.Now;
					response = PostObjectInternal<SaveChangesRequest, SaveChangesResponse>(client, path, changesToSave);
					// Times only the blocking post, logged at debug level apart from the total
					// elapsed time logged below.
					Logger.Debug("Time spent on server: " + (System.DateTime.Now - now ));
					response.FixUpAfterDeserialization();
				}
				finally
				{
					OnProgressMade("", 1, 1);
					ctpSource.Cancel();
				}
			}
			// Reached only if the post succeeded; an exception leaves response unassigned and
			// propagates after the finally block.
			Logger.Info($"HostedDataAccess Save completed for {ci} (elapsed time={System.DateTime.Now - start}, result={response.SaveResult})");

			// An Error result is only logged; the response is still returned to the caller, not
			// thrown.
			if (response.SaveResult == Result.Error)
			{
				Logger.Error($"HostedDataAccess Save failed for {ci}. See server log for details.");
			}

			return response;
		}

		public bool StorageHasUpdates(ConnectionInfo ci, StorageVersionInfo storageVersion)
		{
			const string path = "api/data/changes";
			var client = CreateWebApiClient(ci);

			return PostObjectInternal<StorageVersionInfo, bool>(client, path, storageVersion);
		}

		public bool StorageHasUpdatesForEntities(ConnectionInfo ci, StorageVersionInfo storageVersion, IDictionary<Guid, long> entityVersions)
		{
			const string path = "api/data/itemchanges";
			var client = CreateWebApiClient(ci);

			// Id i pairs with version i in the two parallel arrays, which holds when Keys and
			// Values enumerate in the same order, as Dictionary guarantees.
			var request = new StorageHasUpdatesRequest(storageVersion, entityVersions.Keys.ToArray(), entityVersions.Values.ToArray());
			bool result = PostObjectInternal<StorageHasUpdatesRequest, bool>(client, path, request);

			return result;
		}

		public void Unlock(ConnectionInfo ci, Guid userId, string systemUserName, string machineName)
		{
			var lockRequest = new LockRequest(userId, systemUserName, machineName, LockOperation.Unlock);

			var client = CreateWebApiClient(ci);

			PostObjectInternal(client, "api/data/lockstatus", lockRequest);
		}

		/// <inheritdoc />
		public event EventHandler<DataProviderProgressEventArgs> ProgressMade;

		/// <summary>
		/// Sets the published sign.
		/// </summary>
		/// <param name="player">The player.</param>
		/// <param name="deploymentDataXml">The deployment data XML.</param>
		/// <param name="version">The version.</param>
		public void SetPublishedSign(Channel player, string deploymentDataXml, StorageVersionInfo version, ZALVATRO.CmCpWebShared.ConnectionInfo connectionInfo)
		{
			var client = CreateWebApiClient(connectionInfo);

			// Player, deployment XML and storage version go into one request; GetPublishedSignData
			// reads the stored XML back by player id under the same path.
			var request = new SetPublishedSignRequest(player, deploymentDataXml, version);
			PostObjectInternal(client, "api/data/publishedsigndata", request);
		}

		/// <summary>
		/// Gets the published sign data.
		/// </summary>
		/// <param name="playerId">The player identifier.</param>
		public string GetPublishedSignData(Guid playerId, ZALVATRO.CmCpWebShared.ConnectionInfo connectionInfo)
		{
			var client = CreateWebApiClient(connectionInfo);

			string path = $"api/data/publishedsigndata/{playerId}";

			string result = GetObjectInternal<string>(client, path, "");

			return result;
		}

		public IList<CloudAppPublishAuditEvent> QueryAllAppHistoryForItem(ConnectionInfo ci, Guid id)
		{
			WebApiClient client = CreateWebApiClient(ci);

			string path = $"api/data/itemapphistory/{id}";

			CloudAppPublishAuditEvent[] result = GetObjectInternal<CloudAppPublishAuditEvent[]>(client, path, "");

			return result.ToList();
		}

		public IList<WorkflowAuditEvent> QueryAllWorkflowHistoryForItem(ConnectionInfo ci, Guid id)
		{
			WebApiClient client = CreateWebApiClient(ci);
			
			string path = $"api/data/itemworkflowhistory/{id}";

			WorkflowAuditEvent[] result = GetObjectInternal<WorkflowAuditEvent[]>(client, path, "");

			return result.ToList();
		}

		public IList<WorkflowAuditEvent> QueryWorkflowHistoryForItem(ConnectionInfo ci, Guid id, int startIndex, int pageSize)
		{
			WebApiClient client = CreateWebApiClient(ci);

			// Uses the same path as QueryAllWorkflowHistoryForItem but posts a PageRequest instead
			// of sending a GET, so the HTTP method chooses between the full and the paged history.
			string path = $"api/data/itemworkflowhistory/{id}";

			var request = new PageRequest(startIndex, pageSize);
			var historyArray = PostObjectInternal<PageRequest, WorkflowAuditEvent[]>( client, path, request );

			return historyArray.ToList();
		}

		#region Private methods

		/// <summary>
		/// Set once in the constructor and passed to every client CreateWebApiClient builds.
		/// </summary>
		private readonly IAccessTokenContainer _accessTokenContainer;
		private readonly IHttpClientFactory _httpClientFactory;
		private readonly string _version;

		/// <summary>
		/// Fetches one entity of type T from api/data/{subPath}/{id}; Query chooses subPath from
		/// the type.
		/// </summary>
		public T QueryEntity<T>(ConnectionInfo ci, string subPath, Guid id)
			where T : ExternallyReferencedLevel
		{
			var client = CreateWebApiClient(ci);
			string path = $"api/data/{subPath}/{id}";

			return GetObjectInternal<T>(client, path, "");
		}

		private WebApiClient CreateWebApiClient(ZALVATRO.CmCpWebShared.ConnectionInfo ci)
		{
			// A blank remote connection name throws ArgumentNullException before any request is
			// made.
			if (string.IsNullOrWhiteSpace(ci.RemoteConnectionName))
			{
				throw new System.ArgumentNullException(nameof(ci.RemoteConnectionName));
			}

			const string serviceFileName = "DataService.svc";
			string path = ci.Path;
			// If ci.Path contains DataService.svc, ignoring case, everything from that point on is
			// dropped and ci.FullPathInfo is rewritten, which changes the caller's ConnectionInfo.
			// For example, base/DataService.svc becomes base/.
			int serviceIndex = path.IndexOf(serviceFileName, StringComparison.InvariantCultureIgnoreCase);
			if (serviceIndex >= 0)
			{
				path = path.Substring(0, serviceIndex);
				ci.FullPathInfo = ZALVATRO.CmCpWebShared.ConnectionInfo.PathToPathInfo(path);
			}

			var client = new WebApiClient(path, ci.RemoteConnectionName, _httpClientFactory, _accessTokenContainer, _version, ci.RemoteConnectionKey);

			return client;
		}

		private T GetObjectInternal<T>(WebApiClient client, string endpoint, string queryString = "")
		{
			// Runs the asynchronous call on a thread-pool task and blocks on its Result, which
			// gives callers a synchronous API; a failure surfaces wrapped in AggregateException.
			var apiTask = Task.Run(() =>
				{
					return client.GetObjectAsync<T>(endpoint, queryString).Result;
				});

			return apiTask.Result;
		}

		private TRet PostObjectInternal<TParam, TRet>(WebApiClient client, string endpoint, TParam data)
		{
			var apiTask = Task.Run(() =>
				{
					return client.PostObjectAsync<TParam, TRet>(endpoint, data).Result;
				});

			return apiTask.Result;
		}

		/// <summary>
		/// Overload for posts without a response body; both Wait calls block until the request
		/// completes.
		/// </summary>
		private void PostObjectInternal<T>(WebApiClient client, string endpoint, T data)
		{
			var apiTask = Task.Run(() =>
			{
				client.PostObjectAsync<T>(endpoint, data).Wait();
			});

			apiTask.Wait();
		}

		private void OnProgressMade(string phaseName, int phaseNumber, int totalPhases)
		{
			// Raised on whatever thread calls it, including the polling task, so handlers may run
			// off the caller's thread.
			ProgressMade?.Invoke(this, new DataProviderProgressEventArgs(phaseName, phaseNumber, totalPhases));
		}

		/// <summary>
		/// Until canceled, waits 3000 ms, asks the server for the operation's status, and raises
		/// ProgressMade only when CurrentPhase changes. For example, replies with phases 0, 1, 1, 2
		/// raise events for 1 and 2 only, because currentPhase starts at 0. An empty operation id
		/// skips polling entirely. As an async void method it returns to its caller at the first
		/// await, and every exception is caught and logged here.
		/// </summary>
		private async void PollForStatus(ConnectionInfo ci, Guid operationId, CancellationToken ct)
		{
			int currentPhase = 0;

			try
			{
				if (operationId != Guid.Empty)
				{
					while (!ct.IsCancellationRequested)
					{
						// Cancellation during the wait throws OperationCanceledException, which
						// ends the loop through the catch below.
						await Task.Delay(3000, ct);
						// Checked again after the delay, so no status request is sent once the
						// main call has finished.
						if (!ct.IsCancellationRequested)
						{
							var status = GetOperationStatus(ci, operationId);
							if (status != null && status.CurrentPhase != currentPhase)
							{
								OnProgressMade(status.Status, status.CurrentPhase, status.TotalPhases);
								currentPhase = status.CurrentPhase;
								Logger.DebugFormat("PollForStatus returned status={0}, currentPhase={1}, totalPhases={2}", status.Status, status.CurrentPhase, status.TotalPhases);
							}
						}
					}
				}
			}
			catch (OperationCanceledException)
			{
				Logger.Debug("PollForStatus was canceled.");
			}
			catch (Exception e)
			{
				Logger.Warn("Error in PollForStatus", e);
			}
		}

		/// <summary>
		/// Shared by the full-history queries: a GET that returns every audit entry for the path.
		/// </summary>
		public IList<AuditEntry> QueryHistoryInternal(ConnectionInfo ci, string path)
		{
			var client = CreateWebApiClient(ci);
			AuditEntry[] result = GetObjectInternal<AuditEntry[]>(client, path, "");

			return result.ToList();
		}

		/// <summary>
		/// Shared by the paged history queries: startIndex and pageSize travel in a posted
		/// PageRequest body, not in the query string.
		/// </summary>
		public IList<AuditEntry> QueryPageHistoryInternal(ConnectionInfo ci, string path, int startIndex, int pageSize)
		{
			var client = CreateWebApiClient(ci);

			var request = new PageRequest(startIndex, pageSize);
			var historyArray = PostObjectInternal<PageRequest, AuditEntry[]>(client, path, request);

			return historyArray.ToList();
		}

		#endregion Private methods
	}
}
