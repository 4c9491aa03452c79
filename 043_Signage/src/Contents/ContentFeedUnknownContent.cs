/*
 * Resolves one content-feed entry whose content is not known locally. Resolve downloads the
 * entry's DynamicUrl through the download service. ContentRetrieved then picks a Content type from
 * the document's strategy, falling back to its MIME type and then its file extension. The new
 * Content takes the entry's overrides and is wrapped in a ScheduledContent, or a ScheduledSignApp
 * for apps, carrying the entry's id, condition and recurrences. The callback receives this
 * instance with that result, or with null when the download or type detection fails. The retrieved
 * CachedDocument is held until Dispose releases it.
 */
using System;
using System.IO;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZALVATRO.Import.Apps;
using static Logging;


namespace Signage.Contents;


/// <summary>
/// <para>
/// Content that we don't know about right away because it is reported by the content feed instead of a client-side database.
/// This occurs if content is being repurposed, appended by an external party, or content listings exists in the content manager
/// that do not have content associated with them (no relationship exists between the content and scheduled content).
/// </para>
/// </summary>
internal class ContentFeedUnknownContent : IDisposable
{
    private readonly ContentFeedContentInfo _content;
    /// <summary>
    /// Set once by Resolve; its presence marks that a download has been started.
    /// </summary>
    private Action<ContentFeedUnknownContent, ScheduledContent?>? _resolveCallback;
    private CachedDocument? _cachedDoc;


    public ContentFeedUnknownContent(ContentFeedContentInfo content)
    {
        _content = content ?? throw new ArgumentNullException(nameof(content));
    }


    public void Resolve(IPlayerContext context, Action<ContentFeedUnknownContent, ScheduledContent?> callback)
    {
        // Only the first call starts a download. Later calls return silently, even with a
        // different callback, and ignore their arguments.
        if (_resolveCallback != null)
        {
            return;
        }
        _resolveCallback = callback ?? throw new ArgumentNullException(nameof(callback));

        // Get the content from the web (we'll be less concerned with caching here).
        Settings.DownloadService.RequestCachedDocument(_content.DynamicUrl, context, StrategyInfo.Any, _content.UpdateInterval ?? CachedDocument.NeverStale).RetrieveOnceAsync(ContentRetrieved);
    }


    private void SetCachedDoc(CachedDocument? value)
    {
        // Assigning the same document again is a no-op, so a document is never released twice
        // through this path.
        if (_cachedDoc == value)
        {
            return;
        }

        var oldDoc = _cachedDoc;
        _cachedDoc = value;

        // A null previous document means nothing was held yet, so there is nothing to release.
        if (oldDoc == null)
        {
            return;
        }

        // Decrease counts for old doc.
        oldDoc.Release();
    }


    private void ContentRetrieved(CachedDocument cachedDoc, Exception? error)
    {
        // The document is kept even when it has no content, so Dispose still releases it.
        SetCachedDoc(cachedDoc);
        Content? content = null;

        if (cachedDoc.HasContent)
        {
            // Determine type from strategy, mime type, then path.
            var strategy = cachedDoc.Strategy;

            Type? type;
            if (strategy is ImageStrategy)
            {
                type = typeof(ImageContent);
            }
            else if (strategy is LiveDataStrategy)
            {
                type = typeof(EventListContent);
            }
            else if (strategy is TextStrategy)
            {
                type = typeof(TextContent);
            }
            else if (strategy is XmlStrategy)
            {
                type = typeof(SyndicatedContent);
            }
            else if (strategy is ImageSequenceStrategy)
            {
                type = typeof(VideoContent);
            }
            else if (strategy is AppStrategy)
            {
                type = typeof(ContentManager.DataModel.Apps.SignApp);
            }
            else
            {
                // The MIME type is tried first. The file extension is used only when a local path
                // exists. If both yield null, the entry is dropped.
                type = ContentDescriptor.TypeFromMimeType(cachedDoc.MimeType) ?? (string.IsNullOrEmpty(cachedDoc.LocalPath) ? null : ContentDescriptor.TypeFromFileExtension(Path.GetExtension(cachedDoc.LocalPath)));
                if (type == null)
                {
                    Logger.Warn($"Content Feed: Could not determine content type from strategy, MIME type \"{cachedDoc.MimeType}\", or path \"{cachedDoc.LocalPath}\". Ignoring content.");
                }
            }

            if (type != null)
            {
                // Requires the chosen type to have a parameterless constructor.
                content = (Content?)Activator.CreateInstance(type);
            }
        }
        else
        {
            Logger.Error("Content Feed: Error downloading cached document.", error);
        }

        ScheduledContent? scheduledContent = null;
        if (content != null)
        {
            var isApp = content is SignApp;
            content.DynamicUrl = _content.DynamicUrl;
            if (_content.Duration.HasValue)
            {
                content.Duration = _content.Duration.Value;
                // App content given a duration is also marked to use that duration exactly.
                if (isApp)
                {
                    content.UseExactDuration = true;
                }
            }

            // This runs after the Duration step, so for PowerPoint it wins. For example, Duration
            // 30 and PageDuration 10 give Duration 10 with slide durations overridden.
            if (_content.PageDuration.HasValue && content is PowerPointContent powerPointContent)
            {
                content.Duration = _content.PageDuration.Value;
                powerPointContent.OverrideSlideDurations = true;
            }

            if (_content.UpdateInterval.HasValue)
            {
                content.UpdateInterval = _content.UpdateInterval.Value;
            }

            if (_content.ImageScaleMode.HasValue && content is ImageContent imageContent)
            {
                imageContent.ScaleMode = _content.ImageScaleMode.Value;
            }

            // The app manifest is read from the downloaded file, and the importer is disposed
            // right after.
            if (content is SignApp signApp && !string.IsNullOrEmpty(cachedDoc.LocalPath))
            {
                using (var appImport = new AppImport(cachedDoc.LocalPath))
                {
                    signApp.Manifest = appImport.AppManifest;
                }
            }

            if (content is VideoContent videoContent)
            {
                if (_content.ImageScaleMode.HasValue)
                {
                    // Video reuses the image scale-mode field from the feed entry.
                    videoContent.ScaleMode = _content.ImageScaleMode.Value;
                }
                if (_content.Mute.HasValue)
                {
                    videoContent.AudioMuted = _content.Mute.Value;
                }
                if (_content.LoopCount.HasValue)
                {
                    videoContent.LoopTimes = _content.LoopCount.Value;
                }
            }

            scheduledContent = isApp ? new ScheduledSignApp() : new ScheduledContent();
            scheduledContent.UniqueId = _content.ScheduledContentId;
            scheduledContent.Content = content;
            scheduledContent.Condition = _content.Condition;
            foreach (var recurrence in _content.Recurrences)
            {
                scheduledContent.AddRecurrence(recurrence);
            }
        }

        // The callback was stored by Resolve before the download began, so it is set here.
        _resolveCallback!.Invoke(this, scheduledContent);
    }


    #region IDisposable Members
    ~ContentFeedUnknownContent()
    {
        Dispose(false);
    }
    public void Dispose()
    {
        // Dispose of managed and unmanaged resources.
        Dispose(true);

        // Tell the GC not to call its finalizer because all appropriate cleanup has been done.
        GC.SuppressFinalize(this);
    }
    protected virtual void Dispose(bool disposing)
    {
        // The finalizer path does nothing, so the document is only released by an explicit
        // Dispose.
        if (disposing)
        {
            SetCachedDoc(null);
        }
    }
    #endregion
}
