/*
 * Keeps an in-memory list of cached-file records, which XML serialization reads and writes through
 * an array property. A handler wraps the list and guards access with one lock. The handler's Load
 * reads the map from disk; if reading fails, it logs, deletes the file and starts from an empty
 * map. Save serializes under the lock into memory and writes a NewCacheMap.xml temp file. It then
 * swaps that file in by moving the old map aside, and puts the old map back if the swap fails.
 * After Dispose drops the map reference, CachedFileNames and ExtractFolders return empty lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace ZALVATRO.WpfPlayerPreview.Hsp
{
  /// <summary>CacheMap for HSP</summary>
  [XmlRoot]
  public class CacheMap
  {
    /// <summary>
    /// Backing list in insertion or deserialization order; duplicate entries are not prevented.
    /// </summary>
    readonly List<CacheMapFileEntry> _entries = [];

    internal IEnumerable<CacheMapFileEntry> Entries => _entries;

    internal int Count => _entries.Count;

    internal void Add(CacheMapFileEntry entryFile) => _entries.Add(entryFile);

    internal bool Remove(CacheMapFileEntry fileEntry) => _entries.Remove(fileEntry);

    internal void Clear() => _entries.Clear();

    /// <summary>
    /// Each entry is written as a repeated CachedFile element directly under the root, with no
    /// wrapping list element.
    /// </summary>
    [XmlElement("CachedFile")]
    public CacheMapFileEntry[] SerializableList
    {
      // Returns a fresh array copy, so changes made to the array do not reach the list.
      get { return [.. Entries]; }
      set
      {
        // Replaces the contents rather than appending; a null value leaves the map empty.
        Clear();
        if (value != null)
          _entries.AddRange(value);
      }
    }
  }

  /// <summary>Information stored in the CacheMap</summary>
  public class CacheMapFileEntry
  {
    private ContentManager.DataModel.DynamicUrl _dynamicUrl;

    public string Demeanor { get; set; }

    public string CachedFilename { get; set; }

    public string ExtractFolder { get; set; }

    public int StatusCode { get; set; }

    public Nullable<DateTime> LastDownloadedTime { get; set; }

    /// <summary>
    /// Millisecond form of UpdateIntervalVal for XML, since the TimeSpan itself is ignored by the
    /// serializer; for example, 90 seconds is stored as 90000.
    /// </summary>
    public int UpdateInterval
    {
      // The int cast drops any fractional milliseconds, so 1.7 ms reads back as 1.
      get { return (int)UpdateIntervalVal.TotalMilliseconds; }
      set { UpdateIntervalVal = TimeSpan.FromMilliseconds(value); }
    }

    [XmlIgnore]
    public TimeSpan UpdateIntervalVal { get; set; }

    public string UrlFileName { get; set; }

    /// <summary>
    /// Last time the file was updated.
    /// </summary>
    public Nullable<DateTime> LastReleaseTime { get; set; }

    public Nullable<DateTime> LastModifiedTime { get; set; }

    public string ETag { get; set; }

    /// <summary>
    /// Used to speed up download requests. Determine if the thumbnail,
    /// or local file we have for caching matches the live version on
    /// the webserver. This tells us if the webserver version is bigger than
    /// the thumbnail we have on disk, or whether we should forget the
    /// thumbnail and get a fresh one.
    /// 
    /// This is to save on web bandwidth. Three bytes is much cheaper than
    /// three megabytes!
    /// </summary>
    public long LastDownloadedFilesize { get; set; }

    public ContentManager.DataModel.DynamicUrl Url
    {
      get { return _dynamicUrl; }
      set { _dynamicUrl = value; }
    }

    public bool AdditionalResource { get; set; }

    [XmlIgnore]
    internal RetrievalType Retrieval { get; set; }

    public string RetrievalCustomType { get; set; }

    /// <summary>
    /// Integer form of Retrieval for XML, because Retrieval is marked ignored by the serializer.
    /// </summary>
    public int RetrievalId
    {
      get { return (int)Retrieval; }
      set
      {
        // Maps 0 to Download, 1 to Native and 3 to Custom; 2 and any other value, such as 7,
        // become Indeterminate.
        Retrieval = value switch
        {
          0 => RetrievalType.Download,
          2 => RetrievalType.Indeterminate,
          1 => RetrievalType.Native,
          3 => RetrievalType.Custom,
          _ => RetrievalType.Indeterminate,
        };
      }
    }
  }

  /// <summary>
  /// Serializes access to one CacheMap through _mapLock and adds loading from and saving to a file
  /// path.
  /// </summary>
  internal class CacheMapHandler : IDisposable
  {
    CacheMap _cacheMap;
    bool _disposed;
    readonly object _mapLock = new object();

    public CacheMapHandler(CacheMap cacheMap)
    {
      _cacheMap = cacheMap;
    }

    public IEnumerable<CacheMapFileEntry> Entries
    {
      get
      {
        lock (_mapLock)
        {
          // Copies into a list inside the lock, so callers enumerate a snapshot; the entry objects
          // themselves are shared, and edits to them are not locked.
          return _cacheMap.Entries.ToList();
        }
      }
    }

    public int Count
    {
      get
      {
        lock (_mapLock)
        {
          return _cacheMap.Count;
        }
      }
    }

    public IEnumerable<string> CachedFileNames
    {
      get
      {
        List<string> cachedFileNamesList = [];
        lock (_mapLock)
        {
          // After Dispose the map is null, so this returns an empty list.
          if (_cacheMap != null)
            cachedFileNamesList.AddRange(
              _cacheMap.Entries.Select(
                static (CacheMapFileEntry cacheFile) => cacheFile.CachedFilename
              )
            );
        }
        return cachedFileNamesList;
      }
    }

    public IEnumerable<string> ExtractFolders
    {
      get
      {
        List<string> extractFoldersList = [];
        lock (_mapLock)
        {
          // Entries whose ExtractFolder is null or empty are skipped.
          if (_cacheMap != null)
            extractFoldersList.AddRange(
              _cacheMap.Entries
                .Where(
                  (CacheMapFileEntry cacheFile) => !string.IsNullOrEmpty(cacheFile.ExtractFolder)
                )
                .Select(
                  static (CacheMapFileEntry cacheFile) => cacheFile.ExtractFolder
                )
            );
        }

        return extractFoldersList;
      }
    }

    /// <summary>
    /// Returns a handler even when the file is missing or unreadable, with an empty map in those
    /// cases; only a null or empty path throws.
    /// </summary>
    public static CacheMapHandler Load(string filePath)
    {
      if (string.IsNullOrEmpty(filePath))
      {
        throw new ArgumentException("CacheMapHandler.Load: filePath cannot be null or empty.", nameof(filePath));
      }

      if (Logging.IsDebugEnabled)
      {
        Logging.Logger.Debug("CacheMapHandler: start Load");
      }

      CacheMap cacheMap;
      try
      {
        if (File.Exists(filePath))
        {
          using FileStream stream = new(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
          // FileShare.ReadWrite lets other processes keep the file open for writing while it is
          // read here.
          cacheMap = new ContentManager.Util.XmlSerializer<CacheMap>().FromStream(stream);

          var initialCount = cacheMap.Count;

          if (Logging.IsDebugEnabled)
          {
            Logging.Logger.Debug($"CacheMapHandler.Load - cacheMap.xml found and deserialized," +
              $" initial list count: {initialCount}, current list count: {cacheMap.Count}");
          }
        }
        else
        {
          cacheMap = new();
          if (Logging.IsDebugEnabled)
          {
            Logging.Logger.Debug($"CacheMapHandler.Load - cacheMap.xml NOT found," +
              $" list count: {cacheMap.Count}");
          }
        }
      }
      catch (Exception ex)
      {
        Logging.Logger.Error("error attempting to load cache map file at " + filePath, ex);
        // Removes the unreadable file, so the next Save takes the create-only path instead of
        // swapping with corrupt data.
        if (File.Exists(filePath))
        {
          File.Delete(filePath);
        }
        cacheMap = new();
      }
      finally
      {
        if (Logging.IsDebugEnabled)
        {
          Logging.Logger.Debug("CacheMapHandler end Load");
        }
      }
      return new(cacheMap);
    }

    /// <summary>
    /// During the swap, up to three files exist side by side: the target, NewCacheMap.xml and
    /// CacheMapOriginalTemp.xml. They sit in the target's directory, or in the working directory
    /// when the path has no directory part.
    /// </summary>
    public void Save(string filePath)
    {
      if (string.IsNullOrEmpty(filePath))
      {
        throw new ArgumentException("CacheMapHandler.Save: filePath cannot be null or empty.", nameof(filePath));
      }

      // If a directory was specified use it for the temp files
      string originalPath = Path.GetDirectoryName(filePath);
      string newCacheMapTemp = string.IsNullOrEmpty(originalPath)
        ? "NewCacheMap.xml"
        : Path.Combine(originalPath, "NewCacheMap.xml");
      using (var stream = new MemoryStream())
      {
        XmlTextWriter xmlTextWriter = new XmlTextWriter(stream, System.Text.Encoding.UTF8)
        {
          Formatting = System.Xml.Formatting.Indented,
          Indentation = 4
        };
        var xmlSerializer = new ContentManager.Util.XmlSerializer<CacheMap>();
        // make sure the cachemap is consistant while we write it
        lock (_mapLock)
        {
          // Holding the lock keeps other handler calls from changing the list while it is
          // serialized.
          xmlSerializer.ToWriter(_cacheMap, xmlTextWriter);
        }

        // ensure file is flushed before we werite it
        using var newCacheMap = new FileStream(newCacheMapTemp, FileMode.Create, FileAccess.Write);
        stream.WriteTo(newCacheMap);
        // Flush(true) asks the OS to write the temp file through to disk before the swap begins.
        newCacheMap.Flush(true);
      }

      // If the cache map doesn't exist just create it, otherwise create it as a temp,
      // move the old one aside, and then rename the new one the original name
      if (!File.Exists(filePath))
      {
        MoveFile(newCacheMapTemp, filePath);
      }
      else
      {
        string originalCacheMap = string.IsNullOrEmpty(originalPath)
          ? "CacheMapOriginalTemp.xml"
          : Path.Combine(originalPath, "CacheMapOriginalTemp.xml");
        if (File.Exists(originalCacheMap))
        {
          File.Delete(originalCacheMap);
        }
        // MoveFile deletes the source only after copying it, so a failure during the copy leaves
        // the current map at filePath.
        MoveFile(filePath, originalCacheMap);
        try
        {
          MoveFile(newCacheMapTemp, filePath);
          File.Delete(originalCacheMap);
        }
        catch (Exception ex)
        {
          Logging.Logger.Error("Failed to save new CacheMap file, so putting the old one back.", ex);
          // Copies the previous map back over filePath, then rethrows so the caller still sees the
          // failure.
          MoveFile(originalCacheMap, filePath);

          throw;
        }
      }
    }

    /// <summary>
    /// Moves by copying all bytes and then deleting the source, so an existing target is
    /// overwritten and the move also works across volumes.
    /// </summary>
    private static void MoveFile(string fromPath, string toPath)
    {
      var fromContents = File.ReadAllBytes(fromPath);
      File.WriteAllBytes(toPath, fromContents);
      File.Delete(fromPath);
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      // A second Dispose call does nothing.
      if (_disposed)
      {
        return;
      }

      if (disposing)
      {
        // Protect against multiple threads reading while we dispose
        lock (_mapLock)
        {
          // Taking the lock makes the null assignment wait for any reader that is inside a locked
          // block.
          _cacheMap = null;
        }
      }

      _disposed = true;
    }
  }
}
