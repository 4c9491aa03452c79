using System;
using ContentManager.DataModel;

namespace ContentManager.Services.WebApiDataService
{
	/// <summary>
	/// Body of the lock calls of the hosted data service; Operation None only asks for the lock
	/// state.
	/// </summary>
	public class LockRequest
	{
		public LockRequest()
		{
		}

		public LockRequest(Guid userId, string systemUserName, string machineName, LockOperation operation)
		{
			UserId = userId;
			SystemUserName = systemUserName;
			MachineName = machineName;
			Operation = operation;
		}

		public Guid UserId { get; set; }

		public string SystemUserName { get; set; }

		public string MachineName { get; set; }

		public LockOperation Operation { get; set; }
	}

	/// <summary>
	/// Asks whether any of the given entities has a newer version than the one the caller holds;
	/// EntityIds and EntityVersions pair up by index.
	/// </summary>
	public class StorageHasUpdatesRequest
	{
		public StorageHasUpdatesRequest()
		{
		}

		public StorageHasUpdatesRequest(StorageVersionInfo storageVersion, Guid[] entityIds, long[] entityVersions)
		{
			StorageVersion = storageVersion;
			EntityIds = entityIds;
			EntityVersions = entityVersions;
		}

		public StorageVersionInfo StorageVersion { get; set; }

		public Guid[] EntityIds { get; set; }

		public long[] EntityVersions { get; set; }
	}

	/// <summary>
	/// Stores a player's published deployment. Only the player's id and its channel version are
	/// sent, which is all the store keeps of the player.
	/// </summary>
	public class SetPublishedSignRequest
	{
		public SetPublishedSignRequest()
		{
		}

		public SetPublishedSignRequest(Channel player, string deploymentDataXml, StorageVersionInfo version)
		{
			PlayerId = player.UniqueId;
			ChannelVersionNumber = player.LogicalVersion.Version;
			DeploymentDataXml = deploymentDataXml;
			Version = version;
		}

		public Guid PlayerId { get; set; }

		public long ChannelVersionNumber { get; set; }

		public string DeploymentDataXml { get; set; }

		public StorageVersionInfo Version { get; set; }
	}

	/// <summary>
	/// One page of a history query: PageSize items from StartIndex on.
	/// </summary>
	public class PageRequest
	{
		public PageRequest()
		{
		}

		public PageRequest(int startIndex, int pageSize)
		{
			StartIndex = startIndex;
			PageSize = pageSize;
		}

		public int StartIndex { get; set; }

		public int PageSize { get; set; }
	}
}
