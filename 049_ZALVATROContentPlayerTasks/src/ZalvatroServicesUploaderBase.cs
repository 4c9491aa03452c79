/*
 * Serves as the base for uploaders that work through a ZalvatroServicesUploadManager. Its members
 * pass messages, clean-device requests, registration and connection properties through to that
 * manager. It also builds the player web client from given connection properties.
 */
using ContentManager.DataModel;
using ZalvaTro.WebServicesClient;
using ZalvaTro.WebServicesShared;

namespace ZALVATRO.ContentPlayerTasks;

internal abstract class ZalvatroServicesUploaderBase
{
	private readonly ZalvatroServicesUploadManager _zalvatroServicesManager;
	private readonly object _lock = new object();

	public ZalvatroServicesUploaderBase(ZalvatroServicesUploadManager zalvatroServicesManager)
	{
		_zalvatroServicesManager = zalvatroServicesManager;
	}

	protected void BroadcastMessage(string messageType, string message, Exception? error, bool isError)
	{
		_zalvatroServicesManager.BroadcastMessage(messageType, message, error, isError);
	}

	protected void CleanDevice(bool notify)
	{
		_zalvatroServicesManager.CleanDevice(notify);
	}

#pragma warning disable
	protected async Task<ZalvaTro.WebServicesShared.PlayerProfile?> EnsurePlayerRegisteredAsync(PlayerWebApiClient playerClient, SftpConnectionProperties zalvatroServicesConnectionProps)
	{
		return await _zalvatroServicesManager.EnsurePlayerRegisteredAsync(playerClient, zalvatroServicesConnectionProps);
	}
#pragma warning restore

	protected SftpConnectionProperties? ConnectionProperties
	{
		get { return _zalvatroServicesManager.ZalvatroServicesConnectionProperties; }
	}

	protected ZalvatroServicesUploadManager ZalvatroServicesManager => _zalvatroServicesManager;
	protected ZALVATRO.UtilWebApiClient.IHttpClientFactory? ClientFactory => _zalvatroServicesManager.ClientFactory;
	/// <summary>
	/// This lock object belongs to each uploader instance and is separate from the manager's own
	/// lock.
	/// </summary>
	protected object Lock => _lock;

	protected PlayerWebApiClient CreateZalvaTroServicesPlayerClient(SftpConnectionProperties props)
	{
		if (props == null)
			throw new ArgumentNullException("props");

		var uri = new Uri(props.Hostname);

		return new PlayerWebApiClient(props.Hostname, uri.Port, props.Username, props.Password, ClientFactory);
	}
}
