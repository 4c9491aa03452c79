/*
 * Represents one thumbnail option in an editor list. The option uses either an orientation icon or
 * a URL, chosen by IsOrientation and IsUrl. ToOption turns the editor flags into a
 * ThumbnailOption, and FromOption does the reverse, deciding the mode from whether a URL is
 * present. TypeGroup and OrientationGroup give each item group names built from its Index, and
 * they are raised again whenever Index changes so that names stay correct after a reorder.
 */
using System;
using ContentManager.UI.ViewModels.Cloud.Apps.Parameters;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Editors;

public class ThumbnailItemViewModel : ItemViewModel
{
    private const string IconNameHorizontal = "OrientationHorizontalIcon";
    private const string IconNameVertical = "OrientationVerticalIcon";

    /// <summary>
    /// A new item starts in orientation mode with neither direction chosen.
    /// </summary>
    private bool _isOrientation = true;
    private bool _isHorizontal;
    private bool _isVertical;
    private bool _isUrl;
    private string? _url;

    public ThumbnailItemViewModel() : base()
    {
        PropertyChanged += This_PropertyChanged;
    }

    public bool IsOrientation
    {
        get => _isOrientation;
        set => SetProperty(ref _isOrientation, value);
    }

    public bool IsHorizontal
    {
        get => _isHorizontal;
        set => SetProperty(ref _isHorizontal, value);
    }

    public bool IsVertical
    {
        get => _isVertical;
        set => SetProperty(ref _isVertical, value);
    }

    public bool IsUrl
    {
        get => _isUrl;
        set => SetProperty(ref _isUrl, value);
    }

    public string? Url
    {
        get => _url;
        set => SetProperty(ref _url, value);
    }

    /// <summary>
    /// For example, Index 2 gives Type2 and Orientation2, so each item has its own pair of names.
    /// </summary>
    public string TypeGroup => $"Type{Index}";

    public string OrientationGroup => $"Orientation{Index}";

    private void This_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Index comes from ItemViewModel. The derived group names only change when it does, so
        // both are raised here.
        if ("Index".Equals(e.PropertyName))
        {
            OnPropertyChanged("TypeGroup");
            OnPropertyChanged("OrientationGroup");
        }
    }

    public ThumbnailOption ToOption()
    {
        return new ThumbnailOption
        {
            Value = Value,
            Label = Label,
            Url = IsUrl ? Url : null,
            Icon = IsOrientation ? IsHorizontal ? IconNameHorizontal : IconNameVertical : null
        };
    }

    public static ThumbnailItemViewModel FromOption(ThumbnailOption option)
    {
        if (option is null)
        {
            throw new ArgumentNullException(nameof(option));
        }

        return new ThumbnailItemViewModel
        {
            Value = option.Value,
            Label = option.Label,
            IsUrl = !string.IsNullOrWhiteSpace(option.Url),
            Url = !string.IsNullOrWhiteSpace(option.Url) ? option.Url : null,
            IsOrientation = string.IsNullOrWhiteSpace(option.Url),
            IsHorizontal = IconNameHorizontal.Equals(option.Icon, StringComparison.InvariantCultureIgnoreCase),
            IsVertical = IconNameVertical.Equals(option.Icon, StringComparison.InvariantCultureIgnoreCase)
        };
    }
}
