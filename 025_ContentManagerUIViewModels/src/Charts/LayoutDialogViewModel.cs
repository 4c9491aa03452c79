/*
 * Backs the chart layout dialog. It holds the chart type, background color, titles, base font and
 * legend, plus child view models for the category fields, value fields, mapping, toolbar and
 * sidebar sort and filter, and it converts all of them to and from a ChartLayout through Layout.
 * Edits to either field list, and the end of an undo or redo, push a newly built Layout into the
 * PreviewPlayer. Sidebar sort or filter edits instead start a new live data retrieval, and its
 * result feeds the preview's data. SetMediators must be called and preview content must exist
 * before Init, and Cleanup detaches what Init attached.
 */
using ZalvaTro.UtilWpf.ViewModels;
using ZalvaTro.UtilWpf.ViewModels.Fonts;
using ZalvaTro.Base;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using CommunityToolkit.Mvvm.ComponentModel;
using ContentManager.UI.ViewModels.Charts.Messages;
using ContentManager.UI.ViewModels.LiveData;
using ContentManager.UI.ViewModels.LiveData.Fields;
using ContentManager.UI.ViewModels.LiveData.Messages;
using ContentManager.UI.ViewModels.Messages;
using CommunityToolkit.Mvvm.Messaging;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.PropertyPanel;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.Util;
using Infragistics.Undo;
using ZalvaTro.Download;
using ZalvaTro.Download.LiveData;
using static Logging;
using Signage;

namespace ContentManager.UI.ViewModels.Charts;

public class LayoutDialogViewModel : LayoutDialogViewModelBase<ChartLayout>
{
    #region Fields

    /// <summary>
    /// These three fields hold the last arguments given to RetrieveData, so that
    /// RetrieveDataFiltered can run the same query again with the sidebar rules. A null _url means
    /// no filtered retrieval happens.
    /// </summary>
    private DynamicUrl? _url;
    private DataFormat _format;
    private IEnumerable<JoinedDataSet>? _joinedDataSets;

    /// <summary>
    /// _previewPlayer stays null until Settings.PreviewContent is non-null, either at construction
    /// or later in Settings_PropertyChanged.
    /// </summary>
    private PreviewPlayer _previewPlayer;
    private ChartType _type;
    private Color _backgroundColor;
    private string? _title;
    private string? _subtitle;
    private FontInfo? _baseFontInfo;
    private Color _baseFontColor;
    private ChartLegendInfo? _legendInfo;
    
    #endregion

    #region Constructors

    public LayoutDialogViewModel(LayoutSettings settings) : base(settings)
    {
        MappingViewModel = new MappingViewModel();
        CategoryViewModel = new FieldsViewModel(settings, true);
        ValueViewModel = new FieldsViewModel(settings, false);
        ToolbarViewModel = new ToolbarViewModel(settings);
        SidebarViewModel = new SidebarViewModel(this);
        
        // If no preview content exists yet, the player is created later when Settings reports that
        // PreviewContent is set. Init throws if that has not happened by then.
        if (Settings.PreviewContent is not null)
            PreviewPlayer = new PreviewPlayer(Settings);
        else
            settings.PropertyChanged += Settings_PropertyChanged;
        
        // Both registrations use Settings.MessengerId as the token, so only messages sent on that
        // channel arrive. The static lambdas receive the recipient as r instead of capturing this.
        Messenger.Register<LayoutDialogViewModel, DataUpdatedMessage, Guid>(this, settings.MessengerId, static (r, m) =>
        {
            r.HandleDataUpdatedMessage(m);
        });
        Messenger.Register<LayoutDialogViewModel, OpenMappingDialogMessage, Guid>(this, settings.MessengerId, static (r, m) =>
        {
            r.HandleOpenMappingDialogMessage(m);
        });
    }
    
    #endregion

    #region Virtual Methods
    
