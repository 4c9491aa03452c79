using ContentManager.DataModel;
using ContentManager.UI.Shared;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.ViewModels.Controls;
using ContentManager.UI.ViewModels.LiveData.Fields;
using ContentManager.UI.ViewModels.LiveData.Messages;
using ContentManager.UI.ViewModels.Messages;
using ContentManager.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZalvaTro.Base;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.LiveData;

/// <summary>
/// View model for editing a layout of a certain type.
/// </summary>
/// <typeparam name="TLayout">Layout type.</typeparam>
public abstract class LayoutEditorViewModelBase<TLayout> : LayoutViewModelBase, ILayoutEditorViewModel where TLayout : BaseLevel
{
    #region Private Constants
    private const string BackgroundImageName = "layout background";
    #endregion

    #region Internal Constants
    protected const double BandWidthDefault = 400;

    protected const int BandHeightDefault = 400;
    #endregion

    #region Private Fields
    private Color _backgroundColor;
    private BackgroundImageConvertInfo? _backgroundImageInfo;
    private ICachedImage? _backgroundImage;
    private DynamicUrl? _backgroundUrl;
    private BackgroundImageConvertInfo? _regionBackgroundImageInfo;
    private ICachedImage? _regionBackgroundImage;
    private DynamicUrl? _regionBackgroundUrl;
    private DynamicUrl? _busyBackgroundUrl;
    private int _headerHeight;
    private int _headerGapHeight;
    private int _leftMargin;
    private int _rightMargin;
    private int _itemWidth;
    private int _groupByHeight;
    private int _itemHeight;
    private int _itemGapHeight;
    private int _footerHeight;
    private double _zoomScale = 1;
    private bool _showRulers = true;
    private bool _showGuideLines = true;
    private bool _lockGuideLines;
    private BandEditorViewModel? _currentSelectedBand;
    private bool _activeFieldSelection;
    #endregion

    #region Protected Constructors
    /// <summary>
    /// Initialises a new instance of the LayoutEditorViewModelBase class.
    /// </summary>
    /// <param name="settings">Layout settings.</param>
    /// <param name="zoomViewModel">Zoom control view model.</param>
    protected LayoutEditorViewModelBase(LayoutSettings settings, ZoomButtonsViewModel zoomViewModel) : base(settings)
    {
        // CanMoveBetweenBands is virtual and read here in the base constructor, so an override
        // must not depend on state set by a derived constructor.
        CopyPaste = new CopyPasteHandler(settings, CanMoveBetweenBands);

        // CanResize and AllowGrowText are read once, here, during construction. Overrides must be
        // constants, because later changes are never passed on to the bands. Header and footer
        // never let text grow.
        HeaderBandViewModel = new BandEditorViewModel(settings, BandEditorType.Header, CanResize, false);
        GroupByBandViewModel = new BandEditorViewModel(settings, BandEditorType.GroupBy, CanResize, AllowGrowText);
        ItemBandViewModel = new BandEditorViewModel(settings, BandEditorType.Item, CanResize, AllowGrowText);
        FooterBandViewModel = new BandEditorViewModel(settings, BandEditorType.Footer, CanResize, false);
        GapViewModel = new GapPanelViewModel(settings);

        // Zoom messages come on the zoom control's own channel, while the other messages share the
        // settings channel.
        Messenger.Register<LayoutEditorViewModelBase<TLayout>, ZoomMessage, Guid>(
            this,
            zoomViewModel.MessengerId,
            (r, m) => r.HandleZoomMessage(m));

        Messenger.Register<LayoutEditorViewModelBase<TLayout>, ChangeViewSettingMessage, Guid>(
            this,
            settings.MessengerId,
            (r, m) => r.HandleChangeViewSettingMessage(m));

        Messenger.Register<LayoutEditorViewModelBase<TLayout>, FieldSelectionChangedMessage, Guid>(
            this,
            settings.MessengerId,
            (r, m) => r.HandleFieldSelectionChangedMessage(m));

        Messenger.Register<LayoutEditorViewModelBase<TLayout>, SelectionMessage, Guid>(
            this,
            settings.MessengerId,
            (r, m) => r.HandleSelectionMessage(m));

        CopyFieldCommand = new RelayCommand(CopyField);
        PasteFieldCommand = new RelayCommand(PasteField);

        // These handlers are removed in Cleanup, so any handler added here must also be removed
        // there.
        PropertyChanged += This_PropertyChanged;
        HeaderBandViewModel.PropertyChanged += HeaderBandViewModel_PropertyChanged;
    }
    #endregion

