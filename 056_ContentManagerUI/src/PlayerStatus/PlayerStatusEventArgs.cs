using System;
using ZALVATRO.ContentManagerShared.NetworkMonitor;

namespace ContentManager.UI.PlayerStatus
{
    public class PlayerStatusEventArgs : EventArgs
	{
		/// <summary>
		/// Wraps the status of one machine as delivered by the retriever.
		/// </summary>
		public PlayerStatusEventArgs(MachineStatusData statusData)
		{
		    StatusData = statusData;
		}

        /// <summary>
        /// The available status on the machine.
        /// </summary>
        public MachineStatusData StatusData { get; private set; }
	}
}
