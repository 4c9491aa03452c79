/*
 * Event data naming the ScreenFlushPlayer that a flush request concerns, fixed at construction.
 */
using System;

namespace Signage.ScreenFlush
{
    public class ScreenFlushRequestedEventArgs : EventArgs
    {
        public ScreenFlushRequestedEventArgs(ScreenFlushPlayer player)
        {
            Player = player;
        }

        public ScreenFlushPlayer Player { get; }
    }
}