    #region Public Properties
    /// <summary>
    /// Gets the mediator of the component to layout editing.
    /// </summary>
    public CustomDescriptorMediator? Mediator { get; set; }

    /// <summary>
    /// Gets the multiple field mediator used for combined field editing.
    /// </summary>
    public MultipleFieldMediator? FieldsMediator { get; set; }

    /// <summary>
    /// Gets the modal clipboard handler.
    /// </summary>
    private CopyPasteHandler CopyPaste { get; }

    /// <summary>
    /// Gets the view model for the header band.
    /// </summary>
    public BandEditorViewModel HeaderBandViewModel { get; }

    /// <summary>
    /// Gets the layout editor header band name.
    /// </summary>
    public virtual string HeaderBandName => "HEADER";

    /// <summary>
    /// Gets the view model for the group by band.
    /// </summary>
    public BandEditorViewModel GroupByBandViewModel { get; }

    /// <summary>
    /// Gets the layout editor group by band name.
    /// </summary>
    public virtual string GroupByBandName => "GROUPING";

    /// <summary>
    /// Gets the view model for the item band.
    /// </summary>
    public BandEditorViewModel ItemBandViewModel { get; }

    /// <summary>
    /// Gets the layout editor item band name.
    /// </summary>
    public virtual string ItemBandName => "ROW";

    /// <summary>
    /// Gets the view model for the footer band.
    /// </summary>
    public BandEditorViewModel FooterBandViewModel { get; }

    /// <summary>
    /// Gets the layout editor footer band name.
    /// </summary>
    public virtual string FooterBandName => "FOOTER";

    /// <summary>
    /// Gets the viel model for the gap panel.
    /// </summary>
    public GapPanelViewModel GapViewModel { get; }

    /// <summary>
    /// Gets the editor partition band view models.
    /// </summary>
    public IEnumerable<BandEditorViewModel> BandViewModels
    {
        get
        {
            return new[]
            {
                HeaderBandViewModel,
                GroupByBandViewModel,
                ItemBandViewModel,
                FooterBandViewModel
            };
        }
    }

    /// <summary>
    /// Gets whether the layout editor contents are changed or not.
    /// </summary>
    public bool IsDirty
    {
        get
        {
            // Mediator is dereferenced without a check, so this getter must only be read after
            // Init has confirmed that Mediator is set.
            if (Mediator!.IsDirty) // for components updating the layout holder
            {
                return true;
            }

            // The editor is dirty if any one of the four bands is dirty.
            return BandViewModels.Any(band => band.IsDirty);
        }
    }

    /// <summary>
    /// Gets or sets whether the layout editor session is in text editing mode or not.
    /// </summary>
    public bool IsEditingText
    {
        get => BandViewModels.Any(band => band.IsEditingText);
        // OperateOnBands stops at the first band whose predicate returns true. Setting true
        // therefore reaches only the header, while setting false, which assigns false and so
        // yields false, reaches every band.
        set => OperateOnBands(band => band.IsEditingText = value);
    }

    /// <summary>
    /// Gets whether text fields may grow or not.
    /// </summary>
    public virtual bool AllowGrowText => true;

    /// <summary>
    /// Gets whether bands and fields may be resized or not.
    /// </summary>
    public virtual bool CanResize => true;

    /// <summary>
    /// Gets whether fields may be moved between two different bands or not.
    /// </summary>
    public virtual bool CanMoveBetweenBands => true;

