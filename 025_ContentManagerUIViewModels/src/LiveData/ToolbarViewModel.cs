/*
 * Backs the layout editor toolbar. It owns the zoom, view-menu and undo button view-models and
 * runs the preview commands. It listens for undo messages on the settings' messenger channel to
 * refresh the undo buttons. Cleanup unregisters from the messenger first, then cleans up each
 * child.
 */
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.Controls;
using ContentManager.UI.ViewModels.Messages;
using ZalvaTro.UtilWpf.ViewModels;
using System;
using CommunityToolkit.Mvvm.Input;
using ContentManager.UI.ViewModels.Preview;

namespace ContentManager.UI.ViewModels.LiveData;

/// <summary>
/// Toolbar view model.
/// </summary>
public class ToolbarViewModel : MvvmViewModelBase
{
    protected LayoutSettings Settings
    {
        get;
    }

    public ZoomButtonsViewModel ZoomViewModel
    {
        get;
    }

    public ViewMenuButtonViewModel ViewMenuViewModel
    {
        get;
    }

    public UndoButtonsViewModel UndoViewModel
    {
        get;
    }

    private bool _isPreviewEnabled = true;

    public bool IsPreviewEnabled
    {
        get { return _isPreviewEnabled; }
        set { SetProperty(ref _isPreviewEnabled, value); }
    }

    public IRelayCommand PreviewCommand
    {
        get;
    }

    public IRelayCommand PreviewClearCacheCommand
    {
        get;
    }

    public ToolbarViewModel(LayoutSettings settings, bool hasEditableCanvas = true)
    {
        Settings = settings ?? throw new ArgumentNullException(nameof(settings));

        ZoomViewModel = new ZoomButtonsViewModel(false);
        // HasEditableCanvas is init-only, so the constructor argument must be handed over here in
        // the initializer.
        ViewMenuViewModel = new ViewMenuButtonViewModel(settings)
        {
            HasEditableCanvas = hasEditableCanvas
        };

        // The settings' undo manager ties these buttons to the same history the layout view-models
        // record into.
        UndoViewModel = new UndoButtonsViewModel(settings.UndoManager);

        PreviewCommand = new RelayCommand(Preview);
        PreviewClearCacheCommand = new RelayCommand(PreviewClearCache);

        Messenger.Register<ToolbarViewModel, UndoMessage, Guid>(this, settings.MessengerId, (r, m) => { r.HandleUndoMessage(m); });
    }

    public override void Cleanup()
    {
        Messenger.UnregisterAll(this);

        ZoomViewModel.Cleanup();
        ViewMenuViewModel.Cleanup();
        UndoViewModel.Cleanup();

        base.Cleanup();
    }

    /// <summary>
    /// PreviewClearCache also ends here, so an override changes both commands.
    /// </summary>
    protected virtual void Preview()
    {
        Messenger.Send(new PreviewMessage(), Settings.MessengerId);
    }

    private void PreviewClearCache()
    {
        // With no current host the cache clearing is skipped, but the preview is still requested.
        var previewControllerService = PreviewControllerServiceHost.Current;
        previewControllerService?.ClearMemoryCache();
        previewControllerService?.ClearDiskCache();

        Preview();
    }

    private void HandleUndoMessage(UndoMessage message)
    {
        UndoViewModel.Refresh();
    }
}
