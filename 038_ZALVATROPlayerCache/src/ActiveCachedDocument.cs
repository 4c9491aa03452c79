/*
 * Wraps one cached document with the key it was stored under and a thread-safe reference count.
 * The cache raises the count on each hand-out and lowers it on release.
 */
using System.Threading;
using ContentManager.DataModel;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;

#nullable enable

namespace ZALVATRO.PlayerCache;

internal class ActiveCachedDocument
{
	private int _refCount;

	public CachedDocumentKey Key { get; }

	public CachedDocument Document { get; }

	public ActiveCachedDocument(CachedDocument doc)
	{
		Key = new CachedDocumentKey(doc);
		Document = doc;
	}

	public int AddRef()
	{
		// Returns the new count, so callers can act on the value reached without a separate read.
		return Interlocked.Increment(ref _refCount);
	}

	public int Release()
	{
		// A result of zero means no holder remains.
		return Interlocked.Decrement(ref _refCount);
	}

	public bool Matches(CachedDocumentKey key)
	{
		return Key.Matches(key);
	}
}
