using System;
using System.IO;
using ZalvaTro.WebServicesClient;
using ZalvaTro.WebServicesShared;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;
using static Logging;

namespace ZALVATRO.ContentManagerShared.NetworkMonitor
{
	/// <summary>
	/// Class that encapsulates the functionality to retrieve status data from the player solution items via ZALVATROService web service calls.
	/// </summary>
	public class ZalvatroServicesStatusDataRetriever : IStatusDataRetriever
	{
		/// <summary>
		/// Keyed by the upper-cased deployment id. Entries accumulate across calls and are never
		/// removed, so later queries cover every request seen so far; a repeated id replaces the
		/// older request.
		/// </summary>
		private readonly Dictionary<string, MachineStatusDataRequest> _requests = new Dictionary<string, MachineStatusDataRequest>();

		private IPlayerWebApiClient _client;
		private ZALVATRO.UtilWebApiClient.IHttpClientFactory _clientFactory;

		/// <summary>
		/// Constructor, initializes the web service client object using credentials from the connection properties specified and sets the method to be used to retrieve the data.
		/// </summary>
		/// <param name="client">The <see cref="IPlayerWebApiClient"/> to use for API calls.</param>
		/// <param name="clientFactory">An <see cref="ZALVATRO.UtilWebApiClient.IHttpClientFactory"/> to use for API calls.</param>
		public ZalvatroServicesStatusDataRetriever(IPlayerWebApiClient client, ZALVATRO.UtilWebApiClient.IHttpClientFactory clientFactory)
		{
			_client = client;
			_clientFactory = clientFactory;
		}

		/// <summary>
		/// Implementation of the <see cref="IStatusDataRetriever.FetchStatusData"/> method.  Retrieves data via ZALVATROService calls.
		/// </summary>
		/// <param name="dataItemsToRetrieve">A selection of the status data items that should be retrieved for the machine represented by this status data.</param>
		/// <param name="connProps">SFTP connect properties used to connect to services.</param>
		/// <param name="statusDataRequests">The requests for machine statuses.</param>
		public IEnumerable<MachineStatusData> FetchStatusData(StatusDataItems dataItemsToRetrieve, ContentManager.DataModel.SftpConnectionProperties connProps, IEnumerable<MachineStatusDataRequest> statusDataRequests)
		{
			if (_client == null)
			{
				// The client is built once, on the first call. Hostname must be an absolute URI,
				// since the port comes from parsing it.
				Uri uri = new Uri(connProps.Hostname);
				_client = new PlayerWebApiClient(connProps.Hostname, uri.Port, connProps.Username, connProps.Password, _clientFactory);
			}

			// Cache the requests for future reference
			foreach (var request in statusDataRequests)
				_requests[request.DeploymentIdentifier.DeploymentId.ToUpperInvariant()] = request;

			// Special case - get status and image only for one device that has device name specified (happens when you click on a specific ticker item and want to see it's screenshot).
			if ((dataItemsToRetrieve == StatusDataItems.Screenshot) && (statusDataRequests.Count() == 1) && (!String.IsNullOrWhiteSpace(statusDataRequests.Single().DeviceName)))
			{
				return FetchDeviceScreenshotData(statusDataRequests.First());
			}

			return FetchStatusDataMultiple(dataItemsToRetrieve, statusDataRequests);
		}

		private IEnumerable<MachineStatusData> FetchDeviceScreenshotData(MachineStatusDataRequest statusDataRequest)
		{
			// Always returns exactly one entry; a failed screenshot yields an entry with no
			// screenshot.
			var result = new List<MachineStatusData>();
			var data = new MachineStatusData(statusDataRequest);
			if (GetScreenshotForDevice(statusDataRequest.DeviceName, data))
			{
				result.Add(data);
			}
			else
			{
				result.Add(new MachineStatusData(statusDataRequest));
			}

			return result;
		}

