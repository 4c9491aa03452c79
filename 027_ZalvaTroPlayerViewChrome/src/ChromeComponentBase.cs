/*
 * Provides the CefSharp handler implementations and the browser plumbing shared by Chrome player
 * views, working on one IWebBrowser that a subclass supplies through SetBrowser. Work that needs
 * an initialized browser goes through ExecuteOrDefer, which runs it at once or parks it in a
 * single pending slot that ExecutePendingAction later drains. Navigations and HTML loads record an
 * expected frame URL. When FrameLoadEnd reports a matching URL with a status below 400, that URL
 * is cleared and HandleDocumentLoaded is posted to run clean-up JavaScript and raise the
 * document-loaded event. Request-handler callbacks route navigation to RaiseNavigating,
 * credentials to QueryAuthCredentials, and per-request headers and cookie use to
 * ChromeResourceRequestHandler.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CefSharp;
using System.Collections.Concurrent;
using System.Collections.Generic;
using ZalvaTro.Serialization;
using ContentManager.Util;
using ContentManager.DataModel;
using ZalvaTro.Download.Cache;
using ZalvaTro.PlayerViewCommon;
using static Logging;
using Signage;
using Signage.Browser;
using Signage.Contents;
using System.Security.Cryptography.X509Certificates;

namespace ZalvaTro.PlayerViewChrome
{    
    public abstract class ChromeComponentBase : BrowserComponent, ILifeSpanHandler, IJsDialogHandler, IContextMenuHandler, IRequestHandler
    {
        #region Private fields

        /// <summary>
        /// Used to post HandleDocumentLoaded out of the FrameLoadEnd callback instead of running it
        /// inline there.
        /// </summary>
        private readonly SynchronizationHelper _syncHelper;
        /// <summary>
        /// Guards _pendingAction and _pendingFrameUrl, which browser callbacks and player calls can
        /// touch from different threads.
        /// </summary>
        private readonly object _lock = new();
        /// <summary>
        /// Null until SetBrowser runs; most members return early or do nothing while it is null.
        /// </summary>
        private IWebBrowser? _browser;
        /// <summary>
        /// One slot only: a second deferral before initialization replaces the first, which then
        /// never runs.
        /// </summary>
        private Action? _pendingAction;
        /// <summary>
        /// Null means no document load is expected; empty means the next frame-load-end matches
        /// whatever its URL; any other value must equal the reported URL, ignoring case.
        /// </summary>
        private string? _pendingFrameUrl;
        /// <summary>
        /// Redirect flag from the most recent OnBeforeBrowse, passed to each resource request
        /// handler created afterwards.
        /// </summary>
        private bool _isRedirect;

        #endregion

        #region Internals

        /// <summary>
        /// Base URL given to LoadHtml; a frame-load-end reporting this URL marks the end of an HTML
        /// string load.
        /// </summary>
        protected const string LoadStringDummyUrl = "http://rendering/";

        protected abstract void UpdateBrowserVisibility();

        #endregion

        #region Public members
        
        protected ChromeComponentBase(ContentPlayer player) : base(player)
        {
            _syncHelper = new SynchronizationHelper();
            ChromeLifecycle.Start();
        }
        
        #endregion

        #region Initialization

        /// <summary>
        /// Because browser is already a T, the cast returns the same instance; it is also kept as
        /// _browser for the base members.
        /// </summary>
        protected T? SetBrowser<T>(T browser) where T : class, IWebBrowser
        {
            _browser = browser;
            return _browser as T;
        }
        
        /// <summary>
        /// Returns null when cookies are off, leaving the browser on CefSharp's global request
        /// context. With OnNotPersisted, the context has no cache path and session cookies are not
        /// persisted. With OnPersisted, the cache lives under the CefSharp root data path in a
        /// folder named by the content's UniqueId, so the same content reuses its cookies.
        /// </summary>
        protected IRequestContext? GetRequestContext()
        {
            if (UsesCookies)
            {
                var requestContextSettings = new RequestContextSettings();
                var persistSessionCookies = false;
                if (Player.Content is HtmlContent htmlContent && htmlContent.CookieBehavior == CookieBehavior.OnPersisted)
                {
                    persistSessionCookies = true;
                    var cachePath = Path.Combine(Paths.CefSharpRootDataPath, htmlContent.UniqueId.ToString());                    
                    requestContextSettings.CachePath = cachePath;
                }
                requestContextSettings.PersistSessionCookies = persistSessionCookies;
                return new RequestContext(requestContextSettings);
            }
            return null;
        }

        /// <summary>
        /// Any click, key press or mouse move over the browser counts as user interaction for the
        /// player.
        /// </summary>
        protected void Browser_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Player.RegisterUserInteraction();
        }

        protected void Browser_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            Player.RegisterUserInteraction();
        }

        protected void Browser_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Player.RegisterUserInteraction();
        }

        protected void Browser_LoadError(object sender, LoadErrorEventArgs e)
        {
            // Aborted loads, such as one replaced by a newer navigation, are neither logged nor
            // reported.
            if (e.ErrorCode != CefErrorCode.Aborted)
            {
                Logger.WarnFormat("ChromeComponent.LoadError: failedUrl={0}, errorCode={1}, errorText={2}",
                    e.FailedUrl, e.ErrorCode, e.ErrorText);

                // Failures in subframes are only logged; only a main-frame failure raises a
                // navigation error.
                if (e.Frame.IsMain)
                {
                    OnNavigationError(new FieldEventArgs<string>(e.FailedUrl));
                }
            }
        }

        protected void Browser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            // HTTP error statuses are handled like load errors; any status below 400, including 0,
            // goes to the pending-URL check instead.
            if (e.HttpStatusCode >= 400)
            {
                Logger.WarnFormat("ChromeComponent.LoadError: failedUrl={0}, errorCode={1}",
                    e.Url, e.HttpStatusCode);

                if (e.Frame.IsMain)
                {
                    OnNavigationError(new FieldEventArgs<string>(e.Url));
                }
            }
            else
            {
                // Determine whether it is just a frame that is being loaded.
                if (PendingFrameUrlMatchesFrameLoadEnd(e))
                {
                    if (!Uri.TryCreate(e.Url, UriKind.Absolute, out var url))
                    {
                        Logger.ErrorFormat("Browser_FrameLoadEnd: Unable to parse URL \"{0}\".", e.Url);
                        // A relative "/" Uri stands in for an unparsable URL so the
                        // document-loaded event is still raised.
                        url = new Uri("/", UriKind.RelativeOrAbsolute);
                    }

                    _syncHelper.Post(HandleDocumentLoaded, url);
                }
            }
        }

        private void HandleDocumentLoaded(Uri url)
        {
            // A post can arrive after disposal, so the handler checks again before touching the
            // browser.
            if (IsDisposed || _browser is null) return;

            try
            {
                ExecuteDocumentLoadedJavaScript();
            }
            catch (Exception ex)
            {
                // A script failure is logged but does not stop RaiseDocumentLoaded from running.
                Logger.Error("Error executing document-loaded JavaScript.", ex);
            }

            RaiseDocumentLoaded(url);
        }

        /// <summary>
        /// Builds one script from the scrollbar and element-removal settings and sends it only if
        /// either one added content. ExecuteScriptAsync does not wait for the page to finish
        /// running it.
        /// </summary>
        private void ExecuteDocumentLoadedJavaScript()
        {
            var js = new JavaScriptBuilder();
            if (!ShowScrollBars)
                js.RemoveScrollbars();
            if (ElementIdsToRemove.Any())
                js.RemoveElements(ElementIdsToRemove);

            if (js.HasContent)
            {
                _browser?.ExecuteScriptAsync(js.ToString());
            }
        }

        /// <summary>
        /// Determines whether the detected frame url should be considered the document-loaded event.
        /// </summary>
        private bool PendingFrameUrlMatchesFrameLoadEnd(FrameLoadEndEventArgs e)
        {
            lock (_lock)
            {
                bool pendingUrlMatches = _pendingFrameUrl != null &&
                    (_pendingFrameUrl.Length == 0  /* when loading a document stream, we don't know the url ahead of time */ ||
                        _pendingFrameUrl.Equals(e.Url, StringComparison.OrdinalIgnoreCase));
                if (pendingUrlMatches)
                {
                    _pendingFrameUrl = null;
                }
                return pendingUrlMatches;
            }
        }

        /// <summary>
        /// DidInvoke is set as soon as the script is sent; it does not mean the function ran or
        /// succeeded.
        /// </summary>
        protected override void HandleScriptInvocationRequested(ScriptEventArgs e)
        {
            if (_browser is not null)
            {
                _browser.ExecuteScriptAsync(e.FunctionName, e.Parameters);
                e.DidInvoke = true;
            }
        }

        public override event System.Windows.SizeChangedEventHandler SizeChanged;

        /// <summary>
        /// Forwards the host panel's size change with this component as sender.
        /// </summary>
        protected override void OnSizeChanged(System.Windows.SizeChangedEventArgs e)
        {
            SizeChanged?.Invoke(this, e);
        }

        protected override bool CanLoadDocumentInfo => _browser is not null;

        protected void SetPendingFrameUrl(string frameUrl)
        {
            lock (_lock)
            {
                _pendingFrameUrl = frameUrl;
            }
        }

        #endregion

        #region Events and event args

        /// <summary>
        /// Subscribers set Username and Password on the passed args; GetAuthCredentials reads them
        /// back after the event returns.
        /// </summary>
        public event EventHandler<AuthCredentialsEventArgs> QueryAuthCredentials;
        protected virtual void OnQueryAuthCredentials(AuthCredentialsEventArgs e)
        {
            QueryAuthCredentials?.Invoke(this, e);
        }
        
        /// <summary>
        /// A subscriber that wants to keep the PDF must set Handled; otherwise the file is deleted
        /// after the event.
        /// </summary>
        public event EventHandler<PrintToPdfEventArgs> PrintToPdf;
        protected virtual void OnPrintToPdf(PrintToPdfEventArgs e)
        {
            PrintToPdf?.Invoke(this, e);
        }

        #endregion

        protected override Task Navigate(Uri uri)
        {
            Navigate(uri.ToString());
            return Task.CompletedTask;
        }

        /// <summary>
        /// The reload bypasses the cache.
        /// </summary>
        protected override Task Reload()
        {
            _browser?.Reload(ignoreCache: true);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Rewinds the stream and copies it into a randomly named .html file in the temp folder,
        /// then navigates to that path; the stream must support Seek. The stream is closed even
        /// when there is no browser.
        /// </summary>
        protected override void LoadDocumentStream(Stream stream)
        {
            if (_browser is not null)
            {
                var htmlFileName = Path.ChangeExtension(Path.GetRandomFileName(), ".html");
                string pageUrl = Path.Combine(Path.GetTempPath(), htmlFileName);
                using (var fs = File.Create(pageUrl))
                {
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.CopyTo(fs);
                }

                Navigate(pageUrl);
            }

            stream.Close();
        }

        protected override void HandleGoBackRequested()
        {
            // Going back or forward happens only when the browser's history allows it; otherwise
            // the request is ignored.
            if (_browser is not null && _browser.CanGoBack) _browser.Back();
        }

        protected override void HandleGoForwardRequested()
        {
            if (_browser is not null && _browser.CanGoForward) _browser.Forward();
        }

        /// <summary>
        /// Returns false only when there is no browser. The dialog-less path starts the PDF export
        /// without waiting, so true comes back before the file exists.
        /// </summary>
        protected override bool HandlePrintFromScript(bool showDialog, string[] args)
        {
            if (_browser is null) return false;
            
            if (showDialog)
            {
                _browser.Print();
            }
            else
            {
                PrintWithoutDialog();
            }
            return true;
        }

        /// <summary>
        /// Does nothing without a PrintToPdf subscriber. Otherwise it prints to a random .pdf in
        /// temp, raises PrintToPdf, and deletes the file unless a subscriber handled it. Delete
        /// failures are ignored and any other exception is logged.
        /// </summary>
        private async Task PrintWithoutDialog()
        {
            try
            {
                if (PrintToPdf is null) return;

                var pdfFileName = System.IO.Path.ChangeExtension(System.IO.Path.GetRandomFileName(), ".pdf");
                var pdfPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), pdfFileName);
                await _browser.PrintToPdfAsync(pdfPath, new PdfPrintSettings());

                var e = new PrintToPdfEventArgs(pdfPath);
                OnPrintToPdf(e);

                if (!e.Handled)
                {
                    // Don't know how important it is to delete the file. It's saved in temp folder - OS will delete eventually.
                    try
                    {
                        System.IO.File.Delete(pdfPath);
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error printing from Chrome.", ex);
            }
        }

        protected override void AfterDelayShow()
        {
            UpdateBrowserVisibility();
        }

        #region Private methods

        /// <summary>
        /// Without a browser, or after disposal, the action is dropped rather than deferred.
        /// </summary>
        protected void ExecuteOrDefer(Action action)
        {
            if (IsDisposed || _browser is null) return;

            if (_browser.IsBrowserInitialized)
            {
                ExecuteAction(action);
            }
            else
            {
                lock (_lock)
                {
                    _pendingAction = action;
                }
            }
        }

        protected bool IsBrowserInitialized => _browser?.IsBrowserInitialized == true;

        protected void ExecutePendingAction()
        {
            // The action is taken out under the lock but runs outside it, so browser callbacks
            // waiting on the lock are not held up while it runs.
            var pendingAction = ClearPendingAction();
            if (pendingAction is not null)
            {
                ExecuteAction(pendingAction);
            }
        }

        private Action? ClearPendingAction()
        {
            lock (_lock)
            {
                var pendingAction = _pendingAction;
                _pendingAction = null;
                return pendingAction;
            }
        }

        /// <summary>
        /// A deferred action can run long after it was queued, so disposal is checked again at run
        /// time.
        /// </summary>
        private void ExecuteAction(Action action)
        {
            if (!IsDisposed) action();
        }
        
        
        #endregion

        public override string GetData(string jsonLocation)
        {
            // The JSON must parse as a DynamicUrl; otherwise ArgumentException is thrown.
            if (JsonSerializer.TryParseJsonString(jsonLocation, out DynamicUrl location))
            {
                // Blocks until the cached file is available; the cache entry is released as soon
                // as its local path has been read.
                var cached = Settings.DownloadService.RequestCachedDocument(location, Player.Context, StrategyInfo.File,
                    Player.Content.UpdateInterval).RetrieveOnceSync();
                var path = cached.LocalPath;
                cached.Release();

                byte[]? bytes;
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                using (var ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    bytes = ms.ToArray();
                }
                // The whole file goes back as Base64; for example, a 3-byte file becomes 4
                // characters.
                return Convert.ToBase64String(bytes);
            }
            throw new ArgumentException("Invalid or missing JSON location argument.", nameof(jsonLocation));
        }

        #region IChromiumWebBrowserEventHandler

        public void OnAfterCreated(IWebBrowser browserControl, IBrowser browser)
        {
        }

        #endregion

        #region ILifeSpanHandler members

        /// <summary>
        /// Returning false lets the browser close normally.
        /// </summary>
        public bool DoClose(IWebBrowser browserControl, IBrowser browser)
        {
            return false;
        }

        public void OnBeforeClose(IWebBrowser browserControl, IBrowser browser)
        {
        }

        /// <summary>
        /// Returning true cancels the popup, so new windows open only when AllowPopups is set.
        /// </summary>
        public bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
        {
            newBrowser = null;
            return !AllowPopups;
        }

        #endregion

        #region IJsDialogHandler members

        /// <summary>
        /// Returning false keeps default dialog handling, while suppressMessage hides alert-style
        /// dialogs when popups are not allowed.
        /// </summary>
        public bool OnJSDialog(IWebBrowser browserControl, IBrowser browser, string originUrl, CefJsDialogType dialogType, string messageText, string defaultPromptText, IJsDialogCallback callback, ref bool suppressMessage)
        {
            suppressMessage = !AllowPopups;
            return false;
        }

        public void OnResetDialogState(IWebBrowser browserControl, IBrowser browser)
        {
        }

        public void OnDialogClosed(IWebBrowser browserControl, IBrowser browser)
        {
        }

        public bool OnBeforeUnloadDialog(IWebBrowser chromiumWebBrowser, IBrowser browser, string messageText, bool isReload, IJsDialogCallback callback)
        {
            return false;
        }

        #endregion

        #region IContextMenuHandler members

        /// <summary>
        /// Emptying the menu model means right-clicking shows no context menu.
        /// </summary>
        public void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
            model.Clear();
        }

        public bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
        {
            return false;
        }

        public void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame)
        {
        }

        public bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
        {
            return false;
        }

        #endregion
        
        #region IRequestHandler members
        
        /// <summary>
        /// Records the redirect flag for the resource handlers that follow, then lets
        /// RaiseNavigating decide: its cancel value is returned, and true stops the navigation.
        /// </summary>
        public bool OnBeforeBrowse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, bool userGesture,
            bool isRedirect)
        {
            _isRedirect = isRedirect;
            if (Uri.TryCreate(request.Url, UriKind.RelativeOrAbsolute, out var uri))
            {
                RaiseNavigating(uri, out var cancel);
                return cancel;
            }
            
            Logger.WarnFormat("ChromeComponent.OnBeforeBrowse. Failed to create Uri from string \"{0}\". Canceling request.", request.Url);
            return true;  // Cancel navigation with these illegal characters
        }

        public bool OnOpenUrlFromTab(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl,
            WindowOpenDisposition targetDisposition, bool userGesture)
        {
            return false;
        }

        /// <summary>
        /// Returning false cancels a request that has a certificate error instead of continuing it.
        /// </summary>
        public bool OnCertificateError(IWebBrowser browserControl, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback)
        {
            return false;
        }

        public void OnPluginCrashed(IWebBrowser browserControl, IBrowser browser, string pluginPath)
        {
            Logger.WarnFormat("ChromeComponent: plugin crashed. path={0}", pluginPath);
        }

        /// <summary>
        /// A missing or empty username returns false, which cancels the authentication request;
        /// otherwise the supplied pair is sent, and the password may be null.
        /// </summary>
        public bool GetAuthCredentials(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback)
        {
            var e = new AuthCredentialsEventArgs();
            OnQueryAuthCredentials(e);
            
            if (string.IsNullOrEmpty(e.Username))
            {
                return false;
            }

            callback.Continue(e.Username, e.Password);

            return true;
        }

        public void OnRenderProcessTerminated(IWebBrowser browserControl, IBrowser browser, CefTerminationStatus status, int errorCode, string errorMessage)
        {
            Logger.WarnFormat("ChromeComponent: render process terminated. status={0} errorCode={1}, errorMessage={2}", status, errorCode, errorMessage);
        }

        public bool OnQuotaRequest(IWebBrowser browserControl, IBrowser browser, string originUrl, long newSize, IRequestCallback callback)
        {
            // Every storage quota request is granted, whatever newSize is asked for.
            callback.Continue(true);
            return true;
        }

        public void OnRenderViewReady(IWebBrowser browserControl, IBrowser browser)
        {
        }

        public bool OnSelectClientCertificate(IWebBrowser browserControl, IBrowser browser, bool isProxy, string host, int port, X509Certificate2Collection certificates, ISelectClientCertificateCallback callback)
        {
            return false;
        }

        #region Helpers

        /// <summary>
        /// True only for HTML content whose cookie behavior is OnNotPersisted or OnPersisted; any
        /// other content type or behavior disables cookies.
        /// </summary>
        private bool UsesCookies
        {
            get
            {
                if (Player.Content is not HtmlContent htmlContent) return false;
                return htmlContent.CookieBehavior is CookieBehavior.OnNotPersisted or CookieBehavior.OnPersisted;
            }
        }
        
        #endregion
        
        #region IRequestHandler members

        /// <summary>
        /// A new handler is created for each request. Custom request headers go only to main-frame
        /// requests, and the redirect flag comes from the last OnBeforeBrowse.
        /// </summary>
        public IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request,
            bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
        {
            string requestHeaders = frame.IsMain ? RequestHeaders : null;
            return new ChromeResourceRequestHandler(UsesCookies, requestHeaders, _isRedirect);
        }
      
        public void OnDocumentAvailableInMainFrame(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {
            
        }

        #endregion
        
        #endregion        
    }
}
