/*
 * Hosts the HSP player inside a WinForms Panel by running the HSP executable as an
 * EmbeddedUnityProcess tied to that panel. Start passes the preview flags and quoted paths on the
 * command line. Disposal stops the process within a five-second limit and then disposes the panel.
 * IsActualSize and Zoom only store their value and call empty virtual hooks when it changes.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ZALVATRO.WpfPlayerPreview.Hsp;

internal class HspPlayerViewContainer : IPlayerViewContainer, IDisposable, IAsyncDisposable
{
    private readonly Panel _panel;
    private readonly EmbeddedUnityProcess _unityProcess;
    private bool _isActualSize;
    private bool _isDisposed;
    /// <summary>
    /// Starts at 1, an unscaled view; setting the same value again runs no hook.
    /// </summary>
    private decimal _zoom = decimal.One;

    public HspPlayerViewContainer(Panel panel)
    {
        _panel = panel ?? throw new ArgumentNullException(nameof(panel));
        _unityProcess = new EmbeddedUnityProcess(panel);
    }

    public bool IsActualSize
    {
        get => _isActualSize;
        set
        {
            if (_isActualSize != value)
            {
                _isActualSize = value;
                OnIsActualSizeChanged();
            }
        }
    }
    
    protected virtual void OnIsActualSizeChanged()
    {
        
    }

    public decimal Zoom
    {
        get => _zoom;
        set
        {
            if (_zoom != value)
            {
                _zoom = value;
                OnZoomChanged();
            }
        }
    }
    
    protected virtual void OnZoomChanged()
    {
        
    }

    public void Start(string hspExePath, string playerDirPath, string hostPipeName, string cxbCacheDirPath)
    {
        // Each path is wrapped in quotes so a directory with spaces stays one argument, e.g.
        // --playerDir "C:\My Data\Hsp".
        _unityProcess.Start(hspExePath, ["--preview",
                "--playerDir", 
                $"\"{playerDirPath}\"",
                "--hostPipeName",
                $"\"{hostPipeName}\"",
                "--cxbAssetDir",
                $"\"{cxbCacheDirPath}\""
                ]);
    }

    public void Update()
    {
        
    }

    ~HspPlayerViewContainer()
    {
        Dispose(disposing: false);
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    public async ValueTask DisposeAsync()
    {
        await DisposeAsyncCore().ConfigureAwait(false);

        // After the async cleanup, Dispose(false) only sets _isDisposed, so later Dispose calls
        // return early without stopping the process again.
        Dispose(disposing: false);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (_isDisposed)
        {
            return;
        }

        if (disposing)
        {
            DisposeManaged();
        }

        _isDisposed = true;
    }

    protected virtual async ValueTask DisposeAsyncCore()
    {
        await DisposeManaged().ConfigureAwait(false);
    }

    /// <summary>
    /// If StopAsync throws, panel disposal is skipped and the error is only logged, so disposal
    /// itself does not throw.
    /// </summary>
    private async Task DisposeManaged()
    {
        try
        {
            await _unityProcess.StopAsync(TimeSpan.FromSeconds(5)).ConfigureAwait(false);
            _panel.Dispose();
        }
        catch (Exception e)
        {
            Logging.Logger.Error($"{nameof(HspPlayerViewContainer)}: Error stopping Unity process.", e);
        }
    }
}
