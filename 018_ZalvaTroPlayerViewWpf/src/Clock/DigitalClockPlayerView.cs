/*
 * Shows a digital clock as a band of live-data labels built from the player's layout item data.
 * The band is sized to the host region and laid over an optional cached background image. Starting
 * the player builds the band panel, creates one label controller per label view model, and
 * subscribes to the player's TimeChanged event. Each time change, and each language change,
 * refreshes the label field values. Gestures are hit-tested directly on the band: gesture start
 * registers the click behaviors of every hit label, and gesture completion runs the behaviors of
 * the first matching label or else defers to the base view.
 */
using ContentManager.DataModel;
using ZalvaTro.Contracts.Gestures;
using ZalvaTro.PlayerViewWpf.Bindings;
using ZalvaTro.PlayerViewWpf.LiveData;
using Signage.Clock;
using Signage.Contents;
using Signage.LiveData;
using Signage.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using ColorConverter = ZalvaTro.PlayerViewWpf.Bindings.ColorConverter;
using ZalvaTro.PlayerViewWpf.Gestures;

namespace ZalvaTro.PlayerViewWpf.Clock;

public class DigitalClockPlayerView : TypedContentPlayerView<DigitalClockPlayer>
{
    public DigitalClockPlayerView(DigitalClockPlayer tp, RegionPlayerView regionView)
        : base(tp, regionView)
    {
        // The view's own background is the layout's ARGB back color; the band panel is a child, so
        // its image brush is drawn over this color.
        this.Background = new SolidColorBrush(ColorConverter.ArgbToColor(this.TypedPlayer.LayoutBackColorArgb));
    }

    /// <summary>
    /// Stays null until HandlePlayerStarting runs; readers check for null, and gesture handlers
    /// check IsBandValid first.
    /// </summary>
    private BandPanel? _bandPanel;

    protected override Task HandlePlayerStarting(StartingEventArgs e)
    {
        RegionPlayerPropertySet properties = Player.HostRegionPlayer.RuntimeProperties;
        BandTemplate template = new(
            TypedPlayer.Layout.ItemData,
            null);
        BandViewModel bandViewModel = WpfLabelViewModel.CreateBandViewModel(
            BandType.Item,
            template,
            Player.Context,
            Player.Container);
        // The band takes the host region's runtime width and height.
        bandViewModel.Width = properties.Width;
        bandViewModel.Height = properties.Height;
        _bandPanel = new BandPanel
        {
            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
            VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
            Background = CreateBackgroundBrushFromCachedImage(Player.BackgroundImage),
        };
        // Clipping keeps labels inside the panel's bounds, but it is left off when
        // GpuIssueWorkaround reports clipping as disabled.
        if (!GpuIssueWorkaround.IsClippingDisabled) _bandPanel.ClipToBounds = true;
        // Attaching the view model to the panel is what lets UpdateBandValues fetch it back later
        // through GetBandViewModel.
        WpfLabelViewModel.SetBandViewModel(_bandPanel, bandViewModel);
        foreach (LabelViewModel labelViewModel in bandViewModel.LabelViewModels)
        {
            LiveDataLabelController labelController = new(labelViewModel, _bandPanel);
            // Each controller is added to the panel before Initialize is called on it.
            _bandPanel.AddLabel(labelController);
            labelController.Initialize();
        }
        this.Children.Add(_bandPanel);
        // Removed again in Dispose; every TimeChanged raise leads to UpdateBandValues.
        TypedPlayer.TimeChanged += TypedPlayer_TimeChanged;
        return Task.CompletedTask;
    }
    
    protected override Task HandlePlayerPropertyChanged(String propertyName)
    {
        // Before the band exists the new image is not lost, because HandlePlayerStarting reads
        // Player.BackgroundImage when it builds the panel; the base handler runs in every case.
        if (propertyName == nameof(Player.BackgroundImage))
        {
            // Note that we do not attempt to check whether the CachedImage is marked as `HasChanged`.
            // This is because if it is loaded from a locally stashed file, it will `HasChanged = true`, even if the
            // content is identical.
            if (_bandPanel is not null)
                _bandPanel.Background = CreateBackgroundBrushFromCachedImage(Player.BackgroundImage);
        }
        return base.HandlePlayerPropertyChanged(propertyName);
    }

    private ImageBrush? CreateBackgroundBrushFromCachedImage(Download.Cache.CachedDocument? cachedImage)
    {
        // A missing cached image, or one without content, gives a null brush, which leaves the
        // panel with no background.
        return cachedImage is null || !cachedImage.HasContent ? null : CachedImageToBrushConverter.BrushFromImage(cachedImage, Base.CachedImageType.ContentBackground);
    }

