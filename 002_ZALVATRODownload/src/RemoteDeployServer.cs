/*
 * Runs a remote deployment session over a layer as an event-driven state machine. Each public call
 * or layer callback sets _state, and often _currentOperationDirectory, under _lock and starts one
 * layer operation; the matching _layer_* override reads that state to pick the next step and the
 * event to raise. After the root listing, the deployment type picks the path: play-log mode
 * filters the play-log folder by date range and machine and downloads the matches one at a time.
 * File mode is ready at once; other modes first make sure the content, deployment, commands,
 * uploading, play-log and status folders exist, and Menu then also reads the deployment and
 * content listings. Content files go to the uploading folder under their hash and are committed by
 * renaming each into the content folder, then writing the manifest. A single _state field tracks
 * the operation, so a call made before the previous one completes replaces the state its pending
 * callback will see.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download.Layers;
using static Logging;

namespace ZalvaTro.Download
{
	public class RemoteDeployServer
		: RemoteDeployBase, IRemoteDeployServer
	{
		/// <summary>
		/// Group 1 and group 2 are the two eight-digit stamps that bound the archive, and group 3
		/// is everything up to ".zip", which is compared with Machine.DeploymentId.
		/// </summary>
		private const string PlayLogFileRegExp = @"playlogs_(\d\d\d\d\d\d\d\d)_(\d\d\d\d\d\d\d\d)_(.+)\.zip";

		/// <summary>
		/// Describes one downloaded play-log archive: its local path after the move and the stamp
		/// range parsed from its name.
		/// </summary>
		public class PlayLogArchiveInfo
		{
			public string FileName = string.Empty;
			/// <summary>
			/// These initial values are always overwritten by the only constructor.
			/// </summary>
			public DateTime	OldestTime = DateTime.MaxValue;
			public DateTime	NewestTime = DateTime.MinValue;

			public PlayLogArchiveInfo( string fileName, DateTime oldestTime, DateTime newestTime )
			{
				FileName = fileName;
				OldestTime = oldestTime;
				NewestTime = newestTime;
			}
		}

		public class PlayLogEventArgs : EventArgs
		{
			private List<PlayLogArchiveInfo> _playLogArchives;

			public PlayLogEventArgs( List<PlayLogArchiveInfo> playLogArchives )
			{
				_playLogArchives = playLogArchives;
			}

			/// <summary>
			/// Returns a new list on each read, so handlers cannot change the shared list; a null
			/// list, as passed when no play-log folder exists, reads as empty.
			/// </summary>
			public List<PlayLogArchiveInfo> PlayLogArchives
			{
				get
				{
					return _playLogArchives != null
						? new List<PlayLogArchiveInfo>( _playLogArchives )
						: new List<PlayLogArchiveInfo>();
				}
			}
		}

		private static readonly string ContentManifestFileName = "Manifest.xml";

		/// <summary>
		/// Entry whose file is being uploaded; copied into the completion event and then cleared.
		/// </summary>
		private ContentManifestEntry		_currentUploadEntry;
		/// <summary>
		/// Position in _uploadingFileList during a commit; CommitUploadedContent sets it to -1 so
		/// the first increment selects index 0.
		/// </summary>
		private int							_currentUploadingFileIndex;
		private ContentManifest				_contentManifest;
		/// <summary>
		/// Hash-named files uploaded so far, one name appended per upload that was not already in
		/// the content folder; the commit walks this list in order.
		/// </summary>
		protected readonly List<string>		_uploadingFileList = new List<string>();
		/// <summary>
		/// Pairs each matched listing entry with its machine; download completion uses
		/// Current.Value to pick the local folder, so Current must stay on the file being
		/// downloaded.
		/// </summary>
		private IEnumerator<KeyValuePair<LayerFileInfo, Machine>> _playLogFileEnumerator;
		private ICollection<Machine>		_playLogMachines;
		private DateTime					_playLogFromDate;
		private DateTime					_playLogToDate;
		private List<PlayLogArchiveInfo>	_playLogArchives;
		private string						_playLogCurrentFile = string.Empty;
		/// <summary>
		/// Static and compiled because it is used both to filter the listing and to parse the
		/// stamps again once each file has arrived.
		/// </summary>
		private static readonly Regex		_playLogFileMatcher = new Regex( PlayLogFileRegExp, RegexOptions.Compiled | RegexOptions.CultureInvariant );

		/// <summary>
		/// Guarded by _lock because layer callbacks read and replace it.
		/// </summary>
		public ContentManifest ContentManifest 
		{
			get
			{
				lock( _lock )
				{
					return _contentManifest;
				}
			}
			set
			{
				lock( _lock )
				{
					_contentManifest = value;
				}
			}
		}

		private string ContentManifestPath
		{
			get{ return Layer.PathCombine( ContentDirectoryName, ContentManifestFileName ); }
		}

		/// <summary>
		/// Play-log session: only archives whose stamp range overlaps fromDate..toDate and whose
		/// deployment id belongs to one of the machines are downloaded.
		/// </summary>
		public RemoteDeployServer( ICollection<Machine> machines, DateTime fromDate, DateTime toDate, ILayerFactory layerFactory )
			: this( layerFactory )
		{
			_deploymentType = RemoteDeploymentType.PlayLogs;
			_playLogMachines = machines;
			_playLogFromDate = fromDate;
			_playLogToDate = toDate;
		}

		public RemoteDeployServer( RemoteDeploymentType deploymentType, ILayerFactory layerFactory )
			: this( layerFactory )
		{
			_deploymentType = deploymentType;
		}

		/// <summary>
		/// Leaves _deploymentType at its Menu initializer, since field initializers run before any
		/// constructor body.
		/// </summary>
		public RemoteDeployServer( ILayerFactory layerFactory )
			: base( layerFactory )
		{
		}

		public enum RemoteDeploymentType
		{
			/// <summary>
			/// Only checks that the remote folders exist and then becomes ready, without reading
			/// the deployment listing.
			/// </summary>
			Commands,
			Menu,		/* Download only content files necessary for menu playback (menu, images and video files). */
			PlayLogs,	/* Download pending play log files. */
			Files		/* Upload files (for applications). */
		}

		public object UserState{ get; set; }

		private RemoteDeploymentType _deploymentType = RemoteDeploymentType.Menu;

		#region Methods related to content uploading.

		#region Support methods.

		/// <summary>
		/// Each call renames one file; its rename callback calls back here while the state is
		/// CommittingContentUpload. With two files the calls use index 0, then 1, and the third
		/// call finds 2 == Count and uploads the manifest instead. With an empty list the manifest
		/// goes up on the first call.
		/// </summary>
		private void CommitNextContentFile()
		{
			string fileName = null;
			lock( _lock )
			{
				_currentUploadingFileIndex++;
				if( _currentUploadingFileIndex < _uploadingFileList.Count )
				{
					fileName = _uploadingFileList[_currentUploadingFileIndex];
				}
				else
				{
					// Set inside the lock before the manifest upload starts, so
					// _layer_FileUploadComplete can recognise it and raise ContentUploadCommitted.
					_state = RemoteDeployState.UploadingContentManifest;
				}
			}
			if( fileName != null )
			{
				// Moves the file from the uploading folder into the content folder, making it
				// visible only after the whole upload succeeded.
				Layer.RenameFile( UploadingPath( fileName ), ContentPath( fileName ) );
			}
			else
			{
				// Upload updated Content manifest.
				Stream stream = new MemoryStream();
				XmlSerializer<ContentManifest> xmlSerializer = new XmlSerializer<ContentManifest>();
				xmlSerializer.ToStream( ContentManifest, stream );
				// Rewinds so the upload reads the serialized manifest from its first byte.
				stream.Seek( 0, SeekOrigin.Begin );
				Layer.UploadStream( stream, ContentManifestPath, LayerFileTransferMode.Overwrite );
			}
		}

		private string UploadingPath( ContentManifestEntry entry )
		{
			return UploadingPath( entry.HashValue );
		}

		private string UploadingPath( string fileName )
		{
			return Layer.PathCombine( UploadingDirectoryName, fileName );
		}

		#endregion

		#region Overrides of RemoteDeployBase

		/// <summary>
		/// Runs the base handling first, then routes the listing by _currentOperationDirectory:
		/// root goes to the deployment-type switch, deployment leads to reading content, content
		/// ends startup, and play logs start the download loop.
		/// </summary>
		protected override void _layer_DirectoryListReceived( object sender, System.EventArgs e )
		{
			lock( _lock )
			{
				if( _isDisposed )
					return;

				base._layer_DirectoryListReceived( sender, e );

				if( _state == RemoteDeployState.ReadingDirectory )
				{
					// Read root directory.
					if( _currentOperationDirectory == RemoteDeployDirectory.Root )
					{
						OnRootDirectoryRead();
						return;
					}

					// Read deployment directory.
					if( _currentOperationDirectory == RemoteDeployDirectory.Deployment )
					{
						// Keeps the ReadingDirectory state so the content listing, which follows,
						// is also routed here.
						_state = RemoteDeployState.ReadingDirectory;
						_currentOperationDirectory = RemoteDeployDirectory.Content;
						Layer.ReadDirectory( ContentDirectoryName );
						return;
					}

					// Read content directory.
					if( _currentOperationDirectory == RemoteDeployDirectory.Content )
					{
						_state = RemoteDeployState.Idle;

						// Makes sure later content commits always have a manifest to serialize.
						if( ContentManifest == null )
						{
							ContentManifest = new ContentManifest();
						}

						this.OnReady( EventArgs.Empty );
						return;
					}

					// Read play log directory.
					if( _currentOperationDirectory == RemoteDeployDirectory.PlayLogs )
					{
						OnPlayLogsDirectoryRead();
					}
				}
			}
		}

		/// <summary>
		/// PlayLogs and Files skip the directory checks; every other type starts the check chain at
		/// the content folder.
		/// </summary>
		protected virtual void OnRootDirectoryRead()
		{
			switch ( _deploymentType )
			{
				case RemoteDeploymentType.PlayLogs:
				{
					// Read playlog directory, if exists.
					bool playLogDirectoryExists = false;
					foreach( LayerFileInfo fileInfo in Layer.CurrentFileList )
					{
						if( fileInfo.Name == PlayLogsDirectoryName )
						{
							playLogDirectoryExists = true;
							break;
						}
					}

					if( playLogDirectoryExists )
					{
						ReadPlayLogsDirectory();
					}
					else
					{
						// No play-log folder means nothing to download, so completion is reported
						// at once with an empty archive list.
						OnPlayLogsDownloaded( new PlayLogEventArgs( null ) );
					}
					break;
				}

				case RemoteDeploymentType.Files:
				{
					this.OnReady( EventArgs.Empty );
					break;
				}

				default:
				{
					CheckDirectory( RemoteDeployDirectory.Content );
					break;
				}
			}
		}

		/// <summary>
		/// Looks the folder up in the root listing; if present the chain advances at once,
		/// otherwise it is created and _layer_DirectoryCreated continues the chain because the
		/// state is CheckingDirectory. When every folder exists the chain recurses through
		/// OnDirectoryChecked for all six folders.
		/// </summary>
		private void CheckDirectory( RemoteDeployDirectory dir )
		{
			bool exists;
			string dirName;

			lock( _lock )
			{
				if( _isDisposed )
					return;

				_state = RemoteDeployState.CheckingDirectory;
				_currentOperationDirectory = dir;

				dirName = DirNameFromRemoteDeployDirectory( dir );
				exists = this.FileExists( dirName, RemoteDeployDirectory.Root );
			}

			if( exists )
			{
				OnDirectoryChecked();
			}
			else
			{
				// Create directory.
				Layer.CreateDirectory( dirName );
			}
		}

		/// <summary>
		/// Keeps a file only if its name matches the pattern, its stamp range overlaps the
		/// requested range inclusively and its deployment id matches a machine. For a request
		/// covering days 8 to 20, an archive spanning days 5 to 10 is kept but one spanning days 1
		/// to 7 is not.
		/// </summary>
		private void OnPlayLogsDirectoryRead()
		{
			IList<KeyValuePair<LayerFileInfo,Machine>> playLogFiles = new List<KeyValuePair<LayerFileInfo,Machine>>( Layer.CurrentFileList.Count );

			foreach( LayerFileInfo fileInfo in Layer.CurrentFileList )
			{
				Match match = _playLogFileMatcher.Match( fileInfo.Name );
				if( match.Success )
				{
					DateTime stampFrom = TimeUtil.StampToDate( match.Groups[1].Value );
					DateTime stampTo = TimeUtil.StampToDate( match.Groups[2].Value );

					try
					{
						if( stampFrom <= _playLogToDate && stampTo >= _playLogFromDate )
						{
							String deploymentId = match.Groups[3].Value;

							Machine machine = null;
							foreach( Machine candidateMachine in _playLogMachines )
							{
								if( deploymentId == candidateMachine.DeploymentId )
								{
									machine = candidateMachine;
									break;
								}
							}

							// Files for deployments not in _playLogMachines are skipped.
							if( machine != null )
							{
								playLogFiles.Add( new KeyValuePair<LayerFileInfo, Machine>( fileInfo, machine ) );
							}
						}
					}
					catch( Exception exc )
					{
						// Any exception during the filtering is logged and that file is skipped;
						// the scan goes on.
						Logger.Error( "Invalid date stamp in play log file: \"" + fileInfo.Name + "\".", exc );
					}
				}
			}
			_playLogFileEnumerator = playLogFiles.GetEnumerator();
			_playLogArchives = new List<PlayLogArchiveInfo>();

			// Starts the sequential download loop with an empty archive list.
			DownloadPlayLogFile();
		}

		/// <summary>
		/// Downloads the next matched file into the temp folder under its remote name, overwriting
		/// any local copy. _layer_FileDownloadComplete calls back here, so only one file is in
		/// transit at a time. When the enumerator runs out, PlayLogsDownloaded is raised with the
		/// archives collected so far.
		/// </summary>
		private void DownloadPlayLogFile()
		{
			if( _playLogFileEnumerator.MoveNext() == true )
			{
				string fileName = _playLogFileEnumerator.Current.Key.Name;

				_playLogCurrentFile = String.Empty;

				try
				{
					_playLogCurrentFile = Path.Combine( Path.GetTempPath(), fileName );
				}
				catch( Exception exc )
				{
					Logger.Error( "Unexpected error while creating local temporary path \"" + _playLogCurrentFile
						+ "\" for remote play log file \"" + fileName + "\"." );
					this.OnFatalError( new FatalErrorEventArgs( exc ) );
					return;
				}

				string fileToDownload = Layer.PathCombine( PlayLogsDirectoryName, fileName );
				Layer.DownloadFile( fileToDownload, _playLogCurrentFile, LayerFileTransferMode.Overwrite );
			}
			else
			{
				OnPlayLogsDownloaded( new PlayLogEventArgs( _playLogArchives ) );
			}
		}

		public event EventHandler<DeploymentAttributesEventArgs> DeploymentAttributesOnlyDownloaded;

		protected virtual void OnDeploymentAttributesOnlyDownloaded( DeploymentAttributesEventArgs e )
		{
			if( DeploymentAttributesOnlyDownloaded != null )
			{
				DeploymentAttributesOnlyDownloaded( this, e );
			}
		}

		/// <summary>
		/// Only a creation made during the folder check continues the chain; any other creation is
		/// left to the base class.
		/// </summary>
		protected override void _layer_DirectoryCreated( object sender, EventArgs e )
		{
			bool checkingDir;
			lock( _lock )
			{
				if( _isDisposed )
					return;

				checkingDir = _state == RemoteDeployState.CheckingDirectory;
			}

			if( checkingDir )
			{
				OnDirectoryChecked();
			}
			else
			{
				base._layer_DirectoryCreated( sender, e );
			}
		}

		/// <summary>
		/// Advances the fixed order content, deployment, commands, uploading, play logs, status.
		/// After status, Commands mode is ready; the others read the deployment folder, whose
		/// listing leads on to the content listing.
		/// </summary>
		private void OnDirectoryChecked()
		{
			lock( _lock )
			{
				if( _isDisposed )
					return;

				if( _currentOperationDirectory == RemoteDeployDirectory.Content )
				{
					CheckDirectory( RemoteDeployDirectory.Deployment );
				}
				else if( _currentOperationDirectory == RemoteDeployDirectory.Deployment )
				{
					CheckDirectory( RemoteDeployDirectory.Commands );
				}
				else if( _currentOperationDirectory == RemoteDeployDirectory.Commands )
				{
					CheckDirectory( RemoteDeployDirectory.Uploading );
				}
				else if( _currentOperationDirectory == RemoteDeployDirectory.Uploading )
				{
					CheckDirectory( RemoteDeployDirectory.PlayLogs );
				}
				else if( _currentOperationDirectory == RemoteDeployDirectory.PlayLogs )
				{
					CheckDirectory( RemoteDeployDirectory.Status );
				}
				else if( _currentOperationDirectory == RemoteDeployDirectory.Status )
				{
					if( _deploymentType == RemoteDeploymentType.Commands )
					{
						_state = RemoteDeployState.Idle;
						OnReady( EventArgs.Empty );
						return;
					}

					_state = RemoteDeployState.ReadingDirectory;
					_currentOperationDirectory = RemoteDeployDirectory.Deployment;
					Layer.ReadDirectory( DeploymentDirectoryName );
				}
			}
		}

		private void ReadPlayLogsDirectory()
		{
			lock( _lock )
			{
				if( _isDisposed )
					return;

				_state = RemoteDeployState.ReadingDirectory;
				_currentOperationDirectory = RemoteDeployDirectory.PlayLogs;
				Layer.ReadDirectory( PlayLogsDirectoryName );
			}
		}

		public void UploadStream( string remotePath, Stream inputStream )
		{
			Layer.UploadStream( inputStream, remotePath, LayerFileTransferMode.Overwrite );
		}

		/// <summary>
		/// If a file with the entry's hash is already in the content folder, completion is reported
		/// at once without any transfer. Otherwise it is uploaded in Append mode to the uploading
		/// folder under its hash, and that name is recorded for the later commit.
		/// </summary>
		public void UploadContentFile( ContentManifestEntry entry )
		{
			lock( _lock )
			{
				if( _isDisposed )
					return;

				if( ContentFileExists( entry.HashValue ) )
				{
					RemoteDeployFileTransferEventArgs e = new RemoteDeployFileTransferEventArgs();
					e.Entry = entry;
					OnContentFileUploadComplete( e );
				}
				else
				{
					_currentUploadEntry = entry;
					_state = RemoteDeployState.UploadingContentFile;
					string uploadPath = UploadingPath( entry );
					_uploadingFileList.Add(Path.GetFileName(uploadPath));
					this.Layer.UploadFile( entry.Path, uploadPath, LayerFileTransferMode.Append );
				}
			}
		}

		/// <summary>
		/// Reports progress only for content file uploads, taking position and length from the
		/// layer stream; any exception, including one from a handler, is logged as a warning and
		/// not passed on.
		/// </summary>
		protected override void _layer_FileUploadProgress( object sender, LayerFileTransferEventArgs e )
		{
			lock( _lock )
			{
				if( _isDisposed )
					return;

				if( _state == RemoteDeployState.UploadingContentFile )
				{
					try
					{
						RemoteDeployFileTransferEventArgs args = new RemoteDeployFileTransferEventArgs();
						args.Entry = _currentUploadEntry;
						args.Current = e.Stream.Position;
						args.Total = e.Stream.Length;
						args.Stream = e.Stream;
						OnContentFileUploadProgress( args );
					}
					catch( Exception exc )
					{
						Logger.Warn( "Unexpected exception in _layer_FileUploadProgress.", exc );
					}
				}
			}
		}

		/// <summary>
		/// File mode is checked before the state and reports completion with only the stream,
		/// without an entry. In other modes the state picks the event, and it is set back to Idle
		/// before the handler runs, so the handler can start the next operation.
		/// </summary>
		protected override void _layer_FileUploadComplete( object sender, ZalvaTro.Download.Layers.LayerFileTransferEventArgs e )
		{
			lock( _lock )
			{
				if( _isDisposed )
					return;

				if( _deploymentType == RemoteDeploymentType.Files )
				{
					// Upload files.
					RemoteDeployFileTransferEventArgs args = new RemoteDeployFileTransferEventArgs();
					args.Stream = e.Stream;
					OnContentFileUploadComplete( args );
				}
				else if( _state == RemoteDeployState.UploadingContentFile )
				{
					_state = RemoteDeployState.Idle;
					RemoteDeployFileTransferEventArgs args = new RemoteDeployFileTransferEventArgs();
					args.Entry = _currentUploadEntry;
					args.Stream = e.Stream;
					// Cleared after being copied into the event arguments, so the finished entry
					// does not stay attached to the session.
					_currentUploadEntry = null;
					OnContentFileUploadComplete( args );
				}
				else if( _state == RemoteDeployState.UploadingContentManifest )
				{
					_state = RemoteDeployState.Idle;
					OnContentUploadCommitted( EventArgs.Empty );
				}
				else if( _state == RemoteDeployState.UploadingDeployment )
				{
					_state = RemoteDeployState.Idle;
					OnDeploymentUploaded( EventArgs.Empty );
				}
				else if( _state == RemoteDeployState.UploadingAttributes )
				{
					_state = RemoteDeployState.Idle;
					OnAttributesUploaded( EventArgs.Empty );
				}
				else if( _state == RemoteDeployState.UploadingCommands )
				{
					_state = RemoteDeployState.Idle;
					OnCommandsUploaded( EventArgs.Empty );
				}
			}
		}

		public event EventHandler CommandUploadCommitted;

		protected virtual void OnCommandUploadCommitted( EventArgs e )
		{
			if( CommandUploadCommitted != null )
			{
				CommandUploadCommitted( this, e );
			}
		}

		public event EventHandler ContentUploadCommitted;

		protected virtual void OnContentUploadCommitted( EventArgs e )
		{
			if( ContentUploadCommitted != null )
			{
				ContentUploadCommitted( this, e );
			}
		}

		public event EventHandler AttributesUploaded;

		protected virtual void OnAttributesUploaded( EventArgs e )
		{
			if( AttributesUploaded != null )
			{
				AttributesUploaded( this, e );
			}
		}

		public event EventHandler CommandsUploaded;

		protected virtual void OnCommandsUploaded( EventArgs e )
		{
			if( CommandsUploaded != null )
			{
				CommandsUploaded( this, e );
			}
		}

		/// <summary>
		/// Raised when monitor finishes downloading play logs.
		/// Occurs at most once per monitor.
		/// </summary>
		public event EventHandler<PlayLogEventArgs> PlayLogsDownloaded;

		protected virtual void OnPlayLogsDownloaded( PlayLogEventArgs e )
		{
			if( PlayLogsDownloaded != null )
			{
				PlayLogsDownloaded( this, e );
			}
		}

		public event EventHandler DeploymentUploaded;

		protected virtual void OnDeploymentUploaded( EventArgs e )
		{
			if( DeploymentUploaded != null )
			{
				DeploymentUploaded( this, e );
			}
		}

		/// <summary>
		/// Renames an uploaded command file into the commands path; the rename callback sets the
		/// state to Idle and raises CommandUploadCommitted.
		/// </summary>
		public void CommitUploadedCommands( string deploymentId, string commandFileName )
		{
			lock( _lock )
			{
				if( _isDisposed )
					return;

				_state = RemoteDeployState.CommittingCommandUpload;
				Layer.RenameFile( RemoteUploadCommandPath( deploymentId, commandFileName ), RemoteCommandPath( deploymentId, commandFileName ) );
			}
		}

		/// <summary>
		/// The index is reset under the lock, but the first step runs outside it; later steps are
		/// driven by _layer_FileRenamed.
		/// </summary>
		public void CommitUploadedContent()
		{
			lock( _lock )
			{
				if( _isDisposed )
					return;

				_state = RemoteDeployState.CommittingContentUpload;
				_currentUploadingFileIndex = -1;
			}
			CommitNextContentFile();
		}

		/// <summary>
		/// Reads the state under the lock but raises the events outside it. A rename in any state
		/// other than the two commit states throws InvalidOperationException.
		/// </summary>
		protected override void _layer_FileRenamed( object sender, EventArgs e )
		{
			RemoteDeployState oldState;
			lock( _lock )
			{
				if( _isDisposed )
					return;

				oldState = _state;
				if( oldState == RemoteDeployState.CommittingCommandUpload )
				{
					_state = RemoteDeployState.Idle;
				}
			}

			switch( oldState )
			{
				case RemoteDeployState.CommittingContentUpload:
				{
					CommitNextContentFile();
					break;
				}
				case RemoteDeployState.CommittingCommandUpload:
				{
					OnCommandUploadCommitted( EventArgs.Empty );
					break;
				}
				default:
				{
					throw new InvalidOperationException( "Invalid state after file has been renamed/moved: " + oldState.ToString() );
				}
			}
		}

		public event EventHandler<RemoteDeployFileTransferEventArgs> ContentFileUploadProgress;

		protected virtual void OnContentFileUploadProgress( RemoteDeployFileTransferEventArgs e )
		{
			if( ContentFileUploadProgress != null )
			{
				ContentFileUploadProgress( this, e );
			}
		}

		public event EventHandler<RemoteDeployFileTransferEventArgs> ContentFileUploadComplete;

		protected virtual void OnContentFileUploadComplete( RemoteDeployFileTransferEventArgs e )
		{
			if( ContentFileUploadComplete != null )
			{
				ContentFileUploadComplete( this, e );
			}
		}

		/// <summary>
		/// Uploads the local file under its own name to the deployment's upload-commands path;
		/// CommandsUploaded follows, and CommitUploadedCommands then moves it into place.
		/// </summary>
		public void UploadCommands( string commandPath, Machine machine )
		{
			lock( _lock )
			{
				if( _isDisposed )
					return;

				_currentDeploymentId = machine.DeploymentId;
				_state = RemoteDeployState.UploadingCommands;
				Layer.UploadFile( commandPath, RemoteUploadCommandPath( machine.DeploymentId, Path.GetFileName( commandPath ) ), LayerFileTransferMode.Overwrite );
			}
		}

		public void UploadDeployment( SftpDeploymentData sftpDeployData, string deploymentId )
		{
			lock( _lock )
			{
				if( _isDisposed )
					return;

				_currentDeploymentId = deploymentId;

				// Serialize into memory stream.
				Stream ms = new MemoryStream();
				XmlSerializer<SftpDeploymentData> serializer = new XmlSerializer<SftpDeploymentData>();
				// Changes the caller's company object so it is serialized in its slim form.
				sftpDeployData.Deployment.Company.SerializationFlags = SerializationFlags.CompanySlim;
				serializer.ToStream( sftpDeployData, ms );
				// Rewound so the upload reads the XML from its first byte.
				ms.Seek( 0, SeekOrigin.Begin );

				// Upload deployment.
				_state = RemoteDeployState.UploadingDeployment;
				Layer.UploadStream( ms, DeploymentPath( this._currentDeploymentId ), LayerFileTransferMode.Overwrite );
			}
		}

		/// <summary>
		/// Builds a new list of ids from the deployment listing, skipping names for which
		/// DeploymentIdFromFileName returns null or empty.
		/// </summary>
		public List<string> PendingDeployments()
		{
			lock( _lock )
			{
				List<string> pendings = new List<string>();

				foreach( LayerFileInfo fileInfo in _deploymentFileList )
				{
					string deploymentId = DeploymentIdFromFileName( fileInfo.Name );
					if( !string.IsNullOrEmpty( deploymentId ) )
					{
						pendings.Add( deploymentId );
					}
				}

				return pendings;
			}
		}

		/// <summary>
		/// The result arrives through _layer_FileDownloadComplete, or through _layer_FileNotFound
		/// if the file is missing; both end in CompleteAttributesOnlyDownload.
		/// </summary>
		public void DownloadAttributesOnly( string deploymentId )
		{
			lock( _lock )
			{
				if( _isDisposed )
					return;

				_state = RemoteDeployState.DownloadingAttributesOnly;

				Stream ms = new MemoryStream();
				Layer.DownloadStream( AttributesPath( deploymentId ), ms, LayerFileTransferMode.Overwrite );
			}
		}

		public void UploadAttributes( DeploymentAttributes attributes, string deploymentId )
		{
			lock( _lock )
			{
				if( _isDisposed )
					return;

				_currentDeploymentId = deploymentId;

				// Serialize into memory stream.
				Stream ms = new MemoryStream();
				XmlSerializer<DeploymentAttributes> serializer = new XmlSerializer<DeploymentAttributes>();
				serializer.ToStream( attributes, ms );
				ms.Seek( 0, SeekOrigin.Begin );

				// Upload attributes.
				_state = RemoteDeployState.UploadingAttributes;
				Layer.UploadStream( ms, AttributesPath( _currentDeploymentId ), LayerFileTransferMode.Overwrite );
			}
		}

		/// <summary>
		/// The attributes download is checked first, then play-log mode. A play-log file is moved
		/// from the temp folder into a folder named after the machine's UniqueId under
		/// Paths.PlayLogDirectory, recorded with its stamps, and the next download is started.
		/// </summary>
		protected override void _layer_FileDownloadComplete( object sender, LayerFileTransferEventArgs e )
		{
			lock( _lock )
			{
				if( _isDisposed )
					return;

				if( _state == RemoteDeployState.DownloadingAttributesOnly )
				{
					CompleteAttributesOnlyDownload( e.Stream );
				}
				else if( _deploymentType == RemoteDeploymentType.PlayLogs )
				{
					string localDirectory = Path.Combine( Paths.PlayLogDirectory, _playLogFileEnumerator.Current.Value.UniqueId.ToString() );

					try
					{
						// The transfer stream is closed before the temporary file is moved.
						e.Stream.Close();

						IO.EnsureDirectoryExists( localDirectory );
						string fileName = Path.GetFileName( _playLogCurrentFile );
						string fileToMove = Path.Combine( localDirectory, fileName );
						IO.MoveFile( _playLogCurrentFile, fileToMove, true, null, 0 );

						Match match = _playLogFileMatcher.Match( fileName );
						DateTime fromDateStamp = TimeUtil.StampToDate( match.Groups[1].Value );
						DateTime toDateStamp = TimeUtil.StampToDate( match.Groups[2].Value );
						_playLogArchives.Add( new PlayLogArchiveInfo( fileToMove, fromDateStamp, toDateStamp ) );
					}
					catch( Exception exc )
					{
						Logger.Error( "Error while moving downloaded play log file from \"" + _playLogCurrentFile + "\" to \"" + localDirectory + "\".", exc );
						// A failed move raises a fatal error and ends the loop, so
						// PlayLogsDownloaded is not raised.
						OnFatalError( new FatalErrorEventArgs( exc ) );
						return;
					}
					
					DownloadPlayLogFile();
				}
				else
				{
					base._layer_FileDownloadComplete( sender, e );
				}
			}
		}

		/// <summary>
		/// A null or empty stream gives null attributes, so a missing file is reported as a normal
		/// result rather than an error. A stream that cannot be deserialized raises a fatal error
		/// instead, and no attributes event follows.
		/// </summary>
		private void CompleteAttributesOnlyDownload( Stream stream )
		{
			lock( _lock )
			{
				if( _isDisposed )
					return;

				DeploymentAttributes attributes;
				if( stream == null || stream.Length == 0 )
				{
					attributes = null;
				}
				else
				{
					// Deserialize, create in-memory binding object, return it.
					XmlSerializer<DeploymentAttributes> serializer = new XmlSerializer<DeploymentAttributes>();
					try
					{
						// Rewound because the download left the position at the end of the data.
						stream.Seek( 0, SeekOrigin.Begin );
						attributes = serializer.FromStream( stream );
					}
					catch( Exception exc )
					{
						string error = "Unexpected exception while downloading attributes.";
						Logger.Error( error, exc );
						OnFatalError( new FatalErrorEventArgs( error, exc ) );
						return;
					}
				}

				OnDeploymentAttributesOnlyDownloaded( new DeploymentAttributesEventArgs( attributes ) );
			}
		}

		/// <summary>
		/// Only a missing attributes file during an attributes-only download is turned into a null
		/// result; any other missing file goes to the base class.
		/// </summary>
		protected override void _layer_FileNotFound( object sender, FatalErrorEventArgs e )
		{
			lock( _lock )
			{
				if( _isDisposed )
					return;

				if( _state == RemoteDeployState.DownloadingAttributesOnly )
				{
					CompleteAttributesOnlyDownload( null );
				}
				else
				{
					base._layer_FileNotFound( sender, e );
				}
			}
		}

		/// <summary>
		/// For the local-directory protocol the path is cleared in every mode except Files, which
		/// keeps the configured path.
		/// </summary>
		protected override void EnsureValidConnectionPropertiesPath()
		{
			if( ConnectionProperties.Protocol == Protocol.LocalDirectory
				&& this._deploymentType != RemoteDeploymentType.Files )
			{
				ConnectionProperties.Path = string.Empty;
			}
		}

		#endregion

		#endregion
	}
}
