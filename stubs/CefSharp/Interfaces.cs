// Stand-in for CefSharp (not served by any registry): the browser, frame, request and callback interfaces, with
// only the members that the callers or the stand-in browsers use.
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace CefSharp
{
    /// <summary>What every stand-in browser (WPF, WinForms, off-screen) offers.</summary>
    public interface IChromiumWebBrowserBase : IDisposable
    {
        /// <summary>Raised when a frame finished loading.</summary>
        event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        /// <summary>Raised when a load failed or was cancelled.</summary>
        event EventHandler<LoadErrorEventArgs> LoadError;

        bool IsBrowserInitialized { get; }

        /// <summary>The address last loaded or asked for.</summary>
        string Address { get; }

        bool CanGoBack { get; }

        bool CanGoForward { get; }

        /// <summary>Loads <paramref name="url"/>; before the browser is initialized it is loaded once it is.</summary>
        void Load(string url);

        /// <summary>Loads <paramref name="html"/> as the document served at <paramref name="url"/>.</summary>
        void LoadHtml(string html, string url);

        void Reload(bool ignoreCache);

        void Back();

        void Forward();

        /// <summary>Opens the print dialog.</summary>
        void Print();

        /// <summary>Prints the document to a PDF file; true when the file was written.</summary>
        Task<bool> PrintToPdfAsync(string path, PdfPrintSettings settings);

        /// <summary>The browser behind the control; null until initialized.</summary>
        IBrowser GetBrowser();
    }

    /// <summary>A browser control with its handlers.</summary>
    public interface IWebBrowser : IChromiumWebBrowserBase
    {
        ILifeSpanHandler LifeSpanHandler { get; set; }

        IJsDialogHandler JsDialogHandler { get; set; }

        IRequestHandler RequestHandler { get; set; }

        IContextMenuHandler MenuHandler { get; set; }
    }

    public interface IBrowser
    {
        IFrame MainFrame { get; }
    }

    public interface IFrame
    {
        bool IsMain { get; }

        string Url { get; }

        /// <summary>Runs <paramref name="code"/> in the frame without waiting for it.</summary>
        void ExecuteJavaScriptAsync(string code, string scriptUrl = "about:blank", int startLine = 1);
    }

    public interface IRequest
    {
        string Url { get; }

        /// <summary>A copy of the request headers; set it back to change them.</summary>
        NameValueCollection Headers { get; set; }
    }

    public interface IResponse { }

    /// <summary>Lets a resource handler answer later.</summary>
    public interface ICallback : IDisposable
    {
        void Continue();

        void Cancel();
    }

    /// <summary>Lets a request handler allow or deny a request later.</summary>
    public interface IRequestCallback
    {
        void Continue(bool allow);
    }

    public interface IAuthCallback
    {
        void Continue(string username, string password);
    }

    public interface IMenuModel
    {
        /// <summary>Removes every item.</summary>
        bool Clear();
    }

    // Named in handler signatures only: the stand-in shows no dialogs, menus or popups and makes no TLS connections.
    public interface IJsDialogCallback { }

    public interface IRunContextMenuCallback { }

    public interface ISelectClientCertificateCallback { }

    public interface IPopupFeatures { }

    public interface IWindowInfo { }

    public interface IContextMenuParams { }

    public interface ISslInfo { }

    public interface IBrowserSettings { }

    public interface IRequestContext { }

    public interface IJavascriptNameConverter { }
}
