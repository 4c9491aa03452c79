// Stand-in for CefSharp.WinForms' ChromiumWebBrowser (not served by any registry): a WinForms control that renders
// nothing. It becomes initialized when its handle is created; loads go through the stand-in engine (BrowserCore).
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private readonly BrowserCore _core;

        /// <param name="address">Loaded once the browser is initialized.</param>
        public ChromiumWebBrowser(string address)
        {
            _core = new BrowserCore(this, address, e => FrameLoadEnd?.Invoke(this, e), e => LoadError?.Invoke(this, e));
        }

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public event EventHandler<LoadErrorEventArgs> LoadError;

        /// <summary>Raised once the browser is initialized.</summary>
        public event EventHandler IsBrowserInitializedChanged;

        public bool IsBrowserInitialized => _core.IsInitialized;

        public string Address => _core.Address;

        public ILifeSpanHandler LifeSpanHandler { get; set; }

        public IJsDialogHandler JsDialogHandler { get; set; }

        public IRequestHandler RequestHandler { get; set; }

        public IContextMenuHandler MenuHandler { get; set; }

        public IRequestContext RequestContext { get; set; }

        public JavascriptObjectRepository JavascriptObjectRepository { get; } = new JavascriptObjectRepository();

        public bool CanGoBack => _core.CanGoBack;

        public bool CanGoForward => _core.CanGoForward;

        public void Load(string url) => _core.Load(url);

        public void LoadHtml(string html, string url) => _core.LoadHtml(html, url);

        public void Reload(bool ignoreCache) => _core.Reload();

        public void Back() => _core.Back();

        public void Forward() => _core.Forward();

        /// <summary>Nothing is rendered, so there is nothing to print.</summary>
        public void Print()
        {
        }

        public Task<bool> PrintToPdfAsync(string path, PdfPrintSettings settings) => _core.PrintToPdfAsync(path, settings);

        public IBrowser GetBrowser() => _core.IsInitialized ? _core : null;

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (_core.Initialize()) IsBrowserInitializedChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _core.Close();
            base.Dispose(disposing);
        }
    }

    /// <summary>Process-wide settings for WinForms browsers.</summary>
    public class CefSettings : CefSettingsBase
    {
    }
}
