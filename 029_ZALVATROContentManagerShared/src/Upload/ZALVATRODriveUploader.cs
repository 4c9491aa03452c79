/*
 * Uploads one file through a drive client when the base uploader calls Start. The upload first
 * checks the storage quota, then blocks on the client's async upload. Along the way it maps client
 * state events and progress reports onto the uploader's State and progress events. Success sets
 * Location with the connection's credentials and raises OnComplete. Failure sets ErrorMessage and
 * raises OnError. Dispose(true) cancels the shared token, which ends an in-flight upload in the
 * Canceled state without raising either event.
 */
using ContentManager.DataModel;
using ZalvaTro.DriveClient;
using System;
using System.Linq;
using System.Threading;

namespace ZALVATRO.ContentManagerShared.Upload
{
	public class ZalvatroDriveUploader : FileUploader
    {
        private readonly SftpConnectionProperties _connectionProperties;
		private readonly IZalvatroDriveClient _driveClient;
		private readonly CancellationTokenSource _cancelTokenSource;
		private readonly string _name;
		private readonly string _description;
		private readonly string _instanceType;
		/// <summary>
		/// The highest progress value logged so far, used to throttle debug logging.
		/// </summary>
		private int _lastProgress;

		/// <summary>
		/// Initializes a new instance of ZalvatroDriveUploader using specified parameters.
		/// </summary>
		/// <param name="id">The ID number which uniquely identifies the file being uploaded.</param>
		/// <param name="uploadedFile">The file to upload to ZALVATRO Drive.</param>
		/// <param name="connectionProperties">ZALVATRO Drive connection information.</param>
		/// <param name="name">The user defined art work item name to be associated with the file.</param>
		/// <param name="description">The user defined description of the art work item to be associated with the file.</param>
		/// <param name="driveClient">Optional parameter allowing for a IZalvatroDriveClient mock object to be injected.</param>
		public ZalvatroDriveUploader(string id, IUploadFile uploadedFile,
			SftpConnectionProperties connectionProperties, string name, string description, string instanceType,
			IZalvatroDriveClient driveClient = null)
			: base(id, uploadedFile)
        {
            _connectionProperties = connectionProperties;
			_name = name;
			_description = description;
			_instanceType = instanceType;
			// Uses an injected client if one is given; otherwise builds a client from the
			// connection host name and credentials.
			_driveClient = driveClient ?? new ZalvatroDriveClient(_connectionProperties.Hostname, _connectionProperties.Username, _connectionProperties.Password);
			_cancelTokenSource = new CancellationTokenSource();
        }

		public string ZalvatroDriveServerUrl
        {
            get { return _connectionProperties.Hostname; }
        }

        protected override void Dispose(bool disposing)
        {
			if (disposing)
			{
				// Cancels the token passed to both the quota fetch and the upload. A running
				// upload then ends through the OperationCanceledException handler.
				_cancelTokenSource.Cancel();
			}
        }

        protected override void Start(object arg)
        {
            try
            {
                ZalvatroDriveUpload();
            }
            catch (Exception e)
            {
                // ZalvatroDriveUpload catches its own failures inside its try block. This handler
                // therefore sees only what escapes that block: the state change made before the
                // try, or an exception thrown from the upload's handlers.
                lock (_lock)
                {
                    State = UploadState.Error;
                    Logging.Logger.Error("Error while connecting and uploading to ZALVATRO Drive server.", e);
                    ErrorMessage = e.Message;
					OnProgress(0);
                }
                OnError(e);
            }
        }

        private void ZalvatroDriveUpload()
        {
			State = UploadState.Connecting;

			try
			{
				// First() throws when there are no files. The general handler below catches this
				// and sets the Error state.
				IUploadFile uploadFile = _files.First();

				QuotaReport quotaReport = null;
				// GetResult rethrows the original exception instead of an AggregateException. That
				// lets the OperationCanceledException handler match.
				quotaReport = _driveClient.FetchQuotaReportAsync(_instanceType, _cancelTokenSource.Token).GetAwaiter().GetResult();
				// Only usage already recorded is compared, not the size of this file. For example,
				// 100 bytes used with a maximum of 100 fails here. A null report skips the check.
				if (quotaReport != null && quotaReport.BytesUsed >= quotaReport.MaxBytes)
				{
					throw new QuotaExceededException(quotaReport.BytesUsed, quotaReport.MaxBytes);
				}

				UploadRequest uploadRequest = new UploadRequest
				{
					FileName = uploadFile.FileName,
					ContentLength = uploadFile.ContentLength,
					InputStream = uploadFile.InputStream,
					Title = _name,
					Description = _description,
					InstanceType = _instanceType,
					DownloadUrl = uploadFile.DownloadUrl?.Path
				};

				// Subscribed just before the upload and removed in finally, so every exit path
				// detaches the handler.
				_driveClient.StateChanged += DriveClient_StateChanged;
				// Reset so that log throttling starts fresh for each upload.
				_lastProgress = 0;
                // Progress<T> invokes the callback through the synchronization context captured
                // here, or the thread pool when there is none. Reports therefore arrive on a
                // thread other than the upload's.
                IProgress<int> progress = new Progress<int>(x => ReportProgressChanged(x));
				string location = _driveClient.UploadFileAsync(uploadRequest, progress, _cancelTokenSource.Token).GetAwaiter().GetResult();

				Location = new DynamicUrl(location)
				{
					Username = _connectionProperties.Username,
					Password = _connectionProperties.Password,
					DeploymentBehavior = DeploymentBehavior.AlwaysInclude
				};

				lock (_lock)
				{
					State = UploadState.Complete;
				}

				OnComplete();
			}
			catch (OperationCanceledException)
			{
				Logging.Logger.Info("Uploading file to ZALVATRO Drive was canceled.");

				lock (_lock)
				{
					State = UploadState.Canceled;
				}
			}
			catch (Exception ex)
			{
				Logging.Logger.Error("Error while uploading file to ZALVATRO Drive.", ex);

				lock (_lock)
				{
					ErrorMessage = ex.Message;
					State = UploadState.Error;
				}

				OnError(ex);
			}
			finally
			{
				_driveClient.StateChanged -= DriveClient_StateChanged;
			}
		}

		private void DriveClient_StateChanged(object sender, StateChangedEventArgs e)
		{
			// Only Connecting and Executing change State. Any other client state leaves it as it
			// was.
			switch (e.State)
			{
				case ZalvatroDriveClientState.Connecting:
					State = UploadState.Connecting;
					break;
				case ZalvatroDriveClientState.Executing:
					State = UploadState.Uploading;
					break;
			}
		}

		/// <summary>
		/// Primarily for tests but not marked internal so that UI can access this.
		/// </summary>
		public void ReportProgressChanged(int progress)
        {
			// Logs only multiples of 5 above the last logged value. For example, reports 3, 5, 5,
			// 7 and 10 log 5 and 10. Every report still reaches OnProgress.
			if (progress % 5 == 0 && progress > _lastProgress)
			{
				_lastProgress = progress;
				Logging.Logger.DebugFormat("Upload progress is {0}", progress);
			}

			OnProgress(progress);
		}
	}
}
