/*
 * Fetches an image through the download cache and raises CachedImageChanged each time the cached
 * copy becomes available or changes. The event carries no image, so listeners must obtain it
 * elsewhere.
 */
using System;
using ContentManager.DataModel;
using ZalvaTro.Base;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;


namespace Signage.Assets;

public class ImagePlayerAssets : BaseAssets
{
	#region Constructors

	public ImagePlayerAssets(ImageContent content, IPlayerContext context)
		: base(content, context)
	{
	}

	#endregion


	#region Properties

	private ImageContent TypedContent => (ImageContent)Content;

	#endregion


	public void RetrieveImageAsync(DynamicUrl dynamicUrl, SizeI? desiredSize)
	{
		var start = DateTime.Now;
		// The desired size is passed into the strategy. A synchronous result raises
		// CachedImageChanged at once, while a pending one waits for CachedDocumentChanged unless
		// it is already in its failure timeout.
		var cachedDocRequest = RequestCachedDocument(dynamicUrl, StrategyInfo.AnyWithSize(desiredSize), TypedContent.UpdateInterval);
		var cachedDoc = RetrieveDocument(cachedDocRequest, out var synchronous);
		if (synchronous)
		{
			HandleCachedDocumentUpdate(cachedDoc);
		}
		else
		{
			if (cachedDoc.IsInFailureTimeout(start))
			{
				HandleAssetNotAvailable($"{TypedContent}: Unable to retrieve media.");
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

		HandleCachedDocumentUpdate(doc);
	}

	/// <summary>
	/// Every delivered update, including repeats of the same document, raises the event.
	/// </summary>
	private void HandleCachedDocumentUpdate(CachedDocument cachedDoc)
	{
		if (IsDisposed)
		{
			return;
		}

		OnCachedImageChanged(EventArgs.Empty);
	}

	#region Events

	public event EventHandler? CachedImageChanged;

	protected virtual void OnCachedImageChanged(EventArgs e)
	{
		CachedImageChanged?.Invoke(this, e);
	}

	#endregion
}
