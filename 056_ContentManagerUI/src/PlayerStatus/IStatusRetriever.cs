using System;
using System.Collections.Generic;
using ContentManager.DataModel;
using ZALVATRO.ContentManagerShared.NetworkMonitor;

namespace ContentManager.UI.PlayerStatus
{
	/// <summary>
	/// Interface for receiving a player's status (screenshot).
	/// Use <see cref="PlayerStatusRetriever"/> for normal operations.
	/// </summary>
	public interface IStatusRetriever : IDisposable
	{
		/// <summary>
		/// Fetches status for one named device of a machine; results arrive through the events
		/// below, not as a return value.
		/// </summary>
		void FetchDeviceStatusDataAsync(StatusDataItems dataItemsToRetrieve, Machine machine, string deviceName);
		void FetchStatusDataAsync(StatusDataItems dataItemsToRetrieve, Machine machine);
		/// <summary>
		/// Requests status for several machines in one call; each result is raised separately
		/// through StatusReceived.
		/// </summary>
		void FetchStatusDataAsync(StatusDataItems dataItemsToRetrieve, IEnumerable<Machine> machineList);

		// ReSharper disable EventNeverSubscribedTo.Global
		event EventHandler<PlayerStatusEventArgs> StatusReceived;
		event EventHandler<MachineStatusDataRequestErrorEventArgs> StatusError;
		event EventHandler<MachineStatusDataRequestEventArgs> StatusCanceled;
		// ReSharper restore EventNeverSubscribedTo.Global
	}
}
