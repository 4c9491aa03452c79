/*
 * Hosts a CefSharp WPF ChromiumWebBrowser inside a given panel and drives it for a content player.
 * HandlePlayerStarting takes a listener wait token, then builds the browser with this object as
 * its lifespan, dialog, request and menu handler, and hands the token back. It then sets the
 * initial visibility and loads the pending document. Work that needs an initialized browser goes
 * through the base class's ExecuteOrDefer and runs when IsBrowserInitializedChanged reports true.
 * HTML loads record the dummy frame URL, so the base class knows which frame-load-end means the
 * document is done. Disposal requested before initialization is queued the same way and replayed
 * later.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using CefSharp;
using CefSharp.Wpf;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download.Cache;
using ZalvaTro.PlayerViewCommon;
using ZalvaTro.Serialization;
using static Logging;
using Signage;
using Signage.Browser;
using Signage.Contents;

namespace ZalvaTro.PlayerViewChrome
{
    public class ChromeComponent : ChromeComponentBase
    {
        #region Private fields

        /// <summary>
        /// Panel that holds the browser control; its SizeChanged is forwarded until DisposeBrowser
        /// unsubscribes.
        /// </summary>
        private readonly System.Windows.Controls.Panel _playerView;
        /// <summary>
        /// Saves the disposing flag when Dispose has to wait for initialization, so DelayedDispose
        /// can replay it.
        /// </summary>
        private bool _delayedDisposing;

        /// <summary>
        /// The same instance is stored in the base class through SetBrowser, so base members such
        /// as ExecuteOrDefer and Reload act on this control.
        /// </summary>
        private ChromiumWebBrowser Browser { get; set; }

        #endregion

        #region Public members

        public ChromeComponent(System.Windows.Controls.Panel playerView, ContentPlayer player) : base(player)
        {
            _playerView = playerView;
            _playerView.SizeChanged += PlayerView_SizeChanged;
        }

        #endregion

        #region ChromeComponentBase implementations

        /// <summary>
        /// The browser starts Hidden; SetBrowserVisibility and UpdateBrowserVisibility later show
        /// it according to HideBrowserUntilDocumentRendered and CanShow.
        /// </summary>
        protected override Task CreateBrowser()
        {
            var browser = new ChromiumWebBrowser
            {
                LifeSpanHandler = this,
                JsDialogHandler = this,
                RequestHandler = this,
                MenuHandler = this,
                RequestContext = GetRequestContext()
            };
            browser.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            browser.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            browser.Visibility = Visibility.Hidden;

            Browser = SetBrowser(browser);

            // A null converter leaves member names of the scripting object unchanged in JavaScript
            // instead of camel-casing them.
            Browser.JavascriptObjectRepository.NameConverter = null;
            Browser.JavascriptObjectRepository.Register("ZALVATRO", CreateObjectForScripting(), new BindingOptions());
            Browser.IsBrowserInitializedChanged += Browser_IsBrowserInitializedChanged;
            Browser.FrameLoadEnd += Browser_FrameLoadEnd;
            Browser.LoadError += Browser_LoadError;
            Browser.PreviewMouseMove += Browser_PreviewMouseMove;
            Browser.PreviewKeyDown += Browser_PreviewKeyDown;
            Browser.PreviewMouseDown += Browser_PreviewMouseDown;
            // Adding the control to the panel puts it on screen; DisposeBrowser removes it again.
            _playerView.Children.Add(Browser);

            //  If the _waitToken hasn't been used, assume no one was waiting for this, so grab it and
            //  call ListenerReady().
            if (_waitToken != null)
            {
                // Clearing the field before ListenerReady means a later CreateBrowser call cannot
                // hand the same token back a second time.
                var token = _waitToken;
                _waitToken = null;
                Player.ListenerReady(token);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Order matters: the page flag is reset and the wait token is taken before CreateBrowser,
        /// which hands that token back. The document load comes last, once the browser and its
        /// event handlers exist.
        /// </summary>
        public override async Task HandlePlayerStarting(StartingEventArgs e)
        {
            _pageLoaded = false;
            _waitToken = e.Operation.WaitForListener(TimeSpan.FromSeconds(30));

            CreateBrowser();

            // When HideBrowserUntilDocumentRendered is false, the browser is shown at once;
            // otherwise it stays hidden.
            await SetBrowserVisibility(value: !HideBrowserUntilDocumentRendered, reason: BrowserVisibilityChangeReason.Initializing);
            InitializeBrowserPlayerEventHandlers();

            LoadPendingDocument();
        }

        /// <summary>
        /// Detaches the six handlers attached in CreateBrowser but leaves the control in the panel;
        /// DisposeBrowser removes and disposes it.
        /// </summary>
        protected override Task UnloadBrowser()
        {
            if (Browser is null) return Task.CompletedTask;

            Browser.IsBrowserInitializedChanged -= Browser_IsBrowserInitializedChanged;
            Browser.FrameLoadEnd -= Browser_FrameLoadEnd;
            Browser.LoadError -= Browser_LoadError;
            Browser.PreviewMouseMove -= Browser_PreviewMouseMove;
            Browser.PreviewKeyDown -= Browser_PreviewKeyDown;
            Browser.PreviewMouseDown -= Browser_PreviewMouseDown;

            return Task.CompletedTask;
        }

        #endregion

        private void PlayerView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            OnSizeChanged(e);
        }

        /// <summary>
        /// An empty pending URL makes the base class accept the next frame-load-end with a status
        /// below 400, whatever URL it reports.
        /// </summary>
        protected override Task Navigate(string path)
        {
            if (Browser is not null)
            {
                //  Setting the Address property with a non-blank string will clear out any
                //  dummy string that was previously loaded.
                SetPendingFrameUrl(string.Empty);
                Browser.Address = path;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// If the browser is not yet initialized, this load is parked as the single pending action
        /// and runs when initialization completes.
        /// </summary>
        public override Task LoadDocumentText(string documentText)
        {
            ExecuteOrDefer(() =>
            {
                //  With CEF, the frame end event may be triggered prematurely
                //  when using LoadHtml(string, string) with a dummy, non-existent host as
                //  the URL. Instead of returning http://rendering/ as the reported URL,
                //  CEF seems to return about:blank, and the IndexOf test that looks for
                //  the dummy URL later will fail.
                SetPendingFrameUrl(LoadStringDummyUrl);

                //  If the browser's current Address has already been set, LoadHtml() 
                //  does nothing when loading the same HTML content again, meaning the
                //  frame end never gets raised. We need the frame end event to know when
                //  we can raise the document-loaded event.
                Browser.Address = "about:blank";

                Browser.LoadHtml(documentText, LoadStringDummyUrl);
            });
            return Task.CompletedTask;
        }

        protected override void HandleBrowserVisibilityChanged()
        {
            UpdateBrowserVisibility();
        }

        protected override void UpdateBrowserVisibility()
        {
            if (Browser is not null)
            {
                Browser.Visibility = CanShow ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// The returned Bitmap is owned by the caller; its size is the control's ActualWidth and
        /// ActualHeight truncated to whole pixels, so 800.7 x 600.2 gives 800 x 600.
        /// </summary>
        public override Image BrowserSnapshot()
        {
            if (Browser is null) throw new InvalidOperationException($"{nameof(ChromeComponent)}.{nameof(BrowserSnapshot)}: {nameof(Browser)} is null.");

            Bitmap snapshot = new Bitmap((int)Browser.ActualWidth, (int)Browser.ActualHeight);
            using (Graphics g = Graphics.FromImage(snapshot))
            {
                PaintControlSnapshot(Browser, g);
                return snapshot;
            }
        }

        /// <summary>
        /// Renders the WPF control at 96 DPI, so one device-independent unit maps to one pixel. It
        /// round-trips the image through an in-memory PNG so that GDI+ can load it as a Bitmap,
        /// then draws it at the origin of g.
        /// </summary>
        private void PaintControlSnapshot(System.Windows.Controls.Control control, Graphics g)
        {
            var bitmap = new RenderTargetBitmap((int)control.ActualWidth, (int)control.ActualHeight, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            bitmap.Render(control);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                stream.Position = 0;
                using (var image = new Bitmap(stream))
                {
                    g.DrawImage(image, 0, 0);
                }
            }
        }

        /// <summary>
        /// Only the transition to initialized matters; it runs whatever action ExecuteOrDefer
        /// parked while the browser was starting.
        /// </summary>
        private void Browser_IsBrowserInitializedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                ExecutePendingAction();
            }
        }

        /// <summary>
        /// By the time this runs the browser is initialized, so Dispose passes its initialization
        /// check and proceeds with the saved flag.
        /// </summary>
        private void DelayedDispose()
        {
            Dispose(_delayedDisposing);
        }

        #region IDisposable implementations

        /// <summary>
        /// Before initialization, disposal is parked as the pending action and replaces any action
        /// already waiting there, such as a deferred document load.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed) return;

            if (!IsBrowserInitialized)
            {
                _delayedDisposing = disposing;
                ExecuteOrDefer(DelayedDispose);
                return;
            }

            if (disposing)
            {
                // Handlers are detached first so no browser events reach this object while the
                // control is being removed and disposed.
                UnloadBrowser();
                DisposeBrowser();
            }

            base.Dispose(disposing);
        }

        private void DisposeBrowser()
        {
            if (Browser is not null)
            {
                _playerView.Children.Remove(Browser);
                _playerView.SizeChanged -= PlayerView_SizeChanged;
                Browser.Dispose();
                Browser = null;
            }
        }

        #endregion
    }
}
