/*
 * Fills a channel's deployment content folder with each file in the remote manifest entries,
 * placing one copy in each subdirectory an entry names. For each copy it tries, in order: a file
 * already placed during this run with the same hash, a downloaded file in the temp folder named by
 * the hash, and an existing local content file with that hash. Each destination path is checked to
 * stay under the content folder. The current entry and destination path are kept in fields that
 * Execute and ComputeDestPath set before the copy helpers read them. For that reason one instance
 * must not run Execute on two threads at once.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Base;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ContentPlayerService
{
    internal class ContentDirectoryPreparer
    {
        public ContentDirectoryPreparer(LocalContentManifest localManifest, string channelId)
        {
            _localManifest = localManifest ?? throw new ArgumentNullException(nameof(localManifest));
            _channelId = channelId;
        }

        /// <summary>
        /// The entry field is cleared afterwards so no helper reads a stale entry.
        /// </summary>
        public void Execute()
        {
            foreach (ContentManifestEntry entry in _localManifest.RemoteEntries)
            {
                _remoteEntry = entry;
                EnsureRemoteEntryExistsLocally();
            }
            _remoteEntry = null;
        }
        
        private void EnsureRemoteEntryExistsLocally()
        {
            // Skips the entry when every target directory already has a local file with the same
            // name, directory and hash.
            if (AllVersionsExist)
            {
                return;
            }

            foreach (string relativeDir in RelativeDirs)
            {
                ComputeDestPath(relativeDir);

                // Order matters. Example: an entry in dirs "a" and "b" moves the downloaded temp
                // file into "a" and records it as completed. For "b" the temp file is gone, but
                // the completed lookup finds "a" by hash and copies from there.
                bool found = TryCopyFromCompleted() || TryCopyFromDownloaded() || TryCopyFromLocalManifest();
                if (found == false)
                {
                    // A missing source is only logged, and the remaining directories and entries
                    // are still processed.
                    Logging.Logger.ErrorFormat("Error: Content Manifest entry \"{0}\" not found in either local or download manifest.", _remoteEntry.Path);
                }
            }
        }

        private IEnumerable<string> RelativeDirs
        {
            get
            {
                if (_remoteEntry.HasSubDirs)
                {
                    return _remoteEntry.RelativeDirs;
                }
                else
                {
                    // A single empty string places the file directly in the content folder.
                    return Enumerable.Repeat(string.Empty, 1);
                }
            }
        }

        /// <summary>
        /// Throws InvalidDataException when the directory or file name resolves outside the base
        /// folder, for example a relative dir of "..\x". Directories are created only for a
        /// non-empty relative dir.
        /// </summary>
        private void ComputeDestPath(string relativeDir)
        {
            string baseDir = Paths.LocalDeploymentManagerContentPath(_channelId);
            string dir = baseDir;

            if (string.IsNullOrEmpty(relativeDir) == false)
            {
                dir = Path.Combine(dir, relativeDir);
                if (IsInsideFolder(baseDir, dir) == false)
                {
                    throw new InvalidDataException($"Content Manifest entry directory \"{relativeDir}\" is outside the content folder.");
                }
                IO.EnsureDirectoryExists(dir);
            }

            string destPath = Path.Combine(dir, _remoteEntry.FileName);
            if (IsInsideFolder(baseDir, destPath) == false)
            {
                throw new InvalidDataException($"Content Manifest entry \"{_remoteEntry.FileName}\" is outside the content folder.");
            }

            _destPath = destPath;
        }

        /// <summary>
        /// A separator is appended to both paths so that a sibling such as "content2" does not
        /// match "content". Example: "C:\d\content2\f\" does not start with "C:\d\content\". The
        /// comparison ignores case, and a path equal to the base also counts as inside.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string path)
        {
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        private bool TryCopyFromCompleted()
        {
            ContentManifestEntry completeEntry = _completed.FindByHashValue(_remoteEntry.HashValue);
            if (completeEntry == null)
            {
                return false;
            }

            string existingFilePath = completeEntry.Path;
            // The paths are compared ordinally, and an identical path skips the copy so a file is
            // not copied onto itself. An existing destination is overwritten.
            if (_destPath.Equals(existingFilePath) == false)
            {
                File.Copy(existingFilePath, _destPath, true);
            }
            return true;
        }

        private bool TryCopyFromDownloaded()
        {
            // Only used when the local manifest reports the remote entry as missing, that is,
            // downloaded.
            if (_localManifest.IsRemoteEntryMissing(_remoteEntry) == false)
            {
                return false;
            }

            string tempDir = Path.GetTempPath();
            // The hash is used as the temp file name. The check rejects values that would leave
            // the temp folder.
            string downloadedFilePath = Path.Combine(tempDir, _remoteEntry.HashValue);
            if (IsInsideFolder(tempDir, downloadedFilePath) == false)
            {
                throw new InvalidDataException($"Content Manifest entry hash \"{_remoteEntry.HashValue}\" is not a valid file name.");
            }
            // Moving consumes the temp file. The clone, with its new path, lets later directories
            // copy from it.
            IO.MoveFile(downloadedFilePath, _destPath, true, new WindowsFilePermissionsHandler());

            var entry = (ContentManifestEntry)_remoteEntry.Clone();
            entry.Path = _destPath;
            _completed.Entries.Add(entry);
            return true;
        }

        private bool TryCopyFromLocalManifest()
        {
            LocalContentFile localFile = _localManifest.FindContentFile(_remoteEntry.HashValue);
            if (localFile == null)
            {
                return false;
            }

            // The source lies under the channel's local content path, not under the deployment
            // manager's content path used for destinations.
            string sourcePath = Paths.LocalContentPath(_channelId);
            if (string.IsNullOrEmpty(localFile.RelativeDir) == false)
            {
                sourcePath = Path.Combine(sourcePath, localFile.RelativeDir);
            }
            sourcePath = Path.Combine(sourcePath, localFile.FileName);

            if (_destPath.Equals(sourcePath) == false)
            {
                File.Copy(sourcePath, _destPath, true);
            }
            return true;
        }

        /// <summary>
        /// With subdirectories, every one must already hold the file. A single missing one sends
        /// the entry through all directories again, and copies that already exist are copied again
        /// or skipped when the path is identical.
        /// </summary>
        private bool AllVersionsExist
        {
            get
            {
                if (_remoteEntry.HasSubDirs)
                {
                    return _remoteEntry.RelativeDirs.All((relativeDir) => _localManifest.FindContentFile(_remoteEntry.FileName, relativeDir, _remoteEntry.HashValue) != null);
                }
                else
                {
                    return _localManifest.FindContentFile(_remoteEntry.FileName, null, _remoteEntry.HashValue) != null;
                }
            }
        }

        private readonly LocalContentManifest _localManifest;
        private ContentManifestEntry _remoteEntry;
        private string _destPath;
        private readonly string _channelId;
        /// <summary>
        /// Accumulates across all entries of an Execute call and is never cleared.
        /// </summary>
        private readonly ContentManifest _completed = new ContentManifest();
    }
}
