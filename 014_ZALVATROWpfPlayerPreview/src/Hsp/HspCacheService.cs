using ZalvaTro.Download.Cache;
using ZALVATRO.PlayerCache;

namespace ZALVATRO.WpfPlayerPreview.Hsp;

/// <summary>
/// Interact with the HSP's content cache, including the cacheMap.xml.
/// </summary>
/// <param name="hspDataDir"></param>
internal class HspCacheService(string hspDataDir) : IInitialLocalCopyService
{
  /// <summary>
  /// cacheMap.xml instance, which will be loaded on-demand as necessary. This is disposed on each insert.
  /// This prevents memory usage creep (as reported previously.
  /// </summary>
  private CacheMapHandler _hspCache;
  private readonly object _lock = new();

  internal string HspContentCacheDir { get; } = Path.Combine(hspDataDir, "Content", "Cache");

  private string CacheMapPath { get; } = Path.Combine(Path.Combine(hspDataDir, "Content", "Cache"), "CacheMap.xml");

  private CacheMapHandler HspCache
  {
    get
    {
      lock (_lock)
      {
        // Loaded lazily on first use, under the lock, so two threads don't load it twice.
        return _hspCache ??= CacheMapHandler.Load(CacheMapPath);
      }
    }
  }

  /// <summary>
  /// Returns information about a cached file corresponding to an URL, if any.
  /// </summary>
  public InitialLocalCopyInfo FindInitialPermanentLocalCopy(ContentManager.DataModel.DynamicUrl url)
  {
    // With no cache directory there is no player cache, so the map is not loaded and nothing is
    // created.
    if (!Directory.Exists(HspContentCacheDir))
    {
      return null;
    }

    // Url is used without a null check, so an entry with no Url throws here.
    var matchingEntry = HspCache.Entries.FirstOrDefault(e => e.Url.Matches(url));

    return matchingEntry != null
      ? new HspCacheInitialLocalCopyInfo(matchingEntry, this)
      : null;
  }

  /// <summary>
  /// Persists the cache information of <paramref name="entry"/>. This needs to be called after <see cref="HspCacheInitialLocalCopyInfo.DocumentDisposed"/>,
  /// so that the players notice the timestamps which can influence HTTP caching. The player may have rewritten the
  /// cacheMap.xml since it was loaded here, so the file is read again and only this entry is updated in it.
  /// </summary>
  internal void UpdateCache(CacheMapFileEntry entry)
  {
    lock (_lock)
    {
      using var cacheMap = CacheMapHandler.Load(CacheMapPath);
      var current = cacheMap.Entries.FirstOrDefault(e => string.Equals(e.CachedFilename, entry.CachedFilename, StringComparison.OrdinalIgnoreCase));
      if (current != null)
      {
        current.ETag = entry.ETag;
        current.LastModifiedTime = entry.LastModifiedTime;
        current.LastReleaseTime = entry.LastReleaseTime;
        current.LastDownloadedTime = entry.LastDownloadedTime;
        current.LastDownloadedFilesize = entry.LastDownloadedFilesize;
        cacheMap.Save(CacheMapPath);
      }
    }
  }

  /// <summary>
  /// Number of files in the cache. This counts only the actual files in the disk. It does not account for
  /// entries in the cacheMap.xml, so it's true number of downloaded files in all whether these are actually used
  /// in the current playlist. Combined with deleting all files (<see cref="DeleteAllFiles"/>), this can relieve clutter.
  /// This does not include the cacheMap.xml.
  /// </summary>
  public int FileCount
  {
    get
    {
      if (!Directory.Exists(HspContentCacheDir))
      {
        return 0;
      }

      // The path is built with the same combine as the directory listing, so the ordinal
      // ignore-case compare finds the map file.
      var cacheMapPath = CacheMapPath;

      return Directory.GetFiles(HspContentCacheDir).Count(p => !string.Equals(p, cacheMapPath, StringComparison.OrdinalIgnoreCase));
    }
  }

  /// <summary>
  /// Deletes all files in the content cache, including the cacheMap.xml. This does not stop HSP if it is active. Also,
  /// if a presentation is running, it may try to redownload these files (if webserver content) on its next iteration.
  /// </summary>
  public void DeleteAllFiles()
  {
    // Each delete is tried on its own, so one locked file doesn't stop the rest from going.
    foreach (var dir in Directory.GetDirectories(HspContentCacheDir))
    {
      try
      {
        Directory.Delete(dir, true);
      }
      catch
      {
        // No action; likely file in use
      }
    }

    foreach (var file in Directory.GetFiles(HspContentCacheDir))
    {
      try
      {
        File.Delete(file);
      }
      catch
      {
        // No action; likely file in use
      }
    }
  }
}
