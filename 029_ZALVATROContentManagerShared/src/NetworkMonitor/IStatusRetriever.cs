using System;
using System.Collections.Generic;
using ContentManager.DataModel;

namespace ZALVATRO.ContentManagerShared.NetworkMonitor
{
    /// <summary>
    /// The object that consumer uses to retrieve device data (status or
    /// screenshot)
    /// </summary>
    public interface IStatusRetriever : IDisposable
    {
        /// <summary>
        /// Retrieve status data for all devices on the machine.
        /// </summary>
        /// <param name="dataItemsToRetrieve"></param>
        /// <param name="machine">The machine to retrieve from.</param>
        /// <remarks>
        /// Asynchronous.
        /// </remarks>
        void FetchStatusDataAsync(StatusDataItems dataItemsToRetrieve, Machine machine);

        /// <summary>
        /// Retrieve status data for all machines on the machines list.
        /// </summary>
        /// <param name="dataItemsToRetrieve"></param>
        /// <param name="machineList">The list of machines to retrieve from.</param>
        /// <remarks>
        /// Asynchronous.
        /// </remarks>
        void FetchStatusDataAsync(StatusDataItems dataItemsToRetrieve, IEnumerable<Machine> machineList);

        /// <summary>
        /// Retrieve status data for a specific device on a selected machine.
        /// </summary>
        /// <param name="machine">Machine containing the device.</param>
        /// <param name="deviceName">Specified device name.</param>
        /// <param name="dataItemsToRetrieve"></param>
        /// <remarks>
        /// Asynchronous.
        /// </remarks>
        void FetchDeviceStatusDataAsync(StatusDataItems dataItemsToRetrieve, Machine machine, string deviceName);

        /// <summary>
        /// Fired when data has been received for a specific device.
        /// </summary>
        event EventHandler<PlayerStatusEventArgs> StatusReceived;

        /// <summary>
        /// Fired when a requested status has encountered an error.
        /// </summary>
        event EventHandler<MachineStatusDataRequestErrorEventArgs> StatusError;

        /// <summary>
        /// Fired if the retrieval was classified "cancelled ie. Credential error"
        /// </summary>
        event EventHandler<MachineStatusDataRequestEventArgs> StatusCanceled;
    }

    /// <summary>
    /// Describes the type of machine status data options available for retrieval
    /// </summary>
    [Flags]
    public enum StatusDataItems
    {
        /// <summary>
        /// The machine status
        /// </summary>
        Status = 0x1,
        /// <summary>
        /// The machine screenschot.
        /// </summary>
        Screenshot = 0x2,
    }
}
