using Signage.Playlists;

namespace ContentManager.UI.ViewModels.Preview
{
  /// <summary>
  /// Method for creating a PlaylistPlayer within a specific type of control.
  /// </summary>
  public interface IPreviewControllerService
  {
    /// <summary>
    /// Gets a unique name by which to refer to this service.
    /// </summary>
    string ServiceName { get; }

    /// <summary>
    /// Gets whether an instance of the playlist player can be created here.
    /// </summary>
    bool CanCreate { get; }

    /// <summary>
    /// Gets whether preview testing of content (as opposed to scheduled content playlists)
    /// is supported here.
    /// </summary>
    bool SupportsContentPreview { get; }

    /// <summary>
    /// Create the instance.
    /// </summary>
    /// <param name="playlistPlayerService"></param>
    /// <returns></returns>
    IPreviewController Create(PlaylistPlayerService playlistPlayerService);

    /// <summary>
    /// Gets whether the controller can have its memory cache cleared.
    /// </summary>
    bool SupportsMemoryCache { get; }

    /// <summary>
    /// Gets the current number of documents in the memory cache.
    /// </summary>
    int MemoryCacheDocumentCount { get; }

    /// <summary>
    /// Clear the memory cache.
    /// </summary>
    void ClearMemoryCache();

    /// <summary>
    /// Gets whether the controller can have its disk cache cleared.
    /// </summary>
    bool SupportsDiskCache { get; }

    /// <summary>
    /// Gets whether the controller provides the disk cache document count.
    /// </summary>
    bool SupportsDiskCacheDocumentCount { get; }

    /// <summary>
    /// Gets the current number of documents in the disk cache.
    /// </summary>
    int DiskCacheDocumentCount { get; }

    /// <summary>
    /// Clear the disk cache.
    /// </summary>
    void ClearDiskCache();

    /// <summary>
    /// Gets whether the controller supports tracking error messages.
    /// </summary>
    bool SupportsErrorTracking { get; }

    /// <summary>
    /// Gets the current number of tracked error messages.
    /// </summary>
    int TrackedErrorCount { get; }

    /// <summary>
    /// Clear the tracked error messages.
    /// </summary>
    void ClearTrackedErrors();
  }
}
