/*
 * Runs immediate-URL downloads through a shared DownloadService and allows at most one active
 * downloader per channel, matching channel ids with Paths.AreChannelIdsEqual. One lock guards the
 * list of active downloaders, and that list backs IsBusy and IsChannelBusy.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using ZALVATRO.PlayerCache;

namespace ZALVATRO.ContentPlayerTasks;

internal class ImmediateDownloadManager
{
	private readonly DownloadService _downloadService;
	private readonly object _lock = new();
	private readonly List<ImmediateUrlsDownloader> _downloaders = new();

	public ImmediateDownloadManager(DownloadService downloadService)
	{
		_downloadService = downloadService ?? throw new ArgumentNullException(nameof(downloadService));
	}

	public bool IsBusy
	{
		get
		{
			lock( _lock )
			{
				return _downloaders.Any();
			}
		}
	}

	public bool IsChannelBusy(string channelId)
	{
		lock( _lock )
		{
			return _downloaders.Exists(d => Paths.AreChannelIdsEqual(d.ChannelId, channelId));
		}
	}

	public async Task<DeploymentReceivedEventArgs> CacheImmediateDownloadUrls(string channelId, DeploymentData newData, DeploymentAttributes? newAttributes, DynamicActivationData newActivation)
	{
		ImmediateUrlsDownloader downloader;

		lock( _lock )
		{
			// IsChannelBusy takes the same lock again, which works because C# locks are reentrant.
			// Doing the check and the Add under one lock stops two callers from claiming the same
			// channel.
			if( IsChannelBusy(channelId) )
			{
				throw new InvalidOperationException("Channel " + channelId + " is already being downloaded.");
			}

			downloader = new ImmediateUrlsDownloader(channelId, newData, newAttributes, newActivation);
			_downloaders.Add(downloader);
		}

		DeploymentReceivedEventArgs result;
		try
		{
			result = await downloader.Execute(_downloadService);
		}
		finally
		{
			lock( _lock )
			{
				// Removed even if Execute throws, so the channel does not stay busy.
				_downloaders.Remove(downloader);
			}
		}

		return result;
	}
}
