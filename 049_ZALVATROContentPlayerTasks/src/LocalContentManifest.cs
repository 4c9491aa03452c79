/*
 * Builds a picture of the content already on disk for one channel and compares it with a remote
 * manifest to find which remote entries still have to be downloaded. Initialize runs two passes in
 * order: each file under the channel's local content path is hashed with a builder made from the
 * remote manifest's options, then each remote entry whose hash matches no local file is copied
 * into a separate manifest of missing entries. A local file therefore counts as present by hash
 * alone, whatever its name or folder. MissingEntries throws until Initialize has run, and the
 * static helpers hash a single file against one remote entry without any instance state.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download;
using static Logging;
using IO = ContentManager.Util.IO;
using Paths = ContentManager.Util.Paths;

namespace ZALVATRO.ContentPlayerTasks
{
    internal class LocalContentManifest
    {
        /// <summary>
        /// Filled by ComputeLocalContentFiles, which clears it first so a repeated pass does not
        /// add each file twice.
        /// </summary>
        private readonly List<LocalContentFile> _contentFiles = new List<LocalContentFile>();
        private readonly string _channelId;
        /// <summary>
        /// Remote entries with no local file of the same hash, added in ComputeMissingManifest.
        /// </summary>
        private readonly ContentManifest _missingManifest = new ContentManifest();
        private readonly ContentManifest _remoteManifest;
        /// <summary>
        /// Built from the remote manifest's options; the hash it returns for each local file is
        /// what remote entries are matched on.
        /// </summary>
        private readonly ContentManifestEntryBuilder _localEntryBuilder;
        private bool _isInitialized;

        public LocalContentManifest(string channelId, ContentManifest remoteManifest, ContentManifestOptions remoteManifestOptions)
        {
            _channelId = channelId;
            _remoteManifest = remoteManifest;
            _localEntryBuilder = new ContentManifestEntryBuilder(remoteManifestOptions);
        }

        public void Initialize()
        {
            if (_isInitialized)
                return;

            // Must run first: the missing-entry pass searches the list this call fills.
            ComputeLocalContentFiles();
            ComputeMissingManifest();
            // Set only after both passes have completed without throwing.
            _isInitialized = true;
        }

        #region Local computations

        private void ComputeLocalContentFiles()
        {
            _contentFiles.Clear();
            var sw = Stopwatch.StartNew();

            // Each item pairs the file's FileInfo with its directory relative to the channel's
            // content root.
            foreach (var file in IO.AllFiles(LocalContentPath))
            {
                var fileInfo = file.Item1;
                var relativeDir = file.Item2;

                // A file that cannot be opened or hashed is logged and left out, so any remote
                // entry with its hash will be listed as missing.
                try
                {
                    var contentFile = CreateLocalContentFile(fileInfo, relativeDir);
                    _contentFiles.Add(contentFile);
                }
                catch (Exception ex)
                {
                    Logging.Logger.Warn("Problem adding file \"" + fileInfo.FullName + "\" to local manifest. File skipped.",
                                        ex);
                }
            }

            // The timing, count and per-file listing are written only when debug logging is on.
            if (IsLogDeployInfoEnabled)
            {
                LogDeployInfoMessage(string.Format("local content file computation time={0}", sw.Elapsed));
                LogDeployInfoMessage(string.Format("local content file count={0}", _contentFiles.Count));
                foreach (var contentFile in _contentFiles)
                {
                    LogDeployInfoFile(contentFile);
                }
            }
        }

        private bool IsLogDeployInfoEnabled
        {
            get { return Logging.IsDebugEnabled; }
        }

        private void LogDeployInfoMessage(string message)
        {
            Logging.Logger.Debug("DEPLOY INFO: " + message);
        }

        private void LogDeployInfoFile(object file)
        {
            Logging.Logger.Debug("\t" + file);
        }

        private LocalContentFile CreateLocalContentFile(FileInfo fileInfo, string relativeDir)
        {
            string path;
            ContentManifestEntry.HashValueMethod method;
            long fileLength;
            // The stream stays open only while hashing and is closed when the method returns.
            using (var fileStream = fileInfo.OpenRead())
            {
                path = fileInfo.FullName;
                // The hash method and the file length come back through out parameters alongside
                // the hash.
                var hashValue = _localEntryBuilder.ComputeHashValue(fileStream, path, out method, out fileLength);

                return new LocalContentFile(path, relativeDir, hashValue, method, fileLength);
            }
        }

        private void ComputeMissingManifest()
        {
            foreach (var remoteEntry in _remoteManifest.Entries)
            {
                // A linear search of the local list for each remote entry, so the cost grows with
                // remote entries times local files.
                if (FindContentFile(remoteEntry.HashValue) == null)
                {
                    _missingManifest.Entries.Add(remoteEntry);
                }
            }

            if (IsLogDeployInfoEnabled)
            {
                LogDeployInfoMessage(string.Format("files that need to be downloaded count={0}", _missingManifest.Entries.Count));
                foreach (var missingEntry in _missingManifest.Entries)
                {
                    LogDeployInfoFile(missingEntry);
                }
            }

        }

        /// <summary>
        /// Unlike MissingEntries, this needs no Initialize call.
        /// </summary>
        public IEnumerable<ContentManifestEntry> RemoteEntries
        {
            get { return _remoteManifest.Entries; }
        }

        public IEnumerable<ContentManifestEntry> MissingEntries
        {
            get
            {
                AssertInitialized();
                return _missingManifest.Entries;
            }
        }

        /// <summary>
        /// The entry is looked up by its hash value in the missing manifest, not by reference.
        /// </summary>
        public bool IsRemoteEntryMissing(ContentManifestEntry remoteEntry)
        {
            return _missingManifest.FindByHashValue(remoteEntry.HashValue) != null;
        }

        private string LocalContentPath
        {
            get
            {
                return Paths.LocalContentPath(_channelId);
            }
        }

        private void AssertInitialized()
        {
            if (!_isInitialized)
            {
                throw new InvalidOperationException("LocalContentManifest was not initialized.");
            }
        }

        #endregion

        public LocalContentFile FindContentFile(string hashValue)
        {
            // Returns the first local file whose hash matches, or null when none does.
            return _contentFiles.FirstOrDefault(entry => entry.HashValueEquals(hashValue));
        }

        public LocalContentFile FindContentFile(string fileName, string relativeDir, string hashValue)
        {
            // Stricter than the hash-only overload: name, relative folder and hash are all passed
            // to LocalContentFile.Matches.
            return _contentFiles.FirstOrDefault(contentFile => contentFile.Matches(fileName, relativeDir, hashValue));
        }

        /// <summary>
        /// Hashes the file at the given path as the remote entry's settings require and reports
        /// whether it matches that entry; FileShare.Read lets other readers open the file
        /// meanwhile.
        /// </summary>
        public static bool CompareFiles(string path, ContentManifestEntry remoteEntry)
        {
            using var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            var hashValue = ContentManifestEntryBuilder.ComputeHashValue(fileStream, remoteEntry);
            return remoteEntry.Matches(hashValue);
        }

        public static string GetHashValue(string path, ContentManifestEntry remoteEntry)
        {
            using var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            return ContentManifestEntryBuilder.ComputeHashValue(fileStream, remoteEntry);
        }
    }
}
