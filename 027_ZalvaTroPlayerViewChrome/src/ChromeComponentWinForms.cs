/*
 * Hosts a CefSharp WinForms browser inside a WPF player view through a WindowsFormsHostComponent,
 * on top of the shared behaviour of ChromeComponentBase. The constructor hooks the host's Loaded
 * and SizeChanged events. CreateBrowser builds the browser, registers the script object and hooks
 * load and input events. Navigate and LoadDocumentText go through ExecuteOrDefer, and the
 * browser's initialization event calls ExecutePendingAction. Dispose undoes these hookups and
 * releases the browser and the host.
 */
using System.Drawing;
using System.Windows;
using CefSharp;
using CefSharp.WinForms;
using Signage.Contents;
using ZalvaTro.PlayerViewCommon;
using Point = System.Windows.Point;

namespace ZalvaTro.PlayerViewChrome;

public class ChromeComponentWinForms : ChromeComponentBase
{
    private readonly IPlayerViewHost _playerView;
    private readonly WindowsFormsHostComponent _formsHostComponent;
    /// <summary>
    /// Null until CreateBrowser runs, and set back to null by Dispose.
    /// </summary>
    private ChromiumWebBrowser? Browser { get; set; }

    public ChromeComponentWinForms(IPlayerViewHost playerView, ContentPlayer player) : base(player)
    {
        _playerView = playerView;

        // The host is created once here and kept for the component's lifetime; its events are
        // detached in Dispose.
        _formsHostComponent = new(playerView);
        _formsHostComponent.Loaded += FormsHostComponent_Loaded;
        _formsHostComponent.SizeChanged += FormsHostComponent_SizeChanged;
    }

