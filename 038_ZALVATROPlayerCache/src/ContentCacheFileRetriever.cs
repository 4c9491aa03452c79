/*
 * Gives a file-retriever view of the cache: it requests a document with the file strategy and
 * waits for one synchronous retrieval. It then returns the document's local path and releases the
 * document. The async form runs the same work on a task.
 */
using System;
using System.Threading.Tasks;
using ContentManager.DataModel;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;

#nullable enable

namespace ZALVATRO.PlayerCache;

internal class ContentCacheFileRetriever : IFileRetriever
{
	private readonly ICachedDocumentRequester _requester;

	public ContentCacheFileRetriever(ICachedDocumentRequester requester)
	{
		_requester = requester ?? throw new ArgumentNullException("requester");
	}

	public string? GetFile(DynamicUrl location, IPlayerContext context, TimeSpan updateInterval)
	{
		CachedDocument cachedDocument = _requester.RequestCachedDocument(location, context, StrategyInfo.File, updateInterval).RetrieveOnceSync();
		// The path is read before the document is released, since it cannot be used afterwards.
		string? localPath = cachedDocument.LocalPath;
		cachedDocument.Release();
		return localPath;
	}

	public async Task<string?> GetFileAsync(DynamicUrl location, IPlayerContext context, TimeSpan updateInterval)
	{
		// Runs the blocking call on a separate task instead of making the retrieval itself
		// asynchronous.
		return await Task.Factory.StartNew(() => GetFile(location, context, updateInterval));
	}
}
