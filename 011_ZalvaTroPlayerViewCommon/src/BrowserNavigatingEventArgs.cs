/*
 * Carries the target of a navigation and lets handlers cancel it through Cancel.
 */
namespace ZalvaTro.PlayerViewCommon
{
    public class BrowserNavigatingEventArgs : EventArgs
    {
        public readonly Uri? Uri;

        public bool Cancel { get; set; }

        public BrowserNavigatingEventArgs(Uri? uri)
        {
            Uri = uri;
        }
    }
}
