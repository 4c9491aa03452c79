/*
 * Gives browser-based player views a shared lifecycle while derived classes supply the actual
 * browser through abstract hooks. On start it creates the browser, hides it, subscribes to the
 * player's script, print and history requests, asks the start operation to wait for a listener,
 * and loads any document parked in PendingDocumentInfo because CanLoadDocumentInfo was false when
 * it arrived. When a derived class calls RaiseDocumentLoaded, the first load resets the duration
 * timer and the browser is shown, optionally after DocumentShowDelay. Queued script calls then run
 * and the wait token is released. Stopping unhooks the events and unloads the browser, and
 * script-side calls arrive through the IBrowserOfs members.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download.Cache;
using Signage;
using Signage.Browser;
using Signage.Contents;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using static Logging;
using JsonSerializer = ZalvaTro.Serialization.JsonSerializer;

namespace ZalvaTro.PlayerViewCommon
{
    public abstract class BrowserComponent : IBrowserOfs, IDisposable
    {
        /// <summary>
        /// True while DelayShow waits; during that time CanShow reports false even though the
        /// browser is already marked visible.
        /// </summary>
        private bool _isDelayingShow;
        /// <summary>
        /// Never null: the setter maps null to an empty array.
        /// </summary>
        private string[] _elementIdsToRemove = [];

        /// <summary>
        /// Token from the start operation's WaitForListener; handed back through
        /// Player.ListenerReady when the first document loads, then cleared.
        /// </summary>
        protected object? _waitToken;
        /// <summary>
        /// Set by RaiseDocumentLoaded and reset on start and stop; it is the default answer of
        /// CanInvokeScript and decides whether a load resets the duration timer.
        /// </summary>
        protected bool _pageLoaded;
        private bool _isBrowserVisible;

        #region Content model

        /// <summary>
        /// Creates browser control unless already created.
        /// </summary>
        protected abstract Task CreateBrowser();

        /// <summary>
        /// Unloads the browser.
        /// </summary>
        protected abstract Task UnloadBrowser();

        protected abstract bool CanLoadDocumentInfo { get; }

        protected BrowserComponent(ContentPlayer player)
        {
            Player = player;
            // The property is get-only and set only here, so the browser always starts hidden and
            // is shown on the rendered-document notification.
            HideBrowserUntilDocumentRendered = true;
        }

        public string? RequestHeaders { get; set; }

        public bool AllowPopups { get; set; }

        /// <summary>
        /// Time to delay showing the browser after a document rendered message is received.
        /// </summary>
        /// <remarks>
        /// Reason for delay is to allow time for the browser to visually update (finish painting).<br />
        /// Added because in IE11 html5 video would stutter during a region transition if this delay was not set.
        /// </remarks>
        public TimeSpan DocumentShowDelay { get; set; }

        public IEnumerable<string> ElementIdsToRemove
        {
            get => _elementIdsToRemove;
            set
            {
                if (value is null)
                {
                    _elementIdsToRemove = [];
                }
                else
                {
                    // Each id is trimmed and null entries become empty strings, e.g. [" banner ",
                    // null] becomes ["banner", ""].
                    _elementIdsToRemove = value
                        .Select(id => id?.Trim() ?? string.Empty)
                        .ToArray();
                }
            }
        }

        public bool ShowScrollBars { get; set; }

        protected ContentPlayer Player { get; }

        /// <summary>
        /// Null when the player does not implement IBrowserPlayer, in which case hooking and
        /// unhooking the script, print and history events do nothing.
        /// </summary>
        private IBrowserPlayer? BrowserPlayer => Player as IBrowserPlayer;

        public BrowserDocumentInfo? PendingDocumentInfo { get; private set; }

        /// <summary>
        /// Indicates the brwoser should be hidden until it reports the document is loaded.
        /// </summary>
        protected bool HideBrowserUntilDocumentRendered { get; }

        public virtual async Task HandlePlayerStarting(StartingEventArgs e)
        {
            // Reset first so the wait token below is requested and the first load after this start
            // resets the duration timer.
            _pageLoaded = false;

            CreateBrowser();

            // With HideBrowserUntilDocumentRendered true this hides the browser; the Initializing
            // reason forces the visibility handler to run even if the stored state already
            // matches.
            await SetBrowserVisibility(!HideBrowserUntilDocumentRendered, BrowserVisibilityChangeReason.Initializing);

            InitializeBrowserPlayerEventHandlers();

            // If the document already loaded during the steps above, no wait is requested;
            // otherwise the player waits up to 30 seconds for ListenerReady.
            if (!_pageLoaded)
            {
                _waitToken = e.Operation.WaitForListener(TimeSpan.FromSeconds(30));
            }

            // Loads a document that arrived while CanLoadDocumentInfo was false.
            LoadPendingDocument();
        }

        public async Task LoadDocumentInfo(BrowserDocumentInfo documentInfo)
        {
            if (documentInfo is null)
            {
                Logger.Error(nameof(BrowserComponent) + '.' + nameof(LoadDocumentInfo) + ": DocumentInfo is null.");
                return;
            }

            if (!CanLoadDocumentInfo)
            {
                // A later call replaces an earlier pending document, so only the newest one is
                // kept until LoadPendingDocument runs.
                PendingDocumentInfo = documentInfo;
                return;
            }

            try
            {
                // A reload request wins over the content type, which is then ignored.
                if (documentInfo.Reload)
                {
                    await Reload();
                    return;
                }

                switch (documentInfo.ContentType)
                {
                    case BrowserDocumentInfoContentType.Uri:
                        await Navigate(documentInfo.Uri!);
                        break;
                    case BrowserDocumentInfoContentType.Stream:
                        LoadDocumentStream(documentInfo.CreateStream()!);
                        break;
                    case BrowserDocumentInfoContentType.Text:
                        await LoadDocumentText(documentInfo.DocumentText!);
                        break;
                    default:
                        throw new InvalidOperationException(nameof(BrowserComponent) + '.' + nameof(LoadDocumentInfo) + ": Invalid content type value: " + documentInfo.ContentType);
                }
            }
            catch (Exception ex)
            {
                // Failures, including an unknown content type, are logged and not rethrown to the
                // caller.
                Logger.Error(nameof(BrowserComponent) + '.' + nameof(LoadDocumentInfo) + ": error loading.", ex);
            }
        }

        public abstract Task LoadDocumentText(string documentText);

        protected abstract Task Navigate(string path);

        protected abstract Task Navigate(Uri uri);

        protected abstract Task Reload();

        protected abstract void LoadDocumentStream(Stream stream);

        public abstract event SizeChangedEventHandler? SizeChanged;

        protected abstract void OnSizeChanged(SizeChangedEventArgs e);

        #endregion Content model

        public abstract System.Drawing.Image BrowserSnapshot();

        #region Browser player event handlers

        protected void InitializeBrowserPlayerEventHandlers()
        {
            var browserPlayer = BrowserPlayer;

            if (browserPlayer is not null)
            {
                browserPlayer.ScriptInvocationRequested += BrowserPlayer_ScriptInvocationRequested;
                browserPlayer.PrintFromScriptRequested += BrowserPlayer_PrintFromScriptRequested;
                browserPlayer.GoBackRequested += BrowserPlayer_GoBackRequested;
                browserPlayer.GoForwardRequested += BrowserPlayer_GoForwardRequested;
            }
        }

        /// <summary>
        /// Handlers may set Cancel; the out value reports it back to the derived class that raised
        /// the navigation.
        /// </summary>
        protected void RaiseNavigating(Uri? url, out bool cancel)
        {
            var e = new BrowserNavigatingEventArgs(url);
            OnNavigating(e);
            cancel = e.Cancel;
        }

        public event EventHandler<BrowserNavigatingEventArgs>? Navigating;

        protected virtual void OnNavigating(BrowserNavigatingEventArgs e) =>
            Navigating?.Invoke(this, e);

        protected void RaiseNavigated(Uri? url)
        {
            var e = FieldEventArgs.Create(url);
            OnNavigated(e);
        }

        public event EventHandler<FieldEventArgs<Uri?>>? Navigated;

        protected virtual void OnNavigated(FieldEventArgs<Uri?> e) =>
            Navigated?.Invoke(this, e);

        public event EventHandler<FieldEventArgs<string>>? NavigationError;

        protected virtual void OnNavigationError(FieldEventArgs<string> e) =>
            NavigationError?.Invoke(this, e);

        /// <summary>
        /// Unhooks the player events before unloading so no script, print or history request
        /// reaches a browser being torn down.
        /// </summary>
        public async Task HandlePlayerStopping(StopEventArgs e)
        {
            UnhookBrowserPlayerEvents();
            await UnloadBrowser();
            _pageLoaded = false;
        }

        private void UnhookBrowserPlayerEvents()
        {
            var browserPlayer = BrowserPlayer;

            if (browserPlayer is not null)
            {
                browserPlayer.ScriptInvocationRequested -= BrowserPlayer_ScriptInvocationRequested;
                browserPlayer.PrintFromScriptRequested -= BrowserPlayer_PrintFromScriptRequested;
                browserPlayer.GoBackRequested -= BrowserPlayer_GoBackRequested;
                browserPlayer.GoForwardRequested -= BrowserPlayer_GoForwardRequested;
            }
        }

        private void BrowserPlayer_GoBackRequested(object? sender, EventArgs e)
        {
            // Requests arriving after Dispose are dropped; the same check guards the other player
            // handlers.
            if (IsDisposed) return;
            HandleGoBackRequested();
        }

        private void BrowserPlayer_GoForwardRequested(object? sender, EventArgs e)
        {
            if (IsDisposed) return;
            HandleGoForwardRequested();
        }

        private void BrowserPlayer_ScriptInvocationRequested(object? sender, ScriptEventArgs e)
        {
            if (IsDisposed) return;
            if (Logging.IsDebugEnabled) Logger.DebugFormat(nameof(BrowserPlayer_ScriptInvocationRequested) + " functionName={0} e.DidInvoke={1}", e.FunctionName, e.DidInvoke);
            // Script calls are forwarded only when CanInvokeScript allows; otherwise the request
            // is left untouched here.
            if (CanInvokeScript) HandleScriptInvocationRequested(e);
        }

        private void BrowserPlayer_PrintFromScriptRequested(object? sender, PrintBrowserFromScriptEventArgs e)
        {
            if (IsDisposed) return;
            // The derived class's print result is written back into the event args for the
            // requesting player.
            e.Result = HandlePrintFromScript(e.ShowDialog, e.Arguments);
        }

        #endregion Browser player event handlers

        protected async Task RaiseDocumentLoaded(Uri? url)
        {
            bool pageWasLoadedAlready = _pageLoaded;
            _pageLoaded = true;

            // Only the first load since start or stop resets the duration timer, so later
            // navigations in the same run do not restart it.
            if (!pageWasLoadedAlready) Player.ResetDurationTimer();

            if (HideBrowserUntilDocumentRendered)
            {
                await SetBrowserVisibility(value: true, BrowserVisibilityChangeReason.DocumentRendered);
            }

            var browserPlayer = BrowserPlayer;

            if (CanInvokeScript && browserPlayer is not null)
            {
                // Flushes the script calls the player queued, only when script can run.
                browserPlayer.InvokeQueuedScriptCalls();
            }

            OnDocumentLoaded(FieldEventArgs.Create(url));

            if (_waitToken is not null)
            {
                // The field is cleared before calling ListenerReady so the token is returned at
                // most once even if another load follows.
                object token = _waitToken;
                _waitToken = null;
                Player.ListenerReady(token);
            }
        }

        public event EventHandler<FieldEventArgs<Uri?>>? DocumentLoaded;

        protected virtual void OnDocumentLoaded(FieldEventArgs<Uri?> e) =>
            DocumentLoaded?.Invoke(this, e);

        protected async Task SetBrowserVisibility(bool value, BrowserVisibilityChangeReason reason)
        {
            try
            {
                // Skips redundant changes, except that Initializing always applies the value and
                // calls the handler.
                if (reason == BrowserVisibilityChangeReason.Initializing || _isBrowserVisible != value)
                {
                    // The flag is updated before the delay, so during the delay CanShow is false
                    // only because of _isDelayingShow.
                    _isBrowserVisible = value;

                    // Only a show caused by a rendered document with a positive DocumentShowDelay
                    // waits; hides and initialization take effect at once.
                    if (value && reason == BrowserVisibilityChangeReason.DocumentRendered && DocumentShowDelay > TimeSpan.Zero)
                    {
                        await DelayShow(DocumentShowDelay);
                    }

                    HandleBrowserVisibilityChanged();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(nameof(BrowserComponent) + '.' + nameof(SetBrowserVisibility) + " error.", ex);
            }
        }

        private async Task DelayShow(TimeSpan delay)
        {
            _isDelayingShow = true;
            await Task.Delay(delay);

            // If disposed during the wait, the flag stays set and AfterDelayShow is skipped.
            if (IsDisposed) return;

            _isDelayingShow = false;
            AfterDelayShow();
        }

        public event EventHandler<FieldEventArgs<bool>>? QueryCanInvokeScript;
        protected virtual void OnQueryCanInvokeScript(FieldEventArgs<bool> e) =>
            QueryCanInvokeScript?.Invoke(this, e);

        public bool CanInvokeScript
        {
            get
            {
                // Starts from whether the page has loaded; QueryCanInvokeScript handlers may
                // overwrite the value, and the last writer wins.
                FieldEventArgs<bool> e = FieldEventArgs.Create(_pageLoaded);
                OnQueryCanInvokeScript(e);
                return e.Value;
            }
        }

        /// <summary>
        /// Creates an instance of an <see cref="object" /> to register
        /// for automation.
        /// </summary>
        /// <returns>
        /// An <see cref="object" /> used to expose
        /// application code to the Microsoft WebBrowser control hosting the document in
        /// script.
        /// </returns>
        /// <remarks>
        /// The default implementation returns an instance of <see cref="BrowserOfsHelper" />.
        /// </remarks>
        protected object CreateObjectForScripting()
        {
            // Starts as null; a QueryObjectForScripting handler can supply a replacement object.
            FieldEventArgs<object?> e = new FieldEventArgs<object?>(null);
            OnQueryObjectForScripting(e);
            return e.Value ?? new BrowserOfsHelper(this);
        }

        public event EventHandler<FieldEventArgs<object?>>? QueryObjectForScripting;

        protected virtual void OnQueryObjectForScripting(FieldEventArgs<object?> e) =>
            QueryObjectForScripting?.Invoke(this, e);

        protected async void LoadPendingDocument()
        {
            if (PendingDocumentInfo is not null)
            {
                var pendingDocumentInfo = PendingDocumentInfo;
                // Cleared before loading, so if loading still cannot proceed LoadDocumentInfo
                // queues it again instead of losing it.
                PendingDocumentInfo = null;
                await LoadDocumentInfo(pendingDocumentInfo);
            }
        }

        /// <summary>
        /// True only once the browser is marked visible and no show delay is pending.
        /// </summary>
        protected virtual bool CanShow =>
            !_isDelayingShow && _isBrowserVisible;

        #region IBrowserOfs Members

        public string? GetUrl(string url) => Player.GetUrl(url);

        public string? MarkupValue(string markup) => Player.MarkupValue(markup);

        public void RunScript(string script)
        {
            // Off the player's thread, the call is posted with BeginInvoke and this method returns
            // without waiting for the script to run.
            if (Player.InvokeRequired)
            {
                Player.BeginInvoke(Player.RunScriptFromBrowser, script);
                return;
            }

            Player.RunScriptFromBrowser(script);
        }

        public virtual string GetData(string jsonLocation)
        {
            // jsonLocation must be a JSON DynamicUrl; anything that does not parse ends in the
            // ArgumentException below.
            if (JsonSerializer.TryParseJsonString(jsonLocation, out DynamicUrl? dynamicUrl))
            {
                // Blocks until the document is in the local cache, using the file strategy and the
                // content's update interval, then keeps only its local path.
                var cachedDocument = Settings.DownloadService!.RequestCachedDocument(dynamicUrl, Player.Context, StrategyInfo.File, Player.Content.UpdateInterval).RetrieveOnceSync();
                var path = cachedDocument.LocalPath;
                cachedDocument.Release();

                byte[] bytes;

                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                using (var memoryStream = new MemoryStream())
                {
                    stream.CopyTo(memoryStream);
                    // The whole file is read into memory; e.g. a 3-byte file becomes a 4-character
                    // Base64 string.
                    bytes = memoryStream.ToArray();
                }

                return Convert.ToBase64String(bytes);
            }

            throw new ArgumentException("Invalid or missing JSON location argument.", nameof(jsonLocation));
        }

        #endregion IBrowserOfs Members

        #region IDisposable Members

        /// <summary>Determines whether the object has been disposed.</summary>
        protected bool IsDisposed { get; private set; }

        /// <summary>Releases unmanaged resources.</summary>
        ~BrowserComponent() => Dispose(false);

        /// <summary>Releases all resources used.</summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>Releases the managed and unmanaged resources used.</summary>
        /// <param name="disposing">
        /// True when releasing the managed and unmanaged resources used;
        /// otherwise, false when releasing only the unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed) return;
            // The base class only records disposal, which the player event handlers and DelayShow
            // check.
            IsDisposed = true;
        }

        #endregion IDisposable Members

        protected abstract void HandleGoBackRequested();

        protected abstract void HandleGoForwardRequested();

        protected abstract void HandleBrowserVisibilityChanged();

        protected abstract void HandleScriptInvocationRequested(ScriptEventArgs e);

        protected abstract bool HandlePrintFromScript(bool showDialog, string[] args);

        protected abstract void AfterDelayShow();
    }
}
