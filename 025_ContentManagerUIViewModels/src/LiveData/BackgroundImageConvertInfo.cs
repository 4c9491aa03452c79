using ZalvaTro.Base;

namespace ContentManager.UI.ViewModels.LiveData;

/// <summary>
///     Background image info multi binding convert parameter.
/// </summary>
public class BackgroundImageConvertInfo
{
    /// <inheritdoc />
    public BackgroundImageConvertInfo(SizeI containerSize, CachedImageType imageType, RectangleI viewbox)
    {
        // Values are fixed at construction, so a change of container size, image type or viewbox
        // needs a new instance.
        ContainerSize = containerSize;
        ImageType = imageType;
        Viewbox = viewbox;
    }

    /// <summary>
    ///     Gets the background container size.
    /// </summary>
    public SizeI ContainerSize { get; }

    /// <summary>
    ///     Gets the image type.
    /// </summary>
    public CachedImageType ImageType { get; }

    /// <summary>
    ///     Gets the background centering viewbox.
    /// </summary>
    public RectangleI Viewbox { get; }

    /// <inheritdoc />
    public override string ToString() =>
        $"{ImageType}, Container: {ContainerSize}, Viewbox: {Viewbox}";
}
