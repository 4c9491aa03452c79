/*
 * Reasons passed to SetBrowserVisibility when the browser's visibility changes.
 */
namespace ZalvaTro.PlayerViewCommon
{
    public enum BrowserVisibilityChangeReason
    {
        Initializing = 0,
        DocumentRendered = 1,
        Stopping = 2,
    }
}
