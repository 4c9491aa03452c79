/*
 * Wraps the content player's StopEventArgs so a content view's Stopped event can pass them on to
 * its subscribers.
 */
using System;
using Signage.Contents;

namespace ZalvaTro.PlayerViewWpf
{
    public class ContentPlayerViewStopEventArgs : EventArgs
    {
        public readonly StopEventArgs ContentPlayerStopArgs;

        public ContentPlayerViewStopEventArgs(StopEventArgs contentPlayerStopArgs)
        {
            ContentPlayerStopArgs = contentPlayerStopArgs;
        }
    }
}
