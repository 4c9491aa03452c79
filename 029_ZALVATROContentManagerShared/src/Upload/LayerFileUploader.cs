/*
 * Uploads local files one after another to a remote location through a RemoteDeployServer and
 * reports progress as a share of total bytes. The constructor builds the public Location and wires
 * the server events. Start connects, the Ready event starts the first upload, and each completed
 * upload advances _currentFileIndex and starts the next. Once the index passes the end of _files,
 * the server disconnects and the state becomes Complete. State changes happen under _lock, and a
 * null _server means disposal has begun, so handlers start no more uploads.
 */
using System;
using System.IO;

namespace ZALVATRO.ContentManagerShared.Upload
{
	using ZalvaTro.Download;
	using ZalvaTro.Download.Layers;
	using ZalvaTro.Download.Cache;
	using ContentManager.DataModel;

	/// <summary>
	/// Upload File Uploader.  This handles the upload of a local file for a ZALVATRO Layer Type.
	/// </summary>
	public class LayerFileUploader : FileUploader
	{
		private ILayerFactory LayerFactory;
		private RemoteDeployServer _server;

		public LayerFileUploader(string id, SftpConnectionProperties connectionProperties, IUploadFile uploadedFile, ILayerFactory layerFactory)
			: base(id, uploadedFile)
		{
			string name = Path.GetFileName(uploadedFile.FileName);
			LayerFactory = layerFactory;
			// Only the file-name part of the uploaded path goes into Location; this call throws
			// NotSupportedException for protocols other than Ftp, FileSystem and Http.
			Location = this.LocationFromConnection(connectionProperties, name);

			_server = new RemoteDeployServer(RemoteDeployServer.RemoteDeploymentType.Files, LayerFactory);
			_server.ConnectionProperties = connectionProperties;
			_server.Ready += new EventHandler(Server_Ready);
			_server.FatalError += Server_FatalError;
			_server.ContentFileUploadComplete += new EventHandler<ZalvaTro.Download.RemoteDeployFileTransferEventArgs>(Server_FileUploadComplete);
			_server.ContentFileUploadProgress += new EventHandler<ZalvaTro.Download.RemoteDeployFileTransferEventArgs>(Server_ContentFileUploadProgress);
		}

		#region IDisposable Members

		protected override void Dispose(bool disposing)
		{
			RemoteDeployServer toDispose = null;

			// _server is swapped out under the lock because the event handlers check it for null
			// before calling UploadNextFile, so chaining stops once disposal starts.
			lock (_lock)
			{
				toDispose = _server;
				_server = null;
			}

			// Removing with a new delegate works because delegates to the same instance method
			// compare equal.
			if (disposing && toDispose != null)
			{
				toDispose.Ready -= new EventHandler(Server_Ready);
				toDispose.FatalError -= Server_FatalError;
				toDispose.ContentFileUploadComplete -= new EventHandler<RemoteDeployFileTransferEventArgs>(Server_FileUploadComplete);
				toDispose.ContentFileUploadProgress -= new EventHandler<RemoteDeployFileTransferEventArgs>(Server_ContentFileUploadProgress);
				toDispose.Dispose();
			}
		}

		#endregion

		private void Server_FatalError(object sender, FatalErrorEventArgs e)
		{
			Logging.Logger.Error("LayerFileUploader: Fatal error.", e.Exception);
			lock (_lock)
			{
				ErrorMessage = e.Message;
				State = UploadState.Error;
				ProgressCounter = 0;
			}
			OnError(e.Exception ?? new Exception(e.Message));
		}

		void Server_ContentFileUploadProgress(object sender, ZalvaTro.Download.RemoteDeployFileTransferEventArgs e)
		{
			lock (_lock)
			{
				// Example: with 1000 bytes already done and the current 2000-byte file at 50%,
				// uploaded = 1000 + 2000*50/100 = 2000, so with 4000 total bytes the counter is
				// 50. Multiplying before dividing keeps integer precision, and a zero total
				// reports 100.
				long uploaded = _currentBytes + ((long)e.PercentComplete * _files[_currentFileIndex].ContentLength) / 100L;

				ProgressCounter = (_totalBytes == 0L) ? 100 : (int)((100L * uploaded) / _totalBytes);
			}
		}

