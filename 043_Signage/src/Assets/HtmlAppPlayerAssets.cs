/*
 * Delivers a packaged HTML app: the whole app is fetched through the cache with the HtmlApp
 * strategy, and the browser is pointed at its index file.
 */
using System;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using Signage.Browser;


namespace Signage.Assets;

internal class HtmlAppPlayerAssets : HtmlPlayerAssets
{
	#region Constructors

	public HtmlAppPlayerAssets(HtmlAppContent content, IPlayerContext context)
		: base(content, context)
	{
	}

	#endregion


	protected new HtmlAppContent TypedContent => (HtmlAppContent)Content;

	protected override void HandleCachedDocumentUpdate(CachedDocument cachedDoc)
	{
		if (IsDisposed)
		{
			return;
		}

		// The HtmlApp strategy supplies the index file; a null path means no usable app and is
		// reported as unavailable.
		var indexFilePath = ((HtmlAppStrategy)cachedDoc.Strategy).IndexFilePath;
		if (indexFilePath == null)
		{
			HandleAssetNotAvailable($"{TypedContent}: Unable to retrieve HTML app at {cachedDoc.DynamicUrl}");
			return;
		}

		var docInfo = new BrowserDocumentInfo(new DynamicUrl(indexFilePath).ToUri(Context));
		OnDocumentInfoChanged(FieldEventArgs.Create(docInfo));
	}

	/// <summary>
	/// Arguments are ignored here; the content's own URL is always requested.
	/// </summary>
	public override void RetrieveHtmlAsync(QueryContainer? arguments)
	{
		// Context events are hooked before the cache request is registered.
		HookContextEvents();

		var start = DateTime.Now;
		var cachedDocRequest = RequestCachedDocument(TypedContent.DynamicUrl, StrategyInfo.HtmlApp, TypedContent.UpdateInterval);
		var cachedDoc = RetrieveDocument(cachedDocRequest, out var synchronous);
		if (synchronous)
		{
			HandleCachedDocumentUpdate(cachedDoc);
		}
		else
		{
			if (cachedDoc.IsInFailureTimeout(start))
			{
				HandleAssetNotAvailable($"{TypedContent}: Unable to retrieve HTML app.");
			}
		}
	}
}