    private void FormsHostComponent_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        OnSizeChanged(e);
    }

    private void FormsHostComponent_Loaded(object? sender, EventArgs e)
    {
        UpdateBrowserBounds();
    }

    private void UpdateBrowserBounds()
    {
        // Returns without change when disposed or before CreateBrowser, so the Loaded event may
        // fire before the browser exists.
        if (IsDisposed)
        {
            return;
        }
            
        if (Browser == null)
        {
            return;
        }

        // Get the PlayerView window size and position
        var playerWindowPosition = new Point(0, 0);
        // The view's origin and the host's render size are both converted to screen points, and
        // their difference is the browser size. For example, an origin at (100,50) and a corner at
        // (1300,950) give a 1200 by 900 rectangle placed at (0,0) inside the host.
        var screenPlayerWindowPosition = _playerView.PointToScreen(playerWindowPosition);
            
        var playerWindowSize = new Point(_formsHostComponent.FormsHost.RenderSize.Width, _formsHostComponent.FormsHost.RenderSize.Height);
        var screenPlayerWindowSize = _playerView.PointToScreen(playerWindowSize);

        Browser.Bounds = new Rectangle(0, 0, (int)(screenPlayerWindowSize.X - screenPlayerWindowPosition.X), (int)(screenPlayerWindowSize.Y - screenPlayerWindowPosition.Y));
            
        _formsHostComponent.FormsHostVisibility = CanShow ? Visibility.Visible : Visibility.Hidden;
    }

    protected override Task CreateBrowser()
    {
        var address = "";
        // The address stays empty when there is no pending document or it has no Uri.
        if (PendingDocumentInfo != null)
        {
            if (PendingDocumentInfo.Uri != null)
            {
                address = PendingDocumentInfo.Uri.ToString();
            }
        }

        // This instance supplies the life span, JavaScript dialog, request and menu handlers, so
        // popups, dialogs, requests and context menus go through it.
        Browser = SetBrowser(new ChromiumWebBrowser(address)
        {
            LifeSpanHandler = this,
            JsDialogHandler = this,
            RequestHandler = this,
            MenuHandler = this,
            RequestContext = GetRequestContext()
        });

        // Legacy binding with a null name converter exposes the scripting object to page script as
        // ZALVATRO, with its member names unchanged.
        Browser.JavascriptObjectRepository.Settings.LegacyBindingEnabled = true;
        Browser.JavascriptObjectRepository.NameConverter = null;
        Browser.JavascriptObjectRepository.Register("ZALVATRO", CreateObjectForScripting(), new BindingOptions());

        Browser.IsBrowserInitializedChanged += Browser_IsBrowserInitializedChanged;
        Browser.FrameLoadEnd += Browser_FrameLoadEnd;
        Browser.LoadError += Browser_LoadError;
        _formsHostComponent.FormsHost.PreviewMouseMove += Browser_PreviewMouseMove;
        _formsHostComponent.FormsHost.PreviewKeyDown += Browser_PreviewKeyDown;
        _formsHostComponent.FormsHost.PreviewMouseDown += Browser_PreviewMouseDown;

        // Bounds are set before the browser becomes the host's child.
        UpdateBrowserBounds();
        _formsHostComponent.FormsHost.Child = Browser;

        return Task.CompletedTask;
    }

    protected override Task UnloadBrowser()
    {
        if (Browser == null)
        {
            return Task.CompletedTask;
        }
            
        // Only the initialization and load events are detached here; the host's preview input
        // handlers are removed in Dispose.
        Browser.IsBrowserInitializedChanged -= Browser_IsBrowserInitializedChanged;
        Browser.FrameLoadEnd -= Browser_FrameLoadEnd;
        Browser.LoadError -= Browser_LoadError;

        return Task.CompletedTask;
    }

    private void PlayerView_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        OnSizeChanged(e);
    }
        

    protected override Task Navigate(string path)
    {
        ExecuteOrDefer(() =>
        {
            // Plain navigation sets an empty pending frame URL, whereas LoadDocumentText sets
            // LoadStringDummyUrl.
            SetPendingFrameUrl(string.Empty);
            Browser!.Load(path);
        });
        return Task.CompletedTask;
    }

    public override Task LoadDocumentText(string documentText)
    {
        ExecuteOrDefer(() =>
        {
            // The dummy URL is recorded before loading. The HTML is then loaded under that URL
            // after a load of about:blank.
            SetPendingFrameUrl(LoadStringDummyUrl);
            Browser!.Load("about:blank");
            Browser!.LoadHtml(documentText, LoadStringDummyUrl);
        });
        return Task.CompletedTask;
    }

    protected override void HandleBrowserVisibilityChanged()
    {
        UpdateBrowserBounds();
    }

    protected override void UpdateBrowserVisibility()
    {
        if (Browser != null)
        {
            _formsHostComponent.FormsHost.Visibility = CanShow ? Visibility.Visible : Visibility.Hidden;
        }
    }
    /// <summary>
    /// This creates a bitmap from the current browser WinForms control which is used by the parent class.
    /// </summary>
    /// <exception cref="InvalidOperationException"></exception>
    public override Image BrowserSnapshot()
    {
        if (Browser == null)
        {
            throw new InvalidOperationException($"{nameof(ChromeComponentWinForms)}.{nameof(BrowserSnapshot)}: Browser is null.");
        }

        // This bitmap is completely black. I haven't found a way to get a bitmap from a WinForms control
        // that isn't.
        return new Bitmap(Browser.Width, Browser.Height);
    }

    private void Browser_IsBrowserInitializedChanged(object sender, EventArgs e)
    {
        // Hands over to the base class's pending action once the browser's initialized state
        // changes; Navigate and LoadDocumentText queue their work through ExecuteOrDefer.
        ExecutePendingAction();
    }

    protected override void Dispose(bool disposing)
    {
        // Returns at once when IsDisposed is already set.
        if (IsDisposed)
        {
            return;
        }
            
        if (disposing)
        {
            if (Browser != null)
            {
                // Order matters here. Events are detached first, then the browser is removed from
                // the host before it is disposed. After that the host's handlers are removed and
                // the host is disposed.
                UnloadBrowser();
                if (_formsHostComponent.FormsHost != null)
                {
                    _formsHostComponent.FormsHost.Child = null;
                }
                Browser.Dispose();
            }

            _formsHostComponent.Loaded -= FormsHostComponent_Loaded;
            _formsHostComponent.SizeChanged -= FormsHostComponent_SizeChanged;

            _formsHostComponent.FormsHost.PreviewMouseMove -= Browser_PreviewMouseMove;
            _formsHostComponent.FormsHost.PreviewKeyDown -= Browser_PreviewKeyDown;
            _formsHostComponent.FormsHost.PreviewMouseDown -= Browser_PreviewMouseDown;

            _formsHostComponent.Dispose();
        }

        // Browser is cleared even when disposing is false.
        Browser = null;
        base.Dispose(disposing);
    }
}
