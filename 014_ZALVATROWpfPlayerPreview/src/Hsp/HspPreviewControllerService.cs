/*
 * Creates HSP preview controllers and manages the HSP disk cache. It finds the HSP executable once
 * through the HARMONYEXE environment variable; CanCreate and Create both use that result, and
 * Create builds an HspPreviewController that shares the given provider. Disk cache counting and
 * clearing each use a new HspCacheService on the provider's HSP data directory and log errors
 * instead of throwing. Memory cache and error tracking are unsupported and report -1.
 */
using System;
using System.IO;
using ContentManager.UI.ViewModels.Preview;
using ZalvaTro.Download.Context;

namespace ZALVATRO.WpfPlayerPreview.Hsp;

public class HspPreviewControllerService : IPreviewControllerService
{
    private readonly IHspPreviewControllerProvider _provider;
    /// <summary>
    /// Lazy computes the path on first use and keeps it, including a null result, so setting
    /// HARMONYEXE later has no effect on this instance.
    /// </summary>
    private readonly Lazy<string> _hspExePath = new(ComputeHspExePath);

    public HspPreviewControllerService(IHspPreviewControllerProvider provider)
    {
        _provider = provider ?? throw new ArgumentNullException(nameof(provider));
    }

    public string ServiceName => "Harmony Signage Player";
    
    public IPreviewController Create(Signage.Playlists.PlaylistPlayerService playlistPlayerService)
    {
        string hspExePath = _hspExePath.Value;
        if (string.IsNullOrEmpty(hspExePath))
        {
            throw new InvalidOperationException(
                $"{nameof(HspPreviewControllerService)}: cannot create controller because HSP executable path was not found.");
        }

        return new HspPreviewController(hspExePath, _provider);
    }

    public bool SupportsMemoryCache => false;
    /// <summary>
    /// -1 marks the count as unavailable because memory caching is not supported.
    /// </summary>
    public int MemoryCacheDocumentCount => -1;
    public void ClearMemoryCache()
    {
        
    }

    public bool SupportsDiskCache => true;
    public bool SupportsDiskCacheDocumentCount => true;

    private HspCacheService CreateCacheService() => new(_provider.HspDataDir);
    
    public int DiskCacheDocumentCount
    {
        get
        {
            try
            {
                var cacheService = CreateCacheService();
                return cacheService.FileCount;
            }
            catch (Exception e)
            {
                Logging.Logger.Warn($"{nameof(HspPreviewControllerService)}.{nameof(DiskCacheDocumentCount)}: error getting file count.", e);

                // Any error reports 0 files, so the caller never sees an exception.
                return 0;
            }
        }
    }

    public void ClearDiskCache()
    {
        try
        {
            var cacheService = CreateCacheService();
            cacheService.DeleteAllFiles();
        }
        catch (Exception e)
        {
            Logging.Logger.Warn($"{nameof(HspPreviewControllerService)}.{nameof(ClearDiskCache)}: error clearing cache.", e);
        }
    }

    public bool SupportsErrorTracking => false;
    public int TrackedErrorCount => -1;
    public void ClearTrackedErrors()
    {
        
    }

    public bool CanCreate => !string.IsNullOrEmpty(_hspExePath.Value);
    
    public bool SupportsContentPreview => false;
    
    private static string ComputeHspExePath()
    {
        try
        {
            return ComputeHspExePathFromEnvironment();
        }
        catch (Exception e)
        {
            Logging.Logger.Warn(
                $"{nameof(HspPreviewControllerService)}: error finding HSP executable.",
                e);
            return null;
        }
    }

    private static string ComputeHspExePathFromEnvironment()
    {
        const string harmonyExeVariableName = "HARMONYEXE";

        string harmonyExePath = Environment.GetEnvironmentVariable(harmonyExeVariableName);
        // Both a non-empty variable and an existing file are required; e.g. HARMONYEXE pointing at
        // a deleted file yields null, which makes CanCreate false.
        if (!string.IsNullOrEmpty(harmonyExePath) && File.Exists(harmonyExePath))
        {
            return harmonyExePath;
        }

        return null;
    }
}
