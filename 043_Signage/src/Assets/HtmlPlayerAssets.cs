/*
 * Resolves an HTML content item to something the browser can load and reports it through
 * DocumentInfoChanged. RetrieveHtmlAsync finds the location, uses it directly for CurrentLocation,
 * PerDevice and PerGroup deployment, and otherwise goes through the download cache. Cache results
 * arrive either at once or through CachedDocumentChanged, and both routes end in
 * HandleCachedDocumentUpdate. UseDocumentText bypasses retrieval and supplies markup directly.
 */
using System;
using ContentManager.DataModel;
using ContentManager.Util;
using static ContentManager.Util.IO;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using Signage.Browser;


namespace Signage.Assets;

public class HtmlPlayerAssets : BaseAssets
{
	#region Constructors

	public HtmlPlayerAssets(HtmlContent content, IPlayerContext context)
		: base(content, context)
	{
	}

	#endregion


	protected virtual HtmlContent TypedContent => (HtmlContent)Content;

	public virtual void RetrieveHtmlAsync(QueryContainer? arguments)
	{
		var location = GetLocationFromArguments(arguments) ?? TypedContent.DynamicUrl.GetResolved(Context);

		var url = location.ToUri(Context);

		// Relative and file URIs are replaced by whatever FindFileOrDirectory locates for the
		// path; nothing found leaves url null and produces a Path not found error. An empty path
		// keeps the original URI.
		if (url.IsAbsoluteUri == false || url.IsFile)
		{
			var path = location.Path;
			if (!string.IsNullOrEmpty(path))
			{
				var foundPath = DynamicUrlUtil.FindFileOrDirectory(path, Context, true, false);
				url = string.IsNullOrEmpty(foundPath) ? null : new Uri(foundPath);
			}
		}

		if (url == null)
		{
			OnError(new AssetsErrorEventArgs(new RuntimeError($"Path not found: {location.Path}")));
			return;
		}

		if (location.DeploymentBehavior is DeploymentBehavior.CurrentLocation or DeploymentBehavior.PerDevice or DeploymentBehavior.PerGroup)
		{
			var info = new BrowserDocumentInfo(url);
			OnDocumentInfoChanged(FieldEventArgs.Create(info));
		}
		else
		{
			var start = DateTime.Now;

			location.CacheData = false;
			var cachedDocRequest = RequestCachedDocument(location, StrategyInfo.File, TypedContent.UpdateInterval);
			var cachedDoc = RetrieveDocument(cachedDocRequest, out var synchronous);
			if (synchronous)
			{
				HandleCachedDocumentUpdate(cachedDoc);
			}
			else
			{
				if (cachedDoc.IsInFailureTimeout(start))
				{
					HandleAssetNotAvailable($"{TypedContent}: Unable to retrieve HTML.");
				}
			}
		}
	}

	/// <summary>
	/// Errors after content has arrived keep the existing copy; only a document with no content
	/// reports an error.
	/// </summary>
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

	protected virtual void HandleCachedDocumentUpdate(CachedDocument cachedFile)
	{
		if (IsDisposed)
		{
			return;
		}

		var path = cachedFile.LocalPath;
		// Prefers the cached local copy; with no local path the browser gets the original URL
		// instead.
		var docInfo = new BrowserDocumentInfo((string.IsNullOrEmpty(path) ? cachedFile.DynamicUrl : new DynamicUrl(path)).ToUri(Context));

		OnDocumentInfoChanged(FieldEventArgs.Create(docInfo));
	}

	/// <summary>
	/// Occurs when the document info changes.
	/// </summary>
	public event EventHandler<FieldEventArgs<BrowserDocumentInfo>>? DocumentInfoChanged;

	/// <summary>
	/// Raises the <see cref="DocumentInfoChanged"/> event.
	/// </summary>
	protected virtual void OnDocumentInfoChanged(FieldEventArgs<BrowserDocumentInfo> e)
	{
		DocumentInfoChanged?.Invoke(this, e);
	}

	/// <summary>
	/// Raises DocumentInfoChanged with the markup itself rather than a URI.
	/// </summary>
	public void UseDocumentText(string documentText)
	{
		var docInfo = new BrowserDocumentInfo(documentText);
		OnDocumentInfoChanged(FieldEventArgs.Create(docInfo));
	}
}