    public override void RetrieveData(DynamicUrl? url, DataFormat format, IEnumerable<JoinedDataSet>? joinedDataSets)
    {
        _url = url;
        _format = format;
        _joinedDataSets = joinedDataSets;

        base.RetrieveData(url, format, joinedDataSets);
    }
    
    /// <summary>
    /// Each call builds a new one-shot EventListContent with a zero update interval and filtering
    /// enabled. It copies the current filter and sort rules as new lists and creates a new
    /// retriever. The retriever's three outcome events all end in HandleFilteredDataRetrieved,
    /// which disposes it. The status message carries the retriever's UniqueId so the matching
    /// message sent on completion can be paired with it.
    /// </summary>
    public void RetrieveDataFiltered()
    {
        if (_url is null)
            return;

        var url = _url.GetResolved(Settings.Context);
        url.CacheData = true; // Filtering and sorting involves an immediate reload so force URL caching.
        
        EventListContent content = new()
        {
            DynamicUrl = url,
            DataFormat = _format,
            UpdateInterval = TimeSpan.Zero,
            Joins = _joinedDataSets,
            FilterEnabled = true
        };
        content.Layout.FilterRules = SidebarViewModel.FilterViewModel.FilterRules?.ToList();
        content.Layout.SortRules = SidebarViewModel.SortViewModel.SortRules?.ToList();
        
        var retriever = Signage.Settings.DownloadService.CreateLiveDataRetriever(content, Settings.Context, null);
        retriever.DataUpdated += Retriever_FilteredDataUpdated;
        retriever.NoData += Retriever_NoFilteredData;
        retriever.FatalError += Retriever_FilteredDataFatalError;
        
        Messenger.Send(new StatusMessage(retriever.UniqueId, "Updating preview..."), Settings.MessengerId);
        retriever.ExecuteAsync();
    }

    /// <summary>
    /// A fatal error is logged, and the preview then gets an empty data set, the same as when no
    /// data is returned.
    /// </summary>
    private void Retriever_FilteredDataFatalError(object? sender, RuntimeErrorEventArgs e)
    {
        Logger.Info($"Error retrieving filtered data: {e.RuntimeError.Message}");
        HandleFilteredDataRetrieved(Array.Empty<ContentManager.DataModel.Event>(), true, sender);
    }
    
    /// <summary>
    /// For a LiveDataRetriever, the three handlers are removed before disposing so it cannot call
    /// back into this object. Any other IDisposable is simply disposed. Null and all other values
    /// are ignored.
    /// </summary>
    private void Dispose(object? potential)
    {
        switch (potential)
        {
            case LiveDataRetriever retriever:
                retriever.DataUpdated -= Retriever_FilteredDataUpdated;
                retriever.NoData -= Retriever_NoFilteredData;
                retriever.FatalError -= Retriever_FilteredDataFatalError;
                retriever.Dispose();
                break;
            case IDisposable d:
                d.Dispose();
                break;
        }
    }
    
    private void Retriever_FilteredDataUpdated(object? sender, LiveDataEventArgs e)
    {
        HandleFilteredDataRetrieved(e.Data, false, sender);
    }

    private void Retriever_NoFilteredData(object? sender, EventArgs e)
    {
        HandleFilteredDataRetrieved(Array.Empty<ContentManager.DataModel.Event>(), false, sender);
    }

    /// <summary>
    /// This is the shared end of every filtered retrieval. It sends a StatusMessage with the same
    /// UniqueId as the "Updating preview..." message, gives the data to the preview, and then
    /// releases the retriever.
    /// </summary>
    private void HandleFilteredDataRetrieved(IEnumerable<ContentManager.DataModel.Event> data, bool isError, object? retriever)
    {
        if (retriever is LiveDataRetriever liveDataRetriever)
            Messenger.Send(new StatusMessage(liveDataRetriever.UniqueId), Settings.MessengerId);
        
        PreviewPlayer.SetData(data);
        
        Dispose(retriever);
    }
    
