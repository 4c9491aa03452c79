using ContentManager.Util;
using ZalvaTro.PlayerViewWpf.Transitions;
using ZalvaTro.PlayerViewWpf.Video;
using Signage.Video;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using static Logging;

namespace ZalvaTro.PlayerViewWpf.Controls;

/// <summary>A <see cref="ZalvaTro.PlayerViewWpf.Controls.VideoComponent"/> that uses a Shared Texture and a COM-based DirectShow filter to play a movie.</summary>
/// <threadsafety static="true" instance="true"/>
internal class SharedTextureVideoComponent : VideoComponent
{
    /// <summary>
    /// Path handed to the renderer on the first Play; it is never null, since the constructor
    /// rejects null.
    /// </summary>
    private readonly string _path;
    private SharedTextureComServerRenderer? _renderer;
    private bool _isLoading;
    private bool _isMuted;
    private bool _hasStarted;
    private bool _renderErrorLogged;
    /// <returns>A <see cref="System.Boolean"/> value indicating whether this <see cref="MediaComponent"/> is currently loading.</returns>
    public override Boolean IsLoading => _isLoading;
    /// <summary>
    /// Volume to restore on unmute. It starts at 100 so that unmuting before any volume was read
    /// still restores sound.
    /// </summary>
    private UInt32 _lastVolume = 100;

    /// <summary>Creates a new <see cref="ZalvaTro.PlayerViewWpf.Controls.SharedTextureVideoComponent"/>.</summary>
    /// <param name="owner">The owner of this <see cref="ZalvaTro.PlayerViewWpf.Controls.VideoComponent"/>.</param>
    /// <param name="path">A <see cref="System.String"/> containing the path to the video to play.</param>
    public SharedTextureVideoComponent(FrameworkElement owner, String path) : base(owner)
    {
        _path = path ?? throw new ArgumentNullException(nameof(path));
        // Scale mode and volume are read from the renderer before Initialize, and the event
        // handlers are attached only after it.
        _renderer = new SharedTextureComServerRenderer(owner);
        UpdateScaleMode();
        UpdateLastVolume();
        _renderer.Initialize();
        _renderer.Error += Renderer_Error;
        _renderer.FirstFrameLoaded += Renderer_FirstFrameLoaded;
        _renderer.MovieEnded += Renderer_MovieEnded;
        // Stays true until the first frame arrives. Until then Pause, Stop, TogglePlay and the
        // seeks are ignored.
        _isLoading = true;
    }

    private void UpdateLastVolume()
    {
        // While muted the renderer reports 0, so reading it then would overwrite the volume to
        // restore.
        if (_isMuted || IsDisposed)
        {
            return;
        }
        SharedTextureComServerRenderer? renderer = _renderer;
        if (renderer is null)
        {
            return;
        }
        try
        {
            _lastVolume = renderer.Volume();
        }
        catch (Exception ex)
        {
            Logger.Warn("SharedTextureVideoComponent: Unable to get volume.", ex);
        }
    }

    private void Mute()
    {
        if (_isMuted)
        {
            return;
        }
        // The current volume has to be captured before SetVolume(0), or the remembered level would
        // be 0.
        UpdateLastVolume();
        this.SetVolume(0);
        _isMuted = true;
    }

    private void Unmute()
    {
        if (_isMuted)
        {
            this.SetVolume(_lastVolume);
            _isMuted = false;
        }
    }

    /// <summary>Called when <see cref="ZalvaTro.PlayerViewWpf.Controls.PlayerMediaElement.ScaleMode"/> changes.</summary>
    protected override void HandleScaleModeChanged()
    {
        base.HandleScaleModeChanged();
        UpdateScaleMode();
    }

    private void UpdateScaleMode()
    {
        SharedTextureComServerRenderer? renderer = _renderer;
        if (renderer is null)
        {
            return;
        }
        renderer.ScaleMode = ScaleMode;
    }

    private void Renderer_Error(Object? sender, FieldEventArgs<Exception> e)
    {
        if (IsDisposed)
        {
            return;
        }
        // Renderer errors are reported as a failure of this component unless it has already been
        // disposed.
        RaiseFailed(e.Value!);
    }

