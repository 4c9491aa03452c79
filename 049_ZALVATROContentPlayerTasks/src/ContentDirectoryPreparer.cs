using ContentManager.DataModel;
using ContentManager.Util;
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace ZALVATRO.ContentPlayerTasks
{
	/// <summary>
	/// This class creates the cache of content files from which (or into which) the downloader puts downloaded content files.
	/// It seeks to make the cache complete (i.e., contain all content files for all computers) in three steps (three methods).
	/// One, the set of previously completed downloaded files. These may be desired for other computers in the deployment.
	/// Two, the set of content files downloaded for the current computer.
	/// Three, the set of content files from the content directory.
	/// I.e., if downloaded files are insufficient, the method looks through unused files from the content directory.
	/// </summary>
	class ContentDirectoryPreparer
	{
		readonly LocalContentManifest _localManifest;
		readonly string _channelId;
		readonly ContentManifest _completed = new ContentManifest();

		public ContentDirectoryPreparer(LocalContentManifest localManifest, string channelId) {
			_localManifest = localManifest;
			_channelId = channelId;
		}

		public void Execute() {
			// Each remote entry is placed in every relative directory it needs. Failures are
			// logged, not thrown, except for paths that leave the content folder.
			foreach (var entry in _localManifest.RemoteEntries) {
				EnsureRemoteEntryExistsLocally(entry);
			}
		}

		private void EnsureRemoteEntryExistsLocally(ContentManifestEntry remoteEntry) {
			// Skips the entry only if every location already holds a file with a matching name and
			// hash.
			if (AllVersionsExist(remoteEntry)) return;
			foreach (var relativeDir in RelativeDirs(remoteEntry)) {
				var destPath = ComputeDestPath(remoteEntry, relativeDir);
				// Sources in order of preference: files already placed in this run, the temp
				// download, then the existing content folder.
				if (TryCopyFromCompleted(remoteEntry, destPath)) continue;
				if (TryCopyFromDownloaded(remoteEntry, destPath)) continue;
				if (TryCopyFromLocalManifest(remoteEntry, destPath)) continue;
				Logging.Logger.Error($"Error: Content Manifest entry \"{remoteEntry.Path}\" not found in either local or download manifest.");
			}
		}

		/// <summary>
		/// Return list of relative dirs. If that list is empty, the list will contain a
		/// single element, the empty string. Thus the caller must always check the result
		/// of this method.
		/// </summary>
		private IEnumerable<string> RelativeDirs(ContentManifestEntry remoteEntry) {
			return remoteEntry.HasSubDirs
				? remoteEntry.RelativeDirs
				: Enumerable.Repeat(string.Empty, 1);
		}

		/// <summary>
		/// Compute the path of a file for which we are setting up a local copy.
		/// It will be either under the content directory or in a subdirectory.
		/// </summary>
		private string ComputeDestPath(ContentManifestEntry remoteEntry, string relativeDir) {
			// Find the local destination path for the relative dir and create the dir, if necessary.
			string contentDir = Paths.LocalDeploymentManagerContentPath(_channelId);
			string dir = contentDir;
			if (!string.IsNullOrEmpty(relativeDir)) {
				dir = Path.Combine(dir, relativeDir);
				// The relative directory and file name both come from the manifest, so both are
				// checked to stay under the content folder.
				if (!IsInsideFolder(contentDir, dir)) throw new InvalidDataException($"Invalid content directory \"{relativeDir}\" in Content Manifest entry.");
				IO.EnsureDirectoryExists(dir);
			}
			string destPath = Path.Combine(dir, remoteEntry.FileName);
			if (!IsInsideFolder(contentDir, destPath)) throw new InvalidDataException($"Invalid file name \"{remoteEntry.FileName}\" in Content Manifest entry.");
			return destPath;
		}

		/// <summary>
		/// Returns true if path lies at or below baseDir.
		/// </summary>
		private static bool IsInsideFolder(string baseDir, string path) {
			string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
			string fullPath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
			string relative = Path.GetRelativePath(fullBase, fullPath);
			// For example, base C:\c with path C:\c\..\x gives the relative path "..\x", which is
			// rejected. A path on another drive stays rooted and is also rejected.
			return relative != ".."
				&& !relative.StartsWith(".." + Path.DirectorySeparatorChar)
				&& !relative.StartsWith(".." + Path.AltDirectorySeparatorChar)
				&& !Path.IsPathRooted(relative);
		}

		/// <summary>
		/// Any locally complete downloaded content file is a candidate for download.
		/// It would have had be unused in some previous deployment.
		/// If previously downloaded, copy the file from the completed set to the destination path.
		/// </summary>
		private bool TryCopyFromCompleted(ContentManifestEntry remoteEntry, string destPath) {
			var previouslyCompleted = _completed.FindByHashValue(remoteEntry.HashValue);
			if (previouslyCompleted == null) return false;
			string fromPath = previouslyCompleted.Path!;
			// Copying onto itself is skipped, because File.Copy would fail on the same path.
			if (!destPath.Equals(fromPath)) File.Copy(fromPath, destPath, true);
			return true;
		}

		/// <summary>
		/// If previously downloaded, move the file to the final destination and add it to the completed set of downloaded files.
		/// </summary>
		private bool TryCopyFromDownloaded(ContentManifestEntry remoteEntry, string destPath) {
			// Only entries the local manifest marks as missing are looked for in temp, where each
			// download is stored under its hash value.
			if (!_localManifest.IsRemoteEntryMissing(remoteEntry)) return false;
			string tempDir = Path.GetTempPath();
			string downloadedPath = Path.Combine(tempDir, remoteEntry.HashValue);
			if (!IsInsideFolder(tempDir, downloadedPath)) throw new InvalidDataException($"Invalid hash value \"{remoteEntry.HashValue}\" in Content Manifest entry.");
			// The temp file is moved, not copied, so it can be used only once. Later locations
			// with the same hash are served from _completed.
			IO.MoveFile(downloadedPath, destPath, true, new WindowsFilePermissionsHandler(), 0);
			var completedEntry = (ContentManifestEntry)remoteEntry.Clone();
			completedEntry.Path = destPath;
			_completed.Entries.Add(completedEntry);
			return true;
		}

		/// <summary>
		/// Copy the file from the local content directory to the destination path.
		/// </summary>
		private bool TryCopyFromLocalManifest(ContentManifestEntry remoteEntry, string destPath) {
			var localFile = _localManifest.FindContentFile(remoteEntry.HashValue);
			if (localFile == null) return false;
			string originalPath = Paths.LocalContentPath(_channelId);
			if (!string.IsNullOrEmpty(localFile.RelativeDir)) originalPath = Path.Combine(originalPath, localFile.RelativeDir);
			originalPath = Path.Combine(originalPath, localFile.FileName);
			if (!destPath.Equals(originalPath)) File.Copy(originalPath, destPath, true);
			return true;
		}

		/// <summary>
		/// Returns true if the local content directory contains each individual (not twin) version of a content file
		/// that is in the remote deployment.
		/// Works for files with a single deployment location or multiple locations with different filenames.
		/// </summary>
		private bool AllVersionsExist(ContentManifestEntry remoteEntry) {
			if (remoteEntry.HasSubDirs) {
				return remoteEntry.RelativeDirs.All(relativeDir => _localManifest.FindContentFile(remoteEntry.FileName, relativeDir, remoteEntry.HashValue) != null);
			}
			return _localManifest.FindContentFile(remoteEntry.FileName, null, remoteEntry.HashValue) != null;
		}
	}
}