    /// <summary>
    /// The getter builds a new ChartLayout on each read, so callers get a snapshot. It reads
    /// BaseFontFormat, which requires BaseFontInfo to be non-null.
    /// </summary>
    public override ChartLayout? Layout
    {
        get => new()
        {
            Type = Type,
            CategoryFields = CategoryViewModel.Fields,
            ValueFields = ValueViewModel.Fields,
            BackColor = BackgroundColor,
            Title = Title,
            Subtitle = Subtitle,
            Legend = LegendInfo is null ? null : new ChartLegend()
            {
                Orientation = LegendInfo.Orientation,
                Placement = LegendInfo.Placement,
                Overlap = LegendInfo.Overlap
            },
            BaseFormat = BaseFontFormat,
            ShuffleProperties = SidebarViewModel.SortViewModel.ShuffleProperties,
            SortRules = SidebarViewModel.SortViewModel.SortRules,
            FilterRules = SidebarViewModel.FilterViewModel.FilterRules,
        };
        // A null layout leaves the current state unchanged. Assigning Type also copies the chart
        // type to both field lists, and each field list's Fields setter rebuilds its items.
        set
        {
            if (value is null)
                return;

            Type = value.Type;
            CategoryViewModel.Fields = value.CategoryFields;
            ValueViewModel.Fields = value.ValueFields;
            BackgroundColor = value.BackColor;
            Title = value.Title;
            Subtitle = value.Subtitle;
            BaseFontFormat = value.BaseFormat;
            LegendInfo = value.Legend is null
                ? null
                : new ChartLegendInfo()
                {
                    Orientation = value.Legend.Orientation,
                    Placement = value.Legend.Placement,
                    Overlap = value.Legend.Overlap
                };
            SidebarViewModel.SortViewModel.ShuffleProperties = value.ShuffleProperties;
            SidebarViewModel.SortViewModel.SortRules = value.SortRules;
            SidebarViewModel.FilterViewModel.FilterRules = value.FilterRules;
        }
    }

    public MappingViewModel MappingViewModel { get; }
    
    public FieldsViewModel CategoryViewModel { get; }
    
    public FieldsViewModel ValueViewModel { get; }
    
    public ToolbarViewModel ToolbarViewModel { get; }
    
    public SidebarViewModel SidebarViewModel { get; }

    [MediatorIgnoreProperty]
    [UndoIgnoreProperty]
    public PreviewPlayer PreviewPlayer
    {
        get => _previewPlayer;
        private set => Set(ref _previewPlayer, value);
    }
    
    /// <summary>
    /// Mediator must be assigned, normally through SetMediators, before Init, which throws if it is
    /// missing.
    /// </summary>
    public CustomDescriptorMediator Mediator { get; set; }
    
    public ChartType Type
    {
        get => _type;
        private set
        {
            // Only when Set reports an actual change is the new type copied to both
            // FieldsViewModels.
            if (Set(ref _type, value))
            {
                CategoryViewModel.ChartType = value;
                ValueViewModel.ChartType = value;
            }
        }
    }
    
    public Color BackgroundColor
    {
        get => _backgroundColor;
        set => Set(ref _backgroundColor, ColorUtil.AsTransparent(value));
    }
    
    public string? Title
    {
        get => _title;
        set => Set(ref _title, value.AsNullIfWhiteSpace());
    }
    
    public string? Subtitle
    {
        get => _subtitle;
        set => Set(ref _subtitle, value.AsNullIfWhiteSpace());
    }

    public FontInfo?  BaseFontInfo
    {
        get => _baseFontInfo;
        set => Set(ref _baseFontInfo, value);
    }

    public Color BaseFontColor
    {
        get => _baseFontColor;
        set => Set(ref _baseFontColor, ColorUtil.AsTransparent(value));
    }
    
