/*
 * Event data pairing one trackable peer with a settable CanSnap flag.
 */
using System;

namespace ContentManager.UI.Controls
{
    public class PeerSnapEventArgs : EventArgs
    {
        public ITrackable Peer { get; set; }

        public bool CanSnap { get; set; }

    }
}
