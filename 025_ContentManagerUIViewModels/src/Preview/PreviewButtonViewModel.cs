/*
 * Backs a toggle button that starts or stops a preview of one content item on an attached
 * PreviewViewModel and switches its caption between the start and stop captions. PreviewCommand
 * runs Preview, which asks the preview model whether it is running and calls StopPreview or
 * StartPreview. CanPreview enables the command only while a preview model is attached and either a
 * preview runs or an item id is set. Assigning a new PreviewItemId stops any running preview and
 * makes the command re-check whether it can run.
 */
using System;
using CommunityToolkit.Mvvm.Input;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.Preview;

public class PreviewButtonViewModel : MvvmViewModelBase
{
    private const string StopPreviewCaption = "app-Stop";
    private const string StartPreviewCaption = "app-Preview";

    private PreviewViewModel? _contentPreviewViewModel;

    private string _previewButtonCaption;

    private readonly ContentManager.DataModel.IDataLookupHelper _dataHelper;

    public PreviewButtonViewModel(ContentManager.DataModel.IDataLookupHelper dataHelper)
    {
        _dataHelper = dataHelper;
        // No preview runs yet, so the button starts out offering to start one.
        PreviewButtonCaption = StartPreviewCaption;
    }

    private IRelayCommand? _previewCommand;

    private Guid _previewItemId = Guid.Empty;

    public string PreviewButtonCaption
    {
        get => _previewButtonCaption;
        set => SetProperty(ref _previewButtonCaption, value);
    }

    public PreviewViewModel? ContentPreviewViewModel
    {
        get => _contentPreviewViewModel;
        set => SetProperty(ref _contentPreviewViewModel, value);
    }

    public Guid PreviewItemId
    {
        get => _previewItemId;
        set
        {
            // A new id first ends the running preview, so the old item is not left playing under
            // the new id. The command is then re-checked because CanPreview reads the id. For
            // example, setting Guid.Empty while stopped disables the button.
            if (_previewItemId != value)
            {
                _previewItemId = value;
                StopPreview();
                OnPropertyChanged(nameof(PreviewItemId));
                PreviewCommand.NotifyCanExecuteChanged();
            }
        }
    }

    public IRelayCommand PreviewCommand
    {
        get
        {
            // Created once and reused, so every binding and every NotifyCanExecuteChanged call use
            // the same command instance.
            _previewCommand ??= new RelayCommand(Preview, CanPreview);
            return _previewCommand;
        }
    }

    private void Preview()
    {
        // The null-forgiving access relies on CanPreview, which returns false while
        // ContentPreviewViewModel is null.
        if (ContentPreviewViewModel!.IsPreviewRunning)
        {
            StopPreview();
        }
        else
        {
            StartPreview();
        }
        // Toggling changes IsPreviewRunning, which CanPreview reads. For example, stopping while
        // the id is Guid.Empty disables the button.
        PreviewCommand.NotifyCanExecuteChanged();
    }

    private bool CanPreview()
    {
        return ContentPreviewViewModel is not null &&
               (ContentPreviewViewModel!.IsPreviewRunning || PreviewItemId != Guid.Empty);
    }

    private void StartPreview()
    {
        if(ContentPreviewViewModel is not null)
        {
            ContentPreviewViewModel.PreviewContentItem(PreviewItemId, _dataHelper);
            PreviewButtonCaption = StopPreviewCaption;
        }
    }

    public void StopPreview()
    {
        if (ContentPreviewViewModel is not null)
        {
            ContentPreviewViewModel.StopPreview();
            PreviewButtonCaption = StartPreviewCaption;
        }
    }
}