    /// <summary>
    /// The getter always produces Regular style and MiddleLeft alignment. The WPF decoration,
    /// stretch, style and weight strings carry the real styling. The setter works the other way,
    /// deriving those strings from the TextFormat. A null value clears the font and sets the color
    /// to Transparent.
    /// </summary>
    internal TextFormat BaseFontFormat
    {
        get => new TextFormat(FontUtil.CleanFamilyName(BaseFontInfo!.FamilyName)!, (float)BaseFontInfo.SizeInPoints, ZalvaTro.Base.FontStyle.Regular, BaseFontColor, ZalvaTro.Base.ContentAlignment.MiddleLeft) {
            WpfDecorations = BaseFontInfo.WpfDecorations,
            WpfStretch = BaseFontInfo.WpfStretch,
            WpfStyle = BaseFontInfo.WpfStyle,
            WpfWeight = BaseFontInfo.WpfWeight
        };
        set
        {
            if (value is not null)
            {
                BaseFontInfo = new FontInfo()
                {
                    FamilyName = value.FamilyName,
                    SizeInPoints = value.SizeInPoints,
                    WpfDecorations = ContentManager.DataModel.TextFormatUtil.TextDecorationsTextFromTextFormat(value),
                    WpfStretch = ContentManager.DataModel.TextFormatUtil.FontStretchTextFromTextFormat(value),
                    WpfStyle = ContentManager.DataModel.TextFormatUtil.FontStyleTextFromTextFormat(value),
                    WpfWeight = ContentManager.DataModel.TextFormatUtil.FontWeightTextFromTextFormat(value)
                };
                BaseFontColor = value.ForeColor;
            }
            else
            {
                BaseFontInfo = null;
                BaseFontColor = Color.Transparent;
            }
        }
    }

    public ChartLegendInfo? LegendInfo
    {
        get => _legendInfo;
        set => Set(ref _legendInfo, value);
    }
    
    #endregion

    #region Methods

    #region Virtual Methods

    /// <summary>
    /// Init validates its preconditions, then initializes the children, then hooks the field lists
    /// and sidebar. The sort view model itself, and every item in the sort and filter field
    /// collections, report to Sidebar_PropertyChanged. The undo manager handler is attached last,
    /// after base.Init.
    /// </summary>
    public override void Init()
    {
        if (Mediator is null)
            throw new InvalidOperationException("Mediator not set.");
        if (PreviewPlayer is null)
            throw new InvalidOperationException("PreviewPlayer not set.");

        CategoryViewModel.Init();
        ValueViewModel.Init();
        SidebarViewModel.Init();
        
        HookPropertyChanged();
        SidebarViewModel.SortViewModel.PropertyChanged += Sidebar_PropertyChanged;
        HookSidebarCollectionChanged(SidebarViewModel.SortViewModel.Fields);
        HookSidebarCollectionChanged(SidebarViewModel.FilterViewModel.Fields);

        Mediator.Select();

        base.Init();
        

        Settings.UndoManager.PropertyChanged += UndoManager_PropertyChanged;
    }

    /// <summary>
    /// Cleanup runs in the reverse of Init's order. The undo handler is removed first so that an
    /// undo state change during teardown cannot refresh a preview that is about to be disposed.
    /// UnregisterAll removes both messenger registrations made in the constructor.
    /// </summary>
    public override void Cleanup()
    {
        Settings.UndoManager.PropertyChanged -= UndoManager_PropertyChanged;

        UnhookPropertyChanged();
        SidebarViewModel.SortViewModel.PropertyChanged -= Sidebar_PropertyChanged;
        UnhookSidebarCollectionChanged(SidebarViewModel.SortViewModel.Fields);
        UnhookSidebarCollectionChanged(SidebarViewModel.FilterViewModel.Fields);

        MappingViewModel.Cleanup();
        CategoryViewModel.Cleanup();
        ValueViewModel.Cleanup();
        ToolbarViewModel.Cleanup();
        SidebarViewModel.Cleanup();
        PreviewPlayer.Dispose();
        
        Mediator.Clear();
        Messenger.UnregisterAll(this);

        base.Cleanup();
    }

