/*
 * Runs a file upload on a thread-pool thread and keeps its state, progress, status code, error
 * text and result location under one shared lock. Subclasses implement Start and Dispose(bool).
 * UploadAsync queues Start, and the subclass reports back through OnProgress, OnComplete and
 * OnError, which raise the three events. FileUploaderTask subscribes to those events before
 * starting the upload and turns them into a Task that completes on Complete, faults on Error and
 * forwards progress to an IProgress. Cancelling resets progress, marks the state Canceled and then
 * disposes the uploader.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using ZalvaTro.Download;

using ContentManager.DataModel;

namespace ZALVATRO.ContentManagerShared.Upload
{
	public abstract class FileUploader : IDisposable
	{
		public enum UploadState
		{
			Error = -1,
			Connecting = 0,
			Uploading = 1,
			Complete = 2,
			Canceled = 3,
		}

		public event EventHandler<ProgressEventArgs>? Progress;
		public event EventHandler? Complete;
		public event EventHandler<FatalErrorEventArgs>? Error;

		private readonly string _id;
		private readonly DateTime _whenCreated;
		/// <summary>
		/// Starts at 200 and changes only through the Status setter.
		/// </summary>
		private int _status = 200;
		private UploadState _state;
		private int _progress;
		private string? _error;
		protected DynamicUrl? _location;
		
		protected long _totalBytes;
		/// <summary>
		/// Index into _files of the file being sent; ProgressCounter counts every file before it as
		/// fully uploaded.
		/// </summary>
		protected int _currentFileIndex;
		protected long _currentBytes;

		/// <summary>
		/// Guards state, progress, status, error and location; protected so subclasses can group
		/// several updates into one step under the same lock.
		/// </summary>
		protected readonly object _lock = new object();
		protected List<IUploadFile> _files = new List<IUploadFile>();

		/// <summary>
		/// The uploader starts with exactly one file, so _totalBytes begins equal to that file's
		/// ContentLength.
		/// </summary>
		public FileUploader(string id, IUploadFile uploadedFile)
		{
			this._whenCreated = DateTime.Now;
			this._totalBytes = 0;
			this._files.Add(uploadedFile);
			this._totalBytes += uploadedFile.ContentLength;
			this._id = id;
		}

		~FileUploader()
		{
			this.Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		protected abstract void Dispose(bool disposing);

		public void UploadAsync()
		{
			try
			{
				// Only a failure to queue the work item is handled here, on the caller's thread;
				// failures inside Start must be reported by the subclass.
				ThreadPool.QueueUserWorkItem(Start);
			}
			catch (Exception ex)
			{
				Logging.Logger.Error("Error while starting file upload thread.", ex);
				this.ErrorMessage = ex.Message;
				this.State = UploadState.Error;
				this.OnError(ex);
			}
		}
		/// <summary>
		/// Runs on a thread-pool thread and must end by raising OnComplete or OnError, or the task
		/// from FileUploaderTask never finishes.
		/// </summary>
		protected abstract void Start(object? arg);

		protected void OnComplete()
		{
			Complete?.Invoke(this, EventArgs.Empty);
		}

		protected void OnError(Exception ex)
		{
			Error?.Invoke(this, new FatalErrorEventArgs(ex));
		}

		protected void OnProgress(int progress)
		{
			Progress?.Invoke(this, new ProgressEventArgs(progress));
		}

		public virtual void DeleteRemote()
		{

		}

		public virtual void CancelUpload()
		{
			lock (this._lock)
			{
				this.ProgressCounter = 0;
				this.State = UploadState.Canceled;
			}
			// Dispose is called after the lock is released and hands control to the subclass's
			// Dispose(true).
			this.Dispose();
		}

		public string Id
		{
			get { return this._id; }
		}


		public DateTime WhenCreated
		{
			get
			{
				return this._whenCreated;
			}
		}


		public UploadState State
		{
			get
			{
				lock (this._lock)
				{
					return this._state;
				}
			}
			protected set
			{
				lock (this._lock)
				{
					this._state = value;
				}
			}
		}

		public virtual int ProgressCounter
		{
			get
			{
				// protected set to allow inheritors to report progress better
				// in case some unforseen problem occurs in the progress calculation
				// spit it through a try-catch so the progress bar shows even if it's broken

				lock (this._lock)
				{
					try
					{
						// if we're complete, just set it, we're done!
						if (this.State == UploadState.Complete)
						{
							return 100;
						}
						else if (this._files.Count > this._currentFileIndex) // otherwise we need to make sure we should be attempting to calculate progress
						{
							// get total progress
							long uploaded = 0;
							for (int i = 0; i < this._currentFileIndex; ++i)
							{
								uploaded += this._files[i].ContentLength;
							}
							IUploadFile current = this._files[this._currentFileIndex];
							uploaded += current.InputStream.Position;

							// then, get current progress
							int progress;
							if (this._totalBytes > 0)
							{
								// The multiplication is done in long before dividing. Example:
								// files of 300 and 700 bytes, index 1, stream position 200 gives
								// uploaded 300 + 200 = 500 and progress 500 * 100 / 1000 = 50.
								progress = (int)((uploaded * 100) / this._totalBytes);
							}
							else
							{
								// With no bytes to send, the upload counts as fully done.
								progress = 100;
							}

							// if nothing could be calculated yet, fall back to the progress reported by the inheritor
							if (progress == 0)
							{
								// A computed 0 yields to whatever value a subclass last set
								// through the setter.
								progress = this._progress;
							}
							return progress;
						}
					}
					catch
					{
						// just consume, clear out set value is fine
						// we should've printed the exception in some other catch block
					}
					// Reached when _currentFileIndex is past the last file or the calculation
					// threw.
					return this._progress;
				}
			}
			protected set
			{
				lock (this._lock)
				{
					this._progress = value;
				}
			}
		}

		public int Status
		{
			get
			{
				lock (this._lock)
				{
					return this._status;
				}
			}
			set
			{
				lock (this._lock)
				{
					this._status = value;
				}
			}
		}

		public string? ErrorMessage
		{
			get
			{
				lock (this._lock)
				{
					return this._error;
				}
			}
			protected set
			{
				lock (this._lock)
				{
					this._error = value;
				}
			}
		}

		public DynamicUrl? Location
		{
			get
			{
				lock (_lock)
				{
					return this._location;
				}
			}
			protected set
			{
				lock (_lock)
				{
					this._location = value;
				}
			}
		}
	}



	public class FileUploaderTask
	{
		private readonly FileUploader _uploader;
		private readonly IProgress<int>? _progressAction;
		private readonly TaskCompletionSource<object?> _tcs = new TaskCompletionSource<object?>();

		public FileUploaderTask(FileUploader uploader, IProgress<int>? progressAction)
		{
			this._uploader = uploader;
			this._progressAction = progressAction;
		}

		public Task<object?> ExecuteAsync()
		{
			// Handlers are attached before UploadAsync so that no event raised from the worker
			// thread is missed.
			this._uploader.Progress += new EventHandler<ProgressEventArgs>(FileUploader_Progress);
			this._uploader.Error += new EventHandler<FatalErrorEventArgs>(FileUploader_Error);
			this._uploader.Complete += new EventHandler(FileUploader_Complete);

            this._uploader.UploadAsync();

			return _tcs.Task;
		}

		public void Cancel()
		{
			this._uploader.CancelUpload();
		}

		public string? ErrorMessage { get; private set; }

		private void FileUploader_Error(object? sender, FatalErrorEventArgs e)
		{
			this.ErrorMessage = e.Message;
			// TrySetException leaves the task unchanged if it has already finished.
			this._tcs.TrySetException(e.Exception);
		}

		private void FileUploader_Complete(object? sender, EventArgs e)
		{
			this._tcs.SetResult(new object());
		}

		private void FileUploader_Progress(object? sender, ProgressEventArgs e)
		{
			// Progress is forwarded only when an IProgress was supplied.
			if (this._progressAction != null)
			{
				this._progressAction.Report(e.Progress);
			}
		}
	}
}
