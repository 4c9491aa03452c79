// Stand-in for CefSharp (not served by any registry): the enumerations its callers name, with the values they use.
namespace CefSharp
{
    /// <summary>Why a load failed.</summary>
    public enum CefErrorCode
    {
        None = 0,
        /// <summary>The navigation was cancelled (by a handler, or by a newer navigation).</summary>
        Aborted = -3,
        /// <summary>A local file to load does not exist.</summary>
        FileNotFound = -6,
    }

    /// <summary>What a handler tells the browser to do with a request.</summary>
    public enum CefReturnValue
    {
        /// <summary>Cancel the request.</summary>
        Cancel = 0,
        /// <summary>Go on with the request now.</summary>
        Continue = 1,
        /// <summary>Wait until the handler calls its callback.</summary>
        ContinueAsync = 2,
    }

    // The stand-in opens no popups, shows no JavaScript dialogs or context menus and runs no render process, so
    // the values of these are never produced: callers only name the types in their handler signatures.
    public enum WindowOpenDisposition { }

    public enum CefJsDialogType { }

    public enum CefMenuCommand { }

    public enum CefEventFlags { }

    public enum CefTerminationStatus { }
}