    public void SetMediators(CustomDescriptor descriptor, ContentManager.UI.Shared.PropertyPanel.IPropertyPanel propertyPanel)
    {
        Mediator = new LayoutMediator(descriptor, this, propertyPanel);
    }

    public override void SetPreviewEnabled(bool enabled)
    {
        ToolbarViewModel.IsPreviewEnabled = enabled;
    }

    /// <summary>
    /// This assumes PreviewContent is a non-null ChartContent.
    /// </summary>
    public override void SetPreviewLayout()
    {
        ((ChartContent) Settings.PreviewContent!).Layout = Layout;
    }

    /// <summary>
    /// The handler unregisters itself first, so only the first DataUpdatedMessage is handled.
    /// Example: if the data offers {Region, Sales} while the category list holds [Month] and the
    /// value list holds [Revenue], neither list matches, so the mapping dialog is queued through
    /// the synchronizer. If the category list held Region, it would not be opened. If the data has
    /// no fields, the dialog never opens.
    /// </summary>
    private void HandleDataUpdatedMessage(DataUpdatedMessage message)
    {
        Messenger.Unregister<DataUpdatedMessage, Guid>(this, Settings.MessengerId);

        HashSet<string> fieldNames = new HashSet<string>(message.PublicFieldNames);
        MappingViewModel.SetFields(fieldNames);
        
        if (fieldNames.Count > 0 &&
            CategoryViewModel.FieldViewModels.Count(f => fieldNames.Contains(f.FieldName!)) == 0 &&
            ValueViewModel.FieldViewModels.Count(f => fieldNames.Contains(f.FieldName!)) == 0)
        {
            // Open mapping dialog for available fields.
            Settings.Synchronizer.BeginInvoke(() =>
            {
                ToolbarViewModel.OpenMapping();
            }, null);
        }
        
        RetrieveDataFiltered();
    }

    /// <summary>
    /// DialogResult is read from the same message object after Send returns. A null or false result
    /// leaves the layout unchanged. On true, the type change and the rebuilt field lists form one
    /// undo step named "Update fields". UpdatePreview keeps each Clear and Add from refreshing the
    /// preview on its own. Only selected mapping fields are added, and they get a FieldName but no
    /// Name.
    /// </summary>
    private void HandleOpenMappingDialogMessage(OpenMappingDialogMessage message)
    {
        MappingViewModel.Populate(Type, new[] {CategoryViewModel, ValueViewModel});

        Messenger.Send(message, MessengerId);
        if (message.DialogResult.GetValueOrDefault())
        {
            // Update layout based on mapping.
            UpdatePreview(() =>
            {
                ExecuteUndoTransaction(() =>
                {
                    Type = MappingViewModel.Type;

                    if (MappingViewModel.AreFieldsDirty)
                    {
                        CategoryViewModel.Clear();
                        ValueViewModel.Clear();

                        foreach (var field in MappingViewModel.FieldViewModels)
                        {
                            if (!field.IsSelected)
                                continue;

                            (field.IsCategory ? CategoryViewModel : ValueViewModel).FieldViewModels.Add(new FieldViewModel(Settings) {FieldName = field.FieldName});
                        }
                    }
                }, "Update fields");
            });
        }
    }

