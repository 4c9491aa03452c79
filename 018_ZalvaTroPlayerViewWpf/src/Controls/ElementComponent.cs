/*
 * Base for lightweight drawing parts that are not UIElements but draw inside an owner UIElement,
 * following a reduced WPF layout model. Measure and Arrange subtract the margin and round to
 * device pixels when UseLayoutRounding is on. They then hand the remaining size to MeasureOverride
 * and ArrangeOverride, storing DesiredSize and RenderSize. Setters clamp or validate input,
 * forward invalidation to the owner when there is one, and call the Handle...Changed hooks for
 * derived classes. Render calls OnRender only while an owner is set; ApplyAlignment reads
 * RenderSize, so its offsets are meaningful only after Arrange.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using ZalvaTro.Base;
using ZalvaTro.UtilWpf;

namespace ZalvaTro.PlayerViewWpf.Controls;

internal abstract class ElementComponent : IDisposable
{
    private UIElement _owner;
    private double _opacity = 1.0;
    private bool _useLayoutRounding = true;
    private HorizontalAlignment _horizontalAlignment = HorizontalAlignment.Stretch;
    private Thickness _margin;
    private VerticalAlignment _verticalAlignment = VerticalAlignment.Stretch;
    private bool _didPushOpacity;

    public UIElement Owner
    {
        get
        {
            return _owner;
        }
        set
        {
            // Only the new owner is configured and invalidated; with null, the configuration and
            // invalidation calls do nothing.
            if (_owner != value)
            {
                _owner = value;

                ConfigureOwnerToLookNice();
                HandleOwnerChanged();

                InvalidateMeasure();
                InvalidateVisual();
            }
        }
    }

    protected virtual void HandleOwnerChanged()
    {

    }

    /// <summary>
    /// Enables layout rounding on a FrameworkElement owner and high-quality bitmap scaling on any
    /// owner; a null owner is left alone.
    /// </summary>
    private void ConfigureOwnerToLookNice()
    {
        var owner = _owner;
        if (owner != null)
        {
            if (owner is FrameworkElement frameworkElement)
            {
                frameworkElement.UseLayoutRounding = true;
            }

            RenderOptions.SetBitmapScalingMode(owner, BitmapScalingMode.HighQuality);
        }
    }

    /// <summary>
    /// Null while no owner is set, so callers must check before dispatching.
    /// </summary>
    protected Dispatcher Dispatcher
    {
        get
        {
            var owner = Owner;
            if (owner != null)
            {
                return owner.Dispatcher;
            }

            return null;
        }
    }

    public double Opacity
    {
        get
        {
            return _opacity;
        }
        set
        {
            // Values are clamped to [0, 1] before comparison: 1.5 is stored as 1 and -0.2 as 0,
            // and a value that clamps to the current one raises no change.
            if (value > 1.0)
            {
                value = 1.0;
            }
            else if (value < 0.0)
            {
                value = 0.0;
            }

            if (_opacity != value)
            {
                _opacity = value;

                HandleOpacityChanged();
            }
        }
    }

    protected virtual void HandleOpacityChanged()
    {

    }

    public bool UseLayoutRounding
    {
        get
        {
            return _useLayoutRounding;
        }
        set
        {
            if (_useLayoutRounding != value)
            {
                _useLayoutRounding = value;
                // Rounding affects only sizes, so a new measure is enough.
                InvalidateMeasure();
            }
        }
    }

    protected bool FrameworkAppContextSwitches_DoNotApplyLayoutRoundingToMarginsAndBorderThickness
    {
        get
        {
            // This switch is mostly just there for re-compatibility with Windows 8
            // and doesn't seem like it would make sense to support. Transitions to WPF 4.5.

            return false;
        }
    }

    public HorizontalAlignment HorizontalAlignment
    {
        get
        {
            return _horizontalAlignment;
        }
        set
        {
            if (_horizontalAlignment != value)
            {
                _horizontalAlignment = value;
                InvalidateMeasure();

                HandleHorizontalAlignmentChanged();
            }
        }
    }

    protected virtual void HandleHorizontalAlignmentChanged()
    {

    }

    public VerticalAlignment VerticalAlignment
    {
        get
        {
            return _verticalAlignment;
        }
        set
        {
            if (_verticalAlignment != value)
            {
                _verticalAlignment = value;
                InvalidateMeasure();

                HandleVerticalAlignmentChanged();
            }
        }
    }

    protected virtual void HandleVerticalAlignmentChanged()
    {

    }

    public Thickness Margin
    {
        get
        {
            return _margin;
        }
        set
        {
            // A margin rejected by Presentation.IsThicknessValid is ignored and the old margin
            // kept.
            if (_margin != value && IsMarginValid(value))
            {
                _margin = value;
                InvalidateMeasure();

                HandleMarginChanged();
            }
        }
    }

    private static bool IsMarginValid(Thickness margin)
    {
        return Presentation.IsThicknessValid(margin, true, false, true, false);
    }

    protected virtual void HandleMarginChanged()
    {

    }

    /// <summary>
    /// Both invalidation helpers do nothing without an owner, so setters can run before one is
    /// assigned.
    /// </summary>
    protected void InvalidateMeasure()
    {
        var owner = _owner;
        if (owner != null)
        {
            owner.InvalidateMeasure();
        }
    }

    protected void InvalidateVisual()
    {
        var owner = _owner;
        if (owner != null)
        {
            owner.InvalidateVisual();
        }
    }

    public Size DesiredSize
    {
        get;
        private set;
    }

    /// <summary>
    /// Subtracts the margin, never going below zero, and passes what remains to MeasureOverride.
    /// With a 200 by 100 constraint and a margin of 10 on every side, MeasureOverride sees 180 by
    /// 80; a 30-wide margin in a 20-wide constraint leaves 0.
    /// </summary>
    public void Measure(Size constraint)
    {
        var margin = Margin;

        var marginWidth = margin.Left + margin.Right;
        var marginHeight = margin.Top + margin.Bottom;
        var paddedAvailableSize = new Size(Math.Max(constraint.Width - marginWidth, 0), Math.Max(constraint.Height - marginHeight, 0));

        if (UseLayoutRounding && !FrameworkAppContextSwitches_DoNotApplyLayoutRoundingToMarginsAndBorderThickness)
        {
            // Rounds to whole device pixels using the DPI scale from PlayerViewCommon.UiUtil
            // rather than the owner's.
            paddedAvailableSize = Presentation.RoundLayoutSize(paddedAvailableSize, PlayerViewCommon.UiUtil.DpiScaleX, PlayerViewCommon.UiUtil.DpiScaleY);
        }

        var componentDesiredSize = MeasureOverride(paddedAvailableSize);

        // The desired size is capped at the padded space and does not add the margin back, so it
        // describes the content area only.
        DesiredSize = new Size(Math.Min(paddedAvailableSize.Width, componentDesiredSize.Width), Math.Min(paddedAvailableSize.Height, componentDesiredSize.Height));
    }

    protected virtual Size MeasureOverride(Size constraint)
    {
        return new Size();
    }

    public Size RenderSize
    {
        get;
        private set;
    }

    public void Arrange(Size finalSize)
    {
        var margin = Margin;
        var marginWidth = margin.Left + margin.Right;
        var marginHeight = margin.Top + margin.Bottom;
        // Same margin subtraction and rounding as Measure; RenderSize is whatever ArrangeOverride
        // returns, which by default is this padded size.
        var paddedFinalSize = new Size(Math.Max(finalSize.Width - marginWidth, 0), Math.Max(finalSize.Height - marginHeight, 0));

        if (UseLayoutRounding && !FrameworkAppContextSwitches_DoNotApplyLayoutRoundingToMarginsAndBorderThickness)
        {
            paddedFinalSize = Presentation.RoundLayoutSize(paddedFinalSize, PlayerViewCommon.UiUtil.DpiScaleX, PlayerViewCommon.UiUtil.DpiScaleY);
        }

        RenderSize = ArrangeOverride(paddedFinalSize);
    }

    protected virtual Size ArrangeOverride(Size finalSize)
    {
        return finalSize;
    }

    public void Render(DrawingContext dc)
    {
        var owner = Owner;
        if (owner != null)
        {
            OnRender(dc);
        }
    }

    /// <summary>
    /// Pushes a translation that places RenderSize inside the owner's RenderSize according to the
    /// alignments. It always pushes and returns true, so the caller owes one Pop; it reads _owner,
    /// so an owner must be set.
    /// </summary>
    public bool ApplyAlignment(DrawingContext dc)
    {
        var location = RenderLocation(_owner.RenderSize);
        dc.PushTransform(new TranslateTransform(location.X, location.Y));
        return true;
    }

    /// <summary>
    /// Returns false without pushing when both the left and top margins are zero, so the caller
    /// pops only on true; right and bottom margins affect size, not the drawing origin.
    /// </summary>
    protected bool ApplyMargin(DrawingContext dc)
    {
        var margin = Margin;
        if (DoubleUtil.IsZero(margin.Left) &&
            DoubleUtil.IsZero(margin.Top))
        {
            return false;
        }

        dc.PushTransform(new TranslateTransform(margin.Left, margin.Top));
        return true;
    }

    // The location where the content of this element should start rendering within its own space.
    private Point RenderLocation(Size containerSize)
    {
        double left;
        // Stretch falls into the default case and is centered like Center. For a 300-wide
        // container and a 200-wide RenderSize, Right gives 100 and Center gives 50; a RenderSize
        // wider than the container gives a negative offset.
        switch (HorizontalAlignment)
        {
            case HorizontalAlignment.Left:
                left = 0;
                break;

            case HorizontalAlignment.Right:
                left = containerSize.Width - RenderSize.Width;
                break;

            default:
                left = (containerSize.Width - RenderSize.Width) / 2;
                break;
        }

        double top;
        switch (VerticalAlignment)
        {
            case VerticalAlignment.Top:
                top = 0;
                break;

            case VerticalAlignment.Bottom:
                top = containerSize.Height - RenderSize.Height;
                break;

            default:
                top = (containerSize.Height - RenderSize.Height) / 2;
                break;
        }

        return new Point(left, top);
    }

    protected virtual void OnRender(DrawingContext dc)
    {

    }

    /// <summary>
    /// Pushes opacity only when it is below 1, and the flag stops a second push before
    /// EndApplyOpacity. Each Begin must be paired with End on the same DrawingContext, since End
    /// pops only what Begin pushed.
    /// </summary>
    protected void BeginApplyOpacity(DrawingContext dc)
    {
        if (_didPushOpacity)
        {
            return;
        }

        double opacity = Opacity;
        if (opacity < 1)
        {
            dc.PushOpacity(opacity);
            _didPushOpacity = true;
        }
    }

    protected void EndApplyOpacity(DrawingContext dc)
    {
        if (_didPushOpacity)
        {
            _didPushOpacity = false;
            dc.Pop();
        }
    }

    public bool IsDisposed
    {
        get;
        private set;
    }

    /// <summary>
    /// The finalizer and Dispose both go through Dispose(bool); the base version only marks the
    /// object disposed, and a second call returns early.
    /// </summary>
    ~ElementComponent()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (IsDisposed)
        {
            return;
        }

        IsDisposed = true;
    }
}
