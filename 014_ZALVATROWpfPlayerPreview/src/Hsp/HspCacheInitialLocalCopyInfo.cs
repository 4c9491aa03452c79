using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download.Cache;
using InitialLocalCopyInfo = ZalvaTro.Download.Cache.InitialLocalCopyInfo;

namespace ZALVATRO.WpfPlayerPreview.Hsp;

internal class HspCacheInitialLocalCopyInfo : InitialLocalCopyInfo
{
  private readonly CacheMapFileEntry _cacheEntry;
  private readonly HspCacheService _cacheService;

  /// <summary>
  /// The local copy path is the cache directory plus the entry's file name; the extension comes
  /// from that file name.
  /// </summary>
  public HspCacheInitialLocalCopyInfo(CacheMapFileEntry cacheEntry, HspCacheService cacheService) : 
    base(Path.Combine(cacheService.HspContentCacheDir, cacheEntry.CachedFilename), null, null, Path.GetExtension(cacheEntry.CachedFilename), cacheEntry.LastModifiedTime, cacheEntry.ETag)
  {
    _cacheEntry = cacheEntry;
    _cacheService = cacheService;
  }

  public override void DocumentDisposed(string docPath, string shortcutPath, DateTime? lastModifiedDate, string eTag)
  {
    base.DocumentDisposed(docPath, shortcutPath, lastModifiedDate, eTag);

    try
    {
      // Update download time
      if (!string.Equals(docPath, SourcePath, StringComparison.OrdinalIgnoreCase))
      {
        IO.MoveFile(docPath, SourcePath);

        try
        {
          if (!string.IsNullOrEmpty(shortcutPath) && File.Exists(shortcutPath))
          {
            File.Delete(shortcutPath);
          }
        }
        catch (Exception ex)
        {
          Logging.Logger.Error($"{nameof(HspCacheInitialLocalCopyInfo)}: error deleting shortcut. Ignoring.", ex);
        }
      }

      // Check if we had an Etag value that changed, or wasn't present before, or if the last modified dates don't match up
      if (!string.Equals(docPath, SourcePath, StringComparison.OrdinalIgnoreCase)
        || _cacheEntry.ETag != eTag
        || _cacheEntry.LastModifiedTime != lastModifiedDate)
      {
        // Update cache map in such scenario
        // FW6 (Player) has the two properties in a linked list relationship, but we need to explicitly update both
        _cacheEntry.ETag = eTag;
        _cacheEntry.LastModifiedTime = lastModifiedDate;
        // Both times get one UtcNow value, so they stay equal.
        _cacheEntry.LastReleaseTime = _cacheEntry.LastDownloadedTime = DateTime.UtcNow;

        // Track the filesize of the download. If the file is changed on the webserver, but the thumbnail which we have on disk
        // is valid according to HTTP then we can catch this by checking the filesize requested against the local filesize
        // of the thumbnail
        _cacheEntry.LastDownloadedFilesize = new FileInfo(SourcePath).Length;

        _cacheService.UpdateCache(_cacheEntry);
      }
    }
    catch (Exception ex)
    {
      // Errors are logged and swallowed, so a failed cache update never breaks disposing the
      // document.
      Logging.Logger.Error($"{nameof(HspCacheInitialLocalCopyInfo)}: error updating HSP entry and saving cache.", ex);
    }
  }
}
