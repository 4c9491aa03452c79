/*
 * Base for layout-editor view-models that share one LayoutSettings and, through its undo manager,
 * one undo history. SetImage stores a new image URL and acts only when the stored value changed. A
 * null URL clears the image through the setter callback. Any other URL sends a
 * DownloadImageMessage on the settings' messenger channel. The message carries that callback so
 * the receiver can hand back the loaded image.
 */
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.Messages;
using ZalvaTro.Base;
using System;
using System.Runtime.CompilerServices;

namespace ContentManager.UI.ViewModels.LiveData;

/// <summary>
/// Layout view-model base.
/// </summary>
public abstract class LayoutViewModelBase : ViewModelUndoBase
{
    protected LayoutViewModelBase(LayoutSettings settings)
        : base(settings?.UndoManager)
    {
        Settings = settings ?? throw new ArgumentNullException(nameof(settings));
    }

    public LayoutSettings Settings
    {
        get;
    }

    /// <summary>
    /// Sanitizes a <paramref name="url"/>.
    /// </summary>
    protected static DynamicUrl? Sanitize(DynamicUrl? url)
    {
        // Null and empty URLs both come back as null, so callers handle "no image" as a single
        // case.
        if (!DynamicUrl.IsNullOrEmpty(url))
        {
            return url;
        }

        return null;
    }

    /// <summary>
    /// Sets the <paramref name="field"/> and downloads the <paramref name="value"/>.
    /// </summary>
    protected void SetImage(ref DynamicUrl? field, DynamicUrl? value, SizeI? desiredSize, Action<ICachedImage?> setter, string imageName, [CallerMemberName] string? propertyName = null)
    {
        if (Set(ref field, value, propertyName))
        {
            SetImage(field, desiredSize, setter, imageName);
        }
    }

    /// <summary>
    /// A null URL calls the setter with null at once instead of asking for a download.
    /// </summary>
    protected void SetImage(DynamicUrl? field, SizeI? desiredSize, Action<ICachedImage?> setter, string imageName)
    {
        if (field is null)
        {
            setter(null);
        }
        else
        {
            Messenger.Send(new DownloadImageMessage(field, desiredSize, imageName, DownloadImageStatus(imageName), Settings.Context, setter), Settings.MessengerId);
        }
    }

    private static string DownloadImageStatus(string imageName)
    {
        // For example, "Logo" gives "Downloading Logo image..." and a blank name gives
        // "Downloading image...".
        return $"Downloading {(string.IsNullOrWhiteSpace(imageName) ? "" : $"{imageName} ")}image...";
    }
}
