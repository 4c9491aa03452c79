using System;

namespace ZALVATRO.ContentManagerShared.NetworkMonitor
{
	/// <summary>
	/// Event args used for firing player status notifications.
	/// </summary>
	public class PlayerStatusEventArgs : EventArgs
	{
        public PlayerStatusEventArgs(MachineStatusData statusData)
		{
			StatusData = statusData;
		}

		public MachineStatusData StatusData { get; private set; }
	}
}
