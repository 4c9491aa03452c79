using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using Signage.Browser;
using Signage.Contents;
using ZalvaTro.PlayerViewCommon;
using static Logging;

namespace ZalvaTro.PlayerViewEdge
{
    /// <summary>
    /// The Edge (WebView2) browser for browser-based player views, used whenever Chrome is not asked
    /// for (ZalvaTro.PlayerViewEdge is in no part of the tree). The WebView2 control is added to the
    /// player view's panel, hidden until the base class lets it show; documents load once its core
    /// is ready, and each finished navigation is reported as a loaded document.
    /// </summary>
    public class EdgeComponent : BrowserComponent
    {
        /// <summary>Set by the authoring program's debug setting: the browsers made afterwards open their developer tools.</summary>
        public static bool IsDebugEnabled { get; set; }

        private readonly Panel _playerView;
        private WebView2? _browser;
        private bool _isCoreReady;

        public EdgeComponent(Panel playerView, ContentPlayer player) : base(player)
        {
            _playerView = playerView;
            _playerView.SizeChanged += PlayerView_SizeChanged;
        }

        protected override bool CanLoadDocumentInfo => _browser is not null && _isCoreReady;

        protected override async Task CreateBrowser()
        {
            if (_browser is not null) return;

            var browser = new WebView2
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Visibility = Visibility.Hidden
            };
            _browser = browser;
            _playerView.Children.Add(browser);

            try
            {
                await browser.EnsureCoreWebView2Async();
            }
            catch (Exception ex)
            {
                Logger.Error(nameof(EdgeComponent) + ": WebView2 could not be initialized.", ex);
                return;
            }

            if (!ReferenceEquals(_browser, browser)) return;

            _isCoreReady = true;
            browser.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            browser.CoreWebView2.Settings.AreDevToolsEnabled = IsDebugEnabled;
            browser.CoreWebView2.AddHostObjectToScript("ZALVATRO", CreateObjectForScripting());
            browser.NavigationStarting += Browser_NavigationStarting;
            browser.NavigationCompleted += Browser_NavigationCompleted;
            browser.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;

            // A listener nobody has taken yet is released now that the browser exists.
            if (_waitToken != null)
            {
                var token = _waitToken;
                _waitToken = null;
                Player.ListenerReady(token);
            }

            LoadPendingDocument();
        }

        protected override Task UnloadBrowser()
        {
            var browser = _browser;
            if (browser is null) return Task.CompletedTask;

            _browser = null;
            _isCoreReady = false;
            browser.NavigationStarting -= Browser_NavigationStarting;
            browser.NavigationCompleted -= Browser_NavigationCompleted;
            if (browser.CoreWebView2 is not null)
                browser.CoreWebView2.NewWindowRequested -= CoreWebView2_NewWindowRequested;
            _playerView.Children.Remove(browser);
            browser.Dispose();
            return Task.CompletedTask;
        }

        public override Task LoadDocumentText(string documentText)
        {
            _browser?.NavigateToString(documentText);
            return Task.CompletedTask;
        }

        protected override Task Navigate(string path)
        {
            return Navigate(new Uri(path, UriKind.RelativeOrAbsolute));
        }

        protected override Task Navigate(Uri uri)
        {
            if (_browser is not null) _browser.Source = uri;
            return Task.CompletedTask;
        }

        protected override Task Reload()
        {
            _browser?.Reload();
            return Task.CompletedTask;
        }

        protected override void LoadDocumentStream(Stream stream)
        {
            using var reader = new StreamReader(stream);
            LoadDocumentText(reader.ReadToEnd());
        }

        public override event SizeChangedEventHandler? SizeChanged;

        protected override void OnSizeChanged(SizeChangedEventArgs e)
        {
            SizeChanged?.Invoke(this, e);
        }

        public override System.Drawing.Image BrowserSnapshot()
        {
            if (_browser is null) throw new InvalidOperationException($"{nameof(EdgeComponent)}.{nameof(BrowserSnapshot)}: browser is null.");

            var element = (FrameworkElement)_browser;
            var source = ZalvaTro.UtilWpf.Presentation.ImageFromVisual(element, true);
            var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
            encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create((System.Windows.Media.Imaging.BitmapSource)source));
            var stream = new MemoryStream();
            encoder.Save(stream);
            stream.Position = 0;
            return System.Drawing.Image.FromStream(stream);
        }

        protected override void HandleGoBackRequested()
        {
            if (_browser is not null && _browser.CanGoBack) _browser.GoBack();
        }

        protected override void HandleGoForwardRequested()
        {
            if (_browser is not null && _browser.CanGoForward) _browser.GoForward();
        }

        protected override void HandleBrowserVisibilityChanged()
        {
            UpdateBrowserVisibility();
        }

        protected override void AfterDelayShow()
        {
            UpdateBrowserVisibility();
        }

        protected override void HandleScriptInvocationRequested(ScriptEventArgs e)
        {
            if (_browser?.CoreWebView2 is null) return;

            var arguments = string.Join(",", (e.Parameters ?? new object[0]).Select(p => JsonConvert.SerializeObject(p)));
            _ = _browser.CoreWebView2.ExecuteScriptAsync($"{e.FunctionName}({arguments})");
            e.DidInvoke = true;
        }

        protected override bool HandlePrintFromScript(bool showDialog, string[] args)
        {
            if (_browser?.CoreWebView2 is null) return false;

            if (showDialog)
                _ = _browser.CoreWebView2.ExecuteScriptAsync("window.print()");
            else
                _ = _browser.CoreWebView2.PrintAsync(null);
            return true;
        }

        private void UpdateBrowserVisibility()
        {
            if (_browser is not null)
                _browser.Visibility = CanShow ? Visibility.Visible : Visibility.Hidden;
        }

        private void PlayerView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            OnSizeChanged(e);
        }

        private void Browser_NavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e)
        {
            Uri.TryCreate(e.Uri, UriKind.Absolute, out var uri);
            RaiseNavigating(uri, out var cancel);
            e.Cancel = cancel;
        }

        private async void Browser_NavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            var uri = _browser?.Source;
            if (!e.IsSuccess)
            {
                Logger.Warn($"{nameof(EdgeComponent)}: navigation to {uri} failed: {e.WebErrorStatus}.");
            }
            RaiseNavigated(uri);
            await RaiseDocumentLoaded(uri);
        }

        private void CoreWebView2_NewWindowRequested(object? sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            // Without AllowPopups the page is shown in this browser instead of a new window.
            if (!AllowPopups)
            {
                e.Handled = true;
                if (_browser is not null && Uri.TryCreate(e.Uri, UriKind.Absolute, out var uri))
                    _browser.Source = uri;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed) return;

            if (disposing)
            {
                _playerView.SizeChanged -= PlayerView_SizeChanged;
                UnloadBrowser();
            }

            base.Dispose(disposing);
        }
    }
}