		void Server_FileUploadComplete(object sender, ZalvaTro.Download.RemoteDeployFileTransferEventArgs e)
		{
			lock (_lock)
			{
				_currentBytes += _files[_currentFileIndex].ContentLength;
				ProgressCounter = (_totalBytes == 0L) ? 100 : (int)((100L * _currentBytes) / _totalBytes);

				// Advancing first makes UploadNextFile pick the following file, or finish when the
				// index reaches _files.Count.
				_currentFileIndex++;

				if (_server != null)
				{
					UploadNextFile();
				}
			}
		}

		protected override void Start(object arg)
		{
			lock (_lock)
			{
				if (_server != null)
				{
					try
					{
						_server.Connect();
					}
					catch (Exception ex)
					{
						State = UploadState.Error;
						Logging.Logger.Error("Error while connecting to remote server.", ex);
						ErrorMessage = ex.Message;
						ProgressCounter = 0;
						OnError(ex);
					}
				}
			}
		}

		void Server_Ready(object sender, EventArgs e)
		{
			lock (_lock)
			{
				State = UploadState.Uploading;

				if (_server != null)
				{
					UploadNextFile();
				}
			}
		}

		private void UploadNextFile()
		{
			if (_files.Count > _currentFileIndex)
			{
				IUploadFile file = _files[_currentFileIndex];
				try
				{
					string name = Path.GetFileName(file.FileName);
					_server.UploadStream(name, file.InputStream);
				}
				catch (Exception ex)
				{
					lock (_lock)
					{
						State = UploadState.Error;
						ErrorMessage = ex.Message;
						ProgressCounter = 0;
					}
					Logging.Logger.Error("Error while uploading file \"" + file.FileName + "\" to remote server.", ex);
					OnError(ex);
				}
			}
			else
			{
				// The fatal error handler is removed first, so an error raised while disconnecting
				// cannot turn a finished upload into an Error state.
				_server.FatalError -= Server_FatalError;
				_server.Disconnect();
				State = UploadState.Complete;
				ProgressCounter = 100;
				OnComplete();
			}
		}

		private DynamicUrl LocationFromConnection(SftpConnectionProperties connectionProperties, string fileName)
		{
			bool bCompleteLocation = false;
			DynamicUrl location = new DynamicUrl(DeploymentBehavior.CopyOriginalAndSchedule);

			if (connectionProperties.Protocol == Protocol.Ftp)
			{
				String path = string.Join("/", Array.ConvertAll(connectionProperties.Path.TrimStart('/').Split('/'), s => Uri.EscapeDataString(s)));

				string sURLStart = connectionProperties.Protocol.ToString().ToLowerInvariant() + "://" +
					Uri.EscapeDataString(connectionProperties.Hostname);

				if (connectionProperties.Port != 21) // if not default port							
				{
					sURLStart += (":" + connectionProperties.Port.ToString());
				}

				if (!string.IsNullOrEmpty(path))
				{
					sURLStart += "/" + path;
				}

				bCompleteLocation = sURLStart.LastIndexOf("/") == sURLStart.Length - 1;
				sURLStart += bCompleteLocation ? Uri.EscapeDataString(fileName) : "/" + Uri.EscapeDataString(fileName);

				location.Path = sURLStart;
			}
			else if (connectionProperties.Protocol == Protocol.FileSystem)
			{
				String path = connectionProperties.Path;
				// The file name is joined with '/' if the path contains one, otherwise with '\';
				// nothing is inserted for an empty path or one already ending in a separator.
				string attach = path.IndexOf("/") >= 0 ? "/" : "\\";

				bCompleteLocation = path.EndsWith("/") || path.EndsWith("\\");
				path += bCompleteLocation || path.Length == 0 ? fileName : attach + fileName;

				location.Path = path;
			}
			else if (connectionProperties.Protocol == Protocol.Http)
			{
				// The whole path is escaped as one value, so its slashes become %2F inside the
				// filePath query parameter.
				String path = Uri.EscapeDataString(connectionProperties.Path);

				string sURLStart = connectionProperties.Hostname;
				sURLStart += (sURLStart.EndsWith("/") ? string.Empty : "/") + "download?filePath=";

				if (!string.IsNullOrEmpty(path))
				{
					sURLStart += path + "/";
				}

				sURLStart += Uri.EscapeDataString(fileName);

				location.Path = sURLStart;
			}
			else
			{
				throw new NotSupportedException("The protocol \"" + connectionProperties.Protocol.ToString() + "\" is not supported.");
			}

			location.Method = DynamicUrl.RequestMethod.Post;

			location.Username = connectionProperties.Username;
			location.Password = connectionProperties.Password;

			return location;
		}
	}
}
