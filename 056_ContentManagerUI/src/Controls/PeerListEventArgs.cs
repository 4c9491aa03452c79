/*
 * Event data holding a readonly, initially empty list of trackable peers.
 */
using System;
using System.Collections.Generic;

namespace ContentManager.UI.Controls
{
    public class PeerListEventArgs : EventArgs
    {
        public readonly List<ITrackable> Peers = new List<ITrackable>();
    }
}
