// Stand-in for CefSharp.OffScreen's ChromiumWebBrowser (not served by any registry): a headless browser that renders
// nothing. It becomes initialized when CreateBrowser is called; loads go through the stand-in engine (BrowserCore),
// and a screenshot is a blank white page of the browser's size.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using CefSharp.DevTools.Page;

namespace CefSharp.OffScreen
{
    public class ChromiumWebBrowser : IWebBrowser
    {
        private readonly BrowserCore _core;
        private readonly Action<IBrowser> _onAfterBrowserCreated;

        public ChromiumWebBrowser(string address = "", IBrowserSettings browserSettings = null, IRequestContext requestContext = null,
            bool automaticallyCreateBrowser = true, Action<IBrowser> onAfterBrowserCreated = null, bool useLegacyRenderHandler = true)
        {
            _core = new BrowserCore(this, address, e => FrameLoadEnd?.Invoke(this, e), e => LoadError?.Invoke(this, e));
            _onAfterBrowserCreated = onAfterBrowserCreated;
            if (automaticallyCreateBrowser) CreateBrowser();
        }

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public event EventHandler<LoadErrorEventArgs> LoadError;

        /// <summary>Raised once the browser is initialized.</summary>
        public event EventHandler BrowserInitialized;

        public bool IsBrowserInitialized => _core.IsInitialized;

        public string Address => _core.Address;

        /// <summary>Size of the viewport, in pixels.</summary>
        public Size Size { get; set; } = new Size(1366, 768);

        public ILifeSpanHandler LifeSpanHandler { get; set; }

        public IJsDialogHandler JsDialogHandler { get; set; }

        public IRequestHandler RequestHandler { get; set; }

        public IContextMenuHandler MenuHandler { get; set; }

        public bool CanGoBack => _core.CanGoBack;

        public bool CanGoForward => _core.CanGoForward;

        /// <summary>Initializes the browser and loads the address given to the constructor.</summary>
        public void CreateBrowser(IWindowInfo windowInfo = null, IBrowserSettings browserSettings = null)
        {
            if (!_core.Initialize()) return;
            _onAfterBrowserCreated?.Invoke(_core);
            BrowserInitialized?.Invoke(this, EventArgs.Empty);
        }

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

        /// <summary>The page as an image; null before the browser is initialized or when it has no size.</summary>
        public Task<byte[]> CaptureScreenshotAsync(CaptureScreenshotFormat format = CaptureScreenshotFormat.Png)
        {
            if (!_core.IsInitialized || _core.IsClosed || Size.Width <= 0 || Size.Height <= 0)
            {
                return Task.FromResult<byte[]>(null);
            }

            using (var bitmap = new Bitmap(Size.Width, Size.Height))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var stream = new MemoryStream())
            {
                graphics.Clear(Color.White);
                bitmap.Save(stream, ImageFormat.Png);
                return Task.FromResult(stream.ToArray());
            }
        }

        public void Dispose()
        {
            _core.Close();
        }
    }
}
