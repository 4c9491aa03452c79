/*
 * Carries the client state announced by a StateChanged event; the state is fixed at construction.
 */
using System;

namespace ZalvaTro.DriveClient
{
    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(ZalvatroDriveClientState clientState)
        {
            State = clientState;
        }

        public ZalvatroDriveClientState State { get; private set; }
    }
}
