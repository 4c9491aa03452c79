/*
 * Uploads the player's log files to the services host in the background and reports the outcome
 * through broadcast messages. ExecuteAsync checks the connection settings and hands off to a task
 * that rolls the logs, makes sure the player is registered, and starts one LogClient. That
 * client's events drive the rest of the work. Ready gathers the files and starts the upload, and
 * FileUploaded records the time, deletes the sent files and runs CleanDevice. Error either
 * re-registers once or counts a retry. The LogClient is held in a field guarded by the shared
 * Lock, a second one is refused while it exists, and DisposeLogClient tears it down after each
 * outcome.
 */
using System;
using System.IO;
using System.Linq;
using ZalvaTro.Base;
using ZalvaTro.WebServicesClient;
using ZalvaTro.WebServicesShared;
using ContentManager.DataModel;
using ContentManager.Util;
using ErrorEventArgs = ZalvaTro.WebServicesShared.ErrorEventArgs;

namespace ContentPlayerService
{
    internal class LogUploader : ZalvatroServicesUploaderBase, IDisposable
    {
        /// <summary>
        /// Scheduled uploads give up after this many failed attempts in one time window; uploads
        /// started by a command are not counted.
        /// </summary>
        private const int MaxLogUploadAttemptCount = 3;

        private readonly TimeSpan LogUploadRetryInterval = TimeSpan.FromMinutes(15);

        private LogClient _logClient;
        /// <summary>
        /// Counts failed scheduled attempts in the current window. LogUploadTime adds it in through
        /// TimeSpanMultiply, and it goes back to zero once the limit is passed.
        /// </summary>
        private int _logUploadRetryCount;
        private PlayerWebApiClient _playerClient;
        private bool _fromCommand;
        private LogFileType _logTypes;
        /// <summary>
        /// Reset on each ExecuteAsync call, so each upload request may re-register the player at
        /// most once.
        /// </summary>
        private bool _reRegistrationTried;
        /// <summary>
        /// Holds the exact list handed to the client, so that only those files are deleted after a
        /// successful upload.
        /// </summary>
        private string[] _uploadFiles;

        private readonly LogFileProcessor _logFileProcessor;

        public LogUploader(ZalvatroServicesUploadManager zalvatroSvcsUploader, LogFileProcessor logFileProcessor)
            : base(zalvatroSvcsUploader)
        {
            _logFileProcessor = logFileProcessor;
        }

        public void ExecuteAsync(bool fromCommand, bool sendAllLogs)
        {
            if (ConnectionProperties == null)
            {
                var message = "Can't upload logs: ZalvaTro Services connection properties not set.";
                Logging.Logger.Error(message);
                BroadcastMessage("LogUpload", message, null, isError: true);
                return;
            }

            // Uses LogFileType.ALL when every log is requested and player logs otherwise; the same
            // choice is used for rolling here and again in the Ready handler.
            _logTypes = sendAllLogs ? LogFileType.ALL : LogFileType.Player;
            _reRegistrationTried = false;

            // Returns at once; failures inside the task are logged and broadcast by
            // ExecuteLogUpload rather than reaching the caller.
            System.Threading.Tasks.Task.Factory.StartNew(() => ExecuteLogUpload(fromCommand, rollLogFiles: true));
        }

