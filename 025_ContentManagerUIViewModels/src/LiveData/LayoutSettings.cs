using System;
using ContentManager.DataModel;
using ContentManager.UI.Shared;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.Shared.Triggers;
using ContentManager.UI.ViewModels.Preview;
using ZalvaTro.Contracts.PlayerViews;
using ZalvaTro.Download.Context;
using ZalvaTro.UtilWpf.ViewModels;
using Infragistics.Undo;

namespace ContentManager.UI.ViewModels.LiveData;

/// <summary>
/// Holds the data settings sent to the <see cref="LiveDataLayoutEditorViewModel"/> and all other view-models
/// under it.
/// </summary>
public class LayoutSettings : MvvmViewModelBase
{
    private Guid? _contentId;
    private ScheduledContent? _scheduledContent;
    private Content? _previewContent;

    /// <summary>
    /// The player context.
    /// </summary>
    public IPlayerContext Context
    {
        get;
    }

    /// <summary>
    /// Gets the user settings service.
    /// </summary>
    public IUserSettings UserSettings
    {
        get;
    }

    /// <summary>
    /// Gets the ZalvaTro Cloud server URL obtained from <see cref="UserSettings"/>.
    /// </summary>
    public string? ZalvatroCloudServerUrl
    {
        get { return UserSettings.ZalvatroCloudServerUrl; }
    }

    /// <summary>
    /// Gets the content creator.
    /// </summary>
    public IContentCreator ContentCreator
    {
        get;
    }

    /// <summary>
    /// Gets the list behavior control factory.
    /// </summary>
    public IListBehaviorControlFactory ListBehaviorControlFactory
    {
        get;
    }

    /// <summary>
    /// Gets the unique identifier to the <see cref="Content"/> object under edit.
    /// </summary>
    public Guid? ContentId
    {
        get { return _contentId; }
        set { SetProperty(ref _contentId, value); }
    }

    /// <summary>
    /// Gets the <see cref="ScheduledContent"/> object to be put into the layout.
    /// </summary>
    public ScheduledContent? ScheduledContent
    {
        get { return _scheduledContent; }
        set { SetProperty(ref _scheduledContent, value); }
    }

    /// <summary>
    /// Gets the <see cref="Content"/> object to be used for generating a live preview.
    /// </summary>
    public Content? PreviewContent
    {
        get { return _previewContent; }
        set { SetProperty(ref _previewContent, value); }
    }

    /// <summary>
    /// Gets the preview initialization data.
    /// </summary>
    public PreviewInitializationData? PreviewInitData
    {
        get; set;
    }

    /// <summary>
    /// Gets the player synchronizer.
    /// </summary>
    public IPlayerSynchronizer? Synchronizer
    {
        get; set;
    }

    /// <summary>
    /// A single undo history is shared by every view-model built from these settings. Merging is
    /// off, so each recorded change stays a separate undo step.
    /// </summary>
    internal UndoManager UndoManager { get; } =
        new UndoManager
        {
            AllowMerging = false
        };

    /// <summary>
    /// With this constructor ContentCreator and ListBehaviorControlFactory stay null; use the
    /// four-argument overload when they are needed.
    /// </summary>
    public LayoutSettings(IPlayerContext context, IUserSettings userSettings)
    {
        Context = context ?? throw new ArgumentNullException(nameof(context));
        UserSettings = userSettings ?? throw new ArgumentNullException(nameof(userSettings));
    }

    /// <summary>
    /// Chains to the two-argument constructor, so all four arguments are null-checked and throw
    /// ArgumentNullException.
    /// </summary>
    public LayoutSettings(IPlayerContext context, IUserSettings userSettings, IContentCreator contentCreator, IListBehaviorControlFactory listBehaviorControlFactory)
        : this(context, userSettings)
    {
        ContentCreator = contentCreator ?? throw new ArgumentNullException(nameof(contentCreator));
        ListBehaviorControlFactory = listBehaviorControlFactory ?? throw new ArgumentNullException(nameof(listBehaviorControlFactory));
    }
}
