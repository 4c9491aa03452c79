/*
 * Locates a content item's file and reports it through FileRetrieved, either as a path used in
 * place or as a local copy from the download cache. RetrieveAsync chooses the location and runs
 * RetrieveCore on a worker task. RetrieveCore asks ShouldAccessDirectly whether the path can be
 * used as is; otherwise it registers a cache request whose result arrives at once or later through
 * the CachedDocument callbacks. HaveCachedDoc records that a cached copy was delivered, which
 * makes CachedDocumentChanging refuse further updates until the next RetrieveAsync.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ContentManager.DataModel;
using ContentManager.Util;
using static ContentManager.Util.IO;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using static Logging;


namespace Signage.Assets;

public class FileBasedAssets : BaseAssets
{
	#region Fields

	/// <summary>
	/// Set once a cached copy has been handed out; cleared at the start of each retrieval.
	/// </summary>
	private bool _haveCachedDoc;

	private readonly object _lock = new();
	/// <summary>
	/// When true, non-file locations with CurrentLocation deployment are also used in place instead
	/// of through the cache.
	/// </summary>
	private bool _canDirectlyAccessUri = true;

	#endregion


	#region Constructors

	public FileBasedAssets(Content content, IPlayerContext context)
		: base(content, context)
	{
	}

	#endregion


	#region Properties

	protected bool HaveCachedDoc
	{
		get
		{
			lock (_lock)
			{
				return _haveCachedDoc;
			}
		}
		set
		{
			lock (_lock)
			{
				_haveCachedDoc = value;
			}
		}
	}

	public bool CanDirectlyAccessUri
	{
		get
		{
			lock (_lock)
			{
				return _canDirectlyAccessUri;
			}
		}
		set
		{
			lock (_lock)
			{
				_canDirectlyAccessUri = value;
			}
		}
	}

	#endregion


	#region Methods

	public void RetrieveAsync(QueryContainer? arguments)
	{
		HaveCachedDoc = false;

		var location = arguments == null ? null : GetLocationFromArguments(arguments);

		location ??= Content.DynamicUrl;

		Task.Factory.StartNew(RetrieveCore, location);
	}

	private void RetrieveCore(object? arg)
	{
		if (IsDisposed)
		{
			return;
		}

		var location = (DynamicUrl)arg!;

		bool directlyAccess;
		string? path = null;
		try
		{
			directlyAccess = ShouldAccessDirectly(location, out path);
		}
		catch (Exception error)
		{
			// For CurrentLocation items the failure is reported and retrieval stops; any other
			// behavior falls through to the cache lookup.
			if (IsBehaviorCurrentLocation(location))
			{
				OnError(error, null);
				return;
			}
			else
			{
				Logger.Error("Error accessing source file. Will attempt to find in cache.", error);
				directlyAccess = false;
			}
		}

		if (directlyAccess)
		{
			OnFileRetrieved(CreateFileRetrievedArgument(path!));
			return;
		}

		var start = DateTime.Now;
		var cachedDocRequest = RequestCachedDocument(location, StrategyInfo.Any, Content.UpdateInterval);
		CachedDocument? cachedDoc;
		bool synchronous;
		// Disposal is checked again because the direct-access check may have taken time; the cache
		// request is registered only while the object is live.
		lock (_lock)
		{
			if (IsDisposed)
			{
				return;
			}

			cachedDoc = RetrieveDocument(cachedDocRequest, out synchronous);
		}
		if (synchronous)
		{
			HandleCachedFileUpdate(cachedDoc);
		}
		else
		{
			// A pending result normally arrives later through CachedDocumentChanged; only a
			// document already in its failure timeout is reported as unavailable now.
			if (cachedDoc.IsInFailureTimeout(start))
			{
				HandleAssetNotAvailable("Unable to retrieve file-based asset.");
			}
		}
	}

	/// <summary>
	/// Returns true with path set when the file can be opened where it is. Example: an absolute
	/// file URI on a network share is not on a local drive, so it goes to the cache unless the
	/// location is CurrentLocation, where the resolved URL string is used. A relative path counts
	/// only if FindFile locates it.
	/// </summary>
	private bool ShouldAccessDirectly(DynamicUrl location, out string? path)
	{
		bool needsCached;
		path = null;
		var isLocalFile = DynamicUrlUtil.IsFile(location, Context, out var uriRef);
		if (isLocalFile && uriRef != null!)
		{
			if (uriRef.IsAbsoluteUri)
			{
				path = uriRef.OriginalString;
				needsCached = IO.IsOnLocalDrive(path);
			}
			else
			{
				path = DynamicUrlUtil.FindFile(location, Context);
				needsCached = !string.IsNullOrEmpty(path);
			}

			if (needsCached)
			{
				IO.RequireFileExists(path!);
			}
		}
		else
		{
			needsCached = false;
		}

		if (!needsCached)
		{
			if (isLocalFile || CanDirectlyAccessUri)
			{
				if (IsBehaviorCurrentLocation(location))
				{
					var resolved = DynamicUrlUtil.GetResolved(location, Context);
					path = DynamicUrlUtil.ToUrlString(resolved, Context);
					needsCached = true;
				}
			}
		}

		if (!needsCached)
		{
			path = null;
		}

		return needsCached;
	}

	protected virtual bool IsBehaviorCurrentLocation(DynamicUrl location)
	{
		return location.DeploymentBehavior == DeploymentBehavior.CurrentLocation;
	}

	private void HandleCachedFileUpdate(CachedDocument cachedFile)
	{
		if (IsDisposed)
		{
			return;
		}

		if (cachedFile.HasContent)
		{
			// A cached document that refers to other content is followed by retrieving that
			// content's URL on a new task.
			if (cachedFile.Strategy is ContentStrategy strategy)
			{
				Task.Factory.StartNew(RetrieveCore, strategy.RefedContent.DynamicUrl);
			}
			else
			{
				HaveCachedDoc = true;
				OnFileRetrieved(CreateFileRetrievedArgument(cachedFile.LocalPath!));
			}
		}
		else
		{
			var message = $"{Content.Name}: Unable to retrieve document at \"{cachedFile.DynamicUrl}\".";
			OnError(new AssetsErrorEventArgs(new RuntimeError(message)));
		}
	}

	#endregion


	#region Events

	/// <summary>
	/// Occurs when a file is successfully retrieved.
	/// </summary>
	public event EventHandler<FieldEventArgs<FileBasedAssetsInfo>>? FileRetrieved;

	/// <summary>
	/// Raises the <see cref="FileRetrieved"/> event.
	/// </summary>
	protected virtual void OnFileRetrieved(FieldEventArgs<FileBasedAssetsInfo> e)
	{
		FileRetrieved?.Invoke(this, e);
	}

	private static FieldEventArgs<FileBasedAssetsInfo> CreateFileRetrievedArgument(string path)
	{
		var info = new FileBasedAssetsInfo(new FileInfo(path), path);
		return FieldEventArgs.Create(info);
	}

	#endregion


	#region CacheRetrievalCallback

	public override void CachedDocumentChanging(CachedDocument doc, object? currentContent, object? proposedContent, ref CachedDocumentChangingResult result)
	{
		if (IsDisposed)
		{
			return;
		}

		if (result == CachedDocumentChangingResult.Pending)
		{
			// We will be replacing this original.
			return;
		}

		// Only Success is altered: once a copy has been delivered for this retrieval, the change
		// is answered with Failure; other results are left as they are.
		if (result == CachedDocumentChangingResult.Success)
		{
			if (HaveCachedDoc)
			{
				// Don't need to do anything with this update.
				result = CachedDocumentChangingResult.Failure;
			}
		}
	}

	public override void CachedDocumentError(CachedDocument doc, Exception error)
	{
		if (IsDisposed)
		{
			return;
		}

		if (doc.HasContent)
		{
			// Do nothing because we've already got the original.
		}
		else
		{
			OnError(error, PathForCachedDocument(doc));
		}
	}

	public override void CachedDocumentChanged(CachedDocument doc, object? content)
	{
		if (IsDisposed)
		{
			return;
		}

		HandleCachedFileUpdate(doc);
	}

	#endregion
}
