/*
 * Starts asynchronous status fetches for one machine or a list of machines and republishes the
 * results as its own StatusReceived, StatusCanceled and StatusError events, with itself as sender.
 * Every fetch first tears down the previous MachineStatusRetriever by unhooking its handlers and
 * disposing it, then builds a fresh one, so only one inner retriever is held and events from a
 * replaced one are no longer forwarded. Disposing this object, or its finalizer, releases
 * whichever inner retriever is current.
 */
using ZalvaTro.Download.Layers;
using System;
using System.Collections.Generic;

namespace ZALVATRO.ContentManagerShared.NetworkMonitor
{
    /// <summary>
    /// Retrieves the latest status for a player digital display machine (LocalPlayer, ZalvatroPlayer, ZalvatroCloudPlayer, SigNet...)
    /// </summary>
    public class PlayerStatusRetriever : IStatusRetriever, IDisposable
    {
        /// <summary>
        /// Guards only the _statusRetriever field; the event handlers and the Begin calls run
        /// outside it.
        /// </summary>
        private readonly object _lock = new object();
        private MachineStatusRetriever _statusRetriever;
        private readonly ILayerFactory LayerFactory;

        public PlayerStatusRetriever(ILayerFactory layerFactory)
        {
            LayerFactory = layerFactory;
        }

        /// <summary>
        /// Fetch status data from a player device by actual device name.
        /// </summary>
        public void FetchDeviceStatusDataAsync(StatusDataItems dataItemsToRetrieve, ContentManager.DataModel.Machine machine, string deviceName)
        {
            if (machine == null)
                throw new ArgumentNullException("machine");

            // deviceName is passed to the inner retriever unchanged; creating that retriever here
            // replaces any fetch still running from an earlier call.
            InitializeMachineStatusRetriever().BeginGetMachineStatus(dataItemsToRetrieve, machine, deviceName);
        }

        /// <see cref="IStatusRetriever.FetchStatusDataAsync(StatusDataItems)."/>
        public void FetchStatusDataAsync(StatusDataItems dataItemsToRetrieve, ContentManager.DataModel.Machine machine)
        {
            if (machine == null)
                throw new ArgumentNullException("machine");

            // Wraps the single machine in a one-element list so both overloads share the list path
            // below.
            FetchStatusDataAsync(dataItemsToRetrieve, new List<ContentManager.DataModel.Machine> { machine });
        }

        public void FetchStatusDataAsync(StatusDataItems dataItemsToRetrieve, IEnumerable<ContentManager.DataModel.Machine> machineList)
        {
            if (machineList == null)
                throw new ArgumentNullException("machineList");

            // An empty list is accepted and still replaces the previous inner retriever before the
            // fetch begins.
            InitializeMachineStatusRetriever().BeginGetMachineStatus(dataItemsToRetrieve, machineList);
        }

        private MachineStatusRetriever InitializeMachineStatusRetriever()
        {
            // Disposing the old retriever first means a second fetch abandons the first, and its
            // late results cannot reach this object's subscribers.
            DisposeStatusRetriever();

            MachineStatusRetriever statusRetriever = new MachineStatusRetriever(null, LayerFactory);
            // Handlers are attached before the retriever is stored or started, so no event it
            // raises is missed.
            statusRetriever.StatusReceived += status_StatusReceived;
            statusRetriever.StatusCanceled += status_StatusCanceled;
            statusRetriever.StatusError += status_StatusError;

            lock(_lock)
            {
                _statusRetriever = statusRetriever;
            }

            return statusRetriever;
        }

        private void status_StatusReceived(object sender, MachineStatusDataEventArgs e)
        {
            MachineStatusData machineWithStatus = e.MachineWithStatus;
            // Events carrying no machine status are dropped rather than forwarded as empty
            // results.
            if (machineWithStatus != null)
            {
                PlayerStatusEventArgs playerStatusEventArgs = new PlayerStatusEventArgs(machineWithStatus);
                OnStatusReceived(playerStatusEventArgs);
            }
        }

        private void status_StatusCanceled(object sender, MachineStatusDataRequestEventArgs e)
        {
            OnStatusCanceled(e);
        }

        private void status_StatusError(object sender, MachineStatusDataRequestErrorEventArgs e)
        {
            OnStatusError(e);
        }

        public event EventHandler<PlayerStatusEventArgs> StatusReceived;

        private void OnStatusReceived(PlayerStatusEventArgs e)
        {
            StatusReceived?.Invoke(this, e);
        }

        public event EventHandler<MachineStatusDataRequestErrorEventArgs> StatusError;

        private void OnStatusError(MachineStatusDataRequestErrorEventArgs e)
        {
            StatusError?.Invoke(this, e);
        }

        public event EventHandler<MachineStatusDataRequestEventArgs> StatusCanceled;

        private void OnStatusCanceled(MachineStatusDataRequestEventArgs e)
        {
            StatusCanceled?.Invoke(this, e);
        }

        private void DisposeStatusRetriever()
        {
            MachineStatusRetriever statusRetriever;

            // get, remove and dispose the status retriever
            lock (_lock)
            {
                statusRetriever = _statusRetriever;
                _statusRetriever = null;
            }

            if(statusRetriever != null)
            {
                // Handlers are removed before Dispose so anything raised during shutdown is not
                // forwarded.
                statusRetriever.StatusReceived -= status_StatusReceived;
                statusRetriever.StatusCanceled -= status_StatusCanceled;
                statusRetriever.StatusError -= status_StatusError;

                statusRetriever.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~PlayerStatusRetriever()
        {
            Dispose(false);
        }

        /// <summary>
        /// Both Dispose and the finalizer reach here, and disposing is not checked, so the inner
        /// retriever is released on either path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            DisposeStatusRetriever();
        }
    }
}
