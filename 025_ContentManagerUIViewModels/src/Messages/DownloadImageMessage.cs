using System;
using ContentManager.DataModel;
using ZalvaTro.Base;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.ViewModels.Messages;

public class DownloadImageMessage
{
    /// <summary>
    /// Url, imageName, context and setter are required and throw ArgumentNullException when null.
    /// desiredSize and statusMessage may be null.
    /// </summary>
    public DownloadImageMessage(DynamicUrl url, SizeI? desiredSize, string imageName, string statusMessage, IPlayerContext context,
        Action<ICachedImage> setter)
    {
        Url = url ?? throw new ArgumentNullException(nameof(url));
        DesiredSize = desiredSize;
        ImageName = imageName ?? throw new ArgumentNullException(nameof(imageName));
        StatusMessage = statusMessage;
        Context = context ?? throw new ArgumentNullException(nameof(context));
        Setter = setter ?? throw new ArgumentNullException(nameof(setter));
    }

    /// <summary>
    ///     Gets the URL.
    /// </summary>
    public DynamicUrl Url { get; }

    public SizeI? DesiredSize { get; }

    /// <summary>
    ///     Gets the base image name (without extension).
    /// </summary>
    public string ImageName { get; }

    /// <summary>
    ///     Gets the status message.
    /// </summary>
    public string StatusMessage { get; }

    /// <summary>
    /// Player context the download runs in. The constructor rejects null.
    /// </summary>
    public IPlayerContext Context { get; }

    /// <summary>
    ///     Gets the setter.
    /// </summary>
    public Action<ICachedImage> Setter { get; }
}