    private void Renderer_FirstFrameLoaded(Object? sender, EventArgs e)
    {
        if (IsDisposed)
        {
            return;
        }
        Dispatcher? dispatcher = Dispatcher;
        if (dispatcher is null)
        {
            return;
        }
        // The renderer may raise FirstFrameLoaded off the UI thread, and layout and visual
        // invalidation need the dispatcher thread.
        if (!dispatcher.CheckAccess())
        {
            dispatcher.BeginInvoke(HandleMediaOpened);
            return;
        }
        HandleMediaOpened();
    }

    private void HandleMediaOpened()
    {
        if (IsDisposed)
        {
            return;
        }
        Boolean wasLoading = IsLoading;
        _isLoading = false;
        InvalidateMeasure();
        InvalidateVisual();
        // Started is raised only on the loading-to-loaded change, so a repeated first-frame
        // notification does not raise it twice.
        if (wasLoading)
        {
            OnStarted(EventArgs.Empty);
        }
    }

    private void Renderer_MovieEnded(Object? sender, FieldEventArgs<Boolean> e)
    {
        if (IsDisposed)
        {
            return;
        }
        // Writing the result back into the event args tells the renderer whether to loop. Ended is
        // raised only when no replay follows.
        e.Value = this.IncrementPlayCount();
        if (!e.Value) OnEnded(EventArgs.Empty);
    }

    /// <summary>Plays this <see cref="MediaComponent"/>.</summary>
    public override void Play()
    {
        SharedTextureComServerRenderer? renderer = _renderer;
        if (renderer is null)
        {
            return;
        }
        // The first call opens and starts the file asynchronously, and later calls only resume the
        // existing graph.
        if (_hasStarted)
        {
            renderer?.Play();
            return;
        }
        _hasStarted = true;
        renderer.StartAsync(_path);
    }

    /// <summary>Pauses this <see cref="MediaComponent"/>.</summary>
    public override void Pause()
    {
        if (_isLoading) return;
        _renderer?.Pause();
    }

    /// <summary>Stops this <see cref="MediaComponent"/>.</summary>
    public override void Stop()
    {
        if (_isLoading) return;
        _renderer?.Stop();
    }

    /// <summary>Pauses or resumes this <see cref="MediaComponent"/>, depending on its current state.</summary>
    public override void TogglePlay()
    {
        if (_isLoading) return;
        _renderer!.TogglePlay();
    }

    public override void SetBalance(Double value)
    {
    }

    public override void SetIsMuted(Boolean value)
    {
        if (value) Mute(); else Unmute();
    }

    public override void ToggleMute()
    {
        if (_isMuted) Unmute(); else Mute();
    }

    /// <summary>Seeks the <see cref="Controls.VideoComponent"/> by the specified <see cref="System.TimeSpan"/>.</summary>
    /// <param name="delta">A <see cref="System.TimeSpan"/> containing the direction and distance of the seek operation.</param>
    public override void SeekBy(TimeSpan delta)
    {
        if (_isLoading) return;
        _renderer?.SeekBy(delta);
    }

    /// <summary>Seeks the <see cref="Controls.VideoComponent"/> to the specified position.</summary>
    /// <param name="position">A <see cref="System.TimeSpan"/> value specifying the distance to seek with respect to the time origin.</param>
    public override void SeekTo(TimeSpan position)
    {
        if (_isLoading) return;
        _renderer?.SeekTo(position);
    }

    public override void SetVolume(Double value)
    {
        // The value is truncated to an unsigned integer, so a fraction such as 0.5 becomes 0. The
        // same scale as the stored volume (default 100) is expected here.
        _renderer?.SetVolume((UInt32)value);
    }

    /// <summary>When overridden in a derived class, measures the size in layout required for child <see cref="System.Windows.UIElement"/> objects and determines a size for the <see cref="SharedTextureVideoComponent"/>-derived class.</summary>
    /// <param name="constraint"></param>
    /// <returns>The size that this <see cref="System.Windows.UIElement"/> determines it needs during layout, based on its calculations of the allocated sizes for child <see cref="System.Windows.UIElement"/> objects.</returns>
    protected override Size MeasureOverride(Size constraint)
    {
        SharedTextureComServerRenderer? renderer = _renderer;
        if (renderer is null)
        {
            return new Size(0, 0);
        }
        renderer.Measure(constraint);
        return renderer.DesiredSize;
    }

