/*
 * Moves a staged deployment for one channel into that channel's live locations. Execute first
 * reads the staged deployment data. That data decides the destination channel and, when unused
 * content should be deleted, leads to pruning the destination content folder and purging its
 * cache. It then moves content, cache, attributes, settings, status and the cloud manifest, writes
 * the encrypted and lite deployment data, and moves the activation data last. Every piece is
 * optional: a source path that is unset, missing or fails to deserialize is skipped, and its
 * DidCommit flag stays false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;

namespace ZALVATRO.ContentPlayerTasks
{
	class DeploymentCommitter
	{
		private readonly string _sourceChannelId;
		private readonly string _sourceContentDir;
		private readonly DeploymentStatusManager _statusManager;

		public DeploymentCommitter(string sourceChannelId, string sourceContentDir, DeploymentStatusManager statusManager)
		{
			_sourceChannelId = sourceChannelId;
			_sourceContentDir = sourceContentDir;
			_statusManager = statusManager;
		}

		/// <summary>
		/// Each Source path is set by the caller before Execute; null or empty means that piece is
		/// not part of this deployment.
		/// </summary>
		public string SourceCacheDirectory { get; set; }

		public string SourceAttributesPath { get; set; }

		public string SourceDeploymentPath { get; set; }

		public string SourceManifestPath { get; set; }

		public string SourceActivationPath { get; set; }

		public string SourceSettingsPath { get; set; }

		public string SourceStatusPath { get; set; }

		public string SourceCloudManifestPath { get; set; }

		/// <summary>
		/// These flags are set by Execute for each piece it actually moved or wrote, and stay false
		/// for pieces that were absent or invalid.
		/// </summary>
		public bool DidCommitData { get; private set; }

		public bool DidCommitContent { get; private set; }

		public bool DidCommitCache { get; private set; }

		public bool DidCommitAttributes { get; private set; }

		public bool DidCommitSettings { get; private set; }

		public bool DidCommitStatus { get; private set; }

		public bool DidCommitActivation { get; private set; }

		public bool DidCommitCloudManifest { get; private set; }

		/// <summary>
		/// This is set after the first EnsureChannelDirectoriesExist call, so the channel folders
		/// are created at most once per committer.
		/// </summary>
		private bool _hasEnsuredExist;

		public void Execute(XmlSerializer<DeploymentAttributes> attSer, XmlSerializer<DeploymentData> dataSer, XmlSerializer<DeploymentSettings> settingsSer, XmlSerializer<DeploymentStatus> statusSer)
		{
			// The destination stays the source channel unless the deployment data can be read and
			// names a target profile.
			string destChannelId = _sourceChannelId;

			// DATA HANDLING

			DeploymentData newData;
			if (!string.IsNullOrEmpty(SourceDeploymentPath) && File.Exists(SourceDeploymentPath))
			{
				try
				{
					newData = DeploymentUtil.DeploymentDataFromFile(SourceDeploymentPath, dataSer);
				}
				catch (Exception ex)
				{
					// A failed read leaves newData null, so no content is deleted, the data step
					// near the end is skipped, and the staged data file stays where it is.
					newData = null;
					_statusManager.RaiseError(new DeploymentErrorEventArgs("Error deserializing deployment data.", ex, _sourceChannelId));
				}

				// If we can deserialize what was sent, then we'll use it to help make a decision
				// about whether unused content should be deleted and purge old caches if so.
				if (newData != null)
				{
					destChannelId = DestinationChannelId(_sourceChannelId, newData);

					// Deletion runs here, before any staged content is moved in, so the pass only
					// sees files already in the destination and cannot remove newly delivered
					// ones.
					if (newData.WantUnusedContentDeleted)
					{
						// Use the manifest if it's available.
						if (!string.IsNullOrEmpty(SourceManifestPath) && File.Exists(SourceManifestPath))
						{
							ContentManifest manifest = ContentManifestFromFile(SourceManifestPath);
							if (manifest != null)
							{
								DeleteUnusedContent(destChannelId, manifest);
							}

							// The staged manifest is deleted whether or not it could be parsed.
							File.Delete(SourceManifestPath);
						}
						else
						{
							// otherwise try to gather up what we need.
							DeleteUnusedContent(destChannelId, newData);
						}

						ServiceDeploymentManager.PurgeCache(destChannelId);
					}
				}
			}
			else
			{
				newData = null;
			}

			// CONTENT HANDLING

			if (Directory.Exists(_sourceContentDir) &&
				!IO.IsDirectoryEmpty(_sourceContentDir))
			{
				EnsureChannelDirectoriesExist(destChannelId);
				// Only a non-empty staging folder is committed, and its whole tree is merged into
				// the channel content folder.
				CommitContentDirectory(new DirectoryInfo(_sourceContentDir),
					new DirectoryInfo(Paths.LocalContentPath(destChannelId)));
				DidCommitContent = true;
			}

			// CACHE HANDLING

			if (Directory.Exists(SourceCacheDirectory) &&
				!IO.IsDirectoryEmpty(SourceCacheDirectory))
			{
				EnsureChannelDirectoriesExist(destChannelId);
				CommitContentDirectory(new DirectoryInfo(SourceCacheDirectory),
					new DirectoryInfo(Paths.LocalContentCachePath(destChannelId)));
				DidCommitCache = true;
			}

			var permissionsHandler = new WindowsFilePermissionsHandler();

			// ATTRIBUTE HANDLING

			if (!string.IsNullOrEmpty(SourceAttributesPath) &&
				File.Exists(SourceAttributesPath) &&
				DeploymentAttributesFromFile(SourceAttributesPath, attSer) != null)
			{
				// The attributes file is deserialized above only to validate it; an unreadable
				// file is reported through the status manager and left in place.
				EnsureChannelDirectoriesExist(destChannelId);
				MoveFile(SourceAttributesPath, Paths.AttributesPath(destChannelId), permissionsHandler);
				DidCommitAttributes = true;
			}

			// SETTINGS HANDLING

			if (!string.IsNullOrEmpty(SourceSettingsPath) &&
				File.Exists(SourceSettingsPath) &&
				DeploymentSettingsFromFile(SourceSettingsPath, settingsSer) != null)
			{
				EnsureChannelDirectoriesExist(destChannelId);
				MoveFile(SourceSettingsPath, Paths.DeploymentSettingsPath(destChannelId), permissionsHandler);
				DidCommitSettings = true;
			}

			// STATUS HANDLING

			if (!string.IsNullOrEmpty(SourceStatusPath) &&
				File.Exists(SourceStatusPath) &&
				DeploymentStatusFromFile(SourceStatusPath, statusSer) != null)
			{
				EnsureChannelDirectoriesExist(destChannelId);
				MoveFile(SourceStatusPath, Paths.DeploymentStatusPath(destChannelId), permissionsHandler);
				DidCommitStatus = true;
			}

			// CLOUD MANIFEST HANDLING

			if (!string.IsNullOrEmpty(SourceCloudManifestPath) &&
				File.Exists(SourceCloudManifestPath))
			{
				EnsureChannelDirectoriesExist(destChannelId);
				// The cloud manifest is moved without being validated.
				MoveFile(SourceCloudManifestPath, Paths.CloudManifestPath(destChannelId), permissionsHandler);
				DidCommitCloudManifest = true;
			}

			// DATA HANDLING

			if (!string.IsNullOrEmpty(SourceDeploymentPath) && newData != null)
			{
				// The data is written only after the content and the other files have been moved,
				// and only when it was parsed successfully at the start.
				EnsureChannelDirectoriesExist(destChannelId);

				var encryptedPath = Paths.DeploymentEncryptedPath(destChannelId);

				// The staged plain file becomes the encrypted copy and is then deleted; the lite
				// file is built from the already parsed newData together with the encrypted path.
				DeploymentUtil.WriteDeploymentDataEncrypted(SourceDeploymentPath, encryptedPath);
				File.Delete(SourceDeploymentPath);
				DeploymentUtil.WriteDeploymentDataLite(Paths.DeploymentLitePath(destChannelId), newData, encryptedPath, dataSer);
				DidCommitData = true;
			}

			// DYNAMICACTIVATION HANDLING

			if (!string.IsNullOrEmpty(SourceActivationPath) &&
				File.Exists(SourceActivationPath) &&
				DynamicActivationDataFromFile(SourceActivationPath) != null)
			{
				// Activation data is handled last, after the deployment data has been written.
				EnsureChannelDirectoriesExist(destChannelId);
				MoveFile(SourceActivationPath, Paths.DynamicActivationPath(destChannelId), permissionsHandler);
				DidCommitActivation = true;
			}
		}

		private void MoveFile(string sourcePath, string destPath, IFilePermissionsHandler permissionsHandler)
		{
			IO.MoveFile(sourcePath, destPath, true, permissionsHandler, 3);
		}

		private DynamicActivationData DynamicActivationDataFromFile(string path)
		{
			using (var stream = File.OpenRead(path))
			{
				return DynamicActivationDataFromStream(stream);
			}
		}

		/// <summary>
		/// Errors are reported as deployment errors and turned into null, which Execute treats as
		/// invalid.
		/// </summary>
		private DynamicActivationData DynamicActivationDataFromStream(Stream stream)
		{
			try
			{
				return new XmlSerializer<DynamicActivationData>().FromStream(stream);
			}
			catch (Exception ex)
			{
				_statusManager.RaiseError(new DeploymentErrorEventArgs("Error deserializing dynamic activation data.", ex, _sourceChannelId));
				return null;
			}
		}

		/// <summary>
		/// A file is kept when its name, or the path of any folder that contains it relative to the
		/// channel content folder, appears among the relative file references in the deployment
		/// data. Every other file is deleted, and then empty folders are removed.
		/// </summary>
		private void DeleteUnusedContent(string destChannelId, DeploymentData deployData)
		{
			string destContentDir = Paths.LocalContentPath(destChannelId);

			if (!Directory.Exists(destContentDir))
				return;

			var files = new HashSet<string>();
			bool keepGoing = true;

			var iterator = new PathIterator();
			iterator.IteratePathsDeploymentData(deployData,
				(DynamicUrl resourceLocation, IPlayerContext context, ref string specifiedPath, string actualPath, object container, ILevel source, bool processDirectories) =>
				{
					if (!keepGoing) return;
					if (DynamicUrlUtil.IsFile(resourceLocation, context))
					{
						string fileName = DynamicUrlUtil.GetResolved(resourceLocation, context).Path;
						// Only save relative paths since that is what we are going to see when we go through the directory structure later and can only compare simple names.
						if (!Path.IsPathRooted(fileName))
						{
							files.Add(fileName);
						}
					}
				});

			foreach (Tuple<FileInfo, string> tup in IO.AllFiles(destContentDir))
			{
				FileInfo file = tup.Item1;

				// This first check compares only the file's simple name.
				bool found = files.Contains(file.Name);

				if (!found)
				{
					// Check directories also. We just want to know if we saw a folder before, not a file.
					string dir = file.Directory?.FullName;
					string rootDir = Paths.LocalContentPath(destChannelId);
					// Example: with root C:\content and a file C:\content\a\b\x.jpg whose name is
					// not referenced, the loop tests "a\b", then "a", and stops when dir reaches
					// the root; the file is kept if either folder was referenced.
					while (!found && !string.IsNullOrEmpty(dir) && dir != rootDir)
					{
						// We want to compare just what was saved off from the deployment data and not a full path that we can't produce.
						string relPath = dir.StartsWith(rootDir) && dir.Length > rootDir.Length ? dir.Substring(rootDir.Length+1) : dir;
						found = files.Contains(relPath);
						if (!found)
						{
							dir = Path.GetDirectoryName(dir);
						}
					}
					if (!found)
					{
						try
						{
							if (Logging.IsDebugEnabled) Logging.Logger.Debug("Attempting to delete unused content file at \"" + file.FullName + "\".");
							File.Delete(file.FullName);
						}
						catch (Exception ex)
						{
							// Don't stop with the rest of the files.
							Logging.Logger.Warn("Error deleting unused content file at \"" + file.FullName + "\".", ex);
						}
					}
				}
			}

			DeleteEmptyFolders(destContentDir);
		}

		/// <summary>
		/// Deletes folders that hold no files and no subfolders when they are checked. Entries with
		/// an empty relative part, which sit at the top level, are skipped, and a failed delete is
		/// logged without stopping the pass.
		/// </summary>
		private void DeleteEmptyFolders(string destContentDir)
		{
			foreach (Tuple<DirectoryInfo, string> tup in IO.AllDirectories(destContentDir))
			{
				DirectoryInfo dirInfo = tup.Item1;
				// Make sure we aren't about to delete something at the top level. We don't want to remove encrypted.dat, lite.dat or control however things may change in the future.
				if (!string.IsNullOrEmpty(tup.Item2) && dirInfo.GetDirectories().Length == 0 && dirInfo.GetFiles().Length == 0)
				{
					try
					{
						dirInfo.Delete();
					}
					catch (Exception ex)
					{
						// Don't stop with the rest of the files.
						Logging.Logger.Warn("Error deleting empty content folder at " + dirInfo.FullName, ex);
					}
				}
			}
		}

		/// <summary>
		/// Failures here are logged and turned into null instead of being raised through the status
		/// manager.
		/// </summary>
		private ContentManifest ContentManifestFromFile(string path)
		{
			// Don't use a cached serializer here, we don't want it cached in the service.
			try
			{
				using (FileStream stream = File.OpenRead(path))
				{
					var ser = new XmlSerializer<ContentManifest>();
					return ser.FromStream(stream);
				}
			}
			catch (Exception ex)
			{
				Logging.Logger.Error("Error reading content manifest file from \"" + path + "\".", ex);
				return null;
			}
		}

		/// <summary>
		/// Deletes every file that the manifest does not list under the same name and relative
		/// folder, logging and going on past files that cannot be deleted, and then removes empty
		/// folders.
		/// </summary>
		private void DeleteUnusedContent(string destChannelId, ContentManifest manifest)
		{
			string destContentDir = Paths.LocalContentPath(destChannelId);

			foreach (Tuple<FileInfo, string> tup in IO.AllFiles(destContentDir))
			{
				FileInfo file = tup.Item1;
				string folder = tup.Item2;

				ContentManifestEntry manifestItem = manifest.FindByNameAndRelativeDir(file.Name, folder);

				if (manifestItem == null)
				{
					try
					{
						File.Delete(file.FullName);
					}
					catch (Exception ex)
					{
						// Don't stop with the rest of the files.
						Logging.Logger.Warn("Error deleting unused content file at \"" + file.FullName + "\".", ex);
					}
				}
			}

			DeleteEmptyFolders(destContentDir);
		}

		/// <summary>
		/// Examples: null data or an empty target profile returns sourceChannelId unchanged; a
		/// default profile name gives "(default)"; a target profile Lobby gives "(Lobby)".
		/// </summary>
		public static string DestinationChannelId(string sourceChannelId, DeploymentData data)
		{
			if (data == null || string.IsNullOrEmpty(data.TargetProfileName))
			{
				return sourceChannelId;
			}

			if (Paths.IsDefaultProfile(data.TargetProfileName))
			{
				return "(default)";
			}

			return "(" + data.TargetProfileName + ")";
		}

		/// <summary>
		/// Merges sourceDir into destDir depth-first. Each subfolder is recreated under destDir,
		/// filled recursively and then deleted, and files are moved one by one with failures
		/// logged. dir.Delete is not recursive, so it succeeds only when everything inside was
		/// moved out; otherwise it throws out of this method.
		/// </summary>
		private void CommitContentDirectory(DirectoryInfo sourceDir, DirectoryInfo destDir)
		{
			foreach (DirectoryInfo dir in sourceDir.GetDirectories())
			{
				DirectoryInfo destSubDir = destDir.CreateSubdirectory(dir.Name);
				CommitContentDirectory(dir, destSubDir);
				dir.Delete();
			}

			var permissionsHandler = new WindowsFilePermissionsHandler();

			foreach (FileInfo file in sourceDir.GetFiles())
			{
				string destFilePath = Path.Combine(destDir.FullName, file.Name);
				try
				{
					MoveFile(file.FullName, destFilePath, permissionsHandler);
				}
				catch (Exception ex)
				{
					Logging.Logger.Error(string.Format("Unable to move file from \"{0}\" to \"{1}\".", file.FullName, destFilePath), ex);
				}
			}
		}

		private void EnsureChannelDirectoriesExist(string destChannelId)
		{
			// Only the first call does any work, whatever channel id later calls pass.
			if (_hasEnsuredExist)
			{
				return;
			}

			ServiceDeploymentManager.EnsureChannelDirectoriesExist(destChannelId);
			_hasEnsuredExist = true;
		}

		private DeploymentAttributes DeploymentAttributesFromFile(string path, XmlSerializer<DeploymentAttributes> ser)
		{
			// Opening the file is outside the try, so only deserialization failures are reported
			// and become null.
			using (FileStream stream = File.OpenRead(path))
			{
				return DeploymentAttributesFromStream(stream, ser);
			}
		}

		private DeploymentAttributes DeploymentAttributesFromStream(Stream stream, XmlSerializer<DeploymentAttributes> ser)
		{
			try
			{
				return ser.FromStream(stream);
			}
			catch (Exception ex)
			{
				_statusManager.RaiseError(new DeploymentErrorEventArgs("Error deserializing deployment attributes.", ex, _sourceChannelId));
				return null;
			}
		}

		private DeploymentSettings DeploymentSettingsFromFile(string path, XmlSerializer<DeploymentSettings> ser)
		{
			try
			{
				using (FileStream stream = File.OpenRead(path))
				{
					return ser.FromStream(stream);
				}
			}
			catch (Exception ex)
			{
				_statusManager.RaiseError(new DeploymentErrorEventArgs("Error deserializing deployment settings.", ex, _sourceChannelId));
				return null;
			}
		}

		private DeploymentStatus DeploymentStatusFromFile(string path, XmlSerializer<DeploymentStatus> ser)
		{
			try
			{
				using (FileStream stream = File.OpenRead(path))
				{
					return ser.FromStream(stream);
				}
			}
			catch (Exception ex)
			{
				_statusManager.RaiseError(new DeploymentErrorEventArgs("Error deserializing deployment settings.", ex, _sourceChannelId));
				return null;
			}
		}
	}
}
