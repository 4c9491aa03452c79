/*
 * Adds layout images to event list data: RetrieveAsync starts the busy background and background
 * downloads before the base data retrieval. Each image has a flag, guarded by _imageLock, that
 * stops a second download while one is running. OnBackgroundImageRetrieved clears and pulses the
 * background flag, which lets WaitForBackgroundImages block until it finishes. Control panel
 * content gets an empty data set instead of a query.
 */
using System;
using System.Threading.Tasks;
using ContentManager.DataModel;
using ContentManager.DataModel.Progressive;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using static Logging;


namespace Signage.Assets;

public class LiveDataPlayerAssets : LiveDataAssets
{
	private bool _isDownloadingBackgroundImage;
	private bool _isDownloadingBusyBackgroundImage;

	private CachedDocument? _busyBackground;

	private readonly object _imageLock = new();

	public LiveDataPlayerAssets(Content content, IPlayerContext context, SizeI? desiredBackgroundSize = null, int? dataHashCode = null)
		: base(content, context, desiredBackgroundSize, dataHashCode)
	{
	}

	private EventListContent TypedContent => (EventListContent)Content;

	public override void RetrieveDataAsync(Event? sourceEvent, QueryContainer? arguments)
	{
		// Control panel content never creates a retriever; an empty event list is raised on a
		// worker task instead.
		if (Content is ControlPanelContent)
		{
			_ = Task.Factory.StartNew(() =>
			{
				var e = new LiveDataEventArgs(Array.Empty<Event>(), new GroupByCriteria(), false, 0);
				OnDataUpdated(e);
			});
		}
		else
		{
			base.RetrieveDataAsync(sourceEvent, arguments);
		}
	}

	#region Busy Background

	public CachedDocument? BusyBackground
	{
		get
		{
			lock (_imageLock)
			{
				return _busyBackground;
			}
		}
	}

	private void RetrieveBusyBackgroundAsync()
	{
		if (DynamicUrl.IsNullOrEmpty(TypedContent.Layout.BusyBackground) == false)
		{
			lock (_imageLock)
			{
				if (_isDownloadingBusyBackgroundImage)
				{
					return;
				}

				_isDownloadingBusyBackgroundImage = true;

				// Registered inside the lock so that the flag and the request start together.
				RequestCachedDocument(TypedContent.Layout.BusyBackground!, StrategyInfo.AnyWithSize(DesiredBackgroundSize))
					.RetrieveOnceAsync(HandleBusyBackgroundRetrieved);
			}
		}
	}

	private void HandleBusyBackgroundRetrieved(CachedDocument image, Exception? error)
	{
		if (IsDisposed)
		{
			return;
		}

		lock (_imageLock)
		{
			// Cleared even on failure so the next RetrieveAsync tries again.
			_isDownloadingBusyBackgroundImage = false;

			if (!image.HasContent)
			{
				Logger.Error($"LiveDataPlayerAssets: Error retrieving busy background at \"{image.DynamicUrl}\".", error);
				return;
			}

			_busyBackground = image;
		}

		OnBusyBackgroundRetrieved(EventArgs.Empty);
	}

	public event EventHandler? BusyBackgroundRetrieved;

	protected virtual void OnBusyBackgroundRetrieved(EventArgs e)
	{
		BusyBackgroundRetrieved?.Invoke(this, e);
	}

	#endregion

	#region Background

	private void RetrieveBackgroundAsync()
	{
		var backgroundUrl = TypedContent.Layout.Background;

		if (DynamicUrl.IsNullOrEmpty(backgroundUrl) == false)
		{
			lock (_imageLock)
			{
				if (_isDownloadingBackgroundImage)
				{
					return;
				}

				_isDownloadingBackgroundImage = true;
			}

			RetrieveBackgroundImageAsync(backgroundUrl!);
		}
	}

	protected override void OnBackgroundImageRetrieved(EventArgs e)
	{
		lock (_imageLock)
		{
			_isDownloadingBackgroundImage = false;
			System.Threading.Monitor.Pulse(_imageLock);
		}

		base.OnBackgroundImageRetrieved(e);
	}

	/// <summary>
	/// Returns true at once when no background download is running and true after it finishes, but
	/// false if any single wait reaches timeout; each wait restarts the timeout.
	/// </summary>
	public bool WaitForBackgroundImages(TimeSpan timeout)
	{
		lock (_imageLock)
		{
			var waitResult = true;
			while (_isDownloadingBackgroundImage)
			{
				waitResult = System.Threading.Monitor.Wait(_imageLock, timeout);
				if (waitResult == false)
				{
					break;
				}
			}

			return waitResult;
		}
	}
	#endregion

	public override void RetrieveAsync(Event? sourceEvent, QueryContainer? arguments)
	{
		RetrieveBusyBackgroundAsync();
		RetrieveBackgroundAsync();
		base.RetrieveAsync(sourceEvent, arguments);
	}
}
