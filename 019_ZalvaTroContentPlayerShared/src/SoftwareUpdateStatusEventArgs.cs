using System;

namespace ZALVATRO.PlayerSoftwareUpdate
{
    /// <summary>
    /// A software update's progress message and stage, raised to the player's UI.
    /// </summary>
    public class SoftwareUpdateStatusEventArgs : EventArgs
    {
        public string Message { get; }

        public SoftwareUpdateState State { get; }

        public SoftwareUpdateStatusEventArgs(string message, SoftwareUpdateState state)
        {
            Message = message;
            State = state;
        }
    }
}
