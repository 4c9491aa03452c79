using ContentManager.DataModel;
using ContentManager.Util;
using ZALVATRO.CloudClient.ContentLibrary;
using ZalvaTro.WebServicesClient;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVATRO.ContentManagerShared.Upload
{
	public class ZalvatroCloudUploader : FileUploader
	{
		private string? _objectIdForDelete;
        
		private string ZalvatroCloudUrl { get; }
		private readonly IContentLibraryClient CloudClient;
		private CancellationTokenSource CancelTokenSource { get; }

		#region Cloud to Cloud upload parameters
		private string Name { get; }
		private string Description { get; }
		private string ParentFolderId { get; }
		#endregion

		// For logging only
		private int _lastProgress;

		/// <param name="name">Name of the file on ZALVATRO Cloud</param>
		/// <param name="description">Description of the file</param>
		public ZalvatroCloudUploader(string id, IUploadFile uploadedFile, SftpConnectionProperties connectionProperties, ZalvaTro.Download.Cache.IDownloadContext downloadContext, Guid companyId, string? name, string? description) : base(id, uploadedFile)
		{
			this.ZalvatroCloudUrl = connectionProperties.Hostname;
            // The client is bound to one host and company for the uploader's lifetime.
            this.CloudClient = ContentLibraryClientFactory.CreateContentLibraryClient(ZalvatroCloudUrl, downloadContext, companyId);
            this.CancelTokenSource = new CancellationTokenSource(); // create cancellation token so we can cancel the upload

			// make sure properties are okay
			this.Description = description;
			this.ParentFolderId = connectionProperties.Path;

			// File name is filled in (either user provided or from file name)
			this.Name = string.IsNullOrWhiteSpace(name) ? Path.GetFileName(uploadedFile.FileName) : name;
			// Check the file extensions and add the file extension from upload to the name if missing (otherwise we'll
			var nameFileExtension = Path.GetExtension(this.Name);          // have problems with filenames like 'filname.mp4.mp4')
			var originalFileExtension = Path.GetExtension(uploadedFile.FileName);
			// Case-insensitive check, so "a.MP4" from "x.mp4" is not extended. "clip" from "x.mp4"
			// becomes "clip.mp4".
			if (String.Compare(nameFileExtension, originalFileExtension, true) != 0)
			{
				this.Name = this.Name + originalFileExtension;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				// Cancelling the token aborts the in-flight upload; the continuations then run
				// HandleUploadCanceled.
				CancelTokenSource.Cancel(); // cancel the token that the http client listens to so we can terminate the upload
			}
		}

		protected override void Start(object? arg)
		{
			try
			{
				this.ZalvatroCloudUpload();
			}
			catch (Exception ex)
			{
                lock (this._lock) {
                    this.State = UploadState.Error;
                    Logging.Logger.Error("Error while connecting and uploading to ZALVATRO Drive server.", ex);
                    this.ErrorMessage = ex.Message;
                    this.OnProgress(0);
                }
				this.OnError(ex);
			}
		}

		public override void CancelUpload()
		{
			base.CancelUpload();
			// Runs after Dispose, so an upload that had already completed has its remote object
			// removed.
			this.DeleteRemote();
		}

		private void ZalvatroCloudUpload()
		{
			this.State = UploadState.Connecting;

			try {
				IUploadFile uf = this._files.First();

				UploadRequest request = new UploadRequest(Name, Path.GetExtension(uf.FileName), uf.FileName, Description, ParentFolderId);

				// Reset "last progress" for uploads through Cloud, which does currently not report any progress until
				// upload is complete
				_lastProgress = 0;
				var uploadProgressHandler = new Progress<int>(
						(x) => ReportProgressChanged(x));

                // File upload is offloaded to this code block (and thus made asynchronous)
                this.State = UploadState.Uploading;

                // Returns right after scheduling. Completion, failure and cancellation are
                // reported only through the continuations below, so these catches only see setup
                // errors.
                Task<UploadedFile>? uploadTask = Task.Run(() => {
					return CloudClient.UploadFileAsync(request, uploadProgressHandler, CancelTokenSource.Token);
				});
				// Exactly one of the three continuations runs, depending on how the task ended.
				uploadTask.ContinueWith((task) => HandleUploadCanceled(task), TaskContinuationOptions.OnlyOnCanceled);
				uploadTask.ContinueWith((task) => HandleUploadFailed(task), TaskContinuationOptions.OnlyOnFaulted);
				uploadTask.ContinueWith((task) => HandleUploadCompleted(task), TaskContinuationOptions.OnlyOnRanToCompletion);
			} catch (AggregateException ae) {
                Exception? e = ae.InnerException;
                Logging.Logger.Error("Error while uploading file to ZALVATRO Cloud.", e);
                lock (this._lock) {
					
                    this.ErrorMessage = ae.Message;
				    this.State = UploadState.Error;
                    
                    if( e is BasicHttpResponseException) {
					    // The HTTP status is kept only when the inner exception is
					    // BasicHttpResponseException.
					    this.Status = (int) ((BasicHttpResponseException) e).StatusCode;
				    }
				}
				this.OnError(ae.InnerException);
			} catch (Exception ex) {
                Logging.Logger.Error("Error while uploading file to ZALVATRO Cloud.", ex);
                lock (this._lock) {
                    this.ErrorMessage = ex.Message;
                    this.State = UploadState.Error;
                }
                this.OnError(ex);
			}
		}

        private void HandleUploadFailed(Task uploadTask)
        {
            AggregateException ae = uploadTask.Exception;
            if(ae!= null){
                foreach(Exception e in ae.InnerExceptions) {
                    Logging.Logger.Error("Error while uploading file to ZALVATRO Cloud.", e);
                }

                lock (this._lock) {
                    this.ErrorMessage = ae.InnerException!.Message;
                    this.State = UploadState.Error;
                }

                this.OnError(ae.InnerException!);
            }
        }

        private void HandleUploadCanceled(Task uploadTask) {
            Logging.Logger.Info("Uploading file to ZALVATRO Cloud was canceled.");

            lock (this._lock) {
                this.State = UploadState.Canceled;
                // On cancel the object id is normally still unset, so this deletes only a file
                // whose upload had already completed.
                this.DeleteRemote();
            }
        }

        private void HandleUploadCompleted(Task<UploadedFile> uploadTask) {
            UploadedFile uploadedFile = uploadTask.Result;
            // Location is set before State becomes Complete, so anyone who sees Complete can read
            // the URL.
            Location = new DynamicUrl(uploadedFile.Url) { DeploymentBehavior = DeploymentBehavior.Always };

            lock (this._lock) {
                // The object id is remembered so that a later cancel or DeleteRemote can remove
                // the uploaded file.
                this._objectIdForDelete = uploadedFile.ObjectId;
                this.State = UploadState.Complete;
            }

            this.OnComplete();
        }

        public override void DeleteRemote()
		{
			//! remove the moved file again, since it is not going to be used
			string? objectId = null;
			lock (this._lock)
			{
				// The id is taken and cleared under the lock, so concurrent calls issue at most
				// one delete.
				objectId = this._objectIdForDelete;
				this._objectIdForDelete = null;
			}

			if(string.IsNullOrWhiteSpace(objectId) == false)
			{
				// Fire-and-forget with no token; any failure of the delete is never observed.
				Task.Run(() => CloudClient.DeleteMultipleAsync(new DeleteMultipleRequest()
				{
					DriveId = CloudClient.GetDriveAsync(CancellationToken.None).Result.DriveId,
					ObjectIds = new() { objectId }
				}, CancellationToken.None));
			}
		}

		public void ReportProgressChanged(int progress) {
			// temporary logging for estimating Cloud to CLoud upload progress
			if (progress % 5 == 0 && progress > _lastProgress) {
				_lastProgress = progress;
				Logging.Logger.DebugFormat("Upload progress is {0}", progress);
			}
			this.OnProgress(progress);
		}
    }
}