    private void TypedPlayer_TimeChanged(Object? sender, EventArgs e)
    {
        UpdateBandValues();
    }

    protected override void HandleLanguageChanged(String newLanguage)
    {
        base.HandleLanguageChanged(newLanguage);
        UpdateBandValues(); // NOTE: Only updates for content-level stuff, not things like `ClockTime`.
    }
    
    private void UpdateBandValues()
    {
        if (_bandPanel is not null)
        {
            BandViewModel bandViewModel = WpfLabelViewModel.GetBandViewModel(_bandPanel);
            // Refreshes every label's field values from the player's container; this does nothing
            // before the band is built.
            bandViewModel.UpdateFieldDataValues(Player.Container, null);
        }
    }
    
    // We can override the hit testing stuff, because this player doesn't use a browser.
    public override GestureStartedResult HandleGestureStarted(IGestureStartInfo info)
    {
        // PointFromScreen, used during gesture completion, requires the panel to be connected to a
        // PresentationSource, which is why IsBandValid checks this as well as null.
        if (this.IsDisposed || !this.IsBandValid) return GestureStartedResult.None;
        info.GetPosition(_bandPanel!, out Double x, out Double y);
        this.HitTestBand(new(x, y), labelController =>
        {
            // Lookup the field data for this LabelController.
            LabelViewModel labelViewModel = labelController.LabelViewModel;
            info.RegisterResponse(labelController.Label, GestureUtils.HitTestInteractiveBehaviors(labelViewModel.FieldData.ClickBehaviors));
            return HitTestResultBehavior.Continue; // We keep looking and registering labels until we run out.
        });
        // The base handler runs whatever number of labels were hit.
        return base.HandleGestureStarted(info);
    }
    
    private Boolean IsBandValid => this._bandPanel is not null && PresentationSource.FromVisual(this._bandPanel) is not null;
    
    public override void HandleGestureCompleted(GestureCompletedEventArgs e)
    {
        if (this.IsDisposed || !this.IsBandValid) return;
        // If clicked within a <Label>, do the specified ClickBehavior.
        IEnumerable<InteractiveClickBehavior>? matchingBehaviors = null;
        // Converts the screen hit position into panel coordinates for the hit test.
        Point p = this._bandPanel!.PointFromScreen(e.HitTestPosition);
        this.HitTestBand(p, labelController =>
        {
            LabelViewModel labelViewModel = labelController.LabelViewModel;
            // Overwritten for each label visited. After the walk it holds either the first
            // matching set or the last label's empty result, and the Any check below covers both
            // cases.
            matchingBehaviors = e.FindMatchingBehaviors(labelViewModel.FieldData.ClickBehaviors);
            if (matchingBehaviors.Any())
            {
                // The matching label's current field value is set on the interaction before its
                // behaviors are performed.
                e.Interaction.FieldValue = labelViewModel.FieldDataValue;
                return HitTestResultBehavior.Stop;
            }
            else
                return HitTestResultBehavior.Continue;
        });
        // Null means no label was hit at all; both that case and a hit with no match send the
        // gesture to the base handler.
        if (matchingBehaviors is not null && matchingBehaviors.Any())
        {
            PerformInteractivityBehaviors(matchingBehaviors, e);
        }
        else
        {
            base.HandleGestureCompleted(e);
        }
    }

    private void HitTestBand(Point hitTestPosition, Func<LiveDataLabelController, HitTestResultBehavior> callback)
    {
        VisualTreeHelper.HitTest(
            // must use the band strip panel, because player is a UserControl, not a visual.
            this._bandPanel!,
            null,
            result =>
            {
                // Visuals that are not FrameworkElements, or that have no LiveDataLabelController
                // attached, keep the walk going; only the callback can stop it.
                var behavior = HitTestResultBehavior.Continue;
                if (result.VisualHit is FrameworkElement element)
                {
                    LiveDataLabelController? labelController = LiveDataLabelController.GetLiveDataLabelController(element);
                    if (labelController is not null)
                        behavior = callback(labelController);
                }
                
                return behavior;
            },
            new PointHitTestParameters(hitTestPosition)
            );
    }

    /// <summary>Releases resources owned by this <see cref="DigitalClockPlayerView"/>.</summary>
    /// <param name="disposing"><see langword="true"/> if this player is being disposed; otherwise, <see langword="false"/>.</param>
    protected override void Dispose(Boolean disposing)
    {
        // The IsDisposed check stops a second call from disposing the panel or unsubscribing
        // again.
        if (this.IsDisposed) return;
        if (disposing)
        {
            if (_bandPanel is not null) _bandPanel.Dispose();
            this.TypedPlayer.TimeChanged -= TypedPlayer_TimeChanged;
        }
        base.Dispose(disposing);
    }
}
