// Stand-in for CefSharp.Wpf's ChromiumWebBrowser (not served by any registry): a WPF control that renders nothing.
// It becomes initialized when it is loaded into a window; loads go through the stand-in engine (BrowserCore).
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private static readonly DependencyPropertyKey IsBrowserInitializedPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(IsBrowserInitialized), typeof(bool), typeof(ChromiumWebBrowser),
            new PropertyMetadata(false, (d, e) => ((ChromiumWebBrowser)d).IsBrowserInitializedChanged?.Invoke(d, e)));

        public static readonly DependencyProperty IsBrowserInitializedProperty = IsBrowserInitializedPropertyKey.DependencyProperty;

        private readonly BrowserCore _core;

        public ChromiumWebBrowser()
        {
            _core = new BrowserCore(this, string.Empty, e => FrameLoadEnd?.Invoke(this, e), e => LoadError?.Invoke(this, e));
            Loaded += (sender, e) =>
            {
                if (_core.Initialize()) SetValue(IsBrowserInitializedPropertyKey, true);
            };
        }

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public event EventHandler<LoadErrorEventArgs> LoadError;

        /// <summary>Raised when <see cref="IsBrowserInitialized"/> changes.</summary>
        public event DependencyPropertyChangedEventHandler IsBrowserInitializedChanged;

        public bool IsBrowserInitialized => (bool)GetValue(IsBrowserInitializedProperty);

        /// <summary>Setting it loads the address.</summary>
        public string Address
        {
            get => _core.Address;
            set => _core.Load(value);
        }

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

        public void Dispose()
        {
            _core.Close();
        }
    }
}