        private void ExecuteLogUpload(bool fromCommand, bool rollLogFiles)
        {
            try
            {
                if (rollLogFiles)
                    _logFileProcessor.RollMonitorAndPlayerLogFiles(_logTypes);

                var props = ConnectionProperties;

                lock (Lock)
                {
                    // The player client is created on first use and then reused for later uploads.
                    if (_playerClient == null)
                        _playerClient = CreateZalvaTroServicesPlayerClient(props);
                }

                // Called outside the lock, so the registration work does not hold Lock.
                var playerProfile = EnsurePlayerRegistered(_playerClient, props);
                
                lock (Lock)
                {
                    // A request that arrives while an upload is running is refused rather than
                    // queued.
                    if (_logClient != null)
                    {
                        string message = "Can't upload logs: Log upload client is already in use.";
                        Logging.Logger.Error(message);
                        BroadcastMessage("LogUpload", message, null, isError: true);
                        return;
                    }

                    _fromCommand = fromCommand;

                    string domain, userName;
                    props.GetDomainAndUser(out domain, out userName);
                    _logClient = new LogClient(
                        props.Hostname.Trim(),
                        string.IsNullOrWhiteSpace(domain) ? userName : domain + @"\" + userName,
                        password: props.Password);

                    _logClient.Canceled += LogClient_Canceled;
                    _logClient.Error += LogClient_Error;
                    _logClient.FileUploaded += LogClient_FileUploaded;
                    _logClient.Ready += LogClient_Ready;

                    if (Logging.IsDebugEnabled)
                        Logging.Logger.Debug("Uploading logs to ZalvaTro Services at " + props.Hostname + ".");

                    // Started while Lock is held; from here on, the event handlers carry the
                    // upload forward.
                    _logClient.StartAsync(playerProfile);
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error setting up log upload.", ex);
                BroadcastMessage("LogUpload", "Error setting up log upload: " + ex.Message, null, isError: true);
            }
        }

        public TimeSpan LogUploadTime(TimeWindow window, double sendLogsWindowFraction)
        {
            // TimeOfDay drops the date, so a result past midnight wraps to an early time of day
            // rather than moving to the next day.
            return (DateTime.Today
                    + window.TimeFromFraction(sendLogsWindowFraction)
                    + LogUploadRetryInterval.TimeSpanMultiply(_logUploadRetryCount)).TimeOfDay;
        }

        private void LogClient_Canceled(object sender, EventArgs e)
        {
            DisposeLogClient();
        }

        private void LogClient_Error(object sender, ErrorEventArgs e)
        {
            // Read first, because the re-registration path starts a new upload that overwrites
            // _fromCommand.
            var fromCommand = _fromCommand;

            // When players are decommissioned, they are not automatically removed from the server.
            // Plus, players are also not automatically removed if they are deleted.
            // Almost certainly this error wasn't caused if they're still decommissioned.
            // Therefore, if the content upload gets a response with a status code of 400 (Bad Request)
            // assume the player isn't on the server anymore and re-try the upload with a fresh profile.

            var responseException = e.Error as BasicHttpResponseException;
            // Any other exception type or status code takes the ordinary error path below.
            if (responseException != null && responseException.StatusCode == System.Net.HttpStatusCode.BadRequest && !_reRegistrationTried)
            {
                _reRegistrationTried = true;
                Logging.Logger.Info("Log upload: Player not registered on server. Attempting to re-register.");
                ZalvatroServicesManager.ClearPlayerRegistrationInfo();
                DisposeLogClient();
                // Retries at once without rolling logs again. Only one re-registration is tried per
                // upload request; a further BadRequest is handled as an ordinary error.
                ExecuteLogUpload(fromCommand, rollLogFiles: false);
            }
            else
            {
                if (fromCommand)
                {
                    Logging.Logger.Error("Log upload error.", e.Error);
                }
                else
                {
                    // For example, a count of 3 makes tryCount 4, which exceeds the limit of 3 and
                    // is reset to 0 so the next window starts fresh. A count of 0 logs attempt 1
                    // of 3.
                    int tryCount = _logUploadRetryCount + 1;
                    if (tryCount > MaxLogUploadAttemptCount)
                    {
                        tryCount = 0;
                        Logging.Logger.Error("Log upload error: Exceeded maximum allowed attempts. Giving up for this time window.", e.Error);
                    }
                    else
                    {
                        Logging.Logger.Error(string.Format("Log upload error: retry attempt {0} of {1}.", tryCount, MaxLogUploadAttemptCount), e.Error);
                    }
                    // Schedule the next attempt.
                    _logUploadRetryCount = tryCount;
                }

                BroadcastMessage("LogUpload", String.Empty, e.Error, isError: true);
                DisposeLogClient();
            }
        }

        private void LogClient_Ready(object sender, EventArgs e)
        {
            // The sender is the client that raised the event, and it may already have been
            // disposed by another path.
            LogClient logClient = (LogClient)sender;

            if (logClient.IsDisposed)
            {
                DisposeLogClient();
                return;
            }

            if (Logging.IsDebugEnabled)
                Logging.Logger.Debug("Log client ready.");

            try
            {
                // A failure here is reported but does not stop the upload; whatever files are
                // present are still sent.
                Logging.RollLog(Paths.LocalContentPlayerServiceLogUploadPath, _logTypes);
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error rolling logs.", ex);
                BroadcastMessage("LogUpload", "Error rolling logs: " + ex.Message, null, isError: true);
            }

            // An empty list means there is nothing to send, so the client is released at once.
            var filePaths = _logFileProcessor.AllLogUploadFiles;
            if (filePaths.Any())
            {
                _uploadFiles = filePaths.ToArray();
                logClient.UploadFilesAsync(_uploadFiles);
                return;
            }

            DisposeLogClient();
        }

        private void LogClient_FileUploaded(object sender, EventArgs e)
        {
            const string  message = "Logs sent.";
            
            if (Logging.IsDebugEnabled)
                Logging.Logger.Debug(message);

            BroadcastMessage("LogUpload", message, null, isError: false);

            // Only update this datum if files have been uploaded AND there were no errors.
            ZalvatroServicesManager.UpdateWhenLogsLastSent(DateTime.Now);

            // Deletes only the files in the upload list taken for this client. Failures are logged
            // per file so the rest still go.
            foreach (var path in _uploadFiles ?? new string[0])
            {
                try
                {
                    File.Delete(path);
                }
                catch (Exception ex)
                {
                    Logging.Logger.Error("Failed to delete uploaded log.", ex);
                }
            }

            // Released after the deletes, so a new upload cannot pick up the files being removed.
            DisposeLogClient();

            // Delete olds logs after uploading to help manage disk space
            CleanDevice(true);
        }

        #region IDisposable Implementation

        /// <summary>
        /// Declared with new, so it runs only when called through a LogUploader reference; it
        /// releases any active log client.
        /// </summary>
        public new void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer passes false, which skips touching the log client.
        /// </summary>
        ~LogUploader()
        {
            Dispose(false);
        }
        
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeLogClient();
            }
        }

        /// <summary>
        /// The field is swapped to null under Lock, so when several handlers race, only one of them
        /// receives the client to unhook and dispose. The handlers are removed before Dispose so
        /// the client's later events no longer reach this object.
        /// </summary>
        private void DisposeLogClient()
        {
            LogClient tmpClienet;

            lock (Lock)
            {
                tmpClienet = _logClient;
                _logClient = null;
            }

            if (tmpClienet != null)
            {
                tmpClienet.Canceled -= LogClient_Canceled;
                tmpClienet.Error -= LogClient_Error;
                tmpClienet.FileUploaded -= LogClient_FileUploaded;
                tmpClienet.Ready -= LogClient_Ready;
                tmpClienet.Dispose();
            }
        }
        #endregion
    }
}