		private IEnumerable<MachineStatusData> FetchStatusDataMultiple(StatusDataItems dataItemsToRetrieve, IEnumerable<MachineStatusDataRequest> statusDataRequests)
		{
			var machineStatusDataList = new List<MachineStatusData>();

			bool bGetStatus = StatusRequested(dataItemsToRetrieve);
			bool bGetScreenshot = ScreenshotRequested(dataItemsToRetrieve);

			// Status takes precedence; when both are requested, screenshots are fetched per player
			// inside RetrieveStatusData.
			if (bGetStatus)
			{
				machineStatusDataList.AddRange(RetrieveStatusData(bGetScreenshot));
			}
			else if (bGetScreenshot)
			{
				machineStatusDataList.AddRange(RetrieveScreenshotData());
			}

			// Pads the result so every request of this call has an entry. Results may also hold
			// entries for requests cached by earlier calls.
			EnsureResultsForAllRequests(machineStatusDataList, statusDataRequests);
			return machineStatusDataList;
		}

		private IEnumerable<MachineStatusData> RetrieveStatusData(bool getScreenshot)
		{
			var results = new List<MachineStatusData>();

			List<PlayerSearchCriteriaItem> condensedRequests = _requests.Values.Select(x => CreateCriteriaItem(x.DeploymentIdentifier)).ToList();

			XDocument xDocument = ToXDocument(_client.GetCompleteStatusesForCriteria(condensedRequests));

			IEnumerable<XElement> playerStatuses = from p in xDocument.Root.Elements("PlayerStatus") select p;

			foreach (XElement playerStatus in playerStatuses)
			{
				PlayerStatusData data = new PlayerStatusData(playerStatus, null, DateTime.MinValue);

				// The expanded id is preferred; the plain id is used only when the expanded one is
				// blank.
				string deploymentId = (string.IsNullOrWhiteSpace(data.DeploymentIdExpanded)) ? data.DeploymentId : data.DeploymentIdExpanded;

				// Statuses whose id matches no cached request are dropped.
				if ((deploymentId != null) && (_requests.TryGetValue(deploymentId.ToUpperInvariant(), out MachineStatusDataRequest request)))
				{
					// A missing receive time (MinValue) is replaced by the current time.
					MachineStatusData result = new MachineStatusData(request)
					{
						StatusElement = playerStatus,
						WhenUpdated = (data.WhenReceived == DateTime.MinValue ? DateTime.Now : data.WhenReceived),
					};

					// A failed screenshot still keeps the status entry.
					if (getScreenshot && !string.IsNullOrWhiteSpace(data.HostName))
					{
						GetScreenshotForDevice(data.HostName, result);
					}

					results.Add(result);
				}
			}

			return results;
		}

		private IEnumerable<MachineStatusData> RetrieveScreenshotData()
		{
			var results = new List<MachineStatusData>();

			List<PlayerSearchCriteriaItem> condensedRequests = _requests.Values.Select(x => CreateCriteriaItem(x.DeploymentIdentifier)).ToList();

			IEnumerable<PlayerProfile> players = _client.GetPlayersForCriteria(condensedRequests);
			foreach (var player in players)
			{
				// Players without device profiles are skipped, and only the first profile's id is
				// matched.
				if ((player.DeviceProfiles == null) || (player.DeviceProfiles.Count == 0))
					continue;

				string deploymentId = player.DeviceProfiles[0].DeploymentId;

				if (_requests.TryGetValue(deploymentId.ToUpperInvariant(), out MachineStatusDataRequest request))
				{
					var result = new MachineStatusData(request);
					// Players without a screenshot are left out here and get an empty entry from
					// EnsureResultsForAllRequests.
					if (GetScreenshotForDevice(player.Name, result))
					{
						results.Add(result);
					}
				}
			}

			return results;
		}

