/*
 * Scrolls one line of ticker text across the view by drawing a FormattedText through a scale
 * transform and a translate transform in OnRender. Starting the player flattens the text, rebuilds
 * the FormattedText and its transforms, then hooks CompositionTarget.Rendering, where each frame
 * copies SmoothTransitionHelper.CurrentValue into the horizontal offset. When the helper's time
 * runs out, ScrollCompleted is posted to the dispatcher. It unhooks the frame handler, then either
 * stops the player if a stop was requested or refreshes the text and starts the next pass.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Signage.Contents;
using Signage.Text;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using ContentManager.DataModel;
using ZalvaTro.Base;
using Color = System.Drawing.Color;

namespace ZalvaTro.PlayerViewWpf.Text;

internal class ScrollingTextPlayerView : ContentPlayerView
{
    private readonly WpfTextFormatViewModel _textFormat;
    private readonly FlowDirection _scrollDirection;
    private string _text;
    private FormattedText _formattedText;

    private readonly ScaleTransform _textScaleTransform = new(1.0, 1.0);
    private readonly TranslateTransform _translateTransform = new();
    private readonly SmoothTransitionHelper _transitionHelper = new();

    public ScrollingTextPlayerView(ContentPlayer player, RegionPlayerView regionView) : base(player, regionView)
    {
        // An unset scroll behavior follows the culture: a right-to-left culture scrolls
        // LeftToRight, and any other culture scrolls RightToLeft.
        _scrollDirection = RegionView.Player.ScheduledRegion.Region.ScrollBehavior switch
        {
            TextScrollBehavior.LeftToRight => FlowDirection.LeftToRight,
            TextScrollBehavior.RightToLeft => FlowDirection.RightToLeft,
            _ => CultureInfo.CurrentCulture.TextInfo.IsRightToLeft
                    ? FlowDirection.LeftToRight
                    : FlowDirection.RightToLeft
        };

        _textFormat = regionView.TextFormat ?? new WpfTextFormatViewModel
        {
            SizeBehavior = TextSizeBehavior.AutoSize,
            FontFamilyName = SystemFonts.CaptionFontFamily.Source,
            ForegroundColor = Color.White,
            Alignment = ContentAlignment.MiddleCenter,
            FontSize = 48.0,
            FontWeightText = "Bold"
        };

        _textFormat.SetEffectDataBinding(this);
        // An empty FormattedText exists from construction, so the size and transform code can run
        // before the first start.
        CreateFormattedText(string.Empty, FlowDirection.LeftToRight);
    }

    private void CreateFormattedText(string textToFormat, FlowDirection flowDirection)
    {
        // MaxLineCount 1 with a very large MaxTextWidth keeps the whole string on one unwrapped
        // line, so its Width is the distance the scroll must cover.
        _formattedText = new FormattedText(
            textToFormat,
            CultureInfo.CurrentCulture,
            flowDirection,
            new Typeface(_textFormat.FontFamily, _textFormat.FontStyle, _textFormat.FontWeight, _textFormat.FontStretch),
            _textFormat.FontSize,
            _textFormat.Foreground,
            96.0)
        {
            LineHeight = Controls.FormattedTextComponent.ComputeLineHeight(_textFormat.FontSize, _textFormat.Leading),
            MaxTextWidth = 3579139.0,
            MaxLineCount = 1
        };
    }

    private ITextTicker TypedPlayer => (ITextTicker) Player;

    /// <summary>
    /// A pass covers the view width plus the scaled text width at 1.8 seconds per unit, divided by
    /// Speed. For example, a 1000-wide view, 500-wide text and Speed 90 give 1500 * 1.8 / 90 = 30
    /// seconds.
    /// </summary>
    private TimeSpan AnimationDuration => TimeSpan.FromSeconds(Math.Abs(AnimationRight - AnimationLeft) * 1.8 / TypedPlayer.Speed);

    private double AnimationLeft => -ActualTextWidth;

    private double ActualTextWidth => _formattedText.Width * _textScaleTransform.ScaleX;

    private double AnimationRight => ActualWidth;

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);

        if (ReferenceEquals(e.Property, ActualHeightProperty))
        {
            UpdateTextTransforms();
        }
    }

    private void UpdateTextTransforms()
    {
        // Both axes use the converter's factor, which is below 1 only for AutoSize text taller
        // than the view. Y centers the scaled text: a height of 100 and a text height of 60 give
        // scale 1 and Y = 20.
        _textScaleTransform.ScaleX = _textScaleTransform.ScaleY =
            TextScaleConverter.Convert(_textFormat.SizeBehavior, _formattedText.Height, ActualHeight);

        _translateTransform.Y = (ActualHeight - ActualTextHeight) / 2.0;
    }

    private double ActualTextHeight => _formattedText.Height * _textScaleTransform.ScaleY;

    protected override Task HandlePlayerStarting(StartingEventArgs e)
    {
        UpdateText();
        StartAnimation();

        return Task.CompletedTask;
    }

    protected override async Task HandlePlayerPropertyChanged(string propertyName)
    {
        await base.HandlePlayerPropertyChanged(propertyName);

        // Setting Duration recomputes the helper's rate while the helper keeps running, so the
        // text jumps to where the new speed places it for the time already elapsed.
        if (propertyName == nameof(TypedPlayer.Speed))
        {
            _transitionHelper.Duration = AnimationDuration;
        }
    }

    private void UpdateText()
    {
        // Every line-break form becomes one space and the ends are trimmed, so "a\r\nb " yields "a
        // b". Identical text skips the rebuild.
        var regex = new Regex(@"\n\r|\r\n|\n|\r");
        string replaced = regex.Replace(TypedPlayer.Text ?? string.Empty, " ");
        string text = replaced.Trim();

        if (_text == text)
        {
            return;
        }

        _text = text;

        FlowDirection flowDirection = FlowDirection.LeftToRight;
        CreateFormattedText(_text, flowDirection);
        UpdateTextTransforms();
        InvalidateVisual();
    }

    /// <summary>
    /// Runs once per WPF frame while hooked. The completion work is posted instead of done here, so
    /// unhooking and restarting happen outside the frame callback.
    /// </summary>
    private void CompositionTarget_Rendering(object sender, EventArgs e)
    {
        _translateTransform.X = _transitionHelper.CurrentValue;

        if (_transitionHelper.DurationHasElapsed)
        {
            _transitionHelper.Stop();
            _transitionHelper.Reset();
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(ScrollCompleted));
        }
    }

    protected override void OnRender(DrawingContext dc)
    {
        base.OnRender(dc);

        // The translate is pushed first, so the offset is in view pixels and the scale applies
        // only to the text. The two pops undo both transforms in reverse order.
        dc.PushTransform(_translateTransform);
        dc.PushTransform(_textScaleTransform);
        dc.DrawText(_formattedText, new Point(0.0, 0.0));
        dc.Pop();
        dc.Pop();
    }

    private void StartAnimation()
    {
        // Layout runs first so that ActualWidth and the height-driven scale are current before the
        // start and end offsets are read.
        UpdateLayout(); // Ensures actual size available, updates text transform

        double fromX = _scrollDirection == FlowDirection.LeftToRight ? AnimationLeft : AnimationRight;
        double toX = _scrollDirection == FlowDirection.LeftToRight ? AnimationRight : AnimationLeft;

        // ScrollCompleted removes this handler before each restart, so repeated passes keep one
        // subscription.
        CompositionTarget.Rendering += CompositionTarget_Rendering;

        _translateTransform.X = fromX;
        _transitionHelper.StartValue = fromX;
        _transitionHelper.EndValue = toX;
        _transitionHelper.Duration = AnimationDuration;
        _transitionHelper.Restart();
    }

    private void ScrollCompleted()
    {
        // The call was queued through the dispatcher and may run after disposal.
        if (IsDisposed)
        {
            return;
        }

        _transitionHelper.Stop();
        CompositionTarget.Rendering -= CompositionTarget_Rendering;

        // A stop request is checked only between passes, so a stop waits for the current pass to
        // finish.
        if (TypedPlayer.StopRequested)
        {
            Player.Stop(ContentPlayerStopReason.Elapsed);
            return;
        }

        UpdateText();
        StartAnimation();
    }

    protected override void Dispose(bool disposing)
    {
        if (IsDisposed)
        {
            return;
        }

        if (disposing)
        {
            try
            {
                // Removal errors are swallowed so that disposal still clears the effect binding
                // and reaches the base class.
                CompositionTarget.Rendering -= CompositionTarget_Rendering;
            }
            catch
            {
            }

            WpfTextFormatViewModel.ClearEffectDataBinding(this);
        }

        base.Dispose(disposing);
    }
}