    /// <summary>
    /// Gets or sets the layout editor background color.
    /// </summary>
    public Color BackgroundColor
    {
        get => _backgroundColor;
        // The colour is stored in its transparent form, so reading it back can differ from the
        // value that was assigned.
        set => Set(ref _backgroundColor, ColorUtil.AsTransparent(value));
    }

    /// <summary>
    /// Gets the layout editor display background.
    /// </summary>
    [MediatorIgnoreProperty]
    [UndoIgnoreProperty]
    public ICachedImage? DisplayBackgroundImage => BackgroundImage ?? RegionBackgroundImage;

    /// <summary>
    /// Gets the layout editor display background viewport.
    /// </summary>
    [MediatorIgnoreProperty]
    [UndoIgnoreProperty]
    public BackgroundImageConvertInfo? BackgroundImageViewport => BackgroundImage == null ? _regionBackgroundImageInfo : _backgroundImageInfo;

    /// <summary>
    /// Gets or sets the layout editor background image.
    /// </summary>
    [MediatorIgnoreProperty]
    [UndoIgnoreProperty]
    public ICachedImage? BackgroundImage
    {
        get => _backgroundImage;
        set
        {
            // The viewport and the displayed image both depend on which background is set. They
            // are raised only when the image really changes.
            if (Set(ref _backgroundImage, value))
            {
                OnPropertyChanged(nameof(BackgroundImageViewport));
                OnPropertyChanged(nameof(DisplayBackgroundImage));
            }
        }
    }

    /// <summary>
    /// Gets or sets the layout editor background URL.
    /// </summary>
    public DynamicUrl? BackgroundUrl
    {
        get => _backgroundUrl;
        // The image is loaded at the size of the region viewport when one exists. Otherwise the
        // container size is null.
        set => SetImage(ref _backgroundUrl, value, _backgroundImageInfo?.ContainerSize, i => BackgroundImage = i, BackgroundImageName);
    }

    /// <summary>
    /// Gets or sets the template/region background image.
    /// </summary>
    [MediatorIgnoreProperty]
    [UndoIgnoreProperty]
    public ICachedImage? RegionBackgroundImage
    {
        get => _regionBackgroundImage;
        set
        {
            if (Set(ref _regionBackgroundImage, value))
            {
                OnPropertyChanged(nameof(BackgroundImageViewport));
                OnPropertyChanged(nameof(DisplayBackgroundImage));
            }
        }
    }

    /// <summary>
    /// Gets or sets the template/region background URL.
    /// </summary>
    [MediatorIgnoreProperty]
    [UndoIgnoreProperty]
    public DynamicUrl? RegionBackgroundUrl
    {
        get => _regionBackgroundUrl;
        // Init sets _regionBackgroundImageInfo before assigning this URL, so that the load uses
        // the right container size.
        set => SetImage(ref _regionBackgroundUrl, value, _regionBackgroundImageInfo?.ContainerSize, i => RegionBackgroundImage = i, "template/region background");
    }

    public DynamicUrl? BusyBackgroundUrl
    {
        get => _busyBackgroundUrl;
        set => Set(ref _busyBackgroundUrl, value);
    }

    /// <summary>
    /// Gets or sets the header band height.
    /// </summary>
    public int HeaderHeight
    {
        get => _headerHeight;
        set => Set(ref _headerHeight, value);
    }

    /// <summary>
    /// Gets or sets the header band width.
    /// </summary>
    [MediatorIgnoreProperty]
    [UndoIgnoreProperty]
    public double HeaderWidth
    {
        // NaN means no fixed width, which leaves the width to layout while the header does not
        // track its widest field.
        get => HeaderBandViewModel.TrackMaxWidth ? _headerWidth : double.NaN;
        set => Set(ref _headerWidth, value);
    }
    /// <summary>
    /// The header starts 400 wide until the header band reports a maximum width.
    /// </summary>
    private double _headerWidth = BandWidthDefault;

    /// <summary>
    /// Gets or sets the gap height between the header and group by band.
    /// </summary>
    public int HeaderGapHeight
    {
        get => _headerGapHeight;
        set => Set(ref _headerGapHeight, value);
    }

