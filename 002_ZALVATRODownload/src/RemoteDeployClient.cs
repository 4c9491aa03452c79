/*
 * Runs a remote deployment check as a chain of asynchronous steps over a file transfer layer, and
 * also uploads play logs and status files and downloads content files. Reading the root directory
 * records which subdirectories exist. CheckDeploymentData then reads the deployment directory,
 * downloads the deployment file if its timestamp differs, then the attributes file if it differs,
 * then lists and downloads newer command files one at a time, oldest first. Each step sets _state
 * and starts a layer operation. The layer callbacks read _state to pick the next step, and
 * DeploymentChecked is raised when the chain ends. Shared fields are guarded by the base _lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download.Layers;
using static Logging;

namespace ZalvaTro.Download
{
	public class RemoteDeployClient : RemoteDeployBase
	{
		/// <summary>
		/// Each member is one bit, so CheckEntity can combine them; for example Deployment |
		/// Commands is 5, and All is 7.
		/// </summary>
		[Flags]
		public enum Entity
		{
			Deployment = (1 << 0),
			Attributes = (1 << 1),
			Commands = (1 << 2),

			All = Deployment | Attributes | Commands,
		}

		/// <summary>
		/// The entities to check when CheckDeploymentData is called.
		/// Note that the attributes should not be checked if the deployment check is disabled
		/// since there will be no way to know whether or not the attributes match the current
		/// deployment.
		/// </summary>
		public Entity CheckEntity { get; set; } = Entity.All;

		/// <summary>
		/// Filled by CheckDirectoryExists when the root listing arrives and read by
		/// DirectoryExists, which logs an error and reports false for a directory not yet recorded.
		/// </summary>
		private readonly Dictionary<RemoteDeployDirectory, bool> _dirExistsDict = new Dictionary<RemoteDeployDirectory, bool>();

		/// <summary>
		/// Set by DownloadContentFile, attached to the progress and completion events for that
		/// download, and cleared when the download completes.
		/// </summary>
		private ContentManifestEntry _currentDownloadEntry;
		/// <summary>
		/// The three timestamps are UTC baselines compared against remote modification times to
		/// detect changes; each is replaced when a differing or newer remote file is seen.
		/// </summary>
		private DateTime _deploymentTimeUtc = DeploymentData.NullTimestamp;
		private DateTime _commandsTimeUtc = DeploymentData.NullTimestamp;
		private DateTime _attributesTimeUtc = DeploymentData.NullTimestamp;
		/// <summary>
		/// These are reset and then set by DownloadDeployment; _haveNewAttributes later decides
		/// whether DownloadAttributes fetches the attributes file.
		/// </summary>
		private bool _haveNewDeployment;
		private bool _haveNewAttributes;
		private SftpDeploymentData _remoteDeploymentData;
		private DeploymentAttributes _deploymentAttributes;
		/// <summary>
		/// Set when a downloaded command file still holds commands that were not handled; reset at
		/// the start of each command pass.
		/// </summary>
		private bool _didDownloadCommands;
		private IDataLookupHelper _provider;
		/// <summary>
		/// These describe the command file in flight; after completion the local copy is moved or
		/// deleted and the remote copy may be deleted.
		/// </summary>
		private string _localCommandPath;
		private string _remoteCommandPath;

		public RemoteDeployClient(ILayerFactory layerFactory)
			: base(layerFactory)
		{}

		/// <summary>
		/// Depends on the root listing having been processed first; before that every directory
		/// reads as false, so uploads and checks throw InvalidOperationException.
		/// </summary>
		protected bool DirectoryExists(RemoteDeployDirectory dir)
		{
			lock (_lock) {
				if (!_dirExistsDict.TryGetValue(dir, out bool exists)) {
					Logger.Error(GetType() + " queried DirectoryExists with " + dir + " before value was set.");
					exists = false;
				}
				return exists;
			}
		}

		protected void CheckDirectoryExists(RemoteDeployDirectory dir)
		{
			// Each subdirectory is tested as an entry of the root listing; the result is stored
			// under the lock.
			bool exists = FileExists(DirNameFromRemoteDeployDirectory(dir), RemoteDeployDirectory.Root);
			lock (_lock) {
				_dirExistsDict[dir] = exists;
			}
		}

		public event EventHandler<RemoteDeployFileTransferEventArgs> PlayLogFileUploadComplete;
		protected virtual void OnPlayLogFileUploadComplete(RemoteDeployFileTransferEventArgs e)
		{
			PlayLogFileUploadComplete?.Invoke(this, e);
		}

		public event EventHandler<RemoteDeployFileTransferEventArgs> PlayLogFileUploadProgress;
		protected virtual void OnPlayLogFileUploadProgress(RemoteDeployFileTransferEventArgs e)
		{
			PlayLogFileUploadProgress?.Invoke(this, e);
		}

		public event EventHandler DeploymentChecked;
		protected virtual void OnDeploymentChecked(EventArgs e)
		{
			if (Logging.IsDebugEnabled) {
				Logger.Debug("Deployment has been checked.");
			}
			DeploymentChecked?.Invoke(this, e);
		}

		/// <summary>
		/// Needs the play logs directory to have been seen in the root listing; the transfer's
		/// progress and completion come back through the upload events.
		/// </summary>
		public virtual void UploadPlayLogs(string localPath, string remoteFileName)
		{
			if (!DirectoryExists(RemoteDeployDirectory.PlayLogs)) {
				throw new InvalidOperationException("Cannot upload play logs: Remote play logs directory does not exist.");
			}
			string remoteFilePath = Layer.PathCombine(PlayLogsDirectoryName, remoteFileName);
			Logger.Info("Attempting to upload play logs from local file \"" + localPath + "\" to remote file \"" + remoteFilePath + "\".");
			Layer.UploadFile(localPath, remoteFilePath);
		}

		public virtual void UploadStatus(string deploymentId, string localPath)
		{
			if (!DirectoryExists(RemoteDeployDirectory.Status)) {
				throw new InvalidOperationException("Cannot upload status: Remote status directory does not exist.");
			}
			string localName = Path.GetFileName(localPath);
			// The deployment id is upper-cased and inserted before the extension; for example
			// "C:\x\status.xml" with id "ab12" becomes "statusAB12.xml".
			string remoteName = Path.GetFileNameWithoutExtension(localName) + deploymentId.ToUpperInvariant() + Path.GetExtension(localName);
			string remoteFilePath = Layer.PathCombine(StatusDirectoryName, remoteName);
			Logger.Info("Attempting to upload status from local file \"" + localPath + "\" to remote file \"" + remoteFilePath + "\".");
			Layer.UploadFile(localPath, remoteFilePath);
		}

		/// <summary>
		/// This handler does not check _state, so status uploads are also reported through the play
		/// log progress event.
		/// </summary>
		protected override void _layer_FileUploadProgress(object sender, LayerFileTransferEventArgs e)
		{
			OnPlayLogFileUploadProgress(new RemoteDeployFileTransferEventArgs {
				Stream = e.Stream,
				Total = e.TotalSize
			});
		}
		
		protected override void _layer_FileUploadComplete(object sender, LayerFileTransferEventArgs e)
		{
			if (Logging.IsDebugEnabled) {
				Logger.Debug("Playlog file upload complete.");
			}
			OnPlayLogFileUploadComplete(new RemoteDeployFileTransferEventArgs {
				Stream = e.Stream
			});
		}

		protected override void _layer_DirectoryListReceived(object sender, EventArgs e)
		{
			if (Logging.IsDebugEnabled) {
				Logger.Debug("Received directory list.");
			}
			// OnReady is raised only after the lock is released, so its handlers can call back
			// into this client.
			bool readySignal = false;
			lock (_lock) {
				if (_isDisposed) {
					return;
				}
				// The base handling runs first, under the lock, before the step chosen by _state.
				base._layer_DirectoryListReceived(sender, e);
				// Only a root read is acted on here: it records whether each of the five
				// subdirectories exists and returns to Idle.
				if (_state == RemoteDeployState.ReadingDirectory) {
					switch (_currentOperationDirectory) {
						case RemoteDeployDirectory.Root:
							CheckDirectoryExists(RemoteDeployDirectory.Commands);
							CheckDirectoryExists(RemoteDeployDirectory.Content);
							CheckDirectoryExists(RemoteDeployDirectory.Deployment);
							CheckDirectoryExists(RemoteDeployDirectory.PlayLogs);
							CheckDirectoryExists(RemoteDeployDirectory.Status);
							_state = RemoteDeployState.Idle;
							readySignal = true;
							break;
					}
				}
				else if (_state == RemoteDeployState.CheckingNewDeployment) {
					// The deployment directory listing has arrived, so the deployment and
					// attributes timestamps can be compared.
					DownloadDeployment();
				}
				else if (_state == RemoteDeployState.CheckingCommands) {
					// The commands directory listing has arrived, so newer command files can be
					// queued.
					DownloadCommands();
				}
			}
			if (readySignal) {
				OnReady(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Writes commands from the remote path to the local path. Assumes
		/// _deploymentTimeUtc and _attributesTimeUtc have been refreshed.
		/// </summary>
		private void DownloadCommands()
		{
			if (Logging.IsDebugEnabled) {
				Logger.Debug("Checking for unprocessed commands.");
			}

			// Resetting here makes DidDownloadCommands reflect only the current pass.
			_didDownloadCommands = false;
			bool complete;
			lock (_lock) {
				if (_isDisposed) {
					return;
				}
				string prefix = CommandFileNamePrefix(_currentDeploymentId);
				_commandsFileList.Clear();
				foreach (LayerFileInfo file in Layer.CurrentFileList) {
					// Only files with this deployment's prefix that are newer than the baseline
					// are queued; with a baseline of 10:00 UTC, files at 09:00 and 11:00 queue
					// only the 11:00 file.
					if (file.Name.StartsWith(prefix)) {
						if (_commandsTimeUtc < file.LastModifiedTime.ToUniversalTime()) {
							_commandsFileList.Add(file);
						}
					}
				}
				// Oldest first, so the head of the list is always the file being downloaded and
				// the baseline advances in order as each file is processed.
				_commandsFileList.Sort(_timeStampComparer);
				complete = DownloadNextCommand();
			}
			// A false result means the queue was empty and the state is already Idle, so the pass
			// ends here.
			if (!complete) {
				// We finished without downloading anything;
				// otherwise DownloadNextCommand will signal
				// the we are finished when appropriate.
				OnDeploymentChecked(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Attempts to initiate the download of the next command file.
		/// </summary>
		/// <returns>False if there are no remaining command files.</returns>
		private bool DownloadNextCommand()
		{
			lock (_lock) {
				// An empty queue ends the pass and returns the client to Idle.
				if (_commandsFileList.Count == 0) {
					_state = RemoteDeployState.Idle;
					return false;
				}
				_state = RemoteDeployState.DownloadingCommands;
				// The head of the queue is fetched into the temp directory under its remote name;
				// OnCommandDownloaded removes it from the queue once the download completes.
				_remoteCommandPath = Layer.PathCombine(CommandsDirectoryName, _commandsFileList[0].Name);
				_localCommandPath = Path.Combine(Path.GetTempPath(), _commandsFileList[0].Name);
				Layer.DownloadFile(_remoteCommandPath, _localCommandPath);
				return true;
			}
		}

		private static readonly TimeStampComparer _timeStampComparer = new TimeStampComparer();
		private class TimeStampComparer : IComparer<LayerFileInfo>
		{
			public virtual int Compare(LayerFileInfo file1, LayerFileInfo file2)
			{
				// Ascending by LastModifiedTime as the layer reports it, without conversion to
				// UTC.
				return file1.LastModifiedTime.CompareTo(file2.LastModifiedTime);
			}
		}

		public DateTime DeploymentTimeUtc
		{
			get {
				lock (_lock) {
					return _deploymentTimeUtc;
				}
			}
		}

		public DateTime CommandsTimeUtc
		{
			get {
				lock (_lock) {
					return _commandsTimeUtc;
				}
			}
		}

		public DateTime AttributesTimeUtc
		{
			get {
				lock (_lock) {
					return _attributesTimeUtc;
				}
			}
		}

		/// <summary>
		/// Returns once the directory read is requested; the outcome arrives through
		/// DeploymentChecked and the public properties. The three times become the UTC baselines
		/// for change detection. Throws if the root listing did not show the deployment and content
		/// directories.
		/// </summary>
		public void CheckDeploymentData(string deploymentId, DateTime lastDeploymentTime, DateTime lastAttributesTime, DateTime lastCommandsTime)
		{
			lock (_lock) {
				AssertNotDisposed();
				if (!DirectoryExists(RemoteDeployDirectory.Deployment)) {
					throw new InvalidOperationException("Cannot check for deployment: Remote deployment directory does not exist.");
				}
				if (!DirectoryExists(RemoteDeployDirectory.Content)) {
					throw new InvalidOperationException("Cannot check for deployment: Remote content directory does not exist.");
				}
				_currentDeploymentId = deploymentId;
				string deploymentPath = DeploymentPath(deploymentId);
				string deploymentDir = Layer.GetDirectory(deploymentPath);
				_deploymentTimeUtc = lastDeploymentTime.ToUniversalTime();
				_attributesTimeUtc = lastAttributesTime.ToUniversalTime();
				_commandsTimeUtc = lastCommandsTime.ToUniversalTime();
				_state = RemoteDeployState.CheckingNewDeployment;
				// The search pattern limits the listing to this deployment's files.
				Layer.ReadDirectory(deploymentDir, DeploymentDirectorySearchPattern(deploymentId));
			}
		}

		private void AssertNotDisposed()
		{
			if (IsDisposed) {
				throw new ObjectDisposedException(nameof(RemoteDeployClient));
			}
		}

		/// <summary>
		/// Runs only the commands step of the chain; the private overload still honours the
		/// Commands flag of CheckEntity.
		/// </summary>
		public void CheckNewCommands(string deploymentId)
		{
			lock (_lock) {
				AssertNotDisposed();
				if (!DirectoryExists(RemoteDeployDirectory.Commands)) {
					throw new InvalidOperationException("Cannot check for commands: Remote commands directory does not exist.");
				}
				_currentDeploymentId = deploymentId;
				CheckNewCommands();
			}
		}

		private void DownloadDeployment()
		{
			if (Logging.IsDebugEnabled) {
				Logger.Debug("Checking for new deployment.");
			}
			// We should only get there if the deployment directory exists.
			lock (_lock) {
				// Both flags are cleared so a result from an earlier check is not reused.
				_haveNewDeployment = false;
				_haveNewAttributes = false;
				string deployment = DeploymentFileName(_currentDeploymentId);
				string attributes = AttributesFileName(_currentDeploymentId);
				bool haveDeployment = false, haveAttributes = false;
				foreach (LayerFileInfo file in Layer.CurrentFileList) {
					if (string.Equals(file.Name, deployment, StringComparison.InvariantCultureIgnoreCase)) {
						haveDeployment = true;
						DateTime newTime = file.LastModifiedTime.ToUniversalTime();
						// Only download the deployment if we're checking for deployments
						// First download will not automatically redownload the deployment.
						if ((CheckEntity & Entity.Deployment) != 0 && _state == RemoteDeployState.CheckingNewDeployment && _deploymentTimeUtc != newTime) {
							_haveNewDeployment = true;
							_deploymentTimeUtc = newTime;
						}
					}
					else if (string.Equals(file.Name, attributes, StringComparison.InvariantCultureIgnoreCase)) {
						haveAttributes = true;
						DateTime newTime = file.LastModifiedTime.ToUniversalTime();
						// As with the deployment, attributes are treated as new on any difference
						// from the baseline; unlike the deployment, this test does not check
						// _state.
						if ((CheckEntity & Entity.Attributes) != 0 &&
							_attributesTimeUtc.ToUniversalTime() != newTime) {
							_haveNewAttributes = true;
							_attributesTimeUtc = newTime;
						}
						else
						{
							_haveNewAttributes = false;
						}
					}
					// Scanning stops once both files have been found.
					if (haveDeployment && haveAttributes) {
						break;
					}
				}
				if (_haveNewDeployment) {
					Logger.Info("Downloading new deployment.");
					string deploymentPath = DeploymentPath(_currentDeploymentId);
					// The deployment is downloaded into memory; _layer_FileDownloadComplete hands
					// the stream to CompleteDeploymentDownload.
					Stream memoryStream = new MemoryStream();
					_state = RemoteDeployState.DownloadingDeployment;
					Layer.DownloadStream(deploymentPath, memoryStream);
				} else {
					// With no new deployment, the chain moves straight on to the attributes step.
					_state = RemoteDeployState.Idle;
					DownloadAttributes();
				}
			}
		}

		/// <summary>
		/// Either starts the attributes download into memory, which continues in
		/// _layer_FileDownloadComplete or _layer_FileNotFound, or skips to the commands step.
		/// </summary>
		private void DownloadAttributes()
		{
			bool download;
			string attributesFile = null;
			// Anyone downloading attributes had better be calling from inside the mutex.
			lock (_lock) {
				download = _haveNewAttributes;
				if (download) {
					attributesFile = AttributesPath(_currentDeploymentId);
					_state = RemoteDeployState.DownloadingAttributes;
				}
			}
			if (download) {
				Logger.Info("Downloading new attributes from \"" + attributesFile + "\".");
				Layer.DownloadStream(attributesFile, new MemoryStream());
			}
			else {
				CheckNewCommands();
			}
		}

		private void CheckNewCommands()
		{
			bool download;
			// If commands are excluded or the commands directory is missing, the chain ends here
			// with DeploymentChecked.
			bool wantCommands = (CheckEntity & Entity.Commands) != 0;
			lock (_lock) {
				download = wantCommands && DirectoryExists(RemoteDeployDirectory.Commands);
				_state = download ? RemoteDeployState.CheckingCommands : RemoteDeployState.Idle;
			}
			if (download) {
				Layer.ReadDirectory(CommandsDirectoryName, CommandDirectorySearchPattern(_currentDeploymentId));
			}
			else {
				OnDeploymentChecked(EventArgs.Empty);
			}
		}

		/// <summary>
		/// The file is written in append mode into destDirectory under its hash value; completion
		/// raises the content file events, not DeploymentChecked. Does nothing once disposed.
		/// </summary>
		public void DownloadContentFile(ContentManifestEntry entry, string destDirectory)
		{
			lock (_lock) {
				if (_isDisposed) {
					return;
				}
				_currentDownloadEntry = entry;
				string filePath = ContentPath(_currentDownloadEntry);
				string destination = Path.Combine(destDirectory, _currentDownloadEntry.HashValue);
				_state = RemoteDeployState.DownloadingContentFile;
				Layer.DownloadFile(filePath, destination, LayerFileTransferMode.Append);
			}
		}

		protected override void _layer_FileDownloadProgress(object sender, LayerFileTransferEventArgs e)
		{
			RemoteDeployFileTransferEventArgs ret = null;
			lock (_lock) {
				if (_isDisposed) {
					return;
				}
				// Progress for the deployment, attributes and command downloads is not forwarded.
				if (_state == RemoteDeployState.DownloadingContentFile) {
					ret = new RemoteDeployFileTransferEventArgs {
						Entry = _currentDownloadEntry,
						Current = e.Stream.Position,
						Total = e.TotalSize,
						Stream = e.Stream
					};
				}
			}
			if (ret != null) {
				OnContentFileDownloadProgress(ret);
			}
		}

		public SftpDeploymentData RemoteDeploymentData
		{
			get
			{
				lock (_lock) {
					return _remoteDeploymentData;
				}
			}
		}

		public DeploymentAttributes DeploymentAttributes
		{
			get
			{
				lock (_lock) {
					return _deploymentAttributes;
				}
			}
		}

		public bool DidDownloadCommands
		{
			get
			{
				lock (_lock) {
					return _didDownloadCommands;
				}
			}
		}

		public IDataLookupHelper Provider
		{
			get
			{
				lock (_lock) {
					return _provider;
				}
			}
			set
			{
				lock (_lock) {
					_provider = value;
				}
			}
		}

		/// <summary>
		/// A parse failure is logged and leaves RemoteDeploymentData null, replacing any earlier
		/// value; the caller moves on to the attributes step either way.
		/// </summary>
		private void CompleteDeploymentDownload(Stream stream)
		{
			if (IsDisposed) {
				return;
			}
			// Rewound because the download leaves the stream positioned at its end.
			stream.Seek(0, SeekOrigin.Begin);
			SftpDeploymentData remoteDeploymentData = null;
			try {
				remoteDeploymentData = DeploymentValidator.ValidateDeploymentFromStream<SftpDeploymentData>(stream);
				remoteDeploymentData.Deployment.UpdateReferences();
			} catch (Exception e) {
				Logger.Error("Unexpected error deserializing deployment data.", e);
			}
			lock (_lock) {
				_remoteDeploymentData = remoteDeploymentData;
			}
		}

		private void CompleteAttributesDownload(Stream stream)
		{
			if (IsDisposed) {
				return;
			}
			stream.Seek(0, SeekOrigin.Begin);
			using (LenientXmlSerializer<DeploymentAttributes> serializer = new LenientXmlSerializer<DeploymentAttributes>()) {
				DeploymentAttributes deploymentAttributes = serializer.FromStream(stream);
				lock (_lock) {
					_deploymentAttributes = deploymentAttributes;
				}
			}
		}

		/// <summary>
		/// Dispatches on the _state set when the download started. State changes happen under the
		/// lock, but the follow-up work runs after it is released. The commands state stays as it
		/// is because more command files may follow.
		/// </summary>
		protected override void _layer_FileDownloadComplete(object sender, LayerFileTransferEventArgs e)
		{
			if (Logging.IsDebugEnabled) {
				Logger.Debug("File download complete. Current state: " + _state);
			}
			bool completeDeploymentDownload = false;
			bool completeAttributesDownload = false;
			bool completeCommandsDownload = false;
			RemoteDeployFileTransferEventArgs args = null;
			lock (_lock) {
				if (_isDisposed) {
					return;
				}
				if (_state == RemoteDeployState.DownloadingDeployment) {
					_state = RemoteDeployState.Idle;
					completeDeploymentDownload = true;
				}
				else if (_state == RemoteDeployState.DownloadingAttributes) {
					_state = RemoteDeployState.Idle;
					completeAttributesDownload = true;
				}
				else if (_state == RemoteDeployState.DownloadingContentFile) {
					_state = RemoteDeployState.Idle;
					args = new RemoteDeployFileTransferEventArgs {
						Entry = _currentDownloadEntry,
						Stream = e.Stream
					};
					_currentDownloadEntry = null;
				}
				else if (_state == RemoteDeployState.DownloadingCommands) {
					completeCommandsDownload = true;
				}
			}
			if (completeDeploymentDownload) {
				CompleteDeploymentDownload(e.Stream);
				// The attributes step follows whether or not the deployment parsed.
				DownloadAttributes();
			}
			else if (completeAttributesDownload) {
				CompleteAttributesDownload(e.Stream);
				CheckNewCommands();
			}
			else if (args != null) {
				OnContentFileDownloadComplete(args);
			}
			else if (completeCommandsDownload) {
				OnCommandDownloaded(e.Stream);
			}
			else {
				base._layer_FileDownloadComplete(sender, e);
			}
		}

		/// <summary>
		/// Records the file's time, removes it from the queue and handles it. The remote file is
		/// deleted when no unexpired commands remain or when every remaining command lacks an
		/// expiration date; _layer_FileRemoved then continues the pass. Otherwise the next file is
		/// requested directly.
		/// </summary>
		private void OnCommandDownloaded(Stream stream)
		{
			if (Logging.IsDebugEnabled) {
				Logger.Debug("Command downloaded to \"" + _localCommandPath + "\".");
			}
			if (IsDisposed) {
				return;
			}
			stream.Close();
			// Because the queue is sorted, the baseline ends at the newest processed file.
			DateTime commandTime = _commandsFileList[0].LastModifiedTime.ToUniversalTime();
			if (_commandsTimeUtc < commandTime) {
				_commandsTimeUtc = commandTime;
			}
			_commandsFileList.RemoveAt(0);
			bool hasLegacyCommands;
			bool handled = HandleCommandFile(_localCommandPath, out hasLegacyCommands);
			if (handled || hasLegacyCommands) {
				if (Logging.IsDebugEnabled) {
					Logger.Debug("Deleting remotely hosted command file at \"" + _remoteCommandPath + "\".");
				}
				Layer.DeleteFile(_remoteCommandPath);
			}
			if (!handled) {
				// We have only managed to download commands if we have not yet handled the
				// most recent one.
				_didDownloadCommands = true;
				if (!hasLegacyCommands) {
					CheckForMoreCommands();
				}
			}
		}

		protected IEnumerable<PlayerCommand> ReadPlayerCommands(string commandPath)
		{
			XmlSerializer<List<PlayerCommand>> serializer = new XmlSerializer<List<PlayerCommand>>();
			try {
				List<PlayerCommand> result = serializer.FromFile(commandPath);
				// Commands whose ExpirationDate is at or before now are dropped; a command that
				// expired an hour ago is excluded. The result is evaluated lazily, and null is
				// returned when the file cannot be read.
				IEnumerable<PlayerCommand> expiredCommands = result.Where(command => command.ExpirationDate <= DateTime.UtcNow);
				return result.Where(command => !expiredCommands.Contains(command));
			} catch (Exception e) {
				Logger.Error("Unable to read player commands from \"" + commandPath + "\". Ignoring.", e);
			}
			return null;
		}

		/// <summary>
		/// Returns true when the file holds no unexpired commands, including when it is unreadable.
		/// The local copy is moved into the push deployment folder without its deployment prefix,
		/// or deleted if a file of that name is already there.
		/// </summary>
		protected virtual bool HandleCommandFile(string commandPath, out bool hasLegacyCommands)
		{
			IEnumerable<PlayerCommand> playerCommands = ReadPlayerCommands(commandPath);
			bool hasCommands = playerCommands != null && playerCommands.Any();

			string fileName = Path.GetFileName(commandPath);
			// For example, "AB12_cmd.xml" with id "AB12" becomes "cmd.xml".
			if (fileName.StartsWith(_currentDeploymentId + "_")) {
				fileName = fileName.Substring(_currentDeploymentId.Length + 1);
			}

			string localPath = Path.Combine(Paths.LocalPushDeploymentPath, fileName);
			if (File.Exists(localPath)) {
				File.Delete(commandPath);
			} else {
				if (Logging.IsDebugEnabled) {
					Logger.Debug("Moving command to \"" + localPath + "\".");
				}
				IO.MoveFile(commandPath, localPath, false, null, 0);
			}
			// If there are two live commands and one has an expiration date, this is false and the
			// method returns false, so the remote file is kept.
			hasLegacyCommands = hasCommands && playerCommands.All(x => !x.HasExpirationDate);
			return !hasCommands;
		}

		protected override void _layer_FileRemoved(object sender, EventArgs e)
		{
			if (Logging.IsDebugEnabled) {
				Logger.Debug("Remote file deleted successfully.");
			}
			lock (_lock) {
				if (_isDisposed) {
					return;
				}
				base._layer_FileRemoved(sender, e);
			}
			// Runs outside the lock and does nothing unless a command pass is still in progress.
			CheckForMoreCommands();
		}

		/// <summary>
		/// Attempts to download the next command file. If the client state
		/// is not currently set to download commands, does nothing.
		/// 
		/// If this fails to locate a command to download, and is currently
		/// downloading commands, calls Deployment checked.
		/// </summary>
		private void CheckForMoreCommands()
		{
			bool complete = false;
			lock (_lock) {
				// Another file is requested only while the client is still downloading commands.
				if (_state == RemoteDeployState.DownloadingCommands) {
					// Keep downloading as long as there's another command
					// to download or we've succeeded in downloading a command.
					complete = !DownloadNextCommand();
				}
			}
			if (complete) {
				// We finished without downloading anything;
				// otherwise DownloadNextCommand will signal
				// the we are finished when appropriate.
				OnDeploymentChecked(EventArgs.Empty);
			}
		}

		/// <summary>
		/// A missing deployment file skips on to the attributes step. A missing attributes file
		/// ends the check without the commands step. In any other state the base class handles the
		/// error.
		/// </summary>
		protected override void _layer_FileNotFound(object sender, FatalErrorEventArgs e)
		{
			bool deploymentMissing = false;
			bool attributesMissing = false;
			lock (_lock) {
				if (_isDisposed) {
					return;
				}
				if (_state == RemoteDeployState.DownloadingDeployment) {
					_state = RemoteDeployState.Idle;
					deploymentMissing = true;
				}
				else if (_state == RemoteDeployState.DownloadingAttributes) {
					_state = RemoteDeployState.Idle;
					attributesMissing = true;
				}
			}
			if (deploymentMissing) {
				DownloadAttributes();
			}
			else if (attributesMissing) {
				OnDeploymentChecked(EventArgs.Empty);
			}
			else {
				base._layer_FileNotFound(sender, e);
			}
		}

		protected override void EnsureValidConnectionPropertiesPath()
		{
			// No root we always use absolute paths.
			if (ConnectionProperties.Protocol == Protocol.Network) {
				// Network connections need no root path because every path used here is absolute.
				ConnectionProperties.Path = string.Empty;
			}
		}

		/// <summary>
		/// Content is located on the remote side by the entry's hash value.
		/// </summary>
		private string ContentPath(ContentManifestEntry entry)
		{
			return ContentPath(entry.HashValue);
		}
	}
}