    /// <summary>
    /// This_PropertyChanged skips updates while an undo or redo is running. Here the preview is
    /// refreshed once, at the point where either flag turns false.
    /// </summary>
    private void UndoManager_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if ((e.PropertyName?.Equals(nameof(UndoManager.IsPerformingUndo)) ?? false) && !Settings.UndoManager.IsPerformingUndo ||
            (e.PropertyName?.Equals(nameof(UndoManager.IsPerformingRedo)) ?? false) && !Settings.UndoManager.IsPerformingRedo)
        {
            UpdatePreview();
        }
    }

    private void This_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (Settings.UndoManager.IsPerformingUndo || Settings.UndoManager.IsPerformingRedo)
            return;

        UpdatePreview();
    }

    private void HookPropertyChanged()
    {
        CategoryViewModel.PropertyChanged += This_PropertyChanged;
        ValueViewModel.PropertyChanged += This_PropertyChanged;
    }

    private void UnhookPropertyChanged()
    {
        CategoryViewModel.PropertyChanged -= This_PropertyChanged;
        ValueViewModel.PropertyChanged -= This_PropertyChanged;
    }
    
    /// <summary>
    /// When items are added to or removed from the sort or filter collections, their handlers are
    /// moved accordingly and the data is fetched again with the new rules.
    /// </summary>
    private void Sidebar_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        UnhookSidebarPropertyChanged(e.OldItems);
        HookSidebarPropertyChanged(e.NewItems);

        RetrieveDataFiltered();
    }
    
    /// <summary>
    /// Only these property names trigger a new fetch. nameof yields just the member name, so any
    /// hooked object that raises a property with one of these names matches, whatever its type.
    /// </summary>
    private void Sidebar_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if ((e.PropertyName?.Equals(nameof(SortEditorViewModel.IsSorting)) ?? false) ||
            (e.PropertyName?.Equals(nameof(FieldItemSortViewModel.IsAscending)) ?? false) ||
            (e.PropertyName?.Equals(nameof(FieldItemFilterViewModel.Text)) ?? false) ||
            (e.PropertyName?.Equals(nameof(FieldItemFilterViewModel.Value)) ?? false) ||
            (e.PropertyName?.Equals(nameof(FieldItemFilterViewModel.Operator)) ?? false) ||
            (e.PropertyName?.Equals(nameof(FieldItemFilterViewModel.Builtin)) ?? false))
        {
            RetrieveDataFiltered();
        }
    }
    
    /// <summary>
    /// Existing items are hooked before the collection is subscribed to. The unhook method below
    /// does the same steps in reverse order.
    /// </summary>
    private void HookSidebarCollectionChanged<T>(ObservableCollection<T> collection) where T : INotifyPropertyChanged
    {
        HookSidebarPropertyChanged(collection);
        collection.CollectionChanged += Sidebar_CollectionChanged;
    }

    private void HookSidebarPropertyChanged(System.Collections.IEnumerable? items)
    {
        if (items is null)
            return;

        foreach (INotifyPropertyChanged item in items)
            item.PropertyChanged += Sidebar_PropertyChanged;
    }
    
    private void UnhookSidebarCollectionChanged<T>(ObservableCollection<T> collection) where T : INotifyPropertyChanged
    {
        collection.CollectionChanged -= Sidebar_CollectionChanged;
        UnhookSidebarPropertyChanged(collection);
    }
    
    private void UnhookSidebarPropertyChanged(System.Collections.IEnumerable? items)
    {
        if (items is null)
            return;
        
        foreach (INotifyPropertyChanged item in items)
            item.PropertyChanged -= Sidebar_PropertyChanged;
    }
    
    /// <summary>
    /// The finally block restores the field list handlers even if the action throws. In that case
    /// the exception propagates and the final preview refresh is skipped.
    /// </summary>
    public void UpdatePreview(Action? action)
    {
        // While performing certain actions, we don't want to update the
        // preview as a result of other property changed calls.
        
        UnhookPropertyChanged();
        try
        {
            action?.Invoke();
        }
        finally
        {
            HookPropertyChanged();
        }
        
        UpdatePreview();
    }

    private void UpdatePreview()
    {
        PreviewPlayer.SetLayout(Layout);
    }
    
    /// <summary>
    /// Once PreviewContent becomes non-null, the handler unsubscribes itself, so the player is
    /// created only once.
    /// </summary>
    private void Settings_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if ((e.PropertyName?.Equals(nameof(Settings.PreviewContent)) ?? false) && Settings.PreviewContent is not null)
        {
            Settings.PropertyChanged -= Settings_PropertyChanged;
            
            PreviewPlayer = new PreviewPlayer(Settings);
        }
    }
    
    #endregion

    #endregion
}