    /// <summary>
    /// Gets or sets the left margin.
    /// </summary>
    public int LeftMargin
    {
        get => _leftMargin;
        set => Set(ref _leftMargin, value);
    }

    /// <summary>
    /// Gets or sets the right margin.
    /// </summary>
    public int RightMargin
    {
        get => _rightMargin;
        set => Set(ref _rightMargin, value);
    }

    /// <summary>
    /// Gets or sets the row width.
    /// </summary>
    public int ItemWidth
    {
        get => _itemWidth;
        set => Set(ref _itemWidth, value);
    }

    /// <summary>
    /// Gets or sets the group by band height.
    /// </summary>
    public int GroupByHeight
    {
        get => _groupByHeight;
        // Each change of the group-by height is recorded as its own undo step.
        set => ExecuteUndoTransaction(() => Set(ref _groupByHeight, value), "Change Group By Height");
    }

    /// <summary>
    /// Gets or sets the row height.
    /// </summary>
    public int ItemHeight
    {
        get => _itemHeight;
        set => Set(ref _itemHeight, value);
    }

    /// <summary>
    /// Gets or sets the gap height between rows.
    /// </summary>
    public int ItemGapHeight
    {
        get => _itemGapHeight;
        set => Set(ref _itemGapHeight, value);
    }

    /// <summary>
    /// Gets or sets the footer band height.
    /// </summary>
    public int FooterHeight
    {
        get => _footerHeight;
        set => Set(ref _footerHeight, value);
    }

    #region Internal Properties
    internal bool CanChangeFieldTypes
    {
        // At least one band must be the creation band, or First throws. The setter writes to all
        // four bands.
        get => BandViewModels.First(band => band.IsCreationBand).CanChangeFieldTypes;
        set
        {
            foreach (var band in BandViewModels)
            {
                band.CanChangeFieldTypes = value;
            }
        }
    }
    #endregion

    /// <summary>
    /// Gets or sets the zoom scale.
    /// </summary>
    [MediatorIgnoreProperty]
    [UndoIgnoreProperty]
    public double ZoomScale
    {
        get => _zoomScale;
        set => Set(ref _zoomScale, value);
    }

    /// <summary>
    /// Gets or sets whether to show the rulers or not.
    /// </summary>
    [MediatorIgnoreProperty]
    [UndoIgnoreProperty]
    public bool ShowRulers
    {
        get => _showRulers;
        set => Set(ref _showRulers, value);
    }

    /// <summary>
    /// Gets or sets whether to show the guide lines or not.
    /// </summary>
    [MediatorIgnoreProperty]
    [UndoIgnoreProperty]
    public bool ShowGuideLines
    {
        get => _showGuideLines;
        set => Set(ref _showGuideLines, value);
    }

    /// <summary>
    /// Gets or sets whether to lock the guide lines.
    /// </summary>
    [MediatorIgnoreProperty]
    [UndoIgnoreProperty]
    public bool LockGuideLines
    {
        get => _lockGuideLines;
        set => Set(ref _lockGuideLines, value);
    }
    #endregion

