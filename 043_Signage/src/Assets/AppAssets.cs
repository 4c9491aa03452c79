/*
 * Loads a sign app and, if a config URL is given, its configuration, both through the download
 * cache, and raises AppUpdated once a compatible app is ready. RetrieveAsync starts both
 * retrievals. The app document reports to the BaseAssets listener methods overridden here. The
 * configuration document reports to a nested listener that forwards into
 * HandleConfigCachedDocumentUpdate. HandleAppUpdate and the configuration handler each hold back
 * AppUpdated until the other half is present, so rendering starts only when everything needed has
 * arrived.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.Util;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Cache;
using static Logging;
using System;
using System.Collections.Generic;

namespace Signage.Assets
{
    public class AppAssets : BaseAssets
    {
        /// <summary>
        /// True until the first configuration request is built. Only that request is marked as
        /// needing fresh data, so a cached configuration is not applied immediately at startup.
        /// </summary>
        private bool IsFirstConfigRequest { get; set; } = true;
        private readonly object _lock = new object();
        /// <summary>
        /// Set once HandleAppUpdate has accepted an app. After that, configuration updates raise
        /// AppUpdated directly, and incompatible manifests become warnings instead of errors.
        /// </summary>
        private bool _wasUpdatedOnce;

        public AppAssets(SignApp app, IPlayerContext context)
            : base(app, context)
        {
            // The configuration document needs its own listener because this object already
            // receives the app document's callbacks through the BaseAssets listener methods.
            this.ConfigDocumentListener = new AppConfigCachedDocumentListener(this);
        }

        /// <summary>
        /// Call once per instance, since each call hooks the context events again. _hasConfigUrl is
        /// set first because both RetrieveAppAsync and HandleAppUpdate read it.
        /// </summary>
        public void RetrieveAsync(DynamicUrl configUrl, TimeSpan configUpdateInterval)
        {
            this._hasConfigUrl = DynamicUrl.IsNullOrEmpty(configUrl) == false;
            this.RetrieveAppAsync(configUrl, configUpdateInterval);
            this.HookContextEvents();
        }

        private void RetrieveAppAsync(DynamicUrl configUrl, TimeSpan configUpdateInterval)
        {
            DateTime startTime = DateTime.Now;
            // The app URL and update interval come from the content itself; configUrl is used only
            // for the configuration request below.
            CachedDocumentRequest appDocRequest = this.RequestCachedDocument(TypedContent.DynamicUrl!, StrategyInfo.App, TypedContent.UpdateInterval);

            CachedDocument appCachedDoc = this.RetrieveDocument(appDocRequest, out bool canUseCachedApp);

            // A usable cached app is applied now. If the app is neither usable nor in failure
            // timeout, nothing happens here and the app arrives later through
            // CachedDocumentChanged or CachedDocumentError.
            if (canUseCachedApp == true)
            {
                this.HandleCachedDocumentUpdate(appCachedDoc);
            }
            else if (appCachedDoc.IsInFailureTimeout(startTime) == true)
            {
                this.HandleAssetNotAvailable(TypedContent?.ToString() + ": Unable to retrieve app.");
                return;
            }

            if (this._hasConfigUrl)
            {
                CachedDocumentRequest configDocRequest = this.RequestCachedDocument(configUrl, StrategyInfo.AppConfiguration, configUpdateInterval);
                configDocRequest.FreshDataNeeded = IsFirstConfigRequest;
                IsFirstConfigRequest = false;
                CachedDocument configCachedDoc = this.ConfigDocumentListener.RetrieveDocument(configDocRequest, out bool canUseCachedConfig);
                // On the first request FreshDataNeeded is true, so even a usable cached
                // configuration is skipped here and is applied when the listener's
                // CachedDocumentChanged fires.
                if (canUseCachedConfig == true && !configDocRequest.FreshDataNeeded)
                {
                    this.HandleConfigCachedDocumentUpdate(configCachedDoc);
                }
                else if (configCachedDoc.IsInFailureTimeout(startTime) == true)
                {
                    // A configuration in failure timeout is reported as an error here, whereas a
                    // later download error through the listener only logs a warning.
                    this.HandleAssetNotAvailable(TypedContent?.ToString() + ": Unable to retrieve configuration for app.");
                }
            }
        }

        /// <summary>
        /// Acts only when the failed document has no content; a document that still holds earlier
        /// content keeps what it has.
        /// </summary>
        public override void CachedDocumentError(CachedDocument doc, Exception error)
        {
            if (this.IsDisposed)
            {
                return;
            }

            if (doc.HasContent == false)
            {
                // Try to play last app, which may no longer match download URL or may be expired

                SignAppManifest? cachedAppManifest = this.TypedContent.Manifest;
                // The local fallback applies only before any app has been accepted (Manifest still
                // null) and only if the content's manifest can be found expanded locally;
                // otherwise the error is raised.
                if (this.Manifest == null &&
                    cachedAppManifest != null &&
                    AppStrategy.TryGetLocalExpandedApp(cachedAppManifest, out DeploymentData? deployment, out SignAppManifest? expandedManifest) == true)
                {
                    Logger.WarnFormat("Unable to download app \"{0}\", but a local version exists, which will be used instead.", cachedAppManifest.Name);

                    this.HandleAppUpdate(deployment!, expandedManifest!);
                }
                else
                {
                    this.OnError(error);
                }
            }
        }

        public override void CachedDocumentChanged(CachedDocument doc, object content)
        {
            if (this.IsDisposed)
            {
                return;
            }

            this.HandleCachedDocumentUpdate(doc);
        }

        private void HandleCachedDocumentUpdate(CachedDocument cachedDoc)
        {
            if (this.IsDisposed)
            {
                return;
            }

            AppStrategy appDownloadStrategy = (AppStrategy)cachedDoc.Strategy;
            DeploymentData? deploymentData = appDownloadStrategy.DeploymentData;
            SignAppManifest? manifest = appDownloadStrategy.AppManifest;

            if (deploymentData == null)
            {
                AssetsErrorEventArgs e = new AssetsErrorEventArgs(new RuntimeError(TypedContent?.ToString() + ": Unable to retrieve app data content at " + cachedDoc.DynamicUrl));
                this.OnError(e);
                return;
            }

            this.HandleAppUpdate(deploymentData, manifest!);
        }

        private void HandleConfigCachedDocumentUpdate(CachedDocument cachedDoc)
        {
            if (this.IsDisposed)
            {
                return;
            }

            Dictionary<string, string> configuration = JsonUtil.DeserializeJson(((TextStrategy)cachedDoc.Strategy).Text());
            // The dictionary is created once and then cleared and refilled, so holders of the
            // Configuration reference see new values, and keys absent from the new document are
            // dropped. Being non-null also tells HandleAppUpdate that configuration has arrived,
            // even if empty.
            this.Configuration ??= new Dictionary<string, string>();
            this.Configuration.Clear();

            foreach (KeyValuePair<string, string> kvp in configuration)
            {
                this.Configuration[kvp.Key] = kvp.Value;
            }

            // Before any app is accepted the configuration is only stored; HandleAppUpdate raises
            // AppUpdated later when the app arrives.
            if (this._wasUpdatedOnce)
            {
                this.OnAppUpdated(EventArgs.Empty);
            }
        }

        private void HandleAppUpdate(DeploymentData deploymentData, SignAppManifest manifest)
        {
            if (this.IsDisposed)
            {
                return;
            }

            SignAppManifest? cachedManifest = null;
            lock (this._lock)
            {
                // Note that TypedContent.Manifest could have changed since
                // the download strategy was created.
                cachedManifest = this.TypedContent.Manifest;
            }
            // With no manifest on the content, any downloaded app is accepted; otherwise
            // IsCompatibleWith decides.
            if (cachedManifest == null ||
                cachedManifest.IsCompatibleWith(manifest) == true)
            {
                this.DeploymentData = deploymentData;
                this.Manifest = manifest;

                this._wasUpdatedOnce = true;

                // Before we raise AppUpdated to set off rendering, wait for configuration to retrieve

                if (this._hasConfigUrl == false ||
                    this.Configuration != null)
                {
                    // Example with a config URL: if the app arrives first, Configuration is still
                    // null and no event fires; the later configuration update sees _wasUpdatedOnce
                    // and raises it. If the configuration came first, the event fires here.
                    this.OnAppUpdated(EventArgs.Empty);
                }
            }
            else
            {
                // Remote application is incompatible with program. Perhaps the programmer is
                // attempt to replace a widget with a non-widget AppManifest. Possibly a mistake.

                if (this._wasUpdatedOnce == false)
                {
                    // A first app that is incompatible is an error, since nothing playable exists.
                    // Later incompatible updates are only logged, and the current app keeps
                    // playing.
                    AssetsErrorEventArgs e = new AssetsErrorEventArgs(new RuntimeError(TypedContent?.ToString() + ": Unable to play incompatible app"));
                    this.OnError(e);
                }
                else
                {
                    Logger.WarnFormat("App \"{0}\" ({1}) was updated remotely, but the manifests were incompatible, so update was ignored.", cachedManifest!.Name, manifest.Id);
                }
            }
        }

        protected virtual void OnAppUpdated(EventArgs e)
        {
            AppUpdated?.Invoke(this, e);
        }

        public event EventHandler? AppUpdated;

        #region IDisposable Overrides

        /// <summary>
        /// Releases the configuration document under _lock before the base class releases the app
        /// document. The listener's SetCachedDoc takes the same lock again, which Monitor allows on
        /// the same thread.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                lock (this._lock)
                {
                    this.ConfigDocumentListener.SetCachedDoc(null);
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        public DeploymentData? DeploymentData { get; private set; }

        public SignAppManifest? Manifest { get; private set; }

        public IDictionary<string, string>? Configuration { get; private set; }

        private SignApp TypedContent
        {
            get
            {
                return (SignApp)base.Content!;
            }
        }

        private AppConfigCachedDocumentListener ConfigDocumentListener { get; }

        /// <summary>
        /// https://learn.microsoft.com/en-us/dotnet/standard/design-guidelines/nested-types
        /// "Do not use nested types if the type must be instantiated by client code"
        /// </summary>
        private class AppConfigCachedDocumentListener : ICachedDocumentListener
        {
            private CachedDocument? _cachedDoc;

            public AppConfigCachedDocumentListener(AppAssets parent)
            {
                this.Parent = parent;
            }

            public void CachedDocumentChanged(CachedDocument doc, object content)
            {
                if (this.Parent.IsDisposed)
                {
                    return;
                }

                this.Parent.HandleConfigCachedDocumentUpdate(doc);
            }

            public void CachedDocumentChanging(CachedDocument doc, object? currentContent, object? proposedContent, ref CachedDocumentChangingResult result)
            {
            }

            /// <summary>
            /// A configuration download error only logs. Configuration keeps any earlier values, or
            /// stays null.
            /// </summary>
            public void CachedDocumentError(CachedDocument doc, Exception error)
            {
                if (this.Parent.IsDisposed)
                {
                    return;
                }

                Logger.WarnFormat("Unable to download app configuration for {0}. Using default values defined in app.", this.Parent.TypedContent!.Name);
            }

            /// <summary>
            /// Same swap as BaseAssets.SetCachedDoc: the object cast makes the check a reference
            /// comparison, and the new document gains this listener. The old document is
            /// unregistered and released after the lock block. Passing null releases the current
            /// document.
            /// </summary>
            public void SetCachedDoc(CachedDocument? cachedDoc)
            {
                CachedDocument? oldDoc;
                lock (this.Parent._lock)
                {
                    if ((Object?)this._cachedDoc == cachedDoc)
                    {
                        return;
                    }

                    oldDoc = this._cachedDoc;

                    this._cachedDoc = cachedDoc;
                    if (this._cachedDoc != null)
                    {
                        this._cachedDoc.AddListener(this);
                    }
                }

                if (oldDoc != null)
                {
                    oldDoc.RemoveListener(this);
                    oldDoc.Release();
                }
            }

            public CachedDocument RetrieveDocument(CachedDocumentRequest request, out bool canUse)
            {
                lock (this.Parent._lock)
                {
                    ObjectDisposedException.ThrowIf(this.Parent.IsDisposed, this.Parent);

                    CachedDocument cachedDoc = request.Retrieve(this, out canUse);
                    this.SetCachedDoc(cachedDoc);

                    return cachedDoc;
                }
            }

            private AppAssets Parent { get; }
        }

        /// <summary>
        /// True when RetrieveAsync got a non-empty config URL; decides whether AppUpdated waits for
        /// configuration.
        /// </summary>
        private bool _hasConfigUrl;
    }
}
