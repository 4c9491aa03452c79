/*
 * Keeps an in-memory, size-bounded set of cached documents in use, plus records of documents moved
 * out of memory, and manages their local copy directory. The active list is kept in use order:
 * lookups move a hit to the end and eviction takes from the front, so the least recently used go
 * first. Evicted or replaced documents become inactive records, which are reused when an equal
 * document is later activated. A single lock guards both lists. Most disposal of evicted documents
 * happens after the main lock section.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using static Logging;
using static System.Math;

#nullable enable

namespace ZALVATRO.PlayerCache;

internal partial class ContentCache : IDisposable
{
	/// <summary>
	/// Guards both document lists and the maximum count; helper methods re-enter it, which works
	/// because the lock is reentrant.
	/// </summary>
	private readonly object _lock = new object();

	public IFilePermissionsHandler PermissionsHandler { get; }

	/// <summary>
	/// Records for documents removed from memory; at most one per document is kept, and a duplicate
	/// is discarded on deactivation.
	/// </summary>
	private readonly List<InactiveCachedDocument> _inactiveDocuments = new List<InactiveCachedDocument>();

	/// <summary>
	/// Upper bound for the active list; it may be lowered by ReduceMemoryPressure.
	/// </summary>
	private int _maxDocumentCount;

	/// <summary>
	/// Ordered from least to most recently used.
	/// </summary>
	private readonly List<ActiveCachedDocument> _activeDocuments;

	private readonly SizeI _maxImageSize = new SizeI(100, 100);

	/// <summary>
	/// Assigned through the LocalCopyDirectory setter in the constructor.
	/// </summary>
	private string _localCopyDirectory = null!;

	private bool _isDisposed;

	public ContentCache(int maxDocumentCount, string localCopyDirectory, IFilePermissionsHandler permissionsHandler)
	{
		// A negative limit falls back to 50; zero is accepted as given.
		if (maxDocumentCount < 0)
		{
			_maxDocumentCount = 50;
			Logging.Logger.Error($"Invalid value for maxDocumentCount: {maxDocumentCount}. Using default of {_maxDocumentCount}.");
		}
		else
		{
			_maxDocumentCount = maxDocumentCount;
		}
		LocalCopyDirectory = localCopyDirectory ?? throw new ArgumentNullException("localCopyDirectory");
		PermissionsHandler = permissionsHandler ?? throw new ArgumentNullException("permissionsHandler");
		_activeDocuments = new List<ActiveCachedDocument>(_maxDocumentCount);
	}

	public int DocumentCount
	{
		get
		{
			lock (_lock)
			{
				return _activeDocuments.Count;
			}
		}
	}

	public static IEnumerable<string> DiskFiles(string directory)
	{
		if (!Directory.Exists(directory))
		{
			return Enumerable.Empty<string>();
		}
		// Shortcut sidecar files are left out, so only content files are listed.
		return from f in Directory.GetFiles(directory)
		       where !f.EndsWith(CachedDocumentLink.DefaultExtension, StringComparison.OrdinalIgnoreCase)
		       select f;
	}

	internal CachedDocument GetOrCreate(DynamicUrl url, TimeSpan updateInterval, IPlayerContext context, IDownloadService downloadService, StrategyInfo strategyInfo, bool forSyncOperation)
	{
		ArgumentNullException.ThrowIfNull(url, "url");
		ArgumentNullException.ThrowIfNull(context, "context");
		ArgumentNullException.ThrowIfNull(strategyInfo, "strategyInfo");
		CachedDocumentKey key = new CachedDocumentKey(url, context, strategyInfo);
		CachedDocument result;
		bool isNewDocument;
		IEnumerable<ActiveCachedDocument> evictedDocuments = Enumerable.Empty<ActiveCachedDocument>();
		lock (_lock)
		{
			// Non-cacheable URLs skip the lookup and always get a new document. That document is
			// never added to the active list.
			ActiveCachedDocument? activeCachedDocument = (url.CanCache() ? FindActiveDocumentAndPromote(key) : null);
			if (activeCachedDocument == null)
			{
				// Sync operations get the synchronous document subclass; both share a fresh
				// service bound to this cache.
				CachedDocument cachedDocument = (forSyncOperation ? new CachedDocumentSync(CreateCachedDocumentService(), url, updateInterval, context, downloadService, strategyInfo) : new CachedDocument(CreateCachedDocumentService(), url, updateInterval, context, downloadService, strategyInfo));
				activeCachedDocument = ActivateDocument(cachedDocument);
				if (url.CanCache())
				{
					// Adding may evict older documents to stay under the limit; they are collected
					// here and deactivated after the lock is released.
					evictedDocuments = AddDocument(activeCachedDocument);
				}
				isNewDocument = true;
			}
			else
			{
				activeCachedDocument.Document.UpdateInterval = updateInterval;
				isNewDocument = false;
			}
			// Each caller that gets a document adds one reference, which ReleaseDocument later
			// removes.
			activeCachedDocument.AddRef();
			result = activeCachedDocument.Document;
		}
		foreach (ActiveCachedDocument evictedDocument in evictedDocuments)
		{
			DeactivateDocument(evictedDocument);
		}
		// Permanent and request-permanent deployment ask the document to prefer permanent storage,
		// but only for cacheable URLs.
		if ((url.DeploymentBehavior == DeploymentBehavior.Permanent || url.DeploymentBehavior == DeploymentBehavior.RequestPermanent) && url.CanCache())
		{
			result.PreferPermanentStorage();
		}
		if (isNewDocument)
		{
			// New documents are initialized after the lock is released. Reused ones instead take
			// the new interval and refresh from their permanent local copy.
			result.Initialize();
		}
		else
		{
			result.UpdateInterval = updateInterval;
			result.UpdateFromPermanentLocalCopy();
		}
		return result;
	}

	/// <summary>
	/// Looks up without adding a reference, but still moves a hit to the most-recently-used end.
	/// </summary>
	internal CachedDocument? Get(DynamicUrl url, IPlayerContext context, StrategyInfo strategyInfo)
	{
		ArgumentNullException.ThrowIfNull(url, "url");
		ArgumentNullException.ThrowIfNull(context, "context");
		ArgumentNullException.ThrowIfNull(strategyInfo, "strategyInfo");
		CachedDocumentKey key = new CachedDocumentKey(url, context, strategyInfo);
		CachedDocument? result;
		lock (_lock)
		{
			ActiveCachedDocument? activeCachedDocument = (url.CanCache() ? FindActiveDocumentAndPromote(key) : null);
			CachedDocument? document;
			if (activeCachedDocument != null)
			{
				document = activeCachedDocument.Document;
			}
			else
			{
				document = null;
			}
			result = document;
		}
		return result;
	}

	internal void StoreDocument(DynamicUrl url, IPlayerContext context, IDownloadService downloadService, StrategyInfo strategyInfo, Stream stream)
	{
		ArgumentNullException.ThrowIfNull(url, "url");
		ArgumentNullException.ThrowIfNull(context, "context");
		ArgumentNullException.ThrowIfNull(strategyInfo, "strategyInfo");
		if (!url.CanCache())
		{
			return;
		}
		CachedDocumentKey key = new CachedDocumentKey(url, context, strategyInfo);
		IEnumerable<ActiveCachedDocument> removedDocuments;
		lock (_lock)
		{
			// Any document already stored under the key is removed and deactivated, so the stream
			// always yields a fresh document.
			ActiveCachedDocument? activeCachedDocument = FindActiveDocument(key);
			if (activeCachedDocument != null)
			{
				_activeDocuments.Remove(activeCachedDocument);
				DeactivateDocument(activeCachedDocument);
			}
			// Built from the supplied stream with a zero update interval.
			CachedDocument cachedDocument = new CachedDocument(CreateCachedDocumentService(), url, TimeSpan.Zero, context, downloadService, strategyInfo, stream);
			activeCachedDocument = ActivateDocument(cachedDocument);
			removedDocuments = AddDocument(activeCachedDocument);
		}
		DeactivateDocuments(removedDocuments);
	}

	private ICachedDocumentService CreateCachedDocumentService()
	{
		return new CachedDocumentService(this);
	}

	private static void DisposeActiveDocument(ActiveCachedDocument activeDoc)
	{
		activeDoc.Document.Dispose();
	}

	private void DeactivateDocument(ActiveCachedDocument activeDoc)
	{
		// The inactive record is created from the document before it is disposed.
		InactiveCachedDocument inactiveCachedDocument = new InactiveCachedDocument(activeDoc.Document);
		InactiveCachedDocument? inactiveCachedDocument2;
		lock (_lock)
		{
			// If a record for this document already exists it is replaced, and the old one is
			// logged and discarded.
			inactiveCachedDocument2 = PluckInactiveDocument(activeDoc.Document);
			_inactiveDocuments.Add(inactiveCachedDocument);
		}
		if (inactiveCachedDocument2 != null)
		{
			Logger.Error((object)("DeactivateDocument: inactive document for \"" + (((object)activeDoc.Document.DynamicUrl)?.ToString() ?? "") + "\" already exists. Discarding."));
			DisposeInactiveDocument(inactiveCachedDocument2);
		}
		// The active wrapper's document is disposed last, after its inactive record is stored.
		DisposeActiveDocument(activeDoc);
	}

	private ActiveCachedDocument? FindActiveDocumentAndPromote(CachedDocumentKey key)
	{
		lock (_lock)
		{
			ActiveCachedDocument? activeCachedDocument = FindActiveDocument(key);
			if (activeCachedDocument != null)
			{
				_activeDocuments.Remove(activeCachedDocument);
				_activeDocuments.Add(activeCachedDocument);
			}
			return activeCachedDocument;
		}
	}

	private ActiveCachedDocument? FindActiveDocument(CachedDocumentKey key)
	{
		lock (_lock)
		{
			// Searches from the end, so the most recently used match is found first.
			for (int num = _activeDocuments.Count - 1; num >= 0; num--)
			{
				ActiveCachedDocument activeCachedDocument = _activeDocuments[num];
				if (activeCachedDocument.Matches(key))
				{
					return activeCachedDocument;
				}
			}
		}
		return null;
	}

	private ActiveCachedDocument ActivateDocument(CachedDocument doc)
	{
		// A matching inactive record is removed from the list and handed the new document.
		PluckInactiveDocument(doc)?.Reactivate(doc);
		return new ActiveCachedDocument(doc);
	}

	private InactiveCachedDocument? PluckInactiveDocument(CachedDocument doc)
	{
		lock (_lock)
		{
			InactiveCachedDocument? inactiveCachedDocument = FindInactiveDocument(doc);
			if (inactiveCachedDocument != null)
			{
				_inactiveDocuments.Remove(inactiveCachedDocument);
			}
			return inactiveCachedDocument;
		}
	}

	private InactiveCachedDocument? FindInactiveDocument(CachedDocument doc)
	{
		InactiveCachedDocument? inactiveCachedDocument = null;
		lock (_lock)
		{
			foreach (InactiveCachedDocument inactiveDocument in _inactiveDocuments)
			{
				if (inactiveDocument.Matches(doc))
				{
					inactiveCachedDocument = inactiveDocument;
					break;
				}
			}
		}
		return inactiveCachedDocument;
	}

	private IEnumerable<ActiveCachedDocument> AddDocument(ActiveCachedDocument activeDoc)
	{
		IEnumerable<ActiveCachedDocument> result = Enumerable.Empty<ActiveCachedDocument>();
		lock (_lock)
		{
			if (_activeDocuments.Count >= _maxDocumentCount)
			{
				Logging.Logger.Info((object)("Memory cache maxed out at " + _maxDocumentCount + " documents."));
				// Evicts a fifth of the limit, at least one, e.g. a limit of 50 evicts 10 and a
				// limit of 3 or 0 evicts 1. It never evicts more than the list holds.
				int count = Min(_activeDocuments.Count, Max(_maxDocumentCount / 5, 1));
				result = RemoveActiveDocuments(count);
			}
			_activeDocuments.Add(activeDoc);
		}
		return result;
	}

	private IEnumerable<ActiveCachedDocument> RemoveActiveDocuments(int count)
	{
		List<ActiveCachedDocument> list = new List<ActiveCachedDocument>(count);
		lock (_lock)
		{
			// Takes from the front, the least recently used; stops early if the list empties.
			for (int i = 0; i < count && _activeDocuments.Any(); i++)
			{
				list.Add(_activeDocuments[0]);
				_activeDocuments.RemoveAt(0);
			}
		}
		if (Logging.IsDebugEnabled)
		{
			string text = ((list.Count == 1) ? "document" : "documents");
			Logging.Logger.DebugFormat("Successfully removed {0} {1} from memory cache", list.Count, text);
		}
		return list;
	}

	public string LocalCopyDirectory
	{
		get
		{
			return _localCopyDirectory;
		}
		set
		{
			// Null or empty is rejected outright.
			if (string.IsNullOrEmpty(value))
			{
				throw new ArgumentNullException("value");
			}
			try
			{
				// If the directory cannot be created the error is only logged and the previous
				// value is kept.
				ContentManager.Util.IO.EnsureDirectoryExists(value);
				_localCopyDirectory = value;
			}
			catch (Exception ex)
			{
				Logging.Logger.Error((object)("Error creating cache directory at \"" + value + "\"."), ex);
			}
		}
	}

	public void ClearDocumentsFromMemory()
	{
		IEnumerable<InactiveCachedDocument> inactiveDocuments;
		IEnumerable<ActiveCachedDocument> activeDocuments;
		lock (_lock)
		{
			// Snapshots are taken and both lists cleared under the lock; disposal runs outside it.
			inactiveDocuments = _inactiveDocuments.ToList();
			_inactiveDocuments.Clear();
			activeDocuments = _activeDocuments.ToList();
			_activeDocuments.Clear();
		}
		foreach (InactiveCachedDocument inactiveDocument in inactiveDocuments)
		{
			DisposeInactiveDocument(inactiveDocument);
		}
		foreach (ActiveCachedDocument activeDocument in activeDocuments)
		{
			DisposeActiveDocument(activeDocument);
		}
	}

	private static void DisposeInactiveDocument(InactiveCachedDocument inactiveDoc)
	{
		inactiveDoc.DiscardLocalCopy();
	}

	public void ReduceMemoryPressure()
	{
		// Defaults to dropping a quarter of the documents in memory.
		ReduceMemoryPressure(25u);
	}

	private void ReduceMemoryPressure(uint percent)
	{
		if (percent > 100)
		{
			throw new ArgumentException("Percent value is invalid: " + percent, "percent");
		}
		IEnumerable<ActiveCachedDocument> removedDocuments;
		lock (_lock)
		{
			if (_activeDocuments.Count == 0)
			{
				return;
			}
			// Removes at least one document, e.g. 40 active at 25% removes 10, while 3 active
			// gives 0.75, truncated to 0 and raised to 1.
			int count = Max((int)((double)percent * (double)_activeDocuments.Count / 100.0), 1);
			// The new limit is the remaining count, but never below the smaller of 8 and the old
			// limit. E.g. 40 active with a limit of 50 becomes 30; 3 active becomes 8.
			_maxDocumentCount = Max(_activeDocuments.Count - count, Min(8, _maxDocumentCount));
			removedDocuments = RemoveActiveDocuments(count);
			Logging.LogAdmin("Adjusted maximum number of documents in memory cache to " + _maxDocumentCount + ".");
		}
		DeactivateDocuments(removedDocuments);
	}

	private void DeactivateDocuments(IEnumerable<ActiveCachedDocument> removedDocuments)
	{
		foreach (ActiveCachedDocument removedDocument in removedDocuments)
		{
			DeactivateDocument(removedDocument);
		}
	}

	private IEnumerable<CachedDocument> DocumentsCopy
	{
		get
		{
			lock (_lock)
			{
				// Returns a list copy so callers can iterate without holding the lock.
				return _activeDocuments.Select((ActiveCachedDocument activeDoc) => activeDoc.Document).ToList();
			}
		}
	}

	public void ClearLocalCopyDirectory()
	{
		// Files are deleted first, then each document in memory is told to clear its disk state.
		DeleteLocalCopies();
		foreach (CachedDocument item in DocumentsCopy)
		{
			item.ClearFromDisk();
		}
	}

	public void DeleteLocalCopies()
	{
		DeleteFiles(LocalCopyDirectory);
	}

	public static void DeleteFiles(string directory)
	{
		string[] files = Directory.GetFiles(directory);
		foreach (string path in files)
		{
			try
			{
				// Files held open elsewhere are skipped silently; other failures are logged and
				// the loop goes on.
				if (!IsFileLocked(path))
				{
					File.Delete(path);
				}
			}
			catch (Exception ex)
			{
				Logging.Logger.Error((object)("Content cache: Error deleting file at \"" + path + "\""), ex);
			}
		}
		string[] directories = Directory.GetDirectories(directory);
		for (int i = 0; i < directories.Length; i++)
		{
			string subdirectory = directories[i];
			try
			{
				// Subdirectories, such as font folders, are removed with all their contents.
				Directory.Delete(subdirectory, recursive: true);
			}
			catch (Exception ex2)
			{
				Logging.Logger.Error((object)("Content cache: Error deleting directory at \"" + subdirectory + "\""), ex2);
			}
		}
	}

	private static bool IsFileLocked(string filePath)
	{
		FileInfo fileInfo = new FileInfo(filePath);
		FileStream? fileStream = null;
		try
		{
			// Exclusive read access failing with an IOException is taken as the file being in use.
			// Other exceptions reach the caller.
			fileStream = fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.None);
			return false;
		}
		catch (IOException)
		{
			return true;
		}
		finally
		{
			fileStream?.Close();
		}
	}

	public void UpdateDocuments(string path)
	{
		foreach (CachedDocument item in DocumentsCopy)
		{
			// Only documents whose URL resolves to a local file are checked; the path comparison
			// ignores case.
			string? filePath = (DynamicUrlUtil.IsFile(item.DynamicUrl, item.Context) ? DynamicUrlUtil.FindFile(item.DynamicUrl, item.Context) : null);
			if (string.Equals(filePath, path, StringComparison.OrdinalIgnoreCase))
			{
				item.UpdateAsync();
			}
		}
	}

	public void ReleaseDocument(CachedDocument doc)
	{
		ActiveCachedDocument? activeDoc = null;
		CachedDocument? outOfCacheDoc = null;
		lock (_lock)
		{
			ActiveCachedDocument? activeCachedDocument = FindActiveDocument(doc);
			if (activeCachedDocument != null)
			{
				// A document that reaches zero references stays in memory unless the image-size
				// check selects it and it is not an SVG. Only then is it removed and deactivated.
				if (activeCachedDocument.Release() == 0 && IsImageTooLarge(doc) && !Paths.IsSvg(DynamicUrlUtil.ToUrlString(doc.DynamicUrl, doc.Context)))
				{
					_activeDocuments.Remove(activeCachedDocument);
					activeDoc = activeCachedDocument;
				}
			}
			else
			{
				// Documents not in the active list, such as those for non-cacheable URLs, are
				// disposed directly.
				outOfCacheDoc = doc;
			}
		}
		if (activeDoc != null)
		{
			DeactivateDocument(activeDoc);
		}
		outOfCacheDoc?.Dispose();
	}

	private ActiveCachedDocument? FindActiveDocument(CachedDocument doc)
	{
		lock (_lock)
		{
			// Matches by reference, not by key.
			return _activeDocuments.FirstOrDefault((ActiveCachedDocument activeDoc) => activeDoc.Document == doc);
		}
	}

	public void ShutDown()
	{
		// Only sets the flag that documents read through their service to stop checking timers.
		IsShuttingDown = true;
	}

	public bool IsShuttingDown { get; private set; }

	public void Dispose()
	{
		lock (_lock)
		{
			// Repeated calls do nothing after the first.
			if (_isDisposed)
			{
				return;
			}
			ClearDocumentsFromMemory();
			_isDisposed = true;
		}
	}
}
