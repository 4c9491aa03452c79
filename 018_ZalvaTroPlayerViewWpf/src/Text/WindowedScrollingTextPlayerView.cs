/*
 * Plays scrolling text through a native windowed COM ticker, placed over this element's screen
 * area, instead of drawing the text in WPF. Starting flattens the player's text. Once the element
 * has a nonzero render size, the ticker is created lazily and receives the font, colour and
 * relative size, and then plays. A background task waits on a native event that the ticker signals
 * at the end of a pass. On the UI thread it then either stops the player or reloads the text for
 * another pass. Size changes move the ticker window, and disposal wakes the waiting task and
 * releases the COM object.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using ContentManager.DataModel;
using ZalvaTro.Base;
using ZalvaTro.PlayerViewCommon;
using ZalvaTro.PlayerViewWpf.Transitions;
using Signage.Contents;
using Signage.Text;

namespace ZalvaTro.PlayerViewWpf.Text;

internal class WindowedScrollingTextPlayerView : ContentPlayerView
{
    /// <summary>
    /// Its token is passed to each monitor task and is cancelled only in Dispose.
    /// </summary>
    private CancellationTokenSource _tokenSource;
    private Task _animationCompleteTask;
    /// <summary>
    /// Signalled by the ticker when a pass ends; InitializeComTicker replaces it, so the ticker
    /// holds the handle of the latest instance.
    /// </summary>
    private AutoResetEvent _tickerCompleteEvent = new AutoResetEvent(false);
    /// <summary>
    /// Set in Dispose so that a monitor task blocked in WaitAny returns without reporting
    /// completion.
    /// </summary>
    private AutoResetEvent _exitTaskEvent = new AutoResetEvent(false);
    private WindowedTickerLib.ITickerInterface _comTicker;
    /// <summary>
    /// True while new text has not reached the ticker, for example because the render size was zero
    /// when UpdateText ran.
    /// </summary>
    private bool _isTextInvalidated;

    #region Construction

    public WindowedScrollingTextPlayerView(ContentPlayer player, RegionPlayerView regionView) : base(player, regionView)
    {
        _tokenSource = new CancellationTokenSource();

        //We don't want Ticker view elements to animate in as the text within is always changing.
        Transitionability.SetTransitionability(this, new Transitionability(allowByDefault: false));

        //The COM ticker has opinions about the render size of this element, that's handled in the Render Size Changed event.
    }

    #endregion


    #region Overriding Base Class's Function

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);

        if (IsDisposed)
            return;

        var newSize = sizeInfo.NewSize;
        if (IsRenderSizeValid(newSize))
        {
            // Pending text needs a full update, which also moves the window; otherwise only the
            // window bounds change.
            if (_isTextInvalidated)
                UpdateComTickerText(newSize);
            else
                UpdateComTickerWindowPosition(newSize);
        }
    }

    /// <summary>
    /// Errors from the COM call are logged and not thrown, so a failed move leaves the ticker where
    /// it was.
    /// </summary>
    private void UpdateComTickerWindowPosition(Size size)
    {
        try
        {
            if (_comTicker is not null)
            {
                var comBounds = ComTickerBounds(size);
                _comTicker.SetWindowPosition((int)comBounds.Left, (int)comBounds.Top, (uint)comBounds.Width, (uint)comBounds.Height);
            }
        }
        catch (Exception ex)
        {
            Logging.Logger.Error("Error calling SetWindowPosition on the COM ticker.", ex);
        }
    }

    private void UpdateScrollSpeed()
    {
        if (_comTicker is not null)
        {
            try
            {
                // A Speed of 60 passes 0.5 to the ticker.
                _comTicker.SetScrollSpeed(TypedPlayer.Speed / 120f);
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error calling SetScrollSpeed on the COM Ticker.", ex);
            }
        }
    }

    private void InitializeComTicker(Size size)
    {
        try
        {
            _comTicker = new WindowedTickerLib.TickerInterfaceClass();

            UpdateScrollSpeed();

            // An explicit region direction wins; any other value uses the culture, so a
            // left-to-right culture passes true.
            bool scrollRight = RegionView.Player.ScheduledRegion.Region.ScrollBehavior switch
            {
                TextScrollBehavior.LeftToRight => true,
                TextScrollBehavior.RightToLeft => false,
                _ => !System.Globalization.CultureInfo.CurrentCulture.TextInfo.IsRightToLeft,
            };
            _comTicker.SetScrollDirection(scrollRight);

            // Each creation gets a fresh event, and its native handle is what the ticker will
            // signal.
            _tickerCompleteEvent = new AutoResetEvent(false);
            var addRef = false;
            try
            {
                // The add-ref keeps the handle from being closed while its raw value is handed to
                // CreateTickerWindow; the finally block releases it only if the add-ref succeeded.
                _tickerCompleteEvent.SafeWaitHandle.DangerousAddRef(ref addRef);
                var mainWindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
                var comBounds = ComTickerBounds(size);
                // Passes the process id, the event handle, the screen bounds and the main window
                // handle to the ticker.
                _comTicker.CreateTickerWindow((uint)System.Diagnostics.Process.GetCurrentProcess().Id,
                                              (ulong)_tickerCompleteEvent.SafeWaitHandle.DangerousGetHandle(),
                                              (int)comBounds.Left, (int)comBounds.Top, (uint)comBounds.Width, (uint)comBounds.Height, out var handle, (ulong)(uint)mainWindowHandle);
                SetTickerVisibility();
                // Brings the application's main window back to the foreground after the ticker
                // window is created.
                PInvoke.SetForegroundWindow(mainWindowHandle);
            }
            finally
            {
                if (addRef)
                    _tickerCompleteEvent.SafeWaitHandle.DangerousRelease();
            }
        }
        catch (Exception ex)
        {
            Logging.Logger.Error("Catching Unknown exception while trying to initialize COM Ticker:", ex);
        }
    }

    /// <summary>
    /// Walks up the fixed parent chain RegionPlayerViewBorder, Canvas, TemplatePlayerView,
    /// PlaylistPlayerView, Viewbox. If the Viewbox sits in an AppPlayerView hosted by a
    /// RegionPlayerView, it recurses from that outer region. Otherwise it uses the playlist's
    /// ShowTickers. Any break in the chain, or an AppPlayerView without a RegionPlayerView parent,
    /// returns true.
    /// </summary>
    private static bool ShouldShowTickers(RegionPlayerView rpv)
    {
        var shouldShowTickers = true; //Default to showing.
        if (rpv is not null)
        {
            if (rpv.Parent is RegionPlayerViewBorder rpvBorder)
            {
                if (rpvBorder.Parent is Canvas rpvBorderParent)
                {
                    if (rpvBorderParent.Parent is TemplatePlayerView tpv)
                    {
                        if (tpv.Parent is PlaylistPlayerView plv)
                        {
                            if (plv.Parent is Viewbox vb)
                            {
                                if (vb.Parent is ZalvaTro.PlayerViewWpf.Apps.AppPlayerView app)
                                {
                                    if (app.Parent is RegionPlayerView parentRpv)
                                        return ShouldShowTickers(parentRpv); //Rerun this function to get the AppBasePlayer's setting for showing
                                }
                                else
                                    shouldShowTickers = plv.ShowTickers; //If it isn't in an AppBasePlayer, worth showing.
                            }
                        }
                    }
                }
            }
        }

        return shouldShowTickers;
    }

    public void SetTickerVisibility()
    {
        var rpv = Parent as RegionPlayerView;
        _comTicker.ShowWindow(ShouldShowTickers(rpv));
    }

    /// <summary>
    /// Zero width or height means there is no area to place the ticker window over.
    /// </summary>
    private bool IsRenderSizeValid(Size renderSize) => !(DoubleUtil.IsZero(renderSize.Width) || DoubleUtil.IsZero(renderSize.Height));

    /// <summary>
    /// Maps the element's corners to screen coordinates; an element at screen (100,50) with size
    /// 200x40 at unit scale gives Rect(100,50,200,40).
    /// </summary>
    private Rect ComTickerBounds(Size size)
    {
        var point = PointToScreen(new Point(0, 0));
        var bottomRight = PointToScreen(new Point(size.Width, size.Height));
        return new Rect(point, bottomRight);
    }

    /// <summary>
    /// Creates the ticker on first use, or otherwise moves it, then sends the text and font and
    /// starts a pass. It must run on the UI thread because it reads layout and calls PointToScreen.
    /// </summary>
    private void UpdateComTickerText(Size size)
    {
        if (IsDisposed)
            return;
        if (!IsRenderSizeValid(size))
        {
            Logging.Logger.Error("WindowedScrollingTextPlayerView: Attempted to update COM ticker with invalid render size: " + size.ToString());
            return;
        }

        if (_comTicker is null)
        {
            InitializeComTicker(size);
            // InitializeComTicker swallows its errors, so a ticker that failed to construct is
            // still null and nothing more is done.
            if (_comTicker is null)
                return;
        }
        else
            UpdateComTickerWindowPosition(size);

        // Without a format these stay 0 and uint.MaxValue, which has all bits set.
        uint fontStyle = 0, bgColor = uint.MaxValue;
        var format = RegionView.TextFormat;
        int fontWeight;
        int fontStretch;
        string fontFamily;
        double fontSize;
        if (format is not null)
        {
            if (format.FontStyle == FontStyles.Italic)
                fontStyle = 2; //Italic
            else if (format.FontStyle == FontStyles.Oblique)
                fontStyle = 1; //Oblique

            if (format.Foreground is SolidColorBrush scb)
            {
                var c = scb.Color;
                // A=255, R=16, G=32, B=48 packs to 0xFF102030.
                bgColor = ((uint)c.A << 24) | ((uint)c.R << 16) | ((uint)c.G << 8) | (uint)c.B; //This is in ARGB format.
            }
            fontWeight = format.FontWeight.ToOpenTypeWeight();
            fontStretch = format.FontStretch.ToOpenTypeStretch();
            fontFamily = format.FontFamily.Source;

            fontSize = format.FontSize;
        }
        else
        {
            // Fallback font values used when the region has no text format.
            fontWeight = 700;
            fontStretch = 5;
            fontFamily = "Segoe UI";
            fontSize = 64;
        }

        try
        {
            // The ticker takes the font size as a fraction of the element height, so a 64 size in
            // a 128-high element sends 0.5.
            var percentageSize = fontSize / size.Height; //convert point font-size to a percentage.
            _comTicker.SetText(_text,
                                fontFamily,
                                bgColor,
                                (float)percentageSize,
                                (uint)fontWeight,
                                fontStyle,
                                (uint)fontStretch);
        }
        catch (Exception ex)
        {
            Logging.Logger.Error("Error calling SetText on the COM Ticker.", ex);
        }

        // Clears the pending flag, so later size changes only reposition the window, and then
        // starts a pass.
        _isTextInvalidated = false;
        StartAnimation();
    }

    protected override async Task HandlePlayerPropertyChanged(string propertyName)
    {
        await base.HandlePlayerPropertyChanged(propertyName);

        if (IsDisposed)
            return;

        // Speed changes are applied to the running ticker without resending the text.
        if (propertyName == nameof(TypedPlayer.Speed))
            UpdateScrollSpeed();
    }

    protected override Task HandlePlayerStarting(StartingEventArgs e)
    {
        // Only the text is prepared here; the ticker itself is created when a valid render size
        // exists.
        UpdateText();

        return Task.CompletedTask;
    }

    protected override Task HandlePlayerStopping(StopEventArgs e)
    {
        //if the ticker already exists, turn it off.
        if (_comTicker is not null)
        {
            try
            {
                // The ticker is only hidden here; the COM object is kept until Dispose releases
                // it.
                _comTicker.ShowWindow(false);
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error calling ShowWindow on the COM Ticker.", ex);
            }
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Blocks until one event fires. Index 0, ticker done, queues AnimationCompleted on the UI
    /// dispatcher, and index 1, the exit event, simply ends the task. Errors end only this task,
    /// not the player.
    /// </summary>
    private void MonitorAnimationComplete()
    {
        WaitHandle[] waitHandles = [_tickerCompleteEvent, _exitTaskEvent];

        try
        {
            if (WaitHandle.WaitAny(waitHandles) == 0)
            {
                // Animation complete
                Dispatcher.BeginInvoke(new Action(AnimationCompleted));
            }
        }
        catch (Exception ex)
        {
            // Gracefully handle any errors raised by the monitoring code. This will only kill the monitoring
            // thread/process, not the player itself.
            Logging.Logger.Error("Error trying to monitor for Windowed Ticker Complete event.", ex);
        }
    }

    private void StartAnimation()
    {
        try
        {
            // Clears any signal left from an earlier pass, so the new wait does not end at once.
            _tickerCompleteEvent.Reset();
            _comTicker.Action((byte)ComTickerAction.Play); //0 = Stop; 1 = Play; 2 = Pause; See: https://learn.microsoft.com/en-us/previous-versions/windows/embedded/gg169407(v=winembedded.71)?redirectedfrom=MSDN#Action
            if (Parent is RegionPlayerView rpv && _comTicker is not null)
                _comTicker.ShowWindow(ShouldShowTickers(rpv));
            PInvoke.SetForegroundWindow(new WindowInteropHelper(Application.Current.MainWindow).Handle);
            // A new monitor task is started for every pass; the token only prevents one that has
            // not yet begun.
            _animationCompleteTask = Task.Factory.StartNew(MonitorAnimationComplete, _tokenSource.Token);
        }
        catch (Exception ex)
        {
            Logging.Logger.Error("Error trying to start COM ticker animation.", ex);
        }
    }

    /// <summary>
    /// Runs on the UI thread after each pass: a pending stop ends the player as elapsed, otherwise
    /// the text is reloaded and a new pass begins.
    /// </summary>
    private void AnimationCompleted()
    {
        if (IsDisposed)
            return;

        if (TypedPlayer.StopRequested)
            Player.Stop(reason: ContentPlayerStopReason.Elapsed);
        else
            UpdateText();
    }

    private string _text = string.Empty;
    private void UpdateText()
    {
        if (IsDisposed)
            return;

        // Each line break becomes one space, with "\n\r" and "\r\n" treated as single breaks;
        // "A\r\nB\n" becomes "A B " and then "A B" after Trim.
        var rx = new System.Text.RegularExpressions.Regex(@"\n\r|\r\n|\n|\r");
        _text = rx.Replace(TypedPlayer.Text ?? string.Empty, " ").Trim();
        // Marked pending first, so that if the size is zero now, OnRenderSizeChanged delivers the
        // text later.
        _isTextInvalidated = true;

        var size = RenderSize;
        if (IsRenderSizeValid(size))
            UpdateComTickerText(size);
    }

    #endregion


    #region Overriding Overridable Members

    /// <summary>
    /// Hides the base member so that the player is read through ITextTicker for Text, Speed and
    /// StopRequested.
    /// </summary>
    protected internal new ITextTicker TypedPlayer => (ITextTicker)Player;

    #endregion


    #region Overrding Disposable Member Function

    /// <summary>
    /// Wakes the monitor task, gives it 50 ms to finish, and then cancels the token. Afterwards it
    /// hides and releases the COM ticker, logging any failure before running the base dispose.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        //if task is in running state, cancel it. If can't cancel, give it 50 milliseconds to finish then cancel.
        if (_animationCompleteTask is not null)
        {
            _exitTaskEvent.Set();
            if (!_animationCompleteTask.Wait(50))
                _tokenSource.Cancel(false);
        }

        //Shut down the COM ticker
        try
        {
            if (_comTicker is not null)
            {

                _comTicker.ShowWindow(false);
                _ = Marshal.ReleaseComObject(_comTicker);
                _comTicker = null;
            }
        }
        catch (Exception ex)
        {
            Logging.Logger.Error("Error disposing the COM Ticker:", ex);
        }

        base.Dispose(disposing);
    }

    #endregion


    /// <summary>
    /// Members are cast to byte for the ticker's Action call, so Stop, Play and Pause send 0, 1 and
    /// 2.
    /// </summary>
    private enum ComTickerAction : int
    {
        Stop,
        Play,
        Pause,
    }
}
