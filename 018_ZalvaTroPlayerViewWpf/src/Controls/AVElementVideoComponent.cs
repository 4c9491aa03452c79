/*
 * Plays a video through an AVElementHelper inside the VideoComponent layout and render pipeline.
 * The constructor subscribes to the helper's opened, failed and ended events, sets the source, and
 * marks the component as loading until the open event is handled on the UI thread. Transport and
 * audio calls are forwarded to the helper and do nothing once disposal has cleared it. Sizing
 * scales the video's natural size, and looping works by seeking back to zero for as long as the
 * play count allows.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;

using ZalvaTro.PlayerViewCommon;

using static Logging;

using ZalvaTro.UtilWpf;

namespace ZalvaTro.PlayerViewWpf.Controls;

internal class AVElementVideoComponent : VideoComponent
{
    #region Private fields

    private AVElementHelper _helper;
    /// <summary>
    /// True from construction until the first MediaOpened is handled; IsLoading reads it, and it
    /// makes Started fire only once.
    /// </summary>
    private bool _isLoading;

    private Uri _uri { get; }

    #endregion

    #region VideoComponent Members

    public override bool IsLoading => this._isLoading;

    #endregion

    #region Constructor / Destructor
    public AVElementVideoComponent(FrameworkElement owner, Uri uri) : base(owner)
    {
        _uri = uri ?? throw new ArgumentNullException(nameof(uri));
        this._helper = new AVElementHelper(owner);
        // The handlers are attached before SetSource, so events raised from then on reach this
        // component.
        this._helper.MediaEnded += MediaPlayer_MediaEnded;
        this._helper.MediaFailed += MediaPlayer_MediaFailed;
        this._helper.MediaOpened += MediaPlayer_MediaOpened;
        this._helper.SetSource(uri);
        this._isLoading = true;
        this.LogDebug($"Created");
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Does nothing unless debug logging is on. The message is prefixed with whether the helper
    /// still exists (false after disposal) and with the source URI.
    /// </summary>
    private void LogDebug(string message, params object[] parameters)
    {
        if (!Logging.IsDebugEnabled)
        {
            return;
        }

        Logging.Logger.DebugFormat(
            $"VC {this._helper != null}, {this._uri}: {message}", parameters);
    }

    #endregion

    #region VideoComponent member overrides

    /// <summary>
    /// Each audio call returns silently once Dispose has set the helper to null.
    /// </summary>
    public override void SetBalance(double value)
    {
        if (this._helper == null)
        {
            return;
        }

        this._helper.SetBalance(value);
    }

    public override void SetIsMuted(bool value)
    {
        if (this._helper == null)
        {
            return;
        }

        this._helper.SetIsMuted(value);
    }

    public override void ToggleMute()
    {
        if (this._helper == null)
        {
            return;
        }

        this._helper.ToggleMute();
    }

    public override void SetVolume(double value)
    {
        if (this._helper == null)
        {
            return;
        }

        this._helper.SetVolume(value);
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        return this.MeasureArrangeHelper(availableSize);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        return this.MeasureArrangeHelper(finalSize);
    }

    /// <summary>
    /// Scales the natural video size by the stretch settings; for example, a 1920 x 1080 video with
    /// factors of 0.5 measures 960 x 540. HandleMediaOpened invalidates measure so this runs again
    /// once the size is known.
    /// </summary>
    private Size MeasureArrangeHelper(Size inputSize)
    {
        if (this._helper == null)
        {
            return new Size(0, 0);
        }

        var baseSize =
            new Size(this._helper.NaturalVideoWidth, this._helper.NaturalVideoHeight);

        var fraction = Presentation.ComputeScaleFactor(inputSize, baseSize, this.Stretch,
            this.StretchDirection);
        return new Size(baseSize.Width * fraction.Width, baseSize.Height * fraction.Height);
    }

    private void MediaPlayer_MediaOpened(object sender, EventArgs e)
    {
        // The event may arrive off the UI thread, so handling is queued on the dispatcher with
        // BeginInvoke and UI state is touched only there.
        var dispatcher = this.Dispatcher;
        if (dispatcher == null)
        {
            return;
        }

        if (!dispatcher.CheckAccess())
        {
            dispatcher.BeginInvoke((Action)HandleMediaOpened);
            return;
        }

        this.HandleMediaOpened();
    }

    private void HandleMediaOpened()
    {
        // Disposal can happen between queuing this call and running it.
        if (this.IsDisposed)
        {
            return;
        }

        this.LogDebug($"Opened");

        // Read before clearing, so that Started and the GPU workaround run only for the first open
        // handled.
        var loading = this.IsLoading;
        this._isLoading = false;
        this.InvalidateMeasure();
        this.InvalidateVisual();

        if (loading)
        {
            this.LogDebug($"Started");

            this.OnStarted(EventArgs.Empty);

            // The workaround runs once overall, on the first video opened, and only when it is
            // enabled with that trigger and has not yet run.
            if (GpuIssueWorkaround.IsResizeEnabled &&
                GpuIssueWorkaround.RunTrigger == GpuIssueWorkaroundRunTrigger.FirstVideo &&
                !GpuIssueWorkaround.HasRun)
            {
                GpuIssueWorkaround.Run();
            }
        }
    }

    private void MediaPlayer_MediaFailed(object sender, ExceptionEventArgs e)
    {
        if (this.IsDisposed)
        {
            return;
        }

        this.RaiseFailed(e.ErrorException);
    }

    private void MediaPlayer_MediaEnded(object sender, EventArgs e)
    {
        if (this.IsDisposed)
        {
            return;
        }

        this.LogDebug($"MediaEnded");

        if (this._helper == null)
        {
            return;
        }

        // IncrementPlayCount's result decides whether another loop is allowed; a loop rewinds the
        // video instead of raising Ended.
        var shouldLoop = this.IncrementPlayCount();
        if (shouldLoop)
        {
            try
            {
                this.LogDebug($"Restart");

                // A failed rewind is logged and reported as a media failure.
                this._helper?.SetPosition(TimeSpan.Zero);
            }
            catch (Exception ex)
            {
                Logger.Error(
                    $"Error looping media.", ex);
                this.RaiseFailed(ex);
            }
        }
        else
        {
            this.LogDebug($"Ended");
            this.OnEnded(EventArgs.Empty);
        }
    }

    #endregion

    #region ImageComponent member overrides

    public override MediaComponentState CurrentState
    {
        get
        {
            if (this._helper == null)
            {
                return MediaComponentState.Unknown;
            }

            // Any state without a mapping gives Unknown.
            switch (this._helper.CurrentState)
            {
                case MediaState.Pause:
                    return MediaComponentState.Pause;
                case MediaState.Play:
                    return MediaComponentState.Play;
                case MediaState.Stop:
                    return MediaComponentState.Stop;
            }

            return MediaComponentState.Unknown;
        }
    }

    public override int MaxPlayCount
    {
        get => base.MaxPlayCount;
        set
        {
            this.LogDebug("MaxPlayCount {0}", value);
            base.MaxPlayCount = value;
        }
    }

    public override void Play()
    {
        this.LogDebug($"Play");

        this._helper?.SetState(MediaState.Play);
    }

    public override void Pause()
    {
        this.LogDebug($"Pause");

        this._helper?.SetState(MediaState.Pause);
    }

    public override void Stop()
    {
        this.LogDebug($"Stop");

        this._helper?.SetState(MediaState.Stop);
    }

    public override void TogglePlay()
    {
        this.LogDebug($"Toggle");

        this._helper?.TogglePlay();
    }

    public override void SeekTo(TimeSpan position)
    {
        this.LogDebug("SeekTo {0}", position);

        this._helper?.SetPosition(position);
    }

    public override void SeekBy(TimeSpan amount)
    {
        this.LogDebug("SeekBy {0}", amount);

        // Seeks relative to the helper's current position; a negative amount seeks backwards.
        this._helper?.SetPosition(this._helper.Position + amount);
    }

    /// <summary>
    /// Draws the helper's video into the full render size; false tells the caller that nothing was
    /// drawn.
    /// </summary>
    protected override bool HandleRender(DrawingContext dc)
    {
        if (this._helper != null)
        {
            this._helper.Render(dc, new Rect(this.RenderSize));
            return true;
        }

        return false;
    }
    #endregion

    #region IDiagnosticsProvider
    public override string Diagnostics
    {
        get
        {
            var diag = "Video:";
            var avElement = this._helper;
            // Source and position are read only while the helper exists and is not disposed.
            if (avElement != null && !avElement.IsDisposed)
            {
                diag += $"\r\nSource: {avElement.Source}";
                diag += $"\r\nPosition: {avElement.Position}";
            }

            diag += $"\r\nState: {this.CurrentState}";

            return diag;
        }
    }
    #endregion

    #region IDisposable Implementation

    protected override void Dispose(bool disposing)
    {
        if (this.IsDisposed)
        {
            return;
        }

        if (disposing)
        {
            this.LogDebug($"Disposing");
            // The field is cleared before the helper is released, so every null check in this
            // class sees the disposed state. The handlers are detached so that no late event
            // reaches this component.
            var avElement = this._helper;
            this._helper = null;

            if (avElement != null)
            {
                avElement.MediaEnded -= this.MediaPlayer_MediaEnded;
                avElement.MediaFailed -= this.MediaPlayer_MediaFailed;
                avElement.MediaOpened -= this.MediaPlayer_MediaOpened;
                avElement.Dispose();
            }
        }

        base.Dispose(disposing);
    }

    #endregion
}
