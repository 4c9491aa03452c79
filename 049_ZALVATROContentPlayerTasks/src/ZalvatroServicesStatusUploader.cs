/*
 * Uploads player status, and optionally file listings, to the ZalvaTro Services web API.
 * ExecuteAsync checks that connection properties exist, stamps the upload time and raises a
 * clean-device request without notification. It then gathers one status XML element per profile,
 * with the default profile under a null name. ExecuteStatusUpload registers the player and posts
 * that data. If the server answers 404 for a profile, the cached registration is cleared and the
 * whole upload runs once more. The outcome is reported in one broadcast message of type
 * "StatusUpload".
 */
using System.Xml;

using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using ZalvaTro.WebServicesClient;
using ZalvaTro.WebServicesShared;
using static Logging;

namespace ZALVATRO.ContentPlayerTasks;

using ContentFileInfo = ZalvaTro.WebServicesShared.ContentFileInfo;

internal class ZalvatroServicesStatusUploader : ZalvatroServicesUploaderBase
{
	public ZalvatroServicesStatusUploader(ZalvatroServicesUploadManager zalvatroSvcsUploader) : base(zalvatroSvcsUploader)
	{ }

	public async Task ExecuteAsync(bool includeFileInfo)
	{
		if (ConnectionProperties == null)
		{
			string message = "Can't upload status: ZalvaTro Services connection properties not set.";
			Logger.Error(message);
			BroadcastMessage("StatusUpload", message, null, true);
			return;
		}

		// The time is stamped before any network call, so it records the attempt even if the
		// upload later fails.
		ZalvatroServicesManager.UpdateStatusUploadTime(DateTime.UtcNow);

		CleanDevice(false);

		var profileStatusNodes = new List<Tuple<string, XmlElement>>();
		StatusContainer statusContainer = ZalvatroServicesManager.StatusItemsContainer;
		foreach (KeyValuePair<string, ContentManager.DataModel.PlayerProfile> pair in ZalvatroServicesManager.AllProfiles)
		{
			string profileName = Paths.IsDefaultProfile(pair.Key) ? null : pair.Key;
			XmlElement statusRoot = statusContainer.StatusXmlForProfile(profileName, "SignageStatus");
			profileStatusNodes.Add(Tuple.Create(profileName, statusRoot));
		}

		await ExecuteStatusUpload(includeFileInfo, profileStatusNodes);
	}

	private async Task ExecuteStatusUpload(bool includeFileInfo, List<Tuple<string, XmlElement>> profileStatusNodes)
	{
		try
		{
			PlayerWebApiClient playerClient = CreateZalvaTroServicesPlayerClient(ConnectionProperties!);
			// This is true only when a status post got a 404. The second attempt's return value is
			// ignored, so there is at most one retry.
			bool retry = await ExecuteStatusUploadInternal(includeFileInfo, profileStatusNodes, playerClient);
			if (retry)
			{
				ZalvatroServicesManager.ClearPlayerRegistrationInfo();
				await ExecuteStatusUploadInternal(includeFileInfo, profileStatusNodes, playerClient);
			}
		}
		catch (Exception ex)
		{
			Logger.Error("Status upload: unexpected exception.", ex);
		}
	}

	private async Task<bool> ExecuteStatusUploadInternal(bool includeFileInfo, List<Tuple<string, XmlElement>> profileStatusNodes, PlayerWebApiClient playerClient)
	{
		// this call ensures player is registered and signed in the Services
		bool clearRegistrationAndTryAgain = false;
		ZalvaTro.WebServicesShared.PlayerProfile playerProfile;
		try
		{
			playerProfile = await EnsurePlayerRegisteredAsync(playerClient, ConnectionProperties!);
		}
		catch (Exception ex)
		{
			Logger.Error("Error uploading status.", ex);
			BroadcastMessage("StatusUpload", "Error uploading status: " + ex.Message, null, true);
			// A registration failure is broadcast here and returns false, so it never triggers the
			// re-registration retry.
			return clearRegistrationAndTryAgain;
		}

		bool isError = false;
		string message = string.Empty;

		// send status, including file info
		try
		{
			string playerPublicId = playerProfile.PublicId.ToString();

			foreach (Tuple<string, XmlElement> profileNodePair in profileStatusNodes)
			{
				try
				{
					await playerClient.PostProfileStatusAsync(playerPublicId, profileNodePair.Item1, profileNodePair.Item2);
				}
				catch (ContentManager.Util.BasicHttpResponseException ex)
				{
					// Other HTTP errors are logged and flagged per profile and the loop moves on to
					// the next one.
					if (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
					{
						Logger.Info("Status upload: Player not registered on server. Attempting to re-register.");
						clearRegistrationAndTryAgain = true;
						// This returns before any broadcast, and the caller clears the
						// registration and repeats the run from the first profile.
						return clearRegistrationAndTryAgain;
					}
					Logger.Error("Error uploading status.", ex);
					isError = true;
					message += "Status upload error: " + ex.Message;
				}
			}
			if (!isError)
				message += "Status sent.";
		}
		catch (Exception ex)
		{
			// Exceptions that are not BasicHttpResponseException land here and end the profile
			// loop, unlike the per-profile HTTP errors above.
			Logger.Error("Error uploading status.", ex);
			isError = true;
			message += "Status upload error: " + ex.Message;
		}

		// File info is sent only after every profile status was posted without error.
		if (!isError && includeFileInfo)
		{
			try
			{
				ContentFileInfo[] fiArray = ZalvatroServicesManager.ChannelFileInfos(DeploymentUtil.AllChannelIds);

				if (fiArray.Length > 0)
				{
					DateTime whenCollectedUtc = DateTime.UtcNow;

					// The items go in batches of 100, and every batch carries the same collection
					// time.
					IEnumerable<List<ContentFileInfo>> groupedArray = SplitFileInfoArray(fiArray, 100);
					foreach (List<ContentFileInfo> list in groupedArray)
					{
						PostFileInfoRequest req = new PostFileInfoRequest() { FileInfoItems = list, WhenCollected = whenCollectedUtc };
						await playerClient.PostFileInfoAsync(playerProfile.PublicId.ToString(), req);
					}

					message += " File info sent.";
				}
				else
				{
					message += " No file info sent.";
				}
			}
			catch (Exception ex)
			{
				Logger.Error("Error uploading file info.", ex);
				isError = true;
				message += " File info upload error: " + ex.Message;
			}
		}

		BroadcastMessage("StatusUpload", message, null, isError);

		return clearRegistrationAndTryAgain;
	}

	/// <summary>
	/// Splits the array into consecutive lists of at most length items, keeping their order. For
	/// example, 250 items with length 100 give lists of 100, 100 and 50, and an empty array gives
	/// no lists.
	/// </summary>
	private static IEnumerable<List<ContentFileInfo>> SplitFileInfoArray(ContentFileInfo[] fiArray, int length)
	{
		var subsets = new List<List<ContentFileInfo>>();

		if (fiArray.Length > 0)
		{
			var subset = new List<ContentFileInfo>();
			for (int i = 0; i < fiArray.Length; i++)
			{
				subset.Add(fiArray[i]);
				if ((i + 1) % length == 0)
				{
					subsets.Add(subset);
					subset = new List<ContentFileInfo>();
				}
			}

			if (subset.Count > 0)
			{
				subsets.Add(subset);
			}
		}

		return subsets;
	}
}
