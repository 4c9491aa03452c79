/*
 * Fetches status and screenshot data for deployment machines on background tasks, keeps the latest
 * results per machine id and reports progress through events. The BeginGetMachineStatus overloads
 * wrap machines in DeviceData and route each one to an immediate empty result, a batch shared by
 * machines with equal connection properties, or a single-machine job. Start registers the batch
 * under a new Guid, maps each deployment identifier to it, raises queued events and schedules
 * DoWork. StatusWorkerCompleted then removes that registration, updates the cache and raises
 * received, error or canceled events. The three dictionaries are shared between threads and read
 * or written under the single _lock object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using static Logging;
using System.Threading.Tasks;
using System.Threading;
using ZalvaTro.Base;
using ZalvaTro.Download.Layers;
using ContentManager.Util;

namespace ZALVATRO.ContentManagerShared.NetworkMonitor
{
    public class MachineStatusRetriever : IDisposable
    {
        /// <summary>
        /// Pairs a machine with an optional device name, which is null when it comes from the
        /// multi-machine overloads. Equality and hash cover both properties.
        /// </summary>
        private class DeviceData
        {
            public DeviceData(Machine machine, string deviceName)
            {
                DeploymentMachine = machine;
                DeviceName = deviceName;
            }

            public Machine DeploymentMachine { get; private set; }
            public string DeviceName { get; private set; }

            public override bool Equals(object obj)
            {
                var otherData = obj as DeviceData;
                if (otherData == null) return false;
                if (ReferenceEquals(this, obj)) return true;

                return EqualsHelpers.ObjectEquals(DeploymentMachine, otherData.DeploymentMachine)
                    && EqualsHelpers.ObjectEquals(DeviceName, otherData.DeviceName);
            }

            public override int GetHashCode()
            {
                return HashHelper.GetHashCode(DeploymentMachine, DeviceName);
            }

        }

        /// <summary>
        /// Bookkeeping for one scheduled batch, stored in _currentMachineWorkers. IsQueued is true
        /// from Start until DoWork begins. AsyncTask and CancelToken are assigned only after the
        /// task is scheduled, so readers must allow them to be null.
        /// </summary>
        private class TaskData
        {
            public Task AsyncTask { get; set; }
            public CancellationTokenSource CancelToken { get; set; }
            public bool IsQueued { get; set; }
        }

        /// <summary>
        /// State object handed to DoWork, and read back as task.AsyncState in StatusWorkerCompleted
        /// to find the batch's TaskGuid.
        /// </summary>
        private class WorkerThreadData
        {
            public WorkerThreadData()
            {
                Delay = TimeSpan.Zero;
            }

            public CancellationToken CancelToken { get; set; }
            public IEnumerable<MachineStatusDataRequest> StatusDataRequestItems { get; set; }
            public StatusDataItems StatusDataToFetch { get; set; }
            public SftpConnectionProperties ConnectionProperties { get; set; }
            public IStatusDataRetriever DataRetriever { get;set; }
            public TimeSpan Delay { get; set; }
            public Guid TaskGuid { get; set; }
        }
        /// <summary>
        /// Result returned by DoWork. Canceled covers both token cancellation and disposal, and
        /// Error holds any exception caught during the fetch.
        /// </summary>
        private class WorkerThreadResult
        {
            public bool Canceled { get; set; }
            public IEnumerable<MachineStatusData> StatusData { get; set; }
            public StatusDataItems StatusDataToFetch { get; set; }
            public Exception Error { get; set; }
            public IEnumerable<MachineStatusDataRequest> StatusDataRequestItems { get; set; }
        }
        private readonly TaskFactory _taskFactory;
        private readonly IStatusDataRetrieverFactory _statusRetrieverFactory;

        private bool _isDisposed;
        /// <summary>
        /// Passed to the LimitedConcurrencyLevelTaskScheduler that backs _taskFactory, so every
        /// worker started by Start runs on that scheduler.
        /// </summary>
        readonly int _maxQueueSize = 5;
        /// <summary>
        /// Cached results keyed by machine UniqueId. On update the list is replaced rather than
        /// changed in place.
        /// </summary>
        private readonly Dictionary<Guid, ICollection<MachineStatusData>> _receivedStatusData = new Dictionary<Guid, ICollection<MachineStatusData>>();
        private readonly IDictionary<Guid, TaskData> _currentMachineWorkers = new Dictionary<Guid, TaskData>();
        /// <summary>
        /// Maps each deployment identifier to the Guid of the latest batch that contains it. A
        /// later Start overwrites the entry, so clearing an older batch removes only entries that
        /// still point to that batch's Guid.
        /// </summary>
        private readonly IDictionary<DeploymentIdentifier, Guid> _deploymentIdentifierToTaskGuidMap = new Dictionary<DeploymentIdentifier, Guid>();

        private readonly object _lock = new object();

        /// <summary>
        /// Falls back to a StatusDataRetrieverFactory built from layerFactory when no retriever
        /// factory is supplied.
        /// </summary>
        public MachineStatusRetriever(IStatusDataRetrieverFactory statusRetrieverFactory, ILayerFactory layerFactory)
        {
            var limitedConcurrencyLevelTaskScheduler = new LimitedConcurrencyLevelTaskScheduler(_maxQueueSize);
            _taskFactory = new TaskFactory(limitedConcurrencyLevelTaskScheduler);

            _statusRetrieverFactory = statusRetrieverFactory ?? new StatusDataRetrieverFactory(layerFactory);
        }



        /// <summary>
        /// Returns true only while the machine's batch is registered and its DoWork has not yet
        /// started. Once processing begins, IsQueued is false and this returns false.
        /// </summary>
        public bool HasQueuedStatusRequest(Machine machine)
        {
            lock (_lock)
            {
                var queuedStatus = false;

                var machineWorkerData = TaskDataForDeploymentIdentifier(new DeploymentIdentifier(machine));
                if (machineWorkerData != null) queuedStatus = machineWorkerData.IsQueued;

                return queuedStatus;
            }
        }

        /// <summary>
        /// Cancels every registered worker, forgets all batch mappings and disposes all cached
        /// status data under the lock.
        /// </summary>
        public void ClearData()
        {
            lock (_lock)
            {
                Clear();
            }
        }



        public void BeginGetMachineStatus(StatusDataItems dataItemsToRetrieve, Machine machine, string deviceName)
        {
            var deviceData = new List<DeviceData> { new DeviceData(machine, deviceName) };

            BeginGetMachineStatusImpl(dataItemsToRetrieve, deviceData, TimeSpan.Zero);
        }

        public void BeginGetMachineStatus(StatusDataItems dataItemsToRetrieve, IEnumerable<Machine> machines)
        {
            BeginGetMachineStatus(dataItemsToRetrieve, machines, TimeSpan.Zero);
        }

        /// <summary>
        /// A positive delay makes each worker wait before fetching. The wait can be cut short by
        /// cancellation.
        /// </summary>
        public void BeginGetMachineStatus(StatusDataItems dataItemsToRetrieve, IEnumerable<Machine> machines, TimeSpan delay)
        {
            var deviceData = machines
                .Select(s => new DeviceData(s, null))
                .ToList();

            BeginGetMachineStatusImpl(dataItemsToRetrieve, deviceData, delay);
        }

        /// <summary>
        /// Routes each device in order. CloudApp machines get an empty result. Machines with
        /// Zalvatro services properties go to web batches when they are not Local or Custom, or
        /// when their WebMonitoring variable is true. Any other Local or Custom machine gets its
        /// own job. Everything else goes to remote batches. Example: a Local machine with services
        /// properties but no WebMonitoring variable starts a single local job with null connection
        /// properties.
        /// </summary>
        private void BeginGetMachineStatusImpl(StatusDataItems dataItemsToRetrieve, IEnumerable<DeviceData> deviceDataList, TimeSpan delay)
        {
            var remoteBatches = new Dictionary<SftpConnectionProperties, ICollection<DeviceData>>();
            var webConBatches = new Dictionary<SftpConnectionProperties, ICollection<DeviceData>>();
            var noProcessBatches = new List<DeviceData>();

            foreach (var deviceData in deviceDataList)
            {
                var machine = deviceData.DeploymentMachine;
                var isRegularInstallOrDbLess = machine.DeploymentType == MachineDeploymentType.Local ||
                                               machine.DeploymentType == MachineDeploymentType.Custom;

                var zalvatroConnectionProperties = SftpConnectionProperties.FindZalvatroServicesConnectionProperties(machine);
                // isWebMonitoringRequested needs connection properties, and for Local or Custom
                // machines it also needs the opt-in variable. Other deployment types use web
                // monitoring whenever the properties exist.
                var isWebMonitoringRequested = zalvatroConnectionProperties != null && (!isRegularInstallOrDbLess || IsWebMonitoringEnabled(machine));

                if (machine.DeploymentType == MachineDeploymentType.CloudApp)
                {
                    noProcessBatches.Add(deviceData);
                }
                else if (isWebMonitoringRequested)
                {
                    AddConnectionPropertiesToRemoteBatches(deviceData, zalvatroConnectionProperties, webConBatches);
                }
                else if (isRegularInstallOrDbLess)
                {
                    var singleDeviceList = new List<DeviceData> { deviceData };
                    var dataRetriever = _statusRetrieverFactory.GetStatusAndScreenshotRetriever(false, machine.DeploymentType);
                    Start(dataItemsToRetrieve, null, dataRetriever, singleDeviceList, delay);
                }
                else
                {
                    var remoteConnectionProperties = SftpConnectionProperties.FindRemoteConnectionProperties(machine);
                    AddConnectionPropertiesToRemoteBatches(deviceData, remoteConnectionProperties, remoteBatches);
                }
            }

            // One Start per distinct connection properties key, so machines behind the same
            // endpoint share one worker and one retriever.
            foreach (var batch in remoteBatches)
            {
                var connectionProperties = batch.Key;
                var devices = batch.Value;
                var dataRetriever = _statusRetrieverFactory.GetStatusAndScreenshotRetriever(false, MachineDeploymentType.Sftp);
                Start(dataItemsToRetrieve, connectionProperties, dataRetriever, devices, delay);
            }

            foreach (var batch in webConBatches)
            {
                var connectionProperties = batch.Key;
                var devices = batch.Value;
                // Web batches ask the factory for a retriever with its first argument set to true.
                // Remote batches pass false.
                var dataRetriever = _statusRetrieverFactory.GetStatusAndScreenshotRetriever(true, MachineDeploymentType.Sftp);
                Start(dataItemsToRetrieve, connectionProperties, dataRetriever, devices, delay);
            }

            // Cloud app machines are not fetched or cached. An empty MachineStatusData is reported
            // at once on the calling thread.
            foreach (var deviceData in noProcessBatches)
            {
                var statusData = new MachineStatusData(new MachineStatusDataRequest(deviceData.DeploymentMachine));
                OnStatusReceived(new MachineStatusDataEventArgs(statusData));
            }
        }

        /// <summary>
        /// Returns false when the variable is missing or does not parse. bool.TryParse accepts
        /// "true" in any letter case, while values such as "yes" or "1" give false.
        /// </summary>
        private bool IsWebMonitoringEnabled(Machine machine)
        {
            var enabled = false;
            string value;
            if (machine.TryGetVariableValue("WebMonitoring", null, out value))
            {
                bool.TryParse(value, out enabled);
            }
            return enabled;
        }

        /// <summary>
        /// Appends the device to the list keyed by its connection properties. When the properties
        /// are null, the device is dropped from batching and a StatusError is raised instead.
        /// </summary>
        private void AddConnectionPropertiesToRemoteBatches(DeviceData deviceData, SftpConnectionProperties connProps, Dictionary<SftpConnectionProperties, ICollection<DeviceData>> remoteBatches)
        {
            var machine = deviceData.DeploymentMachine;
            if (connProps == null)
            {
                var message = "Unable to connect to the machine for status retrieval: " + machine + ". Its connection properties are invalid.";
                Logging.Logger.Warn(message);
                var error = new Exception(message);
                // The error event is raised on a default-scheduler task, so it fires after the
                // routing loop returns. Exceptions thrown by handlers are logged rather than
                // propagated.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        OnStatusError(new MachineStatusDataRequestErrorEventArgs(new MachineStatusDataRequest(machine), error));
                    }
                    catch (Exception ex)
                    {
                        Logging.Logger.Error("Unexpected error in OnStatusError.", ex);
                    }
                });
                return;
            }

            ICollection<DeviceData> batch;
            if (!remoteBatches.TryGetValue(connProps, out batch))
            {
                batch = new List<DeviceData>();
                remoteBatches[connProps] = batch;
            }
            batch.Add(deviceData);
        }

        /// <summary>
        /// Requires a non-empty deviceList, because First throws on an empty list. Only the first
        /// machine is checked for a queued request, and if it is queued the whole batch is skipped.
        /// </summary>
        private void Start(StatusDataItems dataItemsToRetrieve, SftpConnectionProperties connProps, IStatusDataRetriever dataRetriever, IEnumerable<DeviceData> deviceList, TimeSpan delay)
        {
            var firstMachine = deviceList.First().DeploymentMachine;
            if (HasQueuedStatusRequest(firstMachine)) return;

            var requests = new List<MachineStatusDataRequest>();
            foreach (var deviceData in deviceList)
            {
                var existingStatus = FindMachineStatus(deviceData.DeploymentMachine);
                var lastUpdated = DateTime.MinValue;
                var lastScreenshot = DateTime.MinValue;
                // Previous timestamps are passed on only when exactly one cached entry exists.
                // Otherwise both stay DateTime.MinValue.
                if (existingStatus != null && existingStatus.Count() == 1)
                {
                    var status = existingStatus.First();
                    lastUpdated = status.WhenUpdated;
                    lastScreenshot = status.ScreenshotTimeStamp;
                }
                requests.Add(new MachineStatusDataRequest(deviceData.DeploymentMachine, deviceData.DeviceName, lastScreenshot, lastUpdated));
            }

            // The batch is registered before its events are raised and the task is scheduled, so
            // HasQueuedStatusRequest already reports it while the queued handlers run.
            var taskData = new TaskData { IsQueued = true };
            var taskGuid = Guid.NewGuid();

            lock (_lock)
            {
                _currentMachineWorkers[taskGuid] = taskData;
                foreach (var request in requests)
                {
                    _deploymentIdentifierToTaskGuidMap[request.DeploymentIdentifier] = taskGuid;
                }
            }

            // Queued events are raised outside the lock, so handlers can call back into this class
            // without blocking on _lock.
            foreach (var request in requests)
            {
                Logging.Logger.Debug("Machine status worker request started for " + request.DeploymentIdentifier.Name + " (" + request.DeploymentIdentifier.UniqueId + ").");
                var args = new MachineStatusDataRequestEventArgs(request);
                OnStatusRequestQueued(args);
            }

            var cancelTokenSource = new CancellationTokenSource();
            var workerData = new WorkerThreadData
            {
                CancelToken = cancelTokenSource.Token,
                DataRetriever = dataRetriever,
                ConnectionProperties = connProps,
                StatusDataToFetch = dataItemsToRetrieve,
                StatusDataRequestItems = requests,
                TaskGuid = taskGuid
            };
            // Delay stays TimeSpan.Zero unless a positive value is given, and DoWork skips the
            // wait for zero.
            if (delay > TimeSpan.Zero)
            {
                workerData.Delay = delay;
            }

            // The token is also passed to StartNew. If it is canceled before the task runs, the
            // task ends Canceled without running DoWork, and StatusWorkerCompleted clears the
            // batch from AsyncState.
            var task = _taskFactory.StartNew<WorkerThreadResult>(DoWork, workerData, cancelTokenSource.Token);
            // CancellationToken.None keeps the continuation from being canceled, so completion
            // handling runs for canceled, faulted and finished tasks alike.
            task.ContinueWith(t => StatusWorkerCompleted(t), CancellationToken.None);

            // Until these are assigned, KillMachineStatusRequest finds no CancelToken and cannot
            // cancel the batch.
            lock (_lock)
            {
                taskData.AsyncTask = task;
                taskData.CancelToken = cancelTokenSource;
            }
        }

        /// <summary>
        /// Cancels the whole batch that currently owns this identifier, including other machines in
        /// it. Bookkeeping is removed later by DoWork or StatusWorkerCompleted, not here.
        /// </summary>
        public void KillMachineStatusRequest(DeploymentIdentifier deploymentIdentifier)
        {
            lock (_lock)
            {
                var taskData = TaskDataForDeploymentIdentifier(deploymentIdentifier);
                if (taskData?.CancelToken != null)
                {
                    taskData.CancelToken.Cancel();
                    Logging.Logger.Debug("Cancelling existing worker for machine with ID (" + deploymentIdentifier.UniqueId + ").");
                }
            }
        }

        /// <summary>
        /// Runs on the scheduler thread. It marks the batch as no longer queued, raises querying
        /// events, optionally waits, then fetches data unless canceled. Exceptions are captured
        /// into the result, so the task itself normally completes without faulting.
        /// </summary>
        private WorkerThreadResult DoWork(object arg)
        {
            var statusData = new List<MachineStatusData>();
            var workerData = (WorkerThreadData)arg;
            var requests = workerData.StatusDataRequestItems;
            var cancelToken = workerData.CancelToken;
            var dataRetriever = workerData.DataRetriever;
            var delay = workerData.Delay;
            var canceled = false;
            Exception error = null;

            try
            {
                // The batch's TaskData is found through the first request's identifier, which
                // Start mapped to this batch's Guid.
                lock (_lock)
                {
                    var firstRequest = requests.FirstOrDefault();
                    if (firstRequest != null)
                    {
                        TaskDataForDeploymentIdentifier(firstRequest.DeploymentIdentifier).IsQueued = false;
                    }
                }

                foreach (var request in requests)
                {
                    var args = new MachineStatusDataRequestEventArgs(request);
                    OnStatusRequestQuerying(args);
                }

                // A disposed instance returns a canceled result without fetching.
                // StatusWorkerCompleted then discards it through its own disposal check.
                if (IsDisposed)
                {
                    return new WorkerThreadResult { Canceled = true };
                }

                // The wait polls every 200 ms, so cancellation ends it within about one interval.
                // Example: a 1 s delay takes about five sleeps when not canceled.
                if (delay > TimeSpan.Zero)
                {
                    var delayStart = DateTime.Now;
                    while (DateTime.Now - delayStart < delay)
                    {
                        if (cancelToken.IsCancellationRequested) break;
                        Thread.Sleep(200);
                    }
                }

                // Cancellation is checked once after the delay. After FetchStatusData starts, this
                // method does not check the token again.
                if (cancelToken.IsCancellationRequested)
                {
                    ClearTaskDataForBatch(workerData.TaskGuid, requests.Select(x => x.DeploymentIdentifier));
                    canceled = true;
                }
                else
                {
                    var startTime = DateTime.Now;
                    // Used only for log text. A single request logs its name and id, and a batch
                    // logs its count, such as "3 items.".
                    var description = requests.Count() == 1
                        ? requests.First().DeploymentIdentifier.Name + " (" + requests.First().DeploymentIdentifier.UniqueId + ")."
                        : requests.Count() + " items.";
                    Logging.Logger.Debug("Starting status check for " + description);
                    statusData.AddRange(dataRetriever.FetchStatusData(workerData.StatusDataToFetch, workerData.ConnectionProperties, requests));
                    var endTime = DateTime.Now;
                    Logging.Logger.Debug("Completed status check for " + description + " Duration: " + (endTime - startTime));
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
            finally
            {
                // Each Start call gets its own retriever from the factory, so each worker disposes
                // the retriever it used, even after an exception.
                try
                {
                    (dataRetriever as IDisposable)?.Dispose();
                }
                catch (Exception ex)
                {
                    Logging.Logger.Error("Unexpected exception disposing retriever.", ex);
                }
            }

            return new WorkerThreadResult
            {
                Canceled = canceled,
                Error = error,
                StatusData = statusData,
                StatusDataToFetch = workerData.StatusDataToFetch,
                StatusDataRequestItems = workerData.StatusDataRequestItems
            };
        }

        /// <summary>
        /// Handles every outcome of a worker. It clears the batch registration first, then raises
        /// canceled events, error events per request, or received events while updating the cache.
        /// All exceptions are logged so none escape the continuation.
        /// </summary>
        private void StatusWorkerCompleted(Task<WorkerThreadResult> task)
        {
            // This case is reached only when the token canceled the task before DoWork ran, so
            // there is no result to read.
            if (task.IsCanceled)
            {
                var cancelledWorkerData = task.AsyncState as WorkerThreadData;
                if (cancelledWorkerData?.StatusDataRequestItems != null)
                {
                    ClearTaskDataForBatch(cancelledWorkerData.TaskGuid, cancelledWorkerData.StatusDataRequestItems.Select(x => x.DeploymentIdentifier));
                }
                return;
            }

            try
            {
                var statusData = task.Result.StatusData;
                var error = task.Result.Error;
                var canceled = task.Result.Canceled;
                var statusDataToFetch = task.Result.StatusDataToFetch;
                var requests = task.Result.StatusDataRequestItems;

                // After disposal, fetched data is disposed instead of cached, and no events are
                // raised.
                if (IsDisposed)
                {
                    DisposeStatusData(statusData);
                    return;
                }

                if (Logging.IsDebugEnabled)
                {
                    var queuedCount = 0;
                    var processingCount = 0;
                    lock (_lock)
                    {
                        queuedCount = _currentMachineWorkers.Values.Count(s => s.IsQueued);
                        processingCount = _currentMachineWorkers.Count - queuedCount;
                    }
                    Logging.Logger.DebugFormat("Status request completed or canceled. Canceled = {0}, Number queued items = {1}, Number processing = {2}", canceled, queuedCount, processingCount);
                }

                // The registration is cleared before events are raised, so handlers see the
                // machine as no longer in a batch.
                if (requests != null)
                {
                    ClearTaskDataForBatch(((WorkerThreadData)task.AsyncState).TaskGuid, requests.Select(x => x.DeploymentIdentifier));
                }

                if (canceled)
                {
                    foreach (var request in requests)
                    {
                        OnStatusCanceled(new MachineStatusDataRequestEventArgs(request));
                    }
                    DisposeStatusData(statusData);
                }
                else if (task.Exception != null || error != null)
                {
                    // A task exception takes precedence over the captured error. Either way, an
                    // AggregateException is unwrapped to its first inner exception.
                    Exception innerError = null;
                    if (task.Exception != null)
                    {
                        innerError = task.Exception.InnerException;
                    }
                    else if (error is AggregateException)
                    {
                        innerError = ((AggregateException)error).InnerException;
                    }
                    else if (error != null)
                    {
                        innerError = error;
                    }

                    // When the retriever threw, statusData is the empty list DoWork started with,
                    // so this logs "0 items.".
                    var description = statusData.Count() == 1
                        ? statusData.First().StatusRequest.DeploymentIdentifier.Name + " (" + statusData.First().StatusRequest.DeploymentIdentifier.UniqueId + ")."
                        : statusData.Count() + " items.";
                    Logging.Logger.Warn("Error while retrieving status for " + description, innerError);

                    foreach (var request in requests)
                    {
                        OnStatusError(new MachineStatusDataRequestErrorEventArgs(request, innerError));
                    }
                }
                else
                {
                    // Tracks ids already updated from this result. The first entry for an id
                    // replaces the cached list and its old entries are disposed, while later
                    // entries for the same id are appended. Example: with cached [old] and results
                    // d1 and d2 for id A, the cache becomes [d1, d2] and old is disposed.
                    var refreshedIds = new HashSet<Guid>();
                    foreach (var data in statusData)
                    {
                        // Entries that lack every requested item are reported as errors and are
                        // not cached.
                        if (StatusDataRetrievedSuccessfully(statusDataToFetch, data))
                        {
                            var uniqueId = data.StatusRequest.DeploymentIdentifier.UniqueId;
                            ICollection<MachineStatusData> existingData = null;
                            List<MachineStatusData> oldEntries = null;
                            lock (_lock)
                            {
                                var updatedData = new List<MachineStatusData>();
                                if (_receivedStatusData.TryGetValue(uniqueId, out existingData))
                                {
                                    if (refreshedIds.Contains(uniqueId)) updatedData.AddRange(existingData);
                                    else oldEntries = existingData.ToList();
                                }
                                refreshedIds.Add(uniqueId);
                                updatedData.Add(data);
                                _receivedStatusData[uniqueId] = updatedData;
                            }

                            // Old entries are disposed outside the lock. A new list replaces the
                            // cached one, so lists already returned by FindMachineStatus are not
                            // modified.
                            DisposeStatusData(oldEntries);
                            OnStatusReceived(new MachineStatusDataEventArgs(data));
                        }
                        else
                        {
                            var machineDescription = data.StatusRequest.DeploymentIdentifier.Name + " (" + data.StatusRequest.DeploymentIdentifier.UniqueId + ")";
                            var notFoundError = new Exception("Status data was not found for " + machineDescription);
                            OnStatusError(new MachineStatusDataRequestErrorEventArgs(data.StatusRequest, notFoundError));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Unexpected exception in StatusWorkerCompleted", ex);
            }
        }

        public event EventHandler<MachineStatusDataEventArgs> StatusReceived;
        protected virtual void OnStatusReceived(MachineStatusDataEventArgs e)
        {
            StatusReceived?.Invoke(this, e);
        }

        public event EventHandler<MachineStatusDataRequestEventArgs> StatusCanceled;
        protected virtual void OnStatusCanceled(MachineStatusDataRequestEventArgs e)
        {
            StatusCanceled?.Invoke(this, e);
        }

        public event EventHandler<MachineStatusDataRequestErrorEventArgs> StatusError;
        protected virtual void OnStatusError(MachineStatusDataRequestErrorEventArgs e)
        {
            StatusError?.Invoke(this, e);
        }

        public event EventHandler<MachineStatusDataRequestEventArgs> StatusRequestQueued;
        protected virtual void OnStatusRequestQueued(MachineStatusDataRequestEventArgs e)
        {
            StatusRequestQueued?.Invoke(this, e);
        }

        public event EventHandler<MachineStatusDataRequestEventArgs> StatusRequestQuerying;
        protected virtual void OnStatusRequestQuerying(MachineStatusDataRequestEventArgs e)
        {
            StatusRequestQuerying?.Invoke(this, e);
        }

        /// <summary>
        /// Returns the cached list itself, or null when nothing is cached. Its entries are disposed
        /// once a later result replaces them or the cache is cleared.
        /// </summary>
        public IEnumerable<MachineStatusData> FindMachineStatus(Machine machine)
        {
            ICollection<MachineStatusData> statusData = null;
            lock (_lock)
            {
                _receivedStatusData.TryGetValue(machine.UniqueId, out statusData);
            }
            return statusData;
        }

        /// <summary>
        /// Accepts null, so callers can pass oldEntries even when nothing was replaced.
        /// </summary>
        private static void DisposeStatusData(IEnumerable<MachineStatusData> statusData)
        {
            if (statusData == null) return;

            foreach (var data in statusData)
            {
                data.Dispose();
            }
        }

        /// <summary>
        /// Reads shared dictionaries without locking, so callers must already hold _lock. It
        /// returns null when the identifier is unmapped or its batch has been removed.
        /// </summary>
        private TaskData TaskDataForDeploymentIdentifier(DeploymentIdentifier deploymentIdentifier)
        {
            TaskData taskData = null;
            Guid taskGuid;
            if (_deploymentIdentifierToTaskGuidMap.TryGetValue(deploymentIdentifier, out taskGuid))
            {
                _currentMachineWorkers.TryGetValue(taskGuid, out taskData);
            }
            return taskData;
        }

        /// <summary>
        /// The worker entry is removed even when deploymentIdentifiers is null. The Guid comparison
        /// keeps a newer batch's mapping for the same machine intact.
        /// </summary>
        private void ClearTaskDataForBatch(Guid taskGuid, IEnumerable<DeploymentIdentifier> deploymentIdentifiers)
        {
            lock (_lock)
            {
                _currentMachineWorkers.Remove(taskGuid);
                if (deploymentIdentifiers == null) return;

                foreach (var deploymentIdentifier in deploymentIdentifiers)
                {
                    Guid mappedGuid;
                    if (_deploymentIdentifierToTaskGuidMap.TryGetValue(deploymentIdentifier, out mappedGuid) && mappedGuid == taskGuid)
                    {
                        _deploymentIdentifierToTaskGuidMap.Remove(deploymentIdentifier);
                    }
                }
            }
        }

        /// <summary>
        /// Succeeds when any requested item arrived. Example: with Status and Screenshot requested,
        /// a null status and a present screenshot give true. With neither flag set, the result is
        /// false.
        /// </summary>
        private bool StatusDataRetrievedSuccessfully(StatusDataItems dataToRetrieve, MachineStatusData statusData)
        {
            var success = false;
            if ((dataToRetrieve & StatusDataItems.Status) != 0)
            {
                success = statusData.StatusElement != null;
            }
            if ((dataToRetrieve & StatusDataItems.Screenshot) != 0)
            {
                success |= statusData.Screenshot != null;
            }
            return success;
        }

        /// <summary>
        /// Callers must hold _lock. Running workers are only signaled, and their completions see
        /// the instance state afterward.
        /// </summary>
        private void Clear()
        {
            foreach (var taskData in _currentMachineWorkers.Values)
            {
                taskData.CancelToken?.Cancel();
            }
            _currentMachineWorkers.Clear();
            _deploymentIdentifierToTaskGuidMap.Clear();

            foreach (var statusDataList in _receivedStatusData.Values)
            {
                foreach (var statusData in statusDataList)
                {
                    statusData.Dispose();
                }
            }
            _receivedStatusData.Clear();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finalization also goes through Dispose(false), which takes the lock and disposes cached
        /// data.
        /// </summary>
        ~MachineStatusRetriever()
        {
            Dispose(false);
        }

        public bool IsDisposed
        {
            get
            {
                lock (_lock)
                {
                    return _isDisposed;
                }
            }
        }

        /// <summary>
        /// Idempotent under the lock. The first call sets the flag and clears state, and later
        /// calls return at once. The disposing flag does not change the behavior.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (_lock)
            {
                if (_isDisposed) return;

                _isDisposed = true;
                Clear();
            }
        }
    }
}
