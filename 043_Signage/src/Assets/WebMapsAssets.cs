/*
 * Works out which HTML document a web-map content shows and announces it through
 * DocumentInfoChanged. Without a resolved dynamic URL, it uses a local page in the channel's
 * content folder if one exists, or else an embedded resource chosen by key and map type. With a
 * URL, relative or file URIs are mapped to a local path, and an unresolved path raises an error.
 * Documents are published directly unless the URI is a remote URI whose deployment behavior allows
 * caching. In that case the document cache serves it, and cache changes republish it through
 * CachedDocumentChanged.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using Signage.Browser;
using System;
using System.IO;
using System.Reflection;

namespace Signage.Assets
{
    public class WebMapsAssets : BaseAssets
    {
        private VirtualEarthContent TypedContent => (VirtualEarthContent)Content;

        public WebMapsAssets(VirtualEarthContent content, IPlayerContext context) : base(content, context)
        {
        }

        public event EventHandler<FieldEventArgs<BrowserDocumentInfo>> DocumentInfoChanged;

        public void RetrieveAsync()
        {
            // An empty resolved URL becomes null, which selects the local or embedded branch
            // below.
            DynamicUrl url = DynamicUrl.IsNullOrEmpty(DynamicUrlUtil.GetResolved(TypedContent.DynamicUrl, Context))
                ? null
                : DynamicUrlUtil.GetResolved(TypedContent.DynamicUrl, Context);

            BrowserDocumentInfo docInfo;
            // This default is one of the no-cache behaviors, so local and embedded pages are
            // always published directly.
            DeploymentBehavior deploymentBehavior = DeploymentBehavior.DownloadWhenChanged;
            if (DynamicUrl.IsNullOrEmpty(url))
            {
                string channelId = (Context as PlayerContext)?.SourceChannelId;
                string zalvatroVirtualEarthFile = Path.Combine(Paths.LocalContentPath(channelId), "zalvatro_VirtualEarth.html");
                string zalvatroBingMapsFile = Path.Combine(Paths.LocalContentPath(channelId), "zalvatro_BingMaps.html");
                // When both local pages exist, the first one checked is used.
                if (File.Exists(zalvatroBingMapsFile))
                {
                    docInfo = new BrowserDocumentInfo(new Uri(zalvatroBingMapsFile));
                }
                else if (File.Exists(zalvatroVirtualEarthFile))
                {
                    docInfo = new BrowserDocumentInfo(new Uri(zalvatroVirtualEarthFile));
                }
                else
                {
                    MapType mapType = TypedContent.MapType;
                    string googleMapsKey = TypedContent.Key;
                    string resourceName = "Signage.WebMaps.";
                    // A blank or whitespace key selects the same resource whatever the map type.
                    // With a key, one map type picks one page and every other type picks the
                    // other.
                    if (string.IsNullOrWhiteSpace(googleMapsKey))
                    {
                        resourceName += "VirtualEarth.html";
                    }
                    else
                    {
                        resourceName += mapType == MapType.Bing ? "BingMaps" : "GoogleMaps";
                        resourceName += ".html";
                    }
                    docInfo = new BrowserDocumentInfo(Assembly.GetExecutingAssembly(), resourceName);
                }
            }
            else
            {
                Uri uri = DynamicUrlUtil.ToUri(url, Context);
                // The URL's own deployment behavior replaces the default and decides whether the
                // cache is used.
                deploymentBehavior = url.DeploymentBehavior;
                // Relative and file URIs are looked up from url.Path. An empty path keeps the URI
                // unchanged, while a failed lookup yields null and the error below.
                if (!uri.IsAbsoluteUri || uri.IsFile)
                {
                    string path = url.Path;
                    if (!string.IsNullOrEmpty(path))
                    {
                        string fullPath = DynamicUrlUtil.FindFileOrDirectory(path, Context, true, false);
                        uri = string.IsNullOrEmpty(fullPath) ? null : new Uri(fullPath);
                    }
                }

                if (uri == null)
                {
                    OnError(new AssetsErrorEventArgs(new RuntimeError("Path not found: " + url.Path)));
                    return;
                }

                docInfo = new BrowserDocumentInfo(uri);
            }

            // The cache is used only for a Uri document whose behavior is none of the three
            // listed. For example, SingleFixedFile is always published directly.
            if (docInfo.ContentType != BrowserDocumentInfoContentType.Uri ||
                deploymentBehavior == DeploymentBehavior.ReinitializeOnChange ||
                deploymentBehavior == DeploymentBehavior.DownloadWhenChanged ||
                deploymentBehavior == DeploymentBehavior.SingleFixedFile)
            {
                // don't use cache
                OnDocumentInfoChanged(FieldEventArgs.Create(docInfo));
            }
            else if (url != null)
            {
                DateTime now = DateTime.Now;
                url.CacheData = false;
                var request = RequestCachedDocument(url, StrategyInfo.File, TypedContent.UpdateInterval);
                // If an update callback is expected, the cached file is published now. Otherwise a
                // file still in its failure timeout at the captured time is reported unavailable.
                // In any other case this call publishes nothing.
                var cachedFile = RetrieveDocument(request, out bool updateCallbackExpected);
                if (updateCallbackExpected)
                {
                    HandleCachedDocumentUpdate(cachedFile);
                }
                else if (cachedFile.IsInFailureTimeout(now))
                {
                    HandleAssetNotAvailable(TypedContent?.ToString() + ": Unable to retrieve custom HTML for web map.");
                }
            }
        }

        public override void CachedDocumentChanged(CachedDocument doc, object content)
        {
            // A cache change republishes the document before the base handler runs.
            HandleCachedDocumentUpdate(doc);
            base.CachedDocumentChanged(doc, content);
        }

        private void HandleCachedDocumentUpdate(CachedDocument cachedFile)
        {
            // Updates arriving after disposal are ignored.
            if (IsDisposed)
            {
                return;
            }

            string localPath = cachedFile.LocalPath;
            // Prefers the cached local copy and falls back to the cached file's own dynamic URL
            // when the local path is empty.
            var browserDocInfo = new BrowserDocumentInfo(DynamicUrlUtil.ToUri(string.IsNullOrEmpty(localPath) ? cachedFile.DynamicUrl : new DynamicUrl(localPath), Context));
            OnDocumentInfoChanged(FieldEventArgs.Create(browserDocInfo));
        }

        protected virtual void OnDocumentInfoChanged(FieldEventArgs<BrowserDocumentInfo> e)
        {
            DocumentInfoChanged?.Invoke(this, e);
        }
    }
}
