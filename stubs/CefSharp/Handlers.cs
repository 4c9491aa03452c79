// Stand-in for CefSharp (not served by any registry): the handler interfaces a browser calls. Each holds the members
// the stand-in browsers call; the others the callers implement stay plain methods on their classes.
using System;

namespace CefSharp
{
    public interface ILifeSpanHandler
    {
        /// <summary>Called once the browser is initialized.</summary>
        void OnAfterCreated(IWebBrowser chromiumWebBrowser, IBrowser browser);

        /// <summary>Called when the browser is disposed.</summary>
        void OnBeforeClose(IWebBrowser chromiumWebBrowser, IBrowser browser);
    }

    /// <summary>JavaScript dialogs: the stand-in runs no script, so none is shown.</summary>
    public interface IJsDialogHandler { }

    /// <summary>Context menus: the stand-in shows none.</summary>
    public interface IContextMenuHandler { }

    public interface IRequestHandler
    {
        /// <summary>Called before each navigation; true cancels it.</summary>
        bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect);

        /// <summary>The handler for one request's resource load, or null for the default.</summary>
        IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request,
            bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling);
    }

    public interface IResourceRequestHandler
    {
        /// <summary>Called before a resource loads: may change the request, cancel it, or answer later through the callback.</summary>
        CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback);
    }

    /// <summary>Decides which cookies are sent and saved; the stand-in fetches nothing, so holds no cookies.</summary>
    public interface ICookieAccessFilter { }

    /// <summary>A cookie; callers only pass it on.</summary>
    public class Cookie { }
}
