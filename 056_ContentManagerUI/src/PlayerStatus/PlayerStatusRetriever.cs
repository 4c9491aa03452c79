/*
 * Starts asynchronous status requests through a MachineStatusRetriever and re-raises its received,
 * canceled and error events as its own, with itself as sender. Every fetch replaces the inner
 * retriever: the old one is unhooked and disposed before a new one is created, subscribed and
 * stored, so only the latest request reports back. The single-machine overload wraps the machine
 * in a one-item list and shares the list path. A lock guards the swap of the stored retriever, and
 * Dispose and the finalizer both just tear down the current one.
 */
using System;
using System.Collections.Generic;
using ContentManager.DataModel;
using ZALVATRO.ContentManagerShared.NetworkMonitor;

namespace ContentManager.UI.PlayerStatus
{
	/// <summary>
	/// Class for retrieving a player's status (screenshot).
	/// </summary>
	public class PlayerStatusRetriever : IStatusRetriever
	{
        /// <summary>
        /// Current inner retriever; null before the first fetch and after disposal, replaced by
        /// each fetch.
        /// </summary>
        private MachineStatusRetriever _statusRetriever;
		readonly object _lock = new object();

		public void FetchDeviceStatusDataAsync(StatusDataItems dataItemsToRetrieve, Machine machine, string deviceName)
        {
            if (machine == null)
            {
                throw new ArgumentNullException("machine");
            }

            InitializeMachineStatusRetriever().BeginGetMachineStatus(dataItemsToRetrieve, machine, deviceName);
        }

        public void FetchStatusDataAsync(StatusDataItems dataItemsToRetrieve, Machine machine)
		{
            if (machine == null)
            {
                throw new ArgumentNullException("machine");
            }

            this.FetchStatusDataAsync(dataItemsToRetrieve, new List<Machine> { machine });
		}

        public void FetchStatusDataAsync(StatusDataItems dataItemsToRetrieve, IEnumerable<Machine> machineList)
		{
            if (machineList == null)
            {
                throw new ArgumentNullException("machineList");
            }

            InitializeMachineStatusRetriever().BeginGetMachineStatus(dataItemsToRetrieve, machineList);
        }

        private MachineStatusRetriever InitializeMachineStatusRetriever()
        {
            DisposeStatusRetriever();

            // Created with a null first argument and the hosted controller's layer factory, which
            // is null when no controller is hosted.
            var retriever = new MachineStatusRetriever(null, MainFormControllerHost.HostedController?.LayerFactory);
            retriever.StatusReceived += status_StatusReceived;
            retriever.StatusCanceled += status_StatusCanceled;
            retriever.StatusError += status_StatusError;

            // The retriever is stored only after its handlers are attached; the lock pairs with
            // the read-and-clear in DisposeStatusRetriever.
            lock(_lock)
            {
                _statusRetriever = retriever;
            }
            return retriever;
        }

        void status_StatusReceived(object sender, MachineStatusDataEventArgs e)
        {
			MachineStatusData machineWithStatus = e.MachineWithStatus;
			// Results without machine data are dropped, so StatusReceived subscribers always get a
			// non-null StatusData.
			if (machineWithStatus == null) return;

			var args = new PlayerStatusEventArgs(machineWithStatus);
			OnStatusReceived(args);
        }

        void status_StatusCanceled(object sender, MachineStatusDataRequestEventArgs e)
        {
		    OnStatusCanceled(e);
        }

        void status_StatusError(object sender, MachineStatusDataRequestErrorEventArgs e)
        {
		    OnStatusError(e);
        }

		public event EventHandler<PlayerStatusEventArgs> StatusReceived;

        private void OnStatusReceived(PlayerStatusEventArgs e)
        {
			// Copying the delegate to a local before the null check stops an unsubscribe on
			// another thread from emptying it between the check and the call.
			EventHandler<PlayerStatusEventArgs> handler = StatusReceived;
			if (handler != null) handler(this, e);
        }

		public event EventHandler<MachineStatusDataRequestErrorEventArgs> StatusError;

	    private void OnStatusError(MachineStatusDataRequestErrorEventArgs e)
	    {
		    EventHandler<MachineStatusDataRequestErrorEventArgs> handler = StatusError;
		    if (handler != null) handler(this, e);
	    }

		public event EventHandler<MachineStatusDataRequestEventArgs> StatusCanceled;

		private void OnStatusCanceled(MachineStatusDataRequestEventArgs e)
		{
			EventHandler<MachineStatusDataRequestEventArgs> handler = StatusCanceled;
			if (handler != null) handler(this, e);
		}

        private void DisposeStatusRetriever()
        {
            MachineStatusRetriever retriever;
            // Reading and clearing the field under the lock means two callers cannot both tear
            // down the same retriever; unhooking and Dispose then run outside the lock.
            lock (_lock)
            {
                retriever = _statusRetriever;
                _statusRetriever = null;
            }

            if (retriever != null)
            {
                // Handlers are removed before Dispose so the discarded retriever cannot raise
                // events into this object.
                retriever.StatusReceived -= status_StatusReceived;
                retriever.StatusCanceled -= status_StatusCanceled;
                retriever.StatusError -= status_StatusError;

                retriever.Dispose();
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
		/// Called from the finalizer with disposing false as well, so the inner retriever is torn
		/// down on both paths.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
            DisposeStatusRetriever();
		}
	}
}
