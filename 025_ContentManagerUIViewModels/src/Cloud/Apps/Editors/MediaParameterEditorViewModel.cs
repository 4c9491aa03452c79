/*
 * Keeps four media-type check boxes in sync with the parameter's definition JSON. The base class
 * calls SetDefinitionFromState whenever a flag changes and SetStateFromDefinition whenever the
 * definition's value changes. A definition that is not a MediaParameter leaves the flags as they
 * are.
 */
using System.Collections.Generic;
using ContentManager.UI.ViewModels.Cloud.Apps.Parameters;
using MediaParameter = ContentManager.UI.ViewModels.Cloud.Apps.Parameters.MediaParameter;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Editors;

public class MediaParameterEditorViewModel : ParameterEditorViewModelBase
{
    private bool _hasImage;
    private bool _hasPdf;
    private bool _hasPlaylist;
    private bool _hasVideo;

    public MediaParameterEditorViewModel(ParameterViewModel viewModel) : base(viewModel)
    {
    }

    public override bool HasCustomDefinition => true;

    public bool HasImage
    {
        get => _hasImage;
        set => SetProperty(ref _hasImage, value);
    }

    public bool HasPdf
    {
        get => _hasPdf;
        set => SetProperty(ref _hasPdf, value);
    }

    public bool HasPlaylist
    {
        get => _hasPlaylist;
        set => SetProperty(ref _hasPlaylist, value);
    }

    public bool HasVideo
    {
        get => _hasVideo;
        set => SetProperty(ref _hasVideo, value);
    }

    protected override void SetDefinitionFromState()
    {
        // The list is built in a fixed order (image, pdf, playlist, video), whatever order the
        // boxes were ticked in. With no box ticked, the JSON gets an empty list.
        List<MediaType> mediaTypes = [];
        if (HasImage)
        {
            mediaTypes.Add(MediaType.image);
        }

        if (HasPdf)
        {
            mediaTypes.Add(MediaType.pdf);
        }

        if (HasPlaylist)
        {
            mediaTypes.Add(MediaType.playlist);
        }

        if (HasVideo)
        {
            mediaTypes.Add(MediaType.video);
        }

        ViewModel.Definition.Value = MediaParameter.CreateJson(mediaTypes);
    }

    protected override void SetStateFromDefinition()
    {
        // When the parsed parameter is not a MediaParameter, the flags keep their previous values
        // instead of being cleared.
        if (ViewModel.AppParameter is not MediaParameter parameter)
        {
            return;
        }

        // Each setter raises PropertyChanged. The base class's _isSettingState guard stops these
        // changes from rewriting the definition while it is being read.
        HasImage = parameter.MediaTypes.Contains(MediaType.image);
        HasPdf = parameter.MediaTypes.Contains(MediaType.pdf);
        HasPlaylist = parameter.MediaTypes.Contains(MediaType.playlist);
        HasVideo = parameter.MediaTypes.Contains(MediaType.video);
    }
}