    /// <summary>When implemented in a derived class, positions child elements and determines a size for a <see cref="SharedTextureVideoComponent"/> derived class.</summary>
    /// <param name="finalSize"></param>
    /// <returns>The actual size that is used after the element is arranged in layout.</returns>
    protected override Size ArrangeOverride(Size finalSize)
    {
        SharedTextureComServerRenderer? renderer = _renderer;
        if (renderer is null)
        {
            return finalSize;
        }
        renderer.Arrange(finalSize);
        return renderer.RenderSize;
    }

    /// <returns>The current state as a <see cref="ZalvaTro.PlayerViewWpf.Controls.MediaComponentState"/> value.</returns>
    public override MediaComponentState CurrentState
    {
        get
        {
            try
            {
                // A missing renderer or an unrecognised filter state both map to Unknown, and so
                // does any exception thrown while reading the state.
                if (_renderer?.PlaybackState is FilterState filterState)
                {
                    switch (filterState)
                    {
                        case FilterState.Stopped:
                            return MediaComponentState.Stop;
                        case FilterState.Paused:
                            return MediaComponentState.Pause;
                        case FilterState.Running:
                            return MediaComponentState.Play;
                    }
                }
                return MediaComponentState.Unknown;
            }
            catch
            {
                return MediaComponentState.Unknown;
            }
        }
    }

    /// <summary>Draws the content of a <see cref="System.Windows.Media.DrawingContext"/> object during the render pass of a <see cref="ZalvaTro.PlayerViewWpf.Controls.Component"/> object.</summary>
    /// <param name="dc">The <see cref="System.Windows.Media.DrawingContext"/> to render to.</param>
    /// <returns><see langword="true"/> if <paramref name="dc"/> was rendered to; otherwise, <see langword="false"/>.</returns>
    protected override Boolean HandleRender(DrawingContext dc)
    {
        try
        {
            SharedTextureComServerRenderer? renderer = _renderer;
            if (renderer is not null)
            {
                renderer.Render(dc);
                return true;
            }
            return false;
        }
        catch (Exception ex)
        {
            // Rendering runs every frame, so only the first failure is logged to keep a repeating
            // error from flooding the log.
            if (!_renderErrorLogged)
            {
                _renderErrorLogged = true;
                Logger.Warn("Unexpected exception while rendering video frame.", ex);
            }
            return false;
        }
    }

    /// <returns>A <see cref="System.String"/> displaying human-readable diagnostic information about this <see cref="MediaComponent"/>.</returns>
    public override String Diagnostics
    {
        get
        {
            String diagnosticText = "Video:";
            SharedTextureComServerRenderer? renderer = _renderer;
            // Source and position are only added while a live renderer exists. State is always
            // appended.
            if (renderer is not null && !renderer.IsDisposed)
            {
                String position;
                try
                {
                    position = renderer.Position.ToString()!;
                }
                catch (Exception ex)
                {
                    Logger.Warn("SharedTextureVideoComponent: Unable to get position.", ex);
                    position = "Unknown";
                }
                diagnosticText += Environment.NewLine +
                    "Source: " + _path + Environment.NewLine +
                    "Position: " + position;
            }
            diagnosticText += Environment.NewLine +
                "State: " + CurrentState;
            return diagnosticText;
        }
    }

    /// <summary>Releases resources owned by this <see cref="ZalvaTro.PlayerViewWpf.Controls.VideoComponent"/>.</summary>
    /// <param name="disposing">A <see cref="System.Boolean"/> indicating whether this implementation is being called from <see cref="System.IDisposable.Dispose"/> or from <see cref="System.Object.Finalize"/>.</param>
    protected override void Dispose(Boolean disposing)
    {
        // Guards against a second dispose tearing down the renderer twice.
        if (IsDisposed) return;
        if (disposing)
        {
            SharedTextureComServerRenderer? renderer = _renderer;
            // The field is cleared before teardown so that concurrent callers see null and return
            // early instead of using a disposed renderer.
            _renderer = null;
            if (renderer is not null)
            {
                renderer.Error -= Renderer_Error;
                renderer.FirstFrameLoaded -= Renderer_FirstFrameLoaded;
                renderer.MovieEnded -= Renderer_MovieEnded;
                renderer.Dispose();
            }
        }
        base.Dispose(disposing);
    }
}