		/// <summary>
		/// Returns false and leaves statusData unchanged when no screenshot comes back or the call
		/// throws; exceptions are logged at debug level only.
		/// </summary>
		private bool GetScreenshotForDevice(string deviceName, MachineStatusData statusData)
		{
			bool success = false;
			try
			{
				Stream screenshot = _client.GetScreenshot(deviceName, out DateTime? timeStamp);

				if (screenshot != null)
				{
					statusData.Screenshot = screenshot;
					// Falls back to the current time when the service gives no timestamp.
					statusData.ScreenshotTimeStamp = timeStamp ?? DateTime.Now;

					success = true;
				}
			}
			catch (Exception ex)
			{
				Logger.Debug(String.Format("Unable to download screenshot for player {0}. Most likely this player is not uploading screenshots.", deviceName), ex);
			}

			return success;
		}

		/// <summary>
		///  Utlitiy helper to determine if status should be grabbed
		/// </summary>
		/// <param name="dataItemsToRetrieve">Combination of <see cref="StatusDataItems"/> options</param>
		/// <returns>True if status should be retrieved, false otherwise</returns>
		private static bool StatusRequested(StatusDataItems dataItemsToRetrieve)
		{
			// StatusDataItems is tested bitwise, so a combined value requests both items.
			return (dataItemsToRetrieve & StatusDataItems.Status) != 0;
		}

		/// <summary>
		/// Utility helper to determine whether Screenshot should be grabbed
		/// </summary>
		/// <param name="dataItemsToRetrieve">Combination of <see cref="StatusDataItems"/> options</param>
		/// <returns>True if screenshot should be retrieved, false otherwise</returns>
		private static bool ScreenshotRequested(StatusDataItems dataItemsToRetrieve)
		{
			return (dataItemsToRetrieve & StatusDataItems.Screenshot) != 0;
		}

		/// <summary>
		/// Adds an empty <see cref="MachineStatusData"/> object to <paramref name="results"/> for any <paramref name="requests"/> that do not have an associated <paramref name="results"/>
		/// </summary>
		/// <param name="results">List of <see cref="MachineStatusData"/> objects whose instances can each be found in <paramref name="requests"/> respectively</param>
		/// <param name="requests">List of <see cref="MachineStatusDataRequest"/></param>
		private static void EnsureResultsForAllRequests(List<MachineStatusData> results, IEnumerable<MachineStatusDataRequest> requests)
		{
			// Requests are matched to results by UniqueId, not by deployment id.
			var resultGuids = new HashSet<Guid>(results.Select(x => x.StatusRequest.DeploymentIdentifier.UniqueId));
			foreach (var request in requests.Where(x => !resultGuids.Contains(x.DeploymentIdentifier.UniqueId)))
			{
				results.Add(new MachineStatusData(request));
			}
		}

		/// <summary>
		/// Builds a {PlayerSearchCriteriaItem} from a DeploymentIdentifier.
		/// </summary>
		/// <param name="identifier">A identifier that should be encapsulated.</param>
		/// <returns>a <see cref="PlayerSearchCriteriaItem"/>built from the identifier.</returns>
		private static PlayerSearchCriteriaItem CreateCriteriaItem(DeploymentIdentifier identifier)
		{
			var result = new PlayerSearchCriteriaItem
			{
				DeploymentId = identifier.DeploymentId,
				PlayerPlatforms = new List<int>(identifier.Platforms.Select(x => (int)x))
			};

			return result;
		}

		/// <summary>
		/// Translates an <see cref="XmlElement"/> into an <see cref="XDocument"/>
		/// </summary>
		/// <param name="xmlElement">The element to convert to a <see cref="XDocument"/></param>
		/// <returns>An <see cref="XDocument"/> of the <see cref="XmlElement"/></returns>
		private static XDocument ToXDocument(XmlElement xmlElement)
		{
			using (XmlNodeReader nodeReader = new XmlNodeReader(xmlElement))
			{
				// Moves the reader onto the element so Load starts at content rather than in the
				// initial state.
				nodeReader.MoveToContent();
				return XDocument.Load(nodeReader);
			}
		}
	}
}
