/*
 * Uploads the player's logs to the remote service, either on command or on a schedule with
 * retries. ExecuteAsync picks the log set, then the setup step rolls logs into the upload folders,
 * makes sure the player is registered and starts a LogClient; the rest happens in that client's
 * events. Ready rolls the service log, takes a snapshot of the upload files and sends them;
 * FileUploaded deletes exactly that snapshot; Error and Canceled release the client. Only one
 * client may exist at a time, guarded by the base class Lock, and scheduled failures raise a retry
 * count that pushes LogUploadTime later.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ContentManager.Util;
using ZalvaTro.WebServicesClient;
using ZalvaTro.WebServicesShared;
using ContentPaths = ContentManager.Util.Paths;
using ErrorEventArgs = ZalvaTro.WebServicesShared.ErrorEventArgs;
using static Logging;

namespace ZALVATRO.ContentPlayerTasks
{
    internal class LogUploader : ZalvatroServicesUploaderBase, IDisposable
    {
        /// <summary>
        /// After a fourth failure in a row the retry count falls back to 0.
        /// </summary>
        private const int MaxLogUploadAttemptCount = 3;
        private LogClient _logClient;
        /// <summary>
        /// Each scheduled retry moves the upload time later by this interval times the retry count.
        /// </summary>
        private readonly TimeSpan LogUploadRetryInterval = TimeSpan.FromMinutes(15);
        /// <summary>
        /// Stays between 0 and MaxLogUploadAttemptCount; changed only by errors on uploads not
        /// started from a command.
        /// </summary>
        private int _logUploadRetryCount;
        private PlayerWebApiClient _playerClient;
        readonly LogFileProcessor _logFileProcessor;
        /// <summary>
        /// Read by LogClient_Error to tell command-started uploads from scheduled ones.
        /// </summary>
        bool _fromCommand;
        private ZalvaTro.Base.LogFileType _logTypes;
        /// <summary>
        /// The file list taken in LogClient_Ready; only these files are deleted once the upload
        /// succeeds.
        /// </summary>
        private string[] _uploadFiles;
        /// <summary>
        /// Reset by every ExecuteAsync call, so each upload request allows one re-registration
        /// attempt.
        /// </summary>
        private bool _reRegistrationTried;

        public LogUploader(ZalvatroServicesUploadManager zalvatroSvcsUploader, LogFileProcessor logFileProcessor)
            : base(zalvatroSvcsUploader)
        {
            _logFileProcessor = logFileProcessor;
        }

        public async Task ExecuteAsync(bool fromCommand, bool sendAllLogs)
        {
            // Without connection properties nothing is rolled and no client is created.
            if (ConnectionProperties == null)
            {
                var message = "Can't upload logs: ZalvaTro Services connection properties not set.";
                Logging.Logger.Error(message);
                BroadcastMessage("LogUpload", message, null, true);
                return;
            }

            // sendAllLogs false limits the roll and the later selection to the Reporting logs.
            _logTypes = sendAllLogs ? ZalvaTro.Base.LogFileType.All : ZalvaTro.Base.LogFileType.Reporting;
            _reRegistrationTried = false;

            await ExecuteLogUploadAsync(fromCommand, true);
        }

        private async Task ExecuteLogUploadAsync(bool fromCommand, bool rollLogFiles)
        {
            try
            {
                if (rollLogFiles)
                {
                    // The re-registration retry passes false here so the logs already rolled for
                    // this request are not rolled again.
                    _logFileProcessor.RollMonitorAndPlayerLogFiles(_logTypes);
                }

                var zalvatroServicesConnectionProperties = ConnectionProperties;

                ZalvaTro.WebServicesShared.PlayerProfile zalvatroServicesPlayerProfile;
                // The player client is created once and reused by later uploads.
                lock (Lock)
                {
                    if (_playerClient == null)
                        _playerClient = CreateZalvaTroServicesPlayerClient(zalvatroServicesConnectionProperties);
                }

                // Awaited outside the lock because C# does not allow await inside a lock block.
                zalvatroServicesPlayerProfile =
                    await EnsurePlayerRegisteredAsync(_playerClient, zalvatroServicesConnectionProperties);

                lock (Lock)
                {
                    // A non-null client means an upload is still running, so this one is refused
                    // rather than replacing it.
                    if (_logClient != null)
                    {
                        var message = "Can't upload logs: Log upload client is already in use.";
                        Logging.Logger.Error(message);
                        BroadcastMessage("LogUpload", message, null, true);
                        return;
                    }

                    _fromCommand = fromCommand;

                    string domain;
                    string userName;
                    zalvatroServicesConnectionProperties.GetDomainAndUser(out domain, out userName);
                    // Example: domain "DOM" and user "player" give "DOM\player"; a blank domain
                    // gives just "player".
                    var uploadUser = string.IsNullOrWhiteSpace(domain) ? userName : domain + "\\" + userName;

                    _logClient = new LogClient(zalvatroServicesConnectionProperties.Hostname.Trim(),
                                    uploadUser,
                                    zalvatroServicesConnectionProperties.Password,
                                    ClientFactory);
                    // Handlers are attached before StartAsync, so events from the start are
                    // already routed here.
                    _logClient.Canceled += LogClient_Canceled;
                    _logClient.Error += LogClient_Error;
                    _logClient.FileUploaded += LogClient_FileUploaded;
                    _logClient.Ready += LogClient_Ready;

                    if (Logging.IsDebugEnabled)
                    {
                        Logging.Logger.Debug(
                            "Uploading logs to ZalvaTro Services at " + zalvatroServicesConnectionProperties.Hostname + ".");
                    }

                    // Not awaited; the outcome arrives through the Ready, FileUploaded, Error and
                    // Canceled events.
                    _logClient.StartAsync(zalvatroServicesPlayerProfile);
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error setting up log upload.", ex);
                BroadcastMessage("LogUpload", "Error setting up log upload: " + ex.Message, null, true);
            }
        }

        public TimeSpan LogUploadTime(ContentManager.DataModel.TimeWindow window, double sendLogsWindowFraction)
        {
            // Example: if the fraction maps to 02:00 and two retries have failed, the result is
            // 02:30; TimeOfDay wraps past midnight, so 23:50 plus 15 minutes gives 00:05.
            return (DateTime.Today + window.TimeFromFraction(sendLogsWindowFraction) +
                    TimeUtil.TimeSpanMultiply(LogUploadRetryInterval, _logUploadRetryCount)).TimeOfDay;
        }

        private void LogClient_Canceled(object sender, EventArgs e)
        {
            DisposeLogClient();
        }

        private void LogClient_Error(object sender, ErrorEventArgs e)
        {
            // Captured before the client is released, because a new upload could overwrite the
            // field.
            var invokedFromCommand = _fromCommand;

            // A Bad Request reply is taken to mean the player is unregistered: registration is
            // cleared and the upload started again without rolling, once per upload request; a
            // further Bad Request is handled as an ordinary error.
            if (e.Error is BasicHttpResponseException zalvatroServicesErrorResponse &&
                zalvatroServicesErrorResponse.StatusCode == System.Net.HttpStatusCode.BadRequest && !_reRegistrationTried)
            {
                _reRegistrationTried = true;
                Logging.Logger.Info("Log upload: Player not registered on server. Attempting to re-register.");
                ZalvatroServicesManager.ClearPlayerRegistrationInfo();
                DisposeLogClient();
                // Retried once only (_reRegistrationTried); the logs were already rolled for this request
                var retry = ExecuteLogUploadAsync(invokedFromCommand, false);
                return;
            }

            // Command-started uploads are only logged and never change the scheduled retry count.
            if (invokedFromCommand)
            {
                Logging.Logger.Error("Log upload error.", e.Error);
            }
            else
            {
                // Trace: failures move the count 0 to 1, 2, 3; the next gives 4, which exceeds 3,
                // so the count is reset to 0 and the window is given up.
                var attemptCount = _logUploadRetryCount + 1;
                if (attemptCount > MaxLogUploadAttemptCount)
                {
                    attemptCount = 0;

                    Logging.Logger.Error("Log upload error: Exceeded maximum allowed attempts. Giving up for this time window.", e.Error);
                }
                else
                {
                    Logging.Logger.Error(string.Format("Log upload error: retry attempt {0} of {1}.", attemptCount, MaxLogUploadAttemptCount), e.Error);
                }

                _logUploadRetryCount = attemptCount;
            }

            // Either path broadcasts the error and then releases the client.
            BroadcastMessage("LogUpload", string.Empty, e.Error, true);
            DisposeLogClient();
        }

        private void LogClient_Ready(object sender, EventArgs e)
        {
            // The sender may be a client already released by another event; it is then dropped
            // without uploading.
            var logClient = sender as LogClient;
            if (logClient == null || logClient.IsDisposed)
            {
                DisposeLogClient();
                return;
            }

            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Log client ready.");
            }

            try
            {
                // The service log is rolled here, just before the file snapshot, so it is
                // included; a failed roll is reported but the upload goes on with what is there.
                Logging.RollLog(ContentPaths.LocalContentPlayerServiceLogUploadPath, _logTypes);
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error rolling logs.", ex);

                BroadcastMessage("LogUpload", "Error rolling logs: " + ex.Message, null, true);
            }

            var filesToUpload = _logFileProcessor.AllLogUploadFiles;
            if (filesToUpload.Any())
            {
                // Fixing the list now means files written after this point are neither uploaded
                // nor deleted.
                _uploadFiles = filesToUpload.ToArray();
                logClient.UploadFilesAsync(_uploadFiles);
            }
            else
            {
                // With nothing to send, the client is released so a later upload can start.
                DisposeLogClient();
            }
        }

        private void LogClient_FileUploaded(object sender, EventArgs e)
        {
            var message = "Logs sent.";

            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug(message);
            }

            BroadcastMessage("LogUpload", message, null, false);

            ZalvatroServicesManager.UpdateWhenLogsLastSent(DateTime.Now);

            // Only the files in the upload list taken for this client are deleted.
            var allLogUploadFiles = _uploadFiles ?? new string[0];
            foreach (var fileName in allLogUploadFiles)
            {
                try
                {
                    System.IO.File.Delete(fileName);
                }
                catch (Exception ex)
                {
                    Logging.Logger.Error("Failed to delete uploaded log.", ex);
                }
            }

            // The client is cleared after deleting files, so a new upload cannot pick them up.
            DisposeLogClient();

            CleanDevice(true);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~LogUploader()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            // On the finalizer path no other object is touched, since the client may itself
            // already be finalized.
            if (!disposing)
                return;

            DisposeLogClient();
        }

        #endregion

        /// <summary>
        /// The client is swapped out under the lock so that only one caller gets it and disposes
        /// it, even if several events call this at once; handlers are detached first so it can no
        /// longer reach this object.
        /// </summary>
        private void DisposeLogClient()
        {
            LogClient disposedClient;
            lock (Lock)
            {
                disposedClient = _logClient;
                _logClient = null;
            }

            if (disposedClient == null)
                return;

            disposedClient.Canceled -= LogClient_Canceled;
            disposedClient.Error -= LogClient_Error;
            disposedClient.FileUploaded -= LogClient_FileUploaded;
            disposedClient.Ready -= LogClient_Ready;
            disposedClient.Dispose();
        }
    }
}
