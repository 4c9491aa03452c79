/*
 * Carries the view's new state for the StateChanged event; the state is fixed at construction.
 */
using System;

namespace ZalvaTro.PlayerViewWpf
{
    public class RegionPlayerViewStateChangedEventArgs : EventArgs
    {
        public RegionPlayerViewStateChangedEventArgs(RegionPlayerViewState state)
        {
            State = state;
        }

        public RegionPlayerViewState State { get; private set; }
    }
}
