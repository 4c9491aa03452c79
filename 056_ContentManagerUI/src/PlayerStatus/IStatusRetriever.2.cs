/*
 * Contract for fetching player status in the background. The Fetch methods start a request for one
 * machine, several machines or a named device. Results, cancellations and errors come back through
 * the three events rather than as return values, and implementations are disposable.
 */
using ContentManager.DataModel;
using System;
using System.Collections.Generic;
using ZALVATRO.ContentManagerShared.NetworkMonitor;

namespace ContentManager.UI.PlayerStatus
{

    public interface IStatusRetriever:IDisposable
    {
        void FetchDeviceStatusDataAsync(StatusDataItems dataItemsToRetrieve, Machine machine, string deviceName);

        void FetchStatusDataAsync(StatusDataItems dataItemsToRetrieve, IEnumerable<Machine> machineList);

        void FetchStatusDataAsync(StatusDataItems dataItemsToRetrieve, Machine machine);

        event EventHandler<MachineStatusDataRequestEventArgs> StatusCanceled;

        event EventHandler<MachineStatusDataRequestErrorEventArgs> StatusError;

        event EventHandler<PlayerStatusEventArgs> StatusReceived;
        
    }
}