    /// <summary>
    /// Determines if certain property values okay to be set.
    /// </summary>
    /// <param name="sender">This.</param>
    /// <param name="e">Event parameters.</param>
    private void This_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // A height of zero hides the group-by band, so its fields are cleared and none are left in
        // a band the user cannot see.
        if ((e.PropertyName?.Equals(nameof(GroupByHeight)) ?? false) && GroupByHeight == 0)
        {
            GroupByBandViewModel.Clear();
        }
    }

    private void HeaderBandViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // The width follows the header's widest field only while tracking is on.
        if (HeaderBandViewModel.TrackMaxWidth && (e.PropertyName?.Equals(nameof(HeaderBandViewModel.MaxWidth)) ?? false))
        {
            // A margin of 20 is added to the widest field, with 400 as the floor. For example, a
            // maximum width of 500 gives 520, and 300 gives 400.
            HeaderWidth = Math.Max(HeaderBandViewModel.MaxWidth + 20, BandWidthDefault);
        }
    }

    #region Public Methods
    /// <summary>
    /// Reads a layout and configures the layout editor accordingly.
    /// </summary>
    /// <param name="layout">Layout item.</param>
    public abstract void Read(TLayout layout);

    /// <summary>
    /// Writes the configured layout editor elements to a layout.
    /// </summary>
    /// <param name="layout">Layout item.</param>
    public abstract void Write(TLayout layout);

    /// <summary>
    /// Initialises the view model.
    /// </summary>
    public override void Init()
    {
        // Both mediators must be assigned, through SetMediators, before Init. The band setup below
        // depends on them.
        if (Mediator == null)
        {
            throw new InvalidOperationException("Mediator not set.");
        }

        if (FieldsMediator == null)
        {
            throw new InvalidOperationException("FieldsMediator not set.");
        }

        HeaderBandViewModel.Init(Mediator.Panel);
        GroupByBandViewModel.Init(Mediator.Panel);
        ItemBandViewModel.Init(Mediator.Panel);
        FooterBandViewModel.Init(Mediator.Panel);
        GapViewModel.Init();
        // The layout mediator is selected so that the property panel shows the layout until a
        // field is selected.
        Mediator.Select();

        // With scheduled content, the band sizes and background come from its parent region.
        // Otherwise defaults are used.
        if (Settings.ScheduledContent != null) // setup editor for existing scheduled content (cms)
        {
            var region = Settings.ScheduledContent.FindParentRegion();
            SetBandSizes(region?.Region);

            // for regionalised scheduled content (coco)
            var regionBound = region?.Region?.Bounds;
            // A region with no area gets no viewport, and the background then loads without a
            // container size.
            if (regionBound is { Width: > 0, Height: > 0 })
            {
                var size = new SizeI(regionBound.Value.Width, regionBound.Value.Height);
                var viewport = new RectangleI(0, 0, regionBound.Value.Width, regionBound.Value.Height);
                _backgroundImageInfo = new BackgroundImageConvertInfo(size, CachedImageType.LiveDataBackground, viewport);
            }

            // for regionalised scheduled content (coco)
            var regionBackgroundUrl = region?.Region is FormatTemplate template ? template.BackgroundUrl : null;
            // A template region shows its own background scaled to the region, unless the URL is
            // empty or points to a Flash file.
            if (regionBound is { Width: > 0, Height: > 0 } && !DynamicUrl.IsNullOrEmpty(regionBackgroundUrl) && !IO.IsFlashFile(regionBackgroundUrl!.Path))
            {
                _regionBackgroundImageInfo = new BackgroundImageConvertInfo(new SizeI(regionBound.Value.Width, regionBound.Value.Height), CachedImageType.RegionBackground, new RectangleI(0, 0, regionBound.Value.Width, regionBound.Value.Height));
                RegionBackgroundUrl = regionBackgroundUrl;
            }
            else
            {
                // for non-regionalised scheduled content (cms)
                var formatTemplate = region?.FindParentTemplate()?.Template;
                // Otherwise the parent template's background is used, but only when the region
                // lies inside it with non-negative X and Y and a positive size.
                if (formatTemplate != null && regionBound is { X: >= 0, Y: >= 0, Width: > 0, Height: > 0 } && !DynamicUrl.IsNullOrEmpty(formatTemplate.BackgroundUrl) && !IO.IsFlashFile(formatTemplate.BackgroundUrl!.Path))
                {
                    // The full template image is loaded at template size, and only the region's
                    // rectangle is shown. For example, a region at 100,50 of size 400x300 crops
                    // that part of a 1920x1080 template.
                    _regionBackgroundImageInfo = new BackgroundImageConvertInfo(new SizeI(formatTemplate.Width, formatTemplate.Height), CachedImageType.TemplateBackground, new RectangleI(regionBound.Value.X, regionBound.Value.Y, regionBound.Value.Width, regionBound.Value.Height));
                    RegionBackgroundUrl = formatTemplate.BackgroundUrl;
                }
            }

            // This is raised explicitly because the image info fields above are set directly,
            // without property notification.
            OnPropertyChanged(nameof(BackgroundImageViewport));
        }
        else // setup editor for new layout (cms)
        {
            SetBandSizes(null);
        }

        // The layout background is reloaded now that the viewport size is known, since the URL may
        // have been read before Init.
        SetImage(BackgroundUrl, _backgroundImageInfo?.ContainerSize, i => BackgroundImage = i, BackgroundImageName);

        base.Init();
    }

    protected virtual void SetBandSizes(FormatTemplateRegion? region)
    {
    }

    /// <summary>
    /// Cleans the view model up.
    /// </summary>
    public override void Cleanup()
    {
        CopyPaste.Cleanup();

        HeaderBandViewModel.Cleanup();
        GroupByBandViewModel.Cleanup();
        ItemBandViewModel.Cleanup();
        FooterBandViewModel.Cleanup();

        // Every message registration made by this instance is dropped at once, including the zoom
        // registration on the other channel.
        Messenger.UnregisterAll(this);
        HeaderBandViewModel.PropertyChanged -= HeaderBandViewModel_PropertyChanged;
        PropertyChanged -= This_PropertyChanged;

        base.Cleanup();
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Handles the field selection changed message.
    /// </summary>
    /// <param name="message">Field selection changed message.</param>
    private void HandleFieldSelectionChangedMessage(FieldSelectionChangedMessage message)
    {
        // This guard stops re-entry. Clearing or selecting below sends further selection messages,
        // and those are ignored while this one is handled.
        if (_activeFieldSelection)
        {
            return;
        }
        _activeFieldSelection = true;

        try
        {
            if (message.ViewModel.IsSelected)
            {
                // A selection in a different band replaces the current selection. Fields from two
                // bands are never edited together.
                if (_currentSelectedBand != message.BandViewModel)
                {
                    FieldsMediator!.ClearMediators();
                    _currentSelectedBand?.ClearSelected();
                    _currentSelectedBand = message.BandViewModel;
                }
                
                FieldsMediator!.AddMediator(message.ViewModel.Mediator);
                
                // A single field is edited through its own mediator, and two or more through the
                // combined one.
                if (FieldsMediator.Mediators.Count == 1)
                {
                    message.ViewModel.Mediator.Select();
                }
                else
                {
                    FieldsMediator.Select();
                }
            }
            else
            {
                FieldsMediator!.RemoveMediator(message.ViewModel.Mediator);

                // When the selection drops back to one field, the panel switches back to that
                // field's own mediator.
                if (FieldsMediator.Mediators.Count == 1)
                {
                    FieldsMediator.Mediators[0].Select();
                }
            }

            // With nothing selected, the panel falls back to the layout mediator.
            if (FieldsMediator.Mediators.Count == 0)
            {
                _currentSelectedBand = null;
                Mediator!.Select();
            }
        }
        finally
        {
            _activeFieldSelection = false;
        }
    }

    /// <summary>
    /// Handles the zoom message.
    /// </summary>
    /// <param name="message">Zoom message.</param>
    private void HandleZoomMessage(ZoomMessage message)
    {
        // Text editing ends before the view scale changes.
        IsEditingText = false;
        ZoomScale = message.ZoomScale;
    }

    /// <summary>
    /// Handles the change view setting message.
    /// </summary>
    /// <param name="message">Change view setting message.</param>
    private void HandleChangeViewSettingMessage(ChangeViewSettingMessage message)
    {
        if (message.Setting == ViewSetting.Rulers)
        {
            // Text editing ends when the rulers are toggled, as it does on zoom.
            IsEditingText = false;
            ShowRulers = message.Flag;
        }
        else if (message.Setting == ViewSetting.GuideLines)
        {
            ShowGuideLines = message.Flag;
        }
        else if (message.Setting == ViewSetting.LockGuideLines)
        {
            LockGuideLines = message.Flag;
        }
    }

    /// <summary>
    /// Gets the command to copy the selected layout editor fields.
    /// </summary>
    public IRelayCommand CopyFieldCommand { get; }

    /// <summary>
    /// Copies the selected layout editor fields to the clipboard.
    /// </summary>
    private void CopyField()
    {
        OperateOnBands(band => band.HandleCopyKey());
    }

    /// <summary>
    /// Gets the command to paste fields to the selected layout editor sections.
    /// </summary>
    public IRelayCommand PasteFieldCommand { get; }

    /// <summary>
    /// Pastes the clipboard contents into the selected layout editor sections.
    /// </summary>
    private void PasteField()
    {
        OperateOnBands(band => band.HandlePasteKey());
    }

    /// <summary>
    /// Clears the field selection for the layout editor.
    /// </summary>
    /// <returns>
    /// A value indicating something was selected before and has been cleared now.
    /// </returns>
    public bool ClearSelectedFields()
        => OperateOnBands(band => band.ClearSelected());

    /// <summary>
    /// Handles the clear selection message.
    /// </summary>
    /// <param name="message">Selection message.</param>
    private void HandleSelectionMessage(SelectionMessage message)
    {
        ClearSelectedFields();
    }

    /// <summary>
    /// Deletes the selected fields.
    /// </summary>
    /// <returns>A value indicating that something changed.</returns>
    public bool DeleteSelectedFields()
    {
        var result = false;
        // The whole delete is one undo step. The result is captured inside the transaction so that
        // it can be returned.
        ExecuteUndoTransaction(() => result = OperateOnBands(band => band.DeleteSelected()), "Delete Selected Fields");
        return result;
    }

    /// <summary>
    /// Moves the selected fields into a direction.
    /// </summary>
    /// <param name="direction">Direction in which to move.</param>
    /// <param name="jump">A value indicating that jumping one element is wanted.</param>
    /// <returns>A value indicating that something changed.</returns>
    public bool MoveSelectedFields(GestureDirection direction, bool jump)
    {
        var result = false;
        // Moving the selection is one undo step. It stops at the first band that reports a change.
        ExecuteUndoTransaction(() => result = OperateOnBands(band => band.MoveSelected(direction, jump)), "Move Selected Fields");
        return result;
    }

    /// <summary>
    /// Operates on all layout editor bands.
    /// </summary>
    /// <param name="predicate">Operation method.</param>
    /// <returns>
    /// A value indicating the operation was true for one of the operated bands.
    /// </returns>
    private bool OperateOnBands(Predicate<BandEditorViewModel> predicate)
    {
        // Bands are visited from header to footer, and the loop stops at the first band whose
        // operation returns true.
        foreach (var band in BandViewModels)
        {
            if (predicate(band))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Selects a new or the previous field to edit.
    /// </summary>
    public bool SelectField(bool previous)
    {
        // When stepping backwards the band order is reversed, so that "next" in each band runs in
        // the chosen direction.
        var bands = (previous ? BandViewModels.Reverse() : BandViewModels).ToList(); // operate from early to late field set
        // Bands without visible fields are skipped. If none are left, nothing is selected and
        // false is returned.
        bands = bands.Where(band => band.HasVisibleFields).ToList();
        if (bands.Count > 0)
        {
            var currentBand = bands.Find(band => band.HasSelection);
            // With no current selection the search starts at the first band in the order.
            var index = currentBand != null ? bands.IndexOf(currentBand) : 0;
            var i = index;
            do
            {
                // The bands are tried in a cycle, starting from the current one, until one can
                // step to another field.
                if (bands[i].SelectNext(previous))
                {
                    return true;
                }

                // With a single band, stepping past its last field wraps around. The selection is
                // cleared and the band starts again from its first field.
                if (bands.Count == 1) // there is only one band with a selected single fields, deselect that field so the selection can start polling at the first field in the only set with fields
                {
                    bands[i].ClearSelected();
                    bands[i].SelectNext(previous);
                    return true;
                }

                // For example, with three bands and a start at index 2, the order tried is 2, 0,
                // 1, and then the loop stops.
                i = (i + 1) % bands.Count;
            } while (i != index);

            return false;
        }

        return false;
    }

    #endregion
}
