/*
 * Code-behind for the band view of the layout editor: four band editors (header, group-by, item,
 * footer) share one background container and follow one view model. Height and margin changes on
 * the view model only raise flags, and a later LayoutUpdated pass recomputes the field positions
 * in the affected bands. Through the messenger id of the view model's settings, it answers
 * drag-transfer requests, applies view-setting changes such as snapping and guide-line colors, and
 * focuses the scroll area when a selection message arrives. A DataContext switch moves handlers,
 * registrations and copy/paste shortcuts to the new view model, and Cleanup releases them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.ViewModels.LiveData;
using ContentManager.UI.ViewModels.LiveData.Messages;
using ContentManager.UI.Wpf.Controls;
using CommunityToolkit.Mvvm.Messaging;
using ZalvaTro.UtilWpf;
using ZalvaTro.UtilWpf.ViewModels;
using ZalvaTro.UtilWpf.ViewModels.Fonts;

namespace ContentManager.UI.Wpf.LiveData;

/// <summary>
/// Interaction logic for LayoutEditor.xaml
/// </summary>
public partial class LayoutEditor
{
    /// <summary>
    /// Set when the DataContext becomes an ILayoutEditorViewModel; null until then.
    /// </summary>
    public ILayoutEditorViewModel ViewModel { get; private set; } = null!;

    /// <summary>
    /// Local snap switch set by ChangeViewSettingMessage; snapping also requires the rulers
    /// decorator to be shown.
    /// </summary>
    private bool _autoSnap = true;
    /// <summary>
    /// Pending repositioning flags: ViewModel_PropertyChanged sets them and
    /// BackgroundContainer_LayoutUpdated consumes them.
    /// </summary>
    private bool _topMarginChanged;
    private bool _groupByHeightChanged;
    private bool _itemHeightChanged;
    private bool _leftMarginChanged;

    public LayoutEditor()
    {
        InitializeComponent();

        HeaderBand.BackgroundContainer = BackgroundContainer;
        GroupByBand.BackgroundContainer = BackgroundContainer;
        ItemBand.BackgroundContainer = BackgroundContainer;
        FooterBand.BackgroundContainer = BackgroundContainer;

        ScrollContainer.ScrollChanged += ScrollContainer_ScrollChanged;
        BackgroundContainer.LayoutUpdated += BackgroundContainer_LayoutUpdated;
    }

    public void SetCustomFonts(List<FontFamilyExtended> customFonts)
    {
        GroupByBand.SetCustomFonts(customFonts);
        ItemBand.SetCustomFonts(customFonts);
        FooterBand.SetCustomFonts(customFonts);
        HeaderBand.SetCustomFonts(customFonts);
    }

    /// <summary>
    /// Handles one pending flag per pass, in priority order; a flag that is not handled stays set
    /// until a later LayoutUpdated. Each case repositions only the bands placed after the change:
    /// an item height change moves just the footer, while a left margin change affects the group-by
    /// and item bands.
    /// </summary>
    private void BackgroundContainer_LayoutUpdated(object? sender, EventArgs e)
    {
        if (_topMarginChanged)
        {
            _topMarginChanged = false;
            UpdateFieldPositions(new[] { GroupByBand, ItemBand, FooterBand });
        }
        else if (_groupByHeightChanged)
        {
            _groupByHeightChanged = false;
            UpdateFieldPositions(new[] { ItemBand, FooterBand });
        }
        else if (_itemHeightChanged)
        {
            _itemHeightChanged = false;
            UpdateFieldPositions(new[] { FooterBand });
        }
        else if (_leftMarginChanged)
        {
            _leftMarginChanged = false;
            UpdateFieldPositions(new[] { GroupByBand, ItemBand });
        }
    }

    public void ReadSettings(LayoutUserSettings? settings)
    {
        if (settings is null) return;

        Rulers.ReadSettings(settings);
    }

    public void WriteSettings(LayoutUserSettings settings)
    {
        if (settings is null) throw new ArgumentNullException(nameof(settings));

        Rulers.WriteSettings(settings);
    }

    /// <summary>
    /// Acts only when the new DataContext is an ILayoutEditorViewModel; any other value, null
    /// included, leaves the current view model, handlers and bindings in place.
    /// </summary>
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        if (ReferenceEquals(e.Property, DataContextProperty) && e.NewValue is ILayoutEditorViewModel viewModel)
        {
            if (e.OldValue is ILayoutEditorViewModel oldViewModel)
            {
                // The old view model's handler, registrations and copy/paste key bindings are
                // removed first, so messages and commands are not handled twice.
                oldViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                Messenger.UnregisterAll(this);
                InputBindingBehavior.RemoveBindings(this, binding =>
                    binding is KeyBinding &&
                    (ReferenceEquals(binding.Command, oldViewModel.CopyFieldCommand) || ReferenceEquals(binding.Command, oldViewModel.PasteFieldCommand)));
            }

            ViewModel = viewModel;
            viewModel.PropertyChanged += ViewModel_PropertyChanged;

            var messengerId = viewModel.Settings.MessengerId;
            Messenger.Register<LayoutEditor, TransferInfoRequestedMessage, Guid>(this, messengerId, (r, m) => r.HandleTransferInfoRequestedMessage(m));
            Messenger.Register<LayoutEditor, ChangeViewSettingMessage, Guid>(this, messengerId, (r, m) => r.HandleChangeViewSettingMessage(m));
            Messenger.Register<LayoutEditor, SelectionMessage, Guid>(this, messengerId, (r, m) => r.HandleSelectionMessage(m));

            InputBindings.Add(new KeyBinding(viewModel.CopyFieldCommand, new KeyGesture(Key.C, ModifierKeys.Control)));
            InputBindings.Add(new KeyBinding(viewModel.PasteFieldCommand, new KeyGesture(Key.V, ModifierKeys.Control)));
            InputBindingBehavior.SetPropagateToWindow(this, true);
        }

        base.OnPropertyChanged(e);
    }

    /// <summary>
    /// Only records what changed, so the repositioning runs after layout has taken in the new
    /// sizes.
    /// </summary>
    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName.Equals("HeaderHeight") || e.PropertyName.Equals("HeaderGapHeight"))
        {
            _topMarginChanged = true;
        }
        else if (e.PropertyName.Equals("GroupByHeight"))
        {
            _groupByHeightChanged = true;
        }
        else if (e.PropertyName.Equals("ItemHeight") || e.PropertyName.Equals("ItemGapHeight"))
        {
            _itemHeightChanged = true;
        }
        else if (e.PropertyName.Equals("LeftMargin"))
        {
            _leftMarginChanged = true;
        }
    }

    private static void UpdateFieldPositions(IEnumerable<BandEditor> bandEditors)
    {
        foreach (var band in bandEditors)
        {
            band.UpdateFieldPositions();
        }
    }

    /// <summary>
    /// Offers as drop targets every visible band except the source, and only when the view model
    /// allows moving fields between bands; otherwise the list stays empty.
    /// </summary>
    private void HandleTransferInfoRequestedMessage(TransferInfoRequestedMessage message)
    {
        var containers = new List<ITransferContainer>();

        if (ViewModel.CanMoveBetweenBands)
        {
            foreach (var bandEditor in new[]{HeaderBand, GroupByBand, ItemBand, FooterBand})
            {
                if (!ReferenceEquals(bandEditor, message.Source) && bandEditor.IsVisible) containers.Add(bandEditor);
            }
        }

        message.Containers = containers;
        // Snapping needs both the local switch and a shown rulers decorator; guide lines are
        // passed on only when snapping is on and the rulers show them.
        message.AutoSnap = _autoSnap && Rulers.ShowDecorator;
        message.SnapTolerance = 10;
        message.GuideLines = message.AutoSnap && Rulers.ShowGuideLines ? Rulers.TypedAdorner?.GuideLines : null;
    }

    private void HandleChangeViewSettingMessage(ChangeViewSettingMessage message)
    {
        if (message.Setting == ViewSetting.AutoSnap)
        {
            _autoSnap = message.Flag;
        }
        else if (message.Setting == ViewSetting.ClearGuideLines)
        {
            Rulers.TypedAdorner?.ClearGuideLines();
        }
        else if (message.Setting == ViewSetting.GuideLineColor || message.Setting == ViewSetting.GuideLineColor)
        {
            // The starting color comes from the HTML color text in the message.
            var color = ColorUtil.Convert(Util.ColorTranslator.FromHtml(message.Text));

            // Unless Bypass is set, the user picks a color. A cancelled dialog or a fully
            // transparent pick ends the handling here, while a valid pick is written back into
            // message.Text.
            if (!message.Bypass)
            {
                var result = UiUtil.ShowColorDialog(Presentation.GetParentWindow(this), color, ViewModel.Settings.UserSettings,
                                                    message.Setting == ViewSetting.GuideLineColor ? "Guide Line Color" : "Layout Guide Color");
                if (result.HasValue && result.Value.A > 0)
                {
                    color = result.Value;
                    message.Text = Util.ColorTranslator.ToHtml(ColorUtil.Convert(color), true);
                }
                else return;
            }

            Brush brush = new SolidColorBrush(color);
            // Freezing makes the brush immutable, so it can be shared.
            brush.Freeze();

            if (message.Setting == ViewSetting.GuideLineColor)
                Rulers.TypedAdorner?.SetGuideLineColor(brush);
            else
                BandBorderBrush = brush;
        }
    }

    private void HandleSelectionMessage(SelectionMessage message)
    {
        ScrollContainer.Focus();
    }

    /// <summary>
    /// Only the scroll container's own events are used, not those bubbling up from nested scroll
    /// viewers. Offsets are divided by the zoom so the rulers get unzoomed values; for example, an
    /// offset of 300 at zoom 1.5 gives 200.
    /// </summary>
    private void ScrollContainer_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        if (ViewModel is not null && ReferenceEquals(sender, e.Source))
            Rulers.TypedAdorner?.Scroll(e.HorizontalOffset / ViewModel.ZoomScale, e.VerticalOffset / ViewModel.ZoomScale);
    }

    /// <summary>
    /// Undoes the hookups made in the constructor and on DataContext change, then cleans up each
    /// band; ViewModel must already be set by the time this runs.
    /// </summary>
    public void Cleanup()
    {
        ScrollContainer.ScrollChanged -= ScrollContainer_ScrollChanged;
        ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        BackgroundContainer.LayoutUpdated -= BackgroundContainer_LayoutUpdated;

        Messenger.UnregisterAll(this);

        HeaderBand.Cleanup();
        GroupByBand.Cleanup();
        ItemBand.Cleanup();
        FooterBand.Cleanup();
    }

    private static StrongReferenceMessenger Messenger => StrongReferenceMessenger.Default;

    /// <summary>
    /// Brush for the band border lines, magenta unless another color is applied.
    /// </summary>
    public static readonly DependencyProperty BandBorderBrushProperty =
        DependencyProperty.Register(
            nameof(BandBorderBrush),  // Property name
            typeof(Brush),            // Property type
            typeof(LayoutEditor),  // Property owner
            new FrameworkPropertyMetadata(Brushes.Magenta)); // Default value and metadata

    /// <summary>
    /// Reads and writes the view model's flag directly.
    /// </summary>
    public override bool IsEditingText
    {
        get => ViewModel.IsEditingText;
        set => ViewModel.IsEditingText = value;
    }

    // Color for band border lines
    public Brush? BandBorderBrush
    {
        get => GetValue(BandBorderBrushProperty) as Brush;
        set => SetValue(BandBorderBrushProperty, value);
    }
}
